/*
 * Checks that export returns the live SQLite file including the latest writes. It also checks that
 * import replaces that file and keeps the previous one beside it with a .backup suffix.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;

namespace Galvetro.Api.Tests;

public class BackupTests
{
    /// <summary>
    /// Wraps the bytes as a multipart part under the form field name file, with the file name
    /// alarm-log.db.
    /// </summary>
    private static MultipartFormDataContent Upload(byte[] bytes)
    {
        var file = new ByteArrayContent(bytes);
        file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        return new MultipartFormDataContent { { file, "file", "alarm-log.db" } };
    }

    [Fact]
    public async Task Export_ReturnsLiveDatabase_Import_KeepsOldAsBackup()
    {
        await using var host = await ApiHost.StartAsync();
        var dbPath = Path.Combine(host.DataDir, "alarm-log.db");
        await host.Client.PostAsJsonAsync("api/alarm-types", new { name = "Bilge", intervalDays = 10 });

        // The newest writes are part of the export and of the backup that import keeps.
        var exported = await host.Client.GetByteArrayAsync("api/backup/export");
        // SQLite files start with this header, so the assertion shows a database file came back
        // rather than JSON.
        Assert.StartsWith("SQLite format 3", Encoding.ASCII.GetString(exported));
        Assert.Contains("Bilge", Encoding.ASCII.GetString(exported));

        // A zero-length upload is refused with 400 and a plain-text message.
        var empty = await host.Client.PostAsync("api/backup/import", Upload([]));
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
        Assert.Equal("No file provided", await empty.Content.ReadAsStringAsync());

        await host.Client.PostAsJsonAsync("api/alarm-types", new { name = "Fire", intervalDays = 10 });
        // The upload only has to start with the header; the test compares raw bytes and never
        // opens it as a database.
        var upload = Encoding.ASCII.GetBytes("SQLite format 3\0 uploaded");
        var imported = await host.Client.PostAsync("api/backup/import", Upload(upload));
        Assert.Equal(HttpStatusCode.OK, imported.StatusCode);
        Assert.Equal(upload, await File.ReadAllBytesAsync(dbPath));
        // Fire was written after the export, so finding it in the .backup file shows the backup is
        // taken from the current file at import time.
        Assert.Contains("Fire", Encoding.ASCII.GetString(await File.ReadAllBytesAsync(dbPath + ".backup")));
    }
}
