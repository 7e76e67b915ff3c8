using System.Net;
using System.Net.Http.Headers;
using System.Text;

namespace Galvetro.Api.Tests;

public class BackupTests
{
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

        var exported = await host.Client.GetByteArrayAsync("api/backup/export");
        Assert.StartsWith("SQLite format 3", Encoding.ASCII.GetString(exported));

        var empty = await host.Client.PostAsync("api/backup/import", Upload([]));
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
        Assert.Equal("No file provided", await empty.Content.ReadAsStringAsync());

        var before = await File.ReadAllBytesAsync(dbPath);
        var upload = Encoding.ASCII.GetBytes("SQLite format 3\0 uploaded");
        var imported = await host.Client.PostAsync("api/backup/import", Upload(upload));
        Assert.Equal(HttpStatusCode.OK, imported.StatusCode);
        Assert.Equal(upload, await File.ReadAllBytesAsync(dbPath));
        Assert.Equal(before, await File.ReadAllBytesAsync(dbPath + ".backup"));
    }
}
