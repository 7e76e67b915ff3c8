/*
 * Installs an update on request. It reads a JSON manifest from a configurable URL and downloads
 * the installer at the manifest's DownloadUrl into the temp folder. It then starts the installer
 * through the shell and returns once it is launched, without waiting for it to finish.
 */
using System.Diagnostics;
using Microsoft.AspNetCore.Mvc;

namespace Galvetro.Api.Controllers;

[ApiController]
[Route("api/update")]
public class UpdateController : ControllerBase
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IConfiguration _configuration;

    public UpdateController(IHttpClientFactory httpClientFactory, IConfiguration configuration)
    {
        _httpClientFactory = httpClientFactory;
        _configuration = configuration;
    }

    [HttpPost("install")]
    public async Task<IActionResult> Install()
    {
        var client = _httpClientFactory.CreateClient();

        // Fetch version.json to get download URL; the UpdateManifestUrl setting can point elsewhere
        var manifestUrl = _configuration["UpdateManifestUrl"] ?? "https://updates.example/version.json";
        // A null manifest or an empty DownloadUrl gives 400; HTTP and JSON errors propagate as
        // exceptions.
        var versionInfo = await client.GetFromJsonAsync<VersionManifest>(manifestUrl);
        if (versionInfo == null || string.IsNullOrEmpty(versionInfo.DownloadUrl))
            return BadRequest("Could not fetch update manifest.");

        // Download installer to temp folder
        var tempPath = Path.Combine(Path.GetTempPath(), "galvetro-update.exe");
        var bytes = await client.GetByteArrayAsync(versionInfo.DownloadUrl);
        // The file name is fixed, so each install overwrites the previous download.
        await System.IO.File.WriteAllBytesAsync(tempPath, bytes);

        // Launch installer (detached from this process)
        Process.Start(new ProcessStartInfo(tempPath) { UseShellExecute = true });

        return Ok();
    }

    /// <summary>
    /// Manifest shape, matched case-insensitively by property name during JSON deserialization.
    /// </summary>
    private class VersionManifest
    {
        public string Version { get; set; } = "";
        public string DownloadUrl { get; set; } = "";
        public string ReleaseNotes { get; set; } = "";
    }
}
