/*
 * Adds a lookup of a favorite by its document number.
 */
using Architect.MobileApp.Models;

using System.Threading.Tasks;

namespace Architect.MobileApp.Services.Repositories
{
    public class FavoriteRepository : BaseRepository<Favorite>
    {
        public async Task<Favorite> GetItemAsync(string number)
        {
            // Exact string match, returning null when no favorite has this number. This overloads
            // the base GetItemAsync(int) rather than replacing it.
            return await databaseService.DbAsyncConnection.Table<Favorite>().FirstOrDefaultAsync(fv => fv.DocumentNumber == number); 
        }
    }
}
