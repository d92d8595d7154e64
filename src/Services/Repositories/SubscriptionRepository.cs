/*
 * Finds a subscription by its block and category codes.
 */
using Architect.MobileApp.Models;

using System.Threading.Tasks;

namespace Architect.MobileApp.Services.Repositories
{
    public class SubscriptionRepository : BaseRepository<Subscription>
    {
        public async Task<Subscription> GetItemAsync(string block, string category)
        {
            // Both codes must match exactly; returns null when no subscription has this pair.
            return await databaseService.DbAsyncConnection.Table<Subscription>().FirstOrDefaultAsync(sb => sb.BlockCode == block && sb.CategoryCode == category);
        }
    }
}
