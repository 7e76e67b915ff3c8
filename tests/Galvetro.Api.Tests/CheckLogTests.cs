/*
 * Exercises the check-log endpoints. A check marks an entry Checked, opens the next entry and
 * sends hub messages, and a repeat check is refused. The list endpoint returns logs newest first
 * and filters them by type, operator and date. Each test starts its own host and seeds alarm types
 * through the API.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Galvetro.Api.Models;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;

namespace Galvetro.Api.Tests;

public class CheckLogTests
{
    // Returns the type's id and its first entry's id.
    private static async Task<(int TypeId, int EntryId)> CreateTypeAsync(HttpClient client, string name, int intervalDays)
    {
        // The id is read from the first element of alarmEntries, the entry created together with
        // the type.
        var response = await client.PostAsJsonAsync("api/alarm-types", new { name, intervalDays });
        var type = await response.Content.ReadFromJsonAsync<JsonElement>();
        return (type.GetProperty("id").GetInt32(), type.GetProperty("alarmEntries")[0].GetProperty("id").GetInt32());
    }

    [Fact]
    public async Task Check_MarksEntryChecked_SchedulesNext_AndNotifies()
    {
        await using var host = await ApiHost.StartAsync();
        var client = host.Client;
        await using var hub = await ApiHost.ConnectHubAsync();
        // Both hub handlers are attached before the check is posted, so the messages it triggers
        // cannot arrive before anything listens.
        var checkedEvent = new TaskCompletionSource<JsonElement>();
        hub.On<JsonElement>("AlarmChecked", e => checkedEvent.TrySetResult(e));
        // NextStatusUpdate skips all-zero updates, so this waits for the first update that
        // reflects the new data.
        var statusUpdate = ApiHost.NextStatusUpdate(hub);

        var (_, entryId) = await CreateTypeAsync(client, "Bilge", 10);
        // No nextDueDate is sent, so the next entry is scheduled from the type's 10-day interval.
        var response = await client.PostAsJsonAsync("api/check-logs", new { alarmEntryId = entryId, checkedBy = "Ann" });
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);

        // The AlarmChecked payload carries the id of the entry that the check scheduled.
        var newEntryId = (await checkedEvent.Task.WaitAsync(TimeSpan.FromSeconds(10))).GetProperty("newEntryId").GetInt32();
        // Only the new entry is open, due beyond the seven-day window.
        Assert.Equal(new AlarmStatusUpdate(0, 0, 1), await statusUpdate);
        using (var db = host.NewDb())
        {
            Assert.Equal(AlarmStatus.Checked, (await db.AlarmEntries.FindAsync(entryId))!.Status);
            var next = (await db.AlarmEntries.FindAsync(newEntryId))!;
            Assert.Equal(AlarmStatus.Open, next.Status);
            // Checked today with interval 10, the next entry is due at midnight today plus 10
            // days.
            Assert.Equal(DateTime.Today.AddDays(10), next.DueDate);
        }

        // A repeated submit, as after a double click, schedules no second entry.
        var again = await client.PostAsJsonAsync("api/check-logs", new { alarmEntryId = entryId, checkedBy = "Ann" });
        // The entry is already Checked, so a second post returns 409 instead of creating another
        // entry.
        Assert.Equal(HttpStatusCode.Conflict, again.StatusCode);

        // A given NextDueDate wins over the interval, and only its date counts.
        var nextDue = DateTime.Today.AddDays(3).AddHours(15);
        // nextDue is today plus 3 days at 15:00, and the stored DueDate is expected at midnight of
        // that day.
        await client.PostAsJsonAsync("api/check-logs", new { alarmEntryId = newEntryId, checkedBy = "Bob", nextDueDate = nextDue });
        // The entry with the highest id is the one this check just created.
        using (var db = host.NewDb())
            Assert.Equal(nextDue.Date, (await db.AlarmEntries.OrderBy(e => e.Id).LastAsync()).DueDate);

        // Id 999 is assumed absent from a fresh database that holds only a few rows.
        var unknown = await client.PostAsJsonAsync("api/check-logs", new { alarmEntryId = 999, checkedBy = "Ann" });
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        Assert.Equal("Alarm entry not found", await unknown.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task List_IsNewestFirst_AndFilters()
    {
        await using var host = await ApiHost.StartAsync();
        var client = host.Client;
        var bilge = await CreateTypeAsync(client, "Bilge", 10);
        var fire = await CreateTypeAsync(client, "Fire", 10);
        await client.PostAsJsonAsync("api/check-logs", new { alarmEntryId = bilge.EntryId, checkedBy = "Ann" });
        await client.PostAsJsonAsync("api/check-logs", new { alarmEntryId = fire.EntryId, checkedBy = "Bob" });

        async Task<string[]> CheckedBy(string query) =>
            (await client.GetFromJsonAsync<JsonElement>("api/check-logs" + query)).EnumerateArray()
                .Select(l => l.GetProperty("checkedBy").GetString()!).ToArray();

        // Fire's log was posted second, so newest first puts Bob before Ann.
        Assert.Equal(["Bob", "Ann"], await CheckedBy(""));
        Assert.Equal(["Bob"], await CheckedBy($"?alarmTypeId={fire.TypeId}"));
        Assert.Equal(["Ann"], await CheckedBy("?operatorName=Ann"));
        Assert.Empty(await CheckedBy($"?from={DateTime.Today.AddDays(1):yyyy-MM-dd}"));
        // Both logs are stamped later today, so to=today (midnight) excludes them, while the
        // today-to-tomorrow range includes both.
        Assert.Empty(await CheckedBy($"?to={DateTime.Today:yyyy-MM-dd}"));
        Assert.Equal(2, (await CheckedBy($"?from={DateTime.Today:yyyy-MM-dd}&to={DateTime.Today.AddDays(1):yyyy-MM-dd}")).Length);
    }
}
