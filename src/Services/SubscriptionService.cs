/*
 * Keeps each subscription's list of seen documents, and its count of fresh ones, in the local
 * database. UpdateSubscription asks the document API how many documents in the subscription's
 * block and category were published since its last refresh, pages through them, and hands the
 * collected numbers to the private AddFreshDocumentsAsync. That core stores only numbers not yet
 * recorded, raises FreshDocumentsCount, advances LastRefreshDate and broadcasts
 * "RefreshSubscriptionsCount" through MessagingCenter. The public AddFreshDocumentsAsync overloads
 * wrap the core with error logging, ResetFreshDocumentsAsync zeroes the count, and
 * DeleteSubscription removes a subscription together with its documents.
 */
using Architect.MobileApp.Models;
using Architect.MobileApp.Services.ApiConnectors;
using Architect.MobileApp.Services.Repositories;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace Architect.MobileApp.Services
{
    public static class SubscriptionService
    {
        /// <summary>
        /// Looks up the subscription by block and category codes, then records any numbers not yet
        /// stored for it. Every exception is logged, and callers get no sign of failure.
        /// </summary>
        public static async Task AddFreshDocumentsAsync(string blockCode, string categoryCode, DateTime freshestDocumentDate, ICollection<string> eoNumbers)
        {
            try
            {
                // Only an empty, non-null collection returns here, before any database access.
                if (eoNumbers?.Count == 0)
                {
                    return;
                }

                // This overload creates its own repository, while the Subscription overload takes
                // one from DependencyService.
                SubscriptionRepository subscriptionRepository = new SubscriptionRepository();
                Subscription subscription = await subscriptionRepository.GetItemAsync(blockCode, categoryCode);

                await AddFreshDocumentsAsync(subscription, freshestDocumentDate, eoNumbers, subscriptionRepository);
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
            }
        }

        public static async Task AddFreshDocumentsAsync(Subscription subscription, DateTime freshestDocumentDate, ICollection<string> eoNumbers)
        {
            try
            {
                // When UpdateSubscription finds no documents, it reaches this point with an empty
                // set, so nothing is written and LastRefreshDate stays where it was.
                if (eoNumbers?.Count == 0)
                {
                    return;
                }

                SubscriptionRepository subscriptionRepository = DependencyService.Get<SubscriptionRepository>();
                await AddFreshDocumentsAsync(subscription, freshestDocumentDate, eoNumbers, subscriptionRepository);
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
            }
        }
        /// <summary>
        /// Deletes the subscription's documents one by one before the subscription row itself.
        /// There is no catch here, so an exception reaches the caller, and a failure partway
        /// through leaves the subscription with only some of its documents.
        /// </summary>
        public static async Task DeleteSubscription(Subscription subscription, SubscriptionRepository subscriptionRepository)
        {
            SubscriptionDocumentsRepository subscriptionDocumentsRepository = DependencyService.Get<SubscriptionDocumentsRepository>();
            List<SubscriptionDocument> subDocs = await subscriptionDocumentsRepository.GetItemsAsync(subscription.Id);
            foreach (SubscriptionDocument subDoc in subDocs)
            {
                await subscriptionDocumentsRepository.DeleteItemAsync(subDoc.Id);
            }
            await subscriptionRepository.DeleteItemAsync(subscription.Id);
        }
        public static async Task<bool> ResetFreshDocumentsAsync(string blockCode, string categoryCode)
        {
            try
            {
                SubscriptionRepository subscriptionRepository = DependencyService.Get<SubscriptionRepository>();
                Subscription subscription = await subscriptionRepository.GetItemAsync(blockCode, categoryCode);

                // A missing subscription reports false, and so does any exception, which is
                // swallowed without logging.
                if (subscription == null)
                {
                    return false;
                }
                subscription.FreshDocumentsCount = 0;
                await subscriptionRepository.UpdateItemAsync(subscription);

                // Sent only after the update has succeeded, so a failed reset broadcasts nothing.
                MessagingCenter.Send<Application>(Application.Current, "RefreshSubscriptionsCount");

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static async Task UpdateSubscription(Subscription subscription)
        {
            // This one timestamp serves as the search window's upper bound, the CreationDate of
            // new rows and the next LastRefreshDate, so a run that stores documents makes the next
            // window start where this one ended.
            DateTime freshestDocumentDate = DateTime.UtcNow.AddHours(3);
            // The window starts at LastRefreshDate, so only documents published since the last
            // stored refresh are counted.
            SearchObject searchObj = new SearchObject()
            {
                Block = subscription.BlockCode,
                Category = subscription.CategoryCode,
                PublishDateFrom = subscription.LastRefreshDate,
                PublishDateTo = freshestDocumentDate,
                Index = 1,
                PageSize = 10
            };

            DocumentApiConnector documentApiConnector = DependencyService.Get<DocumentApiConnector>();
            int documentsForNotificationsCount = 0;
            try
            {
                // If the count request fails nothing is stored and the refresh date stays, so the
                // next run asks for the same window again.
                documentsForNotificationsCount = await documentApiConnector.GetDocumentsCountAsync(searchObj);
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                return;
            }

            // Paging switches to 30 per page after the count. downloadedDocumentsCount counts
            // every returned document, while eoNumbers keeps each number once, so a number
            // repeated across pages raises the counter but not the set.
            searchObj.PageSize = 30;
            int downloadedDocumentsCount = 0;
            int page = 1;
            HashSet<string> eoNumbers = new HashSet<string>();
            // Stops once as many documents as counted have arrived, or on the first empty page. A
            // failed page stores nothing and keeps the refresh date, like a failed count. For
            // example, a count of 65 needs pages 1 to 3 (30 + 30 + 5).
            while (downloadedDocumentsCount < documentsForNotificationsCount)
            {
                searchObj.Index = page;

                IEnumerable<Document> documents;
                try
                {
                    documents = await documentApiConnector.GetDocumentsAsync(searchObj);
                }
                catch (Exception ex)
                {
                    LogService.LogError(ex);
                    return;
                }

                // An empty page ends the loop even when fewer documents than counted have arrived,
                // so a result that shrinks between requests cannot keep the loop going.
                if (documents.Any())
                {
                    eoNumbers.UnionWith(documents.Select(d => d.EoNumber));
                    
                    downloadedDocumentsCount += documents.Count();
                    page++;
                }
                else
                {
                    break;
                }
            }
            // Errors raised while storing are logged inside this overload and are not returned to
            // the caller.
            await AddFreshDocumentsAsync(subscription, freshestDocumentDate, eoNumbers);        
        }

        /// <summary>
        /// Core of both public overloads; a null subscription makes it return without any change.
        /// </summary>
        private static async Task AddFreshDocumentsAsync(Subscription subscription, DateTime freshestDocumentDate, ICollection<string> eoNumbers, SubscriptionRepository subscriptionRepository)
        {
            if (subscription == null)
            {
                return;
            }

            SubscriptionDocumentsRepository sdRepository = new SubscriptionDocumentsRepository();
            // Existing rows are loaded once, and numbers are compared only against this list, so
            // each value in eoNumbers must be distinct to avoid a second insert; the HashSet from
            // UpdateSubscription ensures this. For example, with A and B stored and B, C, D
            // incoming, C and D are added and FreshDocumentsCount rises by 2.
            List<SubscriptionDocument> documents = await sdRepository.GetItemsAsync(subscription.Id);
            foreach (string eoNumber in eoNumbers)
            {
                SubscriptionDocument currentDocument = documents.FirstOrDefault(n => n.EoNumber == eoNumber);
                if (currentDocument == null)
                {
                    currentDocument = new SubscriptionDocument()
                    {
                        CreationDate = freshestDocumentDate,
                        EoNumber = eoNumber,
                        SubscriptionId = subscription.Id
                    };
                    await sdRepository.AddItemAsync(currentDocument);
                    subscription.FreshDocumentsCount++;
                }
            }

            // LastRefreshDate advances even when every number was already stored, and this update
            // also saves the incremented FreshDocumentsCount.
            subscription.LastRefreshDate = freshestDocumentDate;
            await subscriptionRepository.UpdateItemAsync(subscription);

            if (MessagingCenter.Instance != null)
            {
                MessagingCenter.Send<Application>(Application.Current, "RefreshSubscriptionsCount");
            }
        }
    }
}
