using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Galvetro.Api.Data;

namespace Galvetro.Api.Controllers;

[ApiController]
[Route("api/backup")]
public class BackupController : ControllerBase
{
    private readonly AlarmLogDbContext _db;

    public BackupController(AlarmLogDbContext db) => _db = db;

    private static string DbPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "Galvetro", "alarm-log.db");

    [HttpGet("export")]
    public IActionResult Export()
    {
        if (!System.IO.File.Exists(DbPath))
            return NotFound("Database file not found");

        // Recent writes sit in the WAL file until checkpointed, so they are moved into the copied file.
        _db.Database.ExecuteSqlRaw("PRAGMA wal_checkpoint(TRUNCATE);");
        // Copy to avoid locking issues
        using var fs = new FileStream(DbPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        using var ms = new MemoryStream();
        fs.CopyTo(ms);
        return File(ms.ToArray(), "application/octet-stream", "alarm-log.db");
    }

    [HttpPost("import")]
    public async Task<IActionResult> Import(IFormFile file)
    {
        if (file == null || file.Length == 0)
            return BadRequest("No file provided");

        // Recent writes are checkpointed out of the WAL file first, so the backup holds them.
        await _db.Database.ExecuteSqlRawAsync("PRAGMA wal_checkpoint(TRUNCATE);");
        // Backup current file
        var backupPath = DbPath + ".backup";
        if (System.IO.File.Exists(DbPath))
            System.IO.File.Copy(DbPath, backupPath, overwrite: true);

        try
        {
            // Close the connection before replacing
            var connection = _db.Database.GetDbConnection();
            await connection.CloseAsync();
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();

            // Write uploaded file
            using var stream = new FileStream(DbPath, FileMode.Create);
            await file.CopyToAsync(stream);

            return Ok(new { message = "Database restored. Please restart the application." });
        }
        catch
        {
            // Restore backup on failure
            if (System.IO.File.Exists(backupPath))
                System.IO.File.Copy(backupPath, DbPath, overwrite: true);
            throw;
        }
    }
}
