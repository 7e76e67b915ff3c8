/*
 * Takes one alarm type through its REST lifecycle against a freshly started host: create, read
 * back, update and delete. At each step it checks the status codes and the JSON the API returns.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace Galvetro.Api.Tests;

public class AlarmTypeTests
{
    [Fact]
    public async Task Create_ReadBack_Update_Delete()
    {
        await using var host = await ApiHost.StartAsync();
        var client = host.Client;

        // Migrations ran on start, so a fresh folder has every table.
        using (var db = host.NewDb())
            Assert.Empty(await db.Database.GetPendingMigrationsAsync());

        // severityLevel is posted as the enum name, and the read-back below expects the name as a
        // string, not a number.
        var created = await client.PostAsJsonAsync("api/alarm-types",
            new { name = "Bilge alarm", intervalDays = 14, severityLevel = "High" });
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        var type = await created.Content.ReadFromJsonAsync<JsonElement>();
        var id = type.GetProperty("id").GetInt32();

        // The first entry is Open and due IntervalDays from today.
        var entry = Assert.Single(type.GetProperty("alarmEntries").EnumerateArray());
        Assert.Equal("Open", entry.GetProperty("status").GetString());
        // With intervalDays 14, the expected due date is midnight today plus 14 days, so a type
        // created on the 1st is due on the 15th.
        Assert.Equal(DateTime.Today.AddDays(14), entry.GetProperty("dueDate").GetDateTime());

        var read = await client.GetFromJsonAsync<JsonElement>($"api/alarm-types/{id}");
        Assert.Equal("Bilge alarm", read.GetProperty("name").GetString());
        Assert.Equal("High", read.GetProperty("severityLevel").GetString());
        Assert.Single((await client.GetFromJsonAsync<JsonElement>("api/alarm-types")).EnumerateArray());

        // A body whose id differs from the route id is refused with 400, before any change is
        // made.
        var mismatch = await client.PutAsJsonAsync($"api/alarm-types/{id}", new { id = id + 1, name = "x" });
        Assert.Equal(HttpStatusCode.BadRequest, mismatch.StatusCode);
        // The update body leaves out severityLevel and description; the test then checks only the
        // name.
        var updated = await client.PutAsJsonAsync($"api/alarm-types/{id}", new { id, name = "Fire alarm", intervalDays = 7 });
        Assert.Equal(HttpStatusCode.NoContent, updated.StatusCode);
        read = await client.GetFromJsonAsync<JsonElement>($"api/alarm-types/{id}");
        Assert.Equal("Fire alarm", read.GetProperty("name").GetString());

        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"api/alarm-types/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/alarm-types/{id}")).StatusCode);
        // A second delete of the same id returns 404, not 204.
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"api/alarm-types/{id}")).StatusCode);
    }
}
