using InventoryService.Models;
using InventoryService.Services;
using Xunit;

namespace InventoryService.Tests;

public sealed class InventoryNotificationStoreTests
{
    private readonly InventoryNotificationStore _store = new();

    [Fact]
    public void Snapshot_IsNewestFirstWithOneEntryPerUpload_AndClearEmptiesIt()
    {
        // A fresh store instance sees what _store added, so entries outlive the instance; clearing
        // first keeps earlier tests out of the result.
        _store.Clear();
        _store.Add(new InventoryMatchNotification { UploadId = 1 });
        _store.Add(new InventoryMatchNotification { UploadId = 2 });
        // Re-adding upload 1 replaces its earlier entry and moves it to the front.
        _store.Add(new InventoryMatchNotification { UploadId = 1, Vin = "again" });

        var items = new InventoryNotificationStore().Snapshot();

        Assert.Equal(new long[] { 1, 2 }, items.Select(i => i.UploadId));
        Assert.Equal("again", items[0].Vin);

        _store.Clear();
        Assert.Empty(_store.Snapshot());
    }

    [Fact]
    public void Add_KeepsAtMost100_DroppingTheOldest()
    {
        _store.Clear();
        // 101 adds is one over the cap of 100, so upload 1 must be dropped.
        for (var uploadId = 1; uploadId <= 101; uploadId++)
        {
            _store.Add(new InventoryMatchNotification { UploadId = uploadId });
        }

        var items = _store.Snapshot();

        Assert.Equal(100, items.Count);
        Assert.Equal(101, items[0].UploadId);
        Assert.DoesNotContain(items, i => i.UploadId == 1);
        _store.Clear();
    }
}
