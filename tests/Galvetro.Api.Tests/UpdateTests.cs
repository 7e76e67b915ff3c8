/*
 * Starts a small local web app serving a version manifest that names no installer. It points the
 * host at that manifest through a command-line setting, then checks that install is refused with
 * 400 and a plain-text message.
 */
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Galvetro.Api.Tests;

public class UpdateTests
{
    [Fact]
    public async Task Install_ReadsManifestFromSetting_AndRefusesOneWithoutDownload()
    {
        // A local manifest that names no installer.
        await using var manifest = WebApplication.Create();
        manifest.Urls.Add("http://127.0.0.1:5301");
        // The manifest returns only Version and ReleaseNotes, with nothing to download.
        manifest.MapGet("/version.json", () => new { Version = "9.9.9", ReleaseNotes = "none" });
        await manifest.StartAsync();

        await using var host = await ApiHost.StartAsync("--UpdateManifestUrl=http://127.0.0.1:5301/version.json");
        var response = await host.Client.PostAsync("api/update/install", null);

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("Could not fetch update manifest.", await response.Content.ReadAsStringAsync());
    }
}
