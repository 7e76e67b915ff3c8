/*
 * A named user whose role defaults to Operator.
 */
namespace Galvetro.Api.Models;

public class AppUser
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public UserRole Role { get; set; } = UserRole.Operator;
}
