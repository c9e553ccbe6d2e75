using InventoryService.Services;
using Xunit;

namespace InventoryService.Tests;

public sealed class RegistryServiceTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test's registry changes are undone by Dispose.
    /// </summary>
    private readonly RegistryValues _registry = new();

    public void Dispose() => _registry.Dispose();

    [Fact]
    public void ReadMachineId_MakesOneIdAndGivesItAgain()
    {
        // Removing the value makes the first read create the id.
        RegistryService.DeleteValue("MachineId");

        var first = RegistryService.ReadMachineId();

        Assert.True(Guid.TryParse(first, out _));
        Assert.Equal(first, RegistryService.ReadMachineId());
    }

    /// <summary>
    /// 0 is raised to 1, 1000 is lowered to 365, and text that is not a number falls back to 90.
    /// </summary>
    [Theory]
    [InlineData("0", 1)]
    [InlineData("1000", 365)]
    [InlineData("abc", 90)]
    public void RetentionDays_ClampOrFallBack(string stored, int expected)
    {
        RegistryService.SaveValue("RetentionDays", stored);

        Assert.Equal(expected, RegistryService.GetRetentionDaysFromRegistry());
    }

    /// <summary>
    /// A blank value counts as on, but words other than True do not.
    /// </summary>
    [Theory]
    [InlineData("", true)]
    [InlineData("1", true)]
    [InlineData("True", true)]
    [InlineData("yes", false)]
    public void AutoUpdate_OnOnlyWhenBlankOneOrTrue(string stored, bool expected)
    {
        RegistryService.SaveValue("AutoUpdateEnabled", stored);

        Assert.Equal(expected, RegistryService.GetAutoUpdateEnabledFromRegistry());
    }
}
