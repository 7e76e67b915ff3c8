/*
 * Builds a front-end folder under the test binary's wwwroot/browser and starts the host. It checks
 * that files there are served and that paths matching no file fall back to index.html.
 */
namespace Galvetro.Api.Tests;

public class FrontEndTests
{
    [Fact]
    public async Task BrowserFolder_IsServed_WithIndexForUnknownRoutes()
    {
        var browserRoot = Path.Combine(AppContext.BaseDirectory, "wwwroot", "browser");
        Directory.CreateDirectory(browserRoot);
        const string index = "<html><body>front end</body></html>";
        File.WriteAllText(Path.Combine(browserRoot, "index.html"), index);
        File.WriteAllText(Path.Combine(browserRoot, "app.js"), "console.log(1);");
        try
        {
            await using var host = await ApiHost.StartAsync();
            Assert.Equal(index, await host.Client.GetStringAsync("/"));
            // /alarms/42 matches no file, so the index page is returned for it.
            Assert.Equal(index, await host.Client.GetStringAsync("/alarms/42"));
            Assert.Equal("console.log(1);", await host.Client.GetStringAsync("/app.js"));
        }
        finally
        {
            // The other tests run without the folder.
            Directory.Delete(Path.Combine(AppContext.BaseDirectory, "wwwroot"), recursive: true);
        }
    }
}
