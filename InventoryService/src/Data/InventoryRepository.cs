using Microsoft.EntityFrameworkCore;
using InventoryService.Models;
using System.Linq;
using System.Threading.Tasks;

namespace InventoryService.Data
{
    /// <summary>
    /// Repository class for managing inventory-related database operations.
    /// </summary>
    public class InventoryRepository
    {
        #region Aggregation Queries

        /// <summary>
        /// Gets the total number of files with matches.
        /// </summary>
        /// <returns>Total files with matches.</returns>
        public async Task<int> GetTotalFilesWithMatchesAsync()
        {
            // A fresh context per call is disposed when the method returns, so no tracked state is
            // shared between calls. The count runs in SQLite, not in memory. It counts only the
            // result rows that found a match.
            using var context = new InventoryContext();
            return await context.EmsInventoryResults.CountAsync(r => r.IsMatchFound);
        }

        /// <summary>
        /// Gets the total count of matched parts.
        /// </summary>
        /// <returns>Total matched parts count.</returns>
        public async Task<int> GetTotalMatchedPartsCountAsync()
        {
            // This counts every part row across all results, not distinct parts. On an empty table
            // it returns zero.
            using var context = new InventoryContext();
            return await context.EmsInventoryResultParts.CountAsync();
        }

        #endregion
    }
}
