using InventoryService.Services;
using Xunit;

namespace InventoryService.Tests;

public sealed class RealtimeFolderMonitorTests
{
    [Fact]
    public async Task CompleteSet_RaisesTheLinPath()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var ready = new TaskCompletionSource<string>();
            using var monitor = new RealtimeFolderMonitor(new[] { folder });
            monitor.OnFileGroupReadyAsync += linFile =>
            {
                ready.TrySetResult(linFile);
                return Task.CompletedTask;
            };

            // The suffixed EST1A.veh belongs to the set of EST1.env.
            foreach (var name in new[] { "EST1.env", "EST1.lin", "EST1A.veh", "EST1.ad1" })
            {
                File.WriteAllText(Path.Combine(folder, name), "data");
            }

            var linFile = await ready.Task.WaitAsync(TimeSpan.FromSeconds(30));

            Assert.Equal(Path.Combine(folder, "EST1.lin"), linFile);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
