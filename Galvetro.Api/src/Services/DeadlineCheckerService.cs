/*
 * Every five minutes, marks open alarms whose due date has passed as Overdue. It then counts
 * overdue alarms, open alarms due within seven days and open alarms due later, and broadcasts the
 * three counts to every client of the alarm hub as "AlarmStatusUpdate". Each pass opens its own
 * scope and DbContext, since the hosted service lives for the whole app while the context is
 * scoped. A pass that throws is logged, and the loop carries on.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Galvetro.Api.Data;
using Galvetro.Api.Hubs;
using Galvetro.Api.Models;

namespace Galvetro.Api.Services;

public class DeadlineCheckerService : BackgroundService
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly IHubContext<AlarmHub> _hubContext;
    private readonly ILogger<DeadlineCheckerService> _logger;

    public DeadlineCheckerService(
        IServiceScopeFactory scopeFactory,
        IHubContext<AlarmHub> hubContext,
        ILogger<DeadlineCheckerService> logger)
    {
        _scopeFactory = scopeFactory;
        _hubContext = hubContext;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // The first pass runs immediately at startup, and each later one follows a five-minute
        // wait.
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                await CheckDeadlines(stoppingToken);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error checking alarm deadlines");
            }

            // This wait is outside the try, so cancellation here ends the loop by throwing instead
            // of being logged.
            await Task.Delay(TimeSpan.FromMinutes(5), stoppingToken);
        }
    }

    private async Task CheckDeadlines(CancellationToken ct)
    {
        using var scope = _scopeFactory.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AlarmLogDbContext>();

        // Every comparison in the pass uses this one local-time snapshot, for example 10:00 on day
        // 1 gives a threshold of 10:00 on day 8.
        var now = DateTime.Now;
        var warningThreshold = now.AddDays(7);

        // Update overdue status
        var activeAlarms = await db.AlarmEntries
            .Where(e => e.Status == AlarmStatus.Open)
            .ToListAsync(ct);

        bool changed = false;
        foreach (var alarm in activeAlarms)
        {
            // A due date exactly equal to now already counts as overdue.
            if (alarm.DueDate <= now)
            {
                alarm.Status = AlarmStatus.Overdue;
                changed = true;
            }
        }

        // Saving is skipped when no alarm changed status.
        if (changed)
        {
            await db.SaveChangesAsync(ct);
        }

        // Calculate counts for different statuses/urgency
        // Overdue
        var overdueCount = await db.AlarmEntries
            .CountAsync(e => e.Status == AlarmStatus.Overdue, ct);

        // Due within 7 days
        var dueSoonCount = await db.AlarmEntries
            .CountAsync(e => e.Status == AlarmStatus.Open && e.DueDate <= warningThreshold, ct);

        // Okay
        var okayCount = await db.AlarmEntries
            .CountAsync(e => e.Status == AlarmStatus.Open && e.DueDate > warningThreshold, ct);

        // Notify clients
        await _hubContext.Clients.All.SendAsync("AlarmStatusUpdate", new
        {
            OverdueCount = overdueCount,
            DueSoonCount = dueSoonCount,
            OkCount = okayCount
        }, ct);
    }
}
