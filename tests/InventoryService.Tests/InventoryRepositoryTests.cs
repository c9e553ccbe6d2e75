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
        var filesBefore = await repository.GetTotalFilesWithMatchesAsync();
        var partsBefore = await repository.GetTotalMatchedPartsCountAsync();

        using var context = new InventoryContext();
        var result = new EmsInventoryResult { EstimateFile = "EST1", IsMatchFound = true, IsSuccess = true };
        result.Parts.Add(new EmsInventoryResultPart { PartsNumber = "AB-1", Price = 10 });
        result.Parts.Add(new EmsInventoryResultPart { PartsNumber = "AB-2" });
        context.EmsInventoryResults.Add(result);
        await context.SaveChangesAsync();
        try
        {
            Assert.Equal(filesBefore + 1, await repository.GetTotalFilesWithMatchesAsync());
            Assert.Equal(partsBefore + 2, await repository.GetTotalMatchedPartsCountAsync());
        }
        finally
        {
            context.EmsInventoryResults.Remove(result);
            await context.SaveChangesAsync();
        }
    }
}
