/*
 * Generic data access over one local database table per entity type, shared by the concrete
 * repositories. Every method awaits a single call on the DbAsyncConnection of this instance's own
 * DataBaseService, and subclasses query that same field for their extra lookups.
 */
using Architect.MobileApp.Models;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Architect.MobileApp.Services.Repositories
{
    /// <summary>
    /// T must derive from DbEntity, whose Id the lookups filter on, and must have a parameterless
    /// constructor.
    /// </summary>
    public abstract class BaseRepository<T> where T : DbEntity, new()
    {
        protected DataBaseService databaseService = new DataBaseService();

        public async Task<IList<T>> GetItemsAsync()
        {
            return await databaseService.DbAsyncConnection.Table<T>().ToListAsync();
        }
        public async Task<int> GetItemsCountAsync()
        {
            return await databaseService.DbAsyncConnection.Table<T>().CountAsync();
        }
        public async Task<T> GetItemAsync(int id)
        {
            // Yields null when no row has this Id.
            return await databaseService.DbAsyncConnection.Table<T>().FirstOrDefaultAsync(item => item.Id == id);
        }
        public async Task DeleteItemAsync(int id)
        {
            await databaseService.DbAsyncConnection.DeleteAsync<T>(id);
        }
        public async Task DeleteAllItemsAsync()
        {
            await databaseService.DbAsyncConnection.DeleteAllAsync<T>();
        }
        public async Task AddItemAsync(T item)
        {
            await databaseService.DbAsyncConnection.InsertAsync(item);
        }

        public async Task UpdateItemAsync(T item)
        {
            await databaseService.DbAsyncConnection.UpdateAsync(item);
        }
    }
}
