/*
 * One scheduled alarm of a given type, with its due date, status and check history. The deadline
 * service reads DueDate and Status and moves Status from Open to Overdue.
 */
using System;
using System.Collections.Generic;

namespace Galvetro.Api.Models;

public class AlarmEntry
{
    public int Id { get; set; }

    public int AlarmTypeId { get; set; }
    
    public AlarmType? AlarmType { get; set; }

    /// <summary>When this alarm is due to be checked.</summary>
    public DateTime DueDate { get; set; }

    public AlarmStatus Status { get; set; }

    public DateTime CreatedAt { get; set; } = DateTime.Now;

    public ICollection<CheckLog> CheckLogs { get; set; } = new List<CheckLog>();
}
