using System;

namespace Galvetro.Api.Models;

public class CheckLog
{
    public int Id { get; set; }

    /// <summary>
    /// Each check belongs to exactly one alarm entry.
    /// </summary>
    public int AlarmEntryId { get; set; }

    public AlarmEntry? AlarmEntry { get; set; }

    /// <summary>Name of the operator who performed the check.</summary>
    public string CheckedBy { get; set; } = string.Empty;

    /// <summary>Date and time the check was performed (local time).</summary>
    public DateTime CheckedAt { get; set; } = DateTime.Now;

    /// <summary>Free-form notes from the inspection.</summary>
    public string Notes { get; set; } = string.Empty;
}
