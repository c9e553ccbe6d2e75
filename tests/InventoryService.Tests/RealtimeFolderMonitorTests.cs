using InventoryService.Services;
using Xunit;

namespace InventoryService.Tests;

public sealed class RealtimeFolderMonitorTests
{
    [Theory]
    [InlineData("EST1.lin")]
    [InlineData("EST1-2.lin")]
    public async Task CompleteSet_RaisesTheLinPath(string linName)
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var ready = new TaskCompletionSource<string>();
            using var monitor = new RealtimeFolderMonitor(new[] { folder });
            monitor.OnFileGroupReadyAsync += linFile =>
            {
                // TrySetResult does not throw if the event is raised more than once.
                ready.TrySetResult(linFile);
                return Task.CompletedTask;
            };

            // The suffixed EST1A.veh, and EST1-2.lin, belong to the set of EST1.env.
            foreach (var name in new[] { "EST1.env", linName, "EST1A.veh", "EST1.ad1" })
            {
                File.WriteAllText(Path.Combine(folder, name), "data");
            }

            // The timeout makes the test fail, not hang, when no complete set is reported.
            var linFile = await ready.Task.WaitAsync(TimeSpan.FromSeconds(30));

            Assert.Equal(Path.Combine(folder, linName), linFile);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
