using System.Net.Http.Json;
using Galvetro.Api.Models;
using Galvetro.Api.Services;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Galvetro.Api.Tests;

public class DeadlineCheckerTests
{
    [Fact]
    public async Task DueEntry_BecomesOverdue_AndCountsReachTheHub()
    {
        await using var host = await ApiHost.StartAsync();
        await using var hub = await ApiHost.ConnectHubAsync();
        var update = ApiHost.NextStatusUpdate(hub);

        // IntervalDays 0 makes the first entry due today, which is already past.
        await host.Client.PostAsJsonAsync("api/alarm-types", new { name = "Due now", intervalDays = 0 });
        await host.Client.PostAsJsonAsync("api/alarm-types", new { name = "Due soon", intervalDays = 3 });
        await host.Client.PostAsJsonAsync("api/alarm-types", new { name = "Later", intervalDays = 30 });

        // A checker built from the app's services checks at once on start; the host's own one
        // runs only at start and then every five minutes.
        var checker = ActivatorUtilities.CreateInstance<DeadlineCheckerService>(host.App.Services);
        await checker.StartAsync(CancellationToken.None);
        var status = await update;
        await checker.StopAsync(CancellationToken.None);

        Assert.Equal(new AlarmStatusUpdate(1, 1, 1), status);
        using var db = host.NewDb();
        var entry = await db.AlarmEntries.Include(e => e.AlarmType).SingleAsync(e => e.AlarmType!.Name == "Due now");
        Assert.Equal(AlarmStatus.Overdue, entry.Status);
    }
}
