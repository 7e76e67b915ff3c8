/*
 * User roles; Operator is 0 and so is the default value.
 */
namespace Galvetro.Api.Models;

public enum UserRole
{
    Operator,
    Admin
}
