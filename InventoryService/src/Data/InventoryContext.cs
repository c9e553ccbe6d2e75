using Microsoft.EntityFrameworkCore;
using InventoryService.Models;

namespace InventoryService.Data;

/// <summary>
/// The local SQLite database, inventory.db, kept beside the notification file. The schema is created
/// when it is missing, so a new machine starts with empty tables.
/// </summary>
public class InventoryContext : DbContext
{
    public DbSet<EmsInventoryResult> EmsInventoryResults => Set<EmsInventoryResult>();
    public DbSet<EmsInventoryResultPart> EmsInventoryResultParts => Set<EmsInventoryResultPart>();

    public InventoryContext()
    {
        Database.EnsureCreated();
    }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        var directory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "ZenbeVo",
            "InventoryService");

        Directory.CreateDirectory(directory);
        optionsBuilder.UseSqlite("Data Source=" + Path.Combine(directory, "inventory.db"));
    }
}
