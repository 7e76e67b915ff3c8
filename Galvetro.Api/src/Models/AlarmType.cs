using System.Collections.Generic;

namespace Galvetro.Api.Models;

/// <summary>
/// Defines an alarm kind and how often its entries recur.
/// </summary>
public class AlarmType
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    /// <summary>What alarm this type represents.</summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>How many days after an inspection check this alarm is due again.</summary>
    public int IntervalDays { get; set; }

    public SeverityLevel SeverityLevel { get; set; }

    public ICollection<AlarmEntry> AlarmEntries { get; set; } = new List<AlarmEntry>();
}
