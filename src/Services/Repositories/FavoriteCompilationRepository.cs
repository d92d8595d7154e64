/*
 * Queries the rows that link favorites to compilations, each row holding one CompilationId and one
 * FavoriteId. Lookups come in list-and-count pairs: rows in a compilation, rows outside it, and
 * rows for one favorite, plus a single lookup by the exact pair. The count variants return just
 * the number of matching rows.
 */
using Architect.MobileApp.Models;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Architect.MobileApp.Services.Repositories
{
    public class FavoriteCompilationRepository : BaseRepository<FavoriteCompilation>
    {
        public async Task<IList<FavoriteCompilation>> GetItemsByCompilationAsync(int compilationId)
        {
            return await databaseService.DbAsyncConnection.Table<FavoriteCompilation>().Where(fc => fc.CompilationId == compilationId).ToListAsync();
        }
        public async Task<int> GetItemsCountByCompilationAsync(int compilationId)
        {
            return await databaseService.DbAsyncConnection.Table<FavoriteCompilation>().Where(fc => fc.CompilationId == compilationId).CountAsync();
        }
        public async Task<FavoriteCompilation> GetItemByPairAsync(int compilationId, int favoriteId)
        {
            // Returns null when the favorite is not linked to that compilation, so a null result
            // means no such link exists.
            return await databaseService.DbAsyncConnection.Table<FavoriteCompilation>().FirstOrDefaultAsync(fc => fc.CompilationId == compilationId && fc.FavoriteId == favoriteId);
        }

        public async Task<IList<FavoriteCompilation>> GetItemsWithoutCompilationAsync(int compilationId)
        {
            // Matches every link whose CompilationId differs, so a favorite linked to several
            // other compilations appears once per link. For example, links (1,A), (2,A) and (3,B)
            // with compilationId 1 give (2,A) and (3,B).
            return await databaseService.DbAsyncConnection.Table<FavoriteCompilation>().Where(fc => fc.CompilationId != compilationId).ToListAsync();
        }
        public async Task<int> GetItemsCountWithoutCompilationAsync(int compilationId)
        {
            return await databaseService.DbAsyncConnection.Table<FavoriteCompilation>().Where(fc => fc.CompilationId != compilationId).CountAsync();
        }

        public async Task<IList<FavoriteCompilation>> GetItemsByFavoriteAsync(int favoriteId)
        {
            return await databaseService.DbAsyncConnection.Table<FavoriteCompilation>().Where(fc => fc.FavoriteId == favoriteId).ToListAsync();
        }
        public async Task<int> GetItemsCountByFavoriteAsync(int favoriteId)
        {
            return await databaseService.DbAsyncConnection.Table<FavoriteCompilation>().Where(fc => fc.FavoriteId == favoriteId).CountAsync();
        }
    }
}
