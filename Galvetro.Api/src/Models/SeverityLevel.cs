/*
 * Severity grades; members take the default values 0, 1 and 2 in order.
 */
namespace Galvetro.Api.Models;

public enum SeverityLevel
{
    Low,
    Medium,
    High
}
