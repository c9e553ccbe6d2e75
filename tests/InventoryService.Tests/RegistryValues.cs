using InventoryService.Services;
using Xunit;

// The tests share the registry, the notification file and the database, so none run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InventoryService.Tests;

/// <summary>
/// Keeps the registry values that the tests change and puts them back when disposed.
/// </summary>
internal sealed class RegistryValues : IDisposable
{
    private static readonly string[] Names =
    {
        "ClientId", "ClientKey", "MachineId", "ConsumerId", "QueueUrl", "QueueRegion", "RetentionDays", "AutoUpdateEnabled"
    };

    private readonly Dictionary<string, string> _saved = Names.ToDictionary(name => name, RegistryService.ReadValue);

    public void Dispose()
    {
        foreach (var (name, value) in _saved)
        {
            if (value.Length == 0) RegistryService.DeleteValue(name);
            else RegistryService.SaveValue(name, value);
        }
    }
}
