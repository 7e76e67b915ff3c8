/*
 * Records operator checks of alarm entries and lists them with optional filters. Posting a check
 * marks the entry Checked and schedules its successor, then saves both together with the log.
 * Afterwards it pushes two SignalR broadcasts to every client: the check itself, then recomputed
 * overdue, due-soon and ok counts.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Galvetro.Api.Data;
using Galvetro.Api.Hubs;
using Galvetro.Api.Models;

namespace Galvetro.Api.Controllers;

/// <summary>
/// Request body for a check; NextDueDate, when present, overrides the interval-based due date.
/// </summary>
public class CheckLogRequest
{
    public int AlarmEntryId { get; set; }
    public string CheckedBy { get; set; } = string.Empty;
    public DateTime? NextDueDate { get; set; }
    public string Notes { get; set; } = string.Empty;
}

[ApiController]
[Route("api/check-logs")]
public class CheckLogController : ControllerBase
{
    private readonly AlarmLogDbContext _db;
    private readonly IHubContext<AlarmHub> _hubContext;

    public CheckLogController(AlarmLogDbContext db, IHubContext<AlarmHub> hubContext)
    {
        _db = db;
        _hubContext = hubContext;
    }

    [HttpGet]
    public async Task<ActionResult<List<CheckLog>>> GetAll(
        [FromQuery] int? alarmTypeId,
        [FromQuery] DateTime? from,
        [FromQuery] DateTime? to,
        [FromQuery] string? operatorName)
    {
        // The entry and its alarm type are eager-loaded so each returned log carries them. Each
        // filter applies only when its parameter is supplied.
        var query = _db.CheckLogs
            .Include(c => c.AlarmEntry)
            .ThenInclude(e => e.AlarmType)
            .AsQueryable();

        if (alarmTypeId.HasValue)
            query = query.Where(c => c.AlarmEntry.AlarmTypeId == alarmTypeId.Value);
        if (from.HasValue)
            query = query.Where(c => c.CheckedAt >= from.Value);
        // Both bounds are inclusive and compare against CheckedAt with its time of day. So a bare
        // date passed as to excludes checks made later that day.
        if (to.HasValue)
            query = query.Where(c => c.CheckedAt <= to.Value);
        if (!string.IsNullOrEmpty(operatorName))
            query = query.Where(c => c.CheckedBy == operatorName);

        return await query.OrderByDescending(c => c.CheckedAt).ToListAsync();
    }

    [HttpPost]
    public async Task<ActionResult<CheckLog>> Create(CheckLogRequest request)
    {
        var entry = await _db.AlarmEntries
            .Include(e => e.AlarmType)
            .FirstOrDefaultAsync(e => e.Id == request.AlarmEntryId);

        // An unknown id gives 404. The AlarmType is loaded because the default next due date reads
        // its IntervalDays.
        if (entry == null) return NotFound("Alarm entry not found");
        // A checked entry already has its successor, so a repeated submit must not schedule another.
        if (entry.Status == AlarmStatus.Checked) return Conflict("Alarm entry already checked");

        var checkLog = new CheckLog
        {
            AlarmEntryId = entry.Id,
            CheckedBy = request.CheckedBy,
            CheckedAt = DateTime.Now,
            Notes = request.Notes
        };
        _db.CheckLogs.Add(checkLog);

        // Mark current entry as checked
        entry.Status = AlarmStatus.Checked;

        // Create next scheduled entry
        var newEntry = new AlarmEntry
        {
            AlarmTypeId = entry.AlarmTypeId,
            DueDate = request.NextDueDate?.Date ?? DateTime.Today.AddDays(entry.AlarmType.IntervalDays),
            Status = AlarmStatus.Open,
            CreatedAt = DateTime.Now
        };
        _db.AlarmEntries.Add(newEntry);

        // One save writes the log, the Checked status and the successor together, and assigns the
        // ids broadcast next. The successor keeps only the date part of a supplied NextDueDate;
        // without one, IntervalDays 30 gives today plus 30 days.
        await _db.SaveChangesAsync();

        // Notify via SignalR
        await _hubContext.Clients.All.SendAsync("AlarmChecked", new
        {
            CheckLogId = checkLog.Id,
            AlarmTypeId = entry.AlarmTypeId,
            NewEntryId = newEntry.Id
        });

        // Compute current counts and broadcast
        var now = DateTime.Now;
        // Buckets compare against the current time, not today's date. Take now as day 10 at 09:00:
        // an Open entry due at midnight on day 10 counts as overdue, one due day 17 as due soon,
        // and one due day 18 as ok. Entries with Overdue status always count as overdue, and
        // Checked entries fall in no bucket.
        var warningThreshold = now.AddDays(7);
        var overdueCount = await _db.AlarmEntries.CountAsync(e =>
            e.Status == AlarmStatus.Overdue || (e.Status == AlarmStatus.Open && e.DueDate <= now));
        var dueSoonCount = await _db.AlarmEntries.CountAsync(e =>
            e.Status == AlarmStatus.Open && e.DueDate > now && e.DueDate <= warningThreshold);
        var okCount = await _db.AlarmEntries.CountAsync(e =>
            e.Status == AlarmStatus.Open && e.DueDate > warningThreshold);

        await _hubContext.Clients.All.SendAsync("AlarmStatusUpdate", new
        {
            OverdueCount = overdueCount,
            DueSoonCount = dueSoonCount,
            OkCount = okCount
        });

        // Returns 201 with the saved log; its Location points at the list route because no per-id
        // read exists.
        return CreatedAtAction(nameof(GetAll), null, checkLog);
    }
}
