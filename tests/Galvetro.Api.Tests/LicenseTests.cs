/*
 * Drives the licence status by writing trial.json and license.json straight into the host's data
 * folder, then reading the status endpoint after each write.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace Galvetro.Api.Tests;

public class LicenseTests
{
    [Fact]
    public async Task Status_FollowsTrialAndRejectsUnverifiedKeys()
    {
        await using var host = await ApiHost.StartAsync();
        var client = host.Client;
        async Task<string?> Status() =>
            (await client.GetFromJsonAsync<JsonElement>("api/license")).GetProperty("status").GetString();
        // Rewrites trial.json with a start date the given number of days ago; each assertion that
        // follows shows the endpoint picks up the new file.
        void TrialStartedDaysAgo(int days) =>
            File.WriteAllText(Path.Combine(host.DataDir, "trial.json"),
                JsonSerializer.Serialize(new { StartedAt = DateTime.Now.AddDays(-days) }));

        Assert.Equal("trial", await Status());
        // The status is trial at day 0, trial-ending at day 25 and blocked at day 31, so the
        // limits fall between those counts.
        TrialStartedDaysAgo(25);
        Assert.Equal("trial-ending", await Status());
        TrialStartedDaysAgo(31);
        Assert.Equal("blocked", await Status());

        // A stored licence is verified again on every check, so a forged one blocks.
        TrialStartedDaysAgo(0);
        File.WriteAllText(Path.Combine(host.DataDir, "license.json"), JsonSerializer.Serialize(new
        {
            Key = "AAAA-BBBB-CCCC", ExpiresAt = DateTime.Now.AddYears(1), VesselName = "Test", ActivatedAt = DateTime.Now
        }));
        Assert.Equal("blocked", await Status());

        // The result is read from the body's success and message fields; the HTTP status code is
        // not checked.
        var activate = await client.PostAsJsonAsync("api/license", new { key = "AAAA-BBBB-CCCC" });
        var result = await activate.Content.ReadFromJsonAsync<JsonElement>();
        Assert.False(result.GetProperty("success").GetBoolean());
        Assert.Equal("Invalid license key", result.GetProperty("message").GetString());
    }
}
