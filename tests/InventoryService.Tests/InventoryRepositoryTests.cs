using InventoryService.Data;
using InventoryService.Models;
using Xunit;

namespace InventoryService.Tests;

public sealed class InventoryRepositoryTests
{
    [Fact]
    public async Task Totals_CountTheSavedRows()
    {
        var repository = new InventoryRepository();
        // The database may already hold rows, so the test checks the change in each total rather
        // than the total itself.
        var filesBefore = await repository.GetTotalFilesWithMatchesAsync();
        var partsBefore = await repository.GetTotalMatchedPartsCountAsync();

        using var context = new InventoryContext();
        var result = new EmsInventoryResult { EstimateFile = "EST1", IsMatchFound = true, IsSuccess = true };
        result.Parts.Add(new EmsInventoryResultPart { PartsNumber = "AB-1", Price = 10 });
        // This part has no price but still counts, so the parts total counts rows, not priced
        // parts.
        result.Parts.Add(new EmsInventoryResultPart { PartsNumber = "AB-2" });
        // A processed estimate with no match counts toward neither total.
        var noMatch = new EmsInventoryResult { EstimateFile = "EST2", IsSuccess = true };
        context.EmsInventoryResults.AddRange(result, noMatch);
        await context.SaveChangesAsync();
        try
        {
            Assert.Equal(filesBefore + 1, await repository.GetTotalFilesWithMatchesAsync());
            Assert.Equal(partsBefore + 2, await repository.GetTotalMatchedPartsCountAsync());
        }
        finally
        {
            // Removing the rows even when an assert fails keeps later runs' starting totals
            // unchanged.
            context.EmsInventoryResults.RemoveRange(result, noMatch);
            await context.SaveChangesAsync();
        }
    }
}
