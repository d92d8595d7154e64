/*
 * Queries the documents recorded for one subscription: all of them, those not yet viewed, and
 * viewed ones older than a cutoff.
 */
using Architect.MobileApp.Models;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Architect.MobileApp.Services.Repositories
{
    public class SubscriptionDocumentsRepository : BaseRepository<SubscriptionDocument>
    {
        /// <summary>
        /// Overloads the base GetItemsAsync with a filter on SubscriptionId and returns a List
        /// rather than an IList.
        /// </summary>
        public async Task<List<SubscriptionDocument>> GetItemsAsync(int subscriptionId)
        {
            return await databaseService.DbAsyncConnection.Table<SubscriptionDocument>().Where(e => e.SubscriptionId == subscriptionId).ToListAsync();
        }
        public async Task<List<SubscriptionDocument>> GetNotViewedItemsAsync(int subscriptionId)
        {
            return await databaseService.DbAsyncConnection.Table<SubscriptionDocument>().Where(e => e.SubscriptionId == subscriptionId && !e.Viewed).ToListAsync();
        }
        public async Task<List<SubscriptionDocument>> GetOldViewedItemsAsync(int subscriptionId, DateTime subscriptionLastRefreshDate)
        {
            // CreationDate must be strictly earlier than the cutoff, so a document created exactly
            // at the cutoff is left out.
            return await databaseService.DbAsyncConnection.Table<SubscriptionDocument>().Where(e => e.SubscriptionId == subscriptionId && e.Viewed && e.CreationDate < subscriptionLastRefreshDate).ToListAsync();
        }
    }
}
