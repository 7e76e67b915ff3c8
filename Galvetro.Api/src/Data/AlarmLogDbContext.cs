/*
 * Exposes the four alarm-log tables to Entity Framework Core; each property calls Set<T>() on
 * every access instead of keeping a stored set.
 */
using Microsoft.EntityFrameworkCore;
using Galvetro.Api.Models;

namespace Galvetro.Api.Data;

public class AlarmLogDbContext : DbContext
{
    public AlarmLogDbContext(DbContextOptions<AlarmLogDbContext> options) : base(options)
    {
    }

    public DbSet<AlarmType> AlarmTypes => Set<AlarmType>();
    public DbSet<AlarmEntry> AlarmEntries => Set<AlarmEntry>();
    public DbSet<CheckLog> CheckLogs => Set<CheckLog>();
    public DbSet<AppUser> AppUsers => Set<AppUser>();
}
