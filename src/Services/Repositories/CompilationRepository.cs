/*
 * Compilation lookups: the one flagged as main, and all compilations except a given one.
 */
using Architect.MobileApp.Models;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Architect.MobileApp.Services.Repositories
{
    public class CompilationRepository : BaseRepository<Compilation>
    {
        public async Task<Compilation> GetMainItemAsync()
        {
            // Returns the first row with IsMain set, or null if none is flagged; if several are
            // flagged, whichever the query returns first wins.
            return await databaseService.DbAsyncConnection.Table<Compilation>().FirstOrDefaultAsync(com => com.IsMain);
        }

        public async Task<IList<Compilation>> GetOtherItemsAsync(int exceptCompilationId)
        {
            // An id that matches no row returns every compilation.
            return await databaseService.DbAsyncConnection.Table<Compilation>().Where(com => com.Id != exceptCompilationId).ToListAsync();
        }
    }
}
