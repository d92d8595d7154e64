/*
 * Backs a home screen with three lists of document blocks (daily, weekly and monthly statistics)
 * and a list of the user's subscriptions. Each list has its own IsRefreshing flag. InitCommand and
 * DirectRefrehCommand only raise these flags, and each matching Refresh command does the load and
 * lowers its flag in a finally block. Block loads fetch the block tree, then the statistics for
 * one period, and build ExtensionBlock trees through CreateBLock. Subscription changes move over
 * MessagingCenter: an incoming "RefreshSubscriptionsCount" raises the subscriptions flag, and a
 * successful removal sends "DeleteSubscription" to other listeners.
 */
using Architect.MobileApp.Models;
using Architect.MobileApp.Services;
using Architect.MobileApp.Services.ApiConnectors;
using Architect.MobileApp.Services.Repositories;
using Architect.MobileApp.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace Architect.MobileApp.ViewModels
{
    public class HomeViewModel : BaseViewModel
    {
        /// <summary>
        /// These three properties call DependencyService.Get on every access, so each use resolves
        /// the service again instead of caching a reference.
        /// </summary>
        private BlockApiConnector _blockApiConnector => DependencyService.Get<BlockApiConnector>();
        private BlocksStatisticsApiConnector _blockStatisticsApiConnector => DependencyService.Get<BlocksStatisticsApiConnector>();
        private SubscriptionRepository _subscriptionRepository => DependencyService.Get<SubscriptionRepository>();

        /// <summary>
        /// The collections are created once in the constructor and refilled in place with
        /// ReplaceRange or Clear/AddRange, so views bound to them keep the same instance.
        /// </summary>
        public ObservableRangeCollection<ExtensionBlock> DailyBlocks { get; set; }
        public ObservableRangeCollection<ExtensionBlock> WeeklyBlocks { get; set; }
        public ObservableRangeCollection<ExtensionBlock> MonthlyBlocks { get; set; }
        public ObservableRangeCollection<Subscription> Subscriptions { get; set; }

        public Command InitCommand { get; set; }
        public Command DirectRefrehCommand { get; set; }
        public Command ChangeOrientationCommand { get; set; }
        public Command RefreshDailyBlocksCommand { get; set; }
        public Command RefreshWeeklyBlocksCommand { get; set; }
        public Command RefreshMonthlyBlocksCommand { get; set; }
        public Command RefreshSubscriptionsCommand { get; set; }
        public Command RemoveSubscriptionCommand { get; set; }

        /// <summary>
        /// Holds the badge text built by RefreshSubscriptionsDocumentsCount: empty when there is
        /// nothing fresh, otherwise a number capped at "99+".
        /// </summary>
        private string freshSubscriptionsCount = string.Empty;
        public string FreshSubscriptionsCount { get => freshSubscriptionsCount; set => SetProperty(ref freshSubscriptionsCount, value); }

        /// <summary>
        /// Each IsRefreshing flag is set to true to mark its list for loading, and only the
        /// matching Execute…Command resets it to false, even after a failure.
        /// </summary>
        private bool isRefreshingDailyBlocks = false;
        public bool IsRefreshingDailyBlocks { get => isRefreshingDailyBlocks; set => SetProperty(ref isRefreshingDailyBlocks, value); }
        private bool isRefreshingWeeklyBlocks = false;
        public bool IsRefreshingWeeklyBlocks { get => isRefreshingWeeklyBlocks; set => SetProperty(ref isRefreshingWeeklyBlocks, value); }
        private bool isRefreshingMonthlyBlocks = false;
        public bool IsRefreshingMonthlyBlocks { get => isRefreshingMonthlyBlocks; set => SetProperty(ref isRefreshingMonthlyBlocks, value); }
        private bool isRefreshingSubscribtions = false;
        public bool IsRefreshingSubscribtions { get => isRefreshingSubscribtions; set => SetProperty(ref isRefreshingSubscribtions, value); }
        private bool isSubscriptionActive = false;
        public bool IsSubscriptionActive { get => isSubscriptionActive; set => SetProperty(ref isSubscriptionActive, value); }

        public HomeViewModel()
        {
            DailyBlocks = new ObservableRangeCollection<ExtensionBlock>();
            WeeklyBlocks = new ObservableRangeCollection<ExtensionBlock>();
            MonthlyBlocks = new ObservableRangeCollection<ExtensionBlock>();
            Subscriptions = new ObservableRangeCollection<Subscription>();

            InitCommand = new Command(() => ExecuteInitCommand());
            DirectRefrehCommand = new Command(() => ExecuteDirectRefrehCommand());
            ChangeOrientationCommand = new Command<bool>((isVerticalOrientation) => ExecuteChangeOrientationCommand(isVerticalOrientation));
            RefreshDailyBlocksCommand = new Command(async () => await ExecuteRefreshDailyBlocksCommand());
            RefreshWeeklyBlocksCommand = new Command(async () => await ExecuteRefreshWeeklyBlocksCommand());
            RefreshMonthlyBlocksCommand = new Command(async () => await ExecuteRefreshMonthlyBlocksCommand());
            RefreshSubscriptionsCommand = new Command(async () => await ExecuteRefreshSubscriptionsCommand());
            RemoveSubscriptionCommand = new Command<Subscription>(async (subscription) => await RemoveSubscription(subscription));

            // Another part of the app sends this message after a subscription is added or deleted.
            // Here it only marks the subscriptions list for refreshing and does not reload it
            // directly.
            MessagingCenter.Subscribe<Application>(this, "RefreshSubscriptionsCount", (sender) => { IsRefreshingSubscribtions = true; });
        }

        /// <summary>
        /// Flags only the lists that are still empty, so returning to the screen does not reload
        /// data it already holds.
        /// </summary>
        private void ExecuteInitCommand()
        {
            if (!DailyBlocks.Any())
            {
                IsRefreshingDailyBlocks = true;
            }
            if (!WeeklyBlocks.Any())
            {
                IsRefreshingWeeklyBlocks = true;
            }
            if (!MonthlyBlocks.Any())
            {
                IsRefreshingMonthlyBlocks = true;
            }
            if (!Subscriptions.Any())
            {
                IsRefreshingSubscribtions = true;
            }
        }

        /// <summary>
        /// Flags all four lists, whether or not they already hold data.
        /// </summary>
        private void ExecuteDirectRefrehCommand()
        {
            IsRefreshingDailyBlocks = true;
            IsRefreshingWeeklyBlocks = true;
            IsRefreshingMonthlyBlocks = true;
            IsRefreshingSubscribtions = true;
        }

        /// <summary>
        /// In vertical orientation the title's two halves are joined by a line break, otherwise by
        /// a single space.
        /// </summary>
        private void ExecuteChangeOrientationCommand(bool isVerticalOrientation)
        {
            Title = "ОФИЦИАЛЬНОЕ ОПУБЛИКОВАНИЕ" + (isVerticalOrientation ? Environment.NewLine : " ") + "ПРАВОВЫХ АКТОВ";
        }

        /// <summary>
        /// The weekly and monthly versions below follow the same steps and differ only in which
        /// statistics call they make and which collection they fill. Any exception is logged, and
        /// the collection then keeps its previous contents.
        /// </summary>
        private async Task ExecuteRefreshDailyBlocksCommand()
        {
            try
            {
                var items = await _blockApiConnector.GetItemsAsync();

                // If the first fetch returns an empty list, a second call is made that refreshes
                // the blocks before returning them. The fallback result is used as is, even if it
                // is also empty.
                if (!items.Any())
                {
                    items = await _blockApiConnector.RefeshAndGetItemsAsync();
                }

                // Statistics are refreshed on every run, unlike the block list, which is refreshed
                // only when the first fetch came back empty.
                var blocksStatistics = await _blockStatisticsApiConnector.RefeshAndGetDailyItemsAsync();
                var loadedItems = new List<ExtensionBlock>();

                foreach (var item in items)
                {
                    var block = CreateBLock(item, blocksStatistics);
                    loadedItems.Add(block);
                }

                // All the new blocks are swapped in with one ReplaceRange call, after the whole
                // list has been built.
                DailyBlocks.ReplaceRange(loadedItems);
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
            }
            finally
            {
                IsRefreshingDailyBlocks = false;
            }
        }

        private async Task ExecuteRefreshWeeklyBlocksCommand()
        {
            try
            {
                var items = await _blockApiConnector.GetItemsAsync();

                if (!items.Any())
                {
                    items = await _blockApiConnector.RefeshAndGetItemsAsync();
                }

                var blocksStatistics = await _blockStatisticsApiConnector.RefeshAndGetWeeklyItemsAsync();
                var loadedItems = new List<ExtensionBlock>();

                foreach (var item in items)
                {
                    var block = CreateBLock(item, blocksStatistics);
                    loadedItems.Add(block);
                }

                WeeklyBlocks.ReplaceRange(loadedItems);
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
            }
            finally
            {
                IsRefreshingWeeklyBlocks = false;
            }
        }

        private async Task ExecuteRefreshMonthlyBlocksCommand()
        {
            try
            {
                var items = await _blockApiConnector.GetItemsAsync();

                if (!items.Any())
                {
                    items = await _blockApiConnector.RefeshAndGetItemsAsync();
                }

                var blocksStatistics = await _blockStatisticsApiConnector.RefeshAndGetMonthlyItemsAsync();
                var loadedItems = new List<ExtensionBlock>();

                foreach (var item in items)
                {
                    var block = CreateBLock(item, blocksStatistics);
                    loadedItems.Add(block);
                }

                MonthlyBlocks.ReplaceRange(loadedItems);
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
            }
            finally
            {
                IsRefreshingMonthlyBlocks = false;
            }
        }

        /// <summary>
        /// Builds an ExtensionBlock for one block by looking up its document count in the
        /// statistics by Code, and calls itself for each child. Block.Items must not be null,
        /// because Any() is called on it.
        /// </summary>
        private ExtensionBlock CreateBLock(Block block, IList<BlocksStatistics> blockStatistics)
        {
            // SingleOrDefault throws if two statistics share the same Block code. That exception
            // reaches the calling refresh's catch, which logs it and leaves that list unchanged.
            var blockStat = blockStatistics.SingleOrDefault(blkStat => blkStat.Block == block.Code);
            int docsCount = blockStat == null ? 0 : blockStat.DocumentsCount;

            var extensionBlock = new ExtensionBlock()
            {
                Block = block,
                DocumentsCount = docsCount
            };

            // For a block with children, the count from its own statistic is replaced by the sum
            // of its children's counts.
            if (block.Items.Any())
            {
                extensionBlock.Items = block.Items.Select(itm => CreateBLock(itm, blockStatistics)).ToList();
                // For example, two children with counts 3 and 5 give a parent count of 8, even if
                // the parent's own statistic says 20. A child with no statistic adds 0.
                extensionBlock.DocumentsCount = extensionBlock.Items.Sum(blk => blk.DocumentsCount);
            }

            return extensionBlock;
        }

        #region Subscription
        /// <summary>
        /// Any exception from the load is logged, and the flag is still cleared so the refresh
        /// indicator stops.
        /// </summary>
        private async Task ExecuteRefreshSubscriptionsCommand()
        {
            try
            {
                await LoadSubscriptions();
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
            }
            finally
            {
                IsRefreshingSubscribtions = false;
            }
        }

        /// <summary>
        /// Clears the list and re-adds every stored subscription, then recomputes the badge from
        /// the new contents.
        /// </summary>
        private async Task LoadSubscriptions()
        {
            var items = await _subscriptionRepository.GetItemsAsync();

            Subscriptions.Clear();
            Subscriptions.AddRange(items, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
            RefreshSubscriptionsDocumentsCount();
        }

        private async Task RemoveSubscription(Subscription subscription)
        {
            // A removal requested while another is still running is dropped without any message.
            // In this class, only this method sets IsBusy.
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // The list entry is removed and others are notified only after deletion succeeds;
                // a failure is logged and the list is unchanged.
                await SubscriptionService.DeleteSubscription(subscription, _subscriptionRepository);
                Subscriptions.Remove(subscription);
                // MainViewModel listens for this message: it sends "RefreshSubscriptionsCount"
                // back, which raises this class's refresh flag, and it may unsubscribe the push
                // topic.
                MessagingCenter.Send(Application.Current, "DeleteSubscription", subscription);
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// FreshDocumentsCount is summed over the subscriptions in memory, not re-read from the
        /// repository.
        /// </summary>
        private void RefreshSubscriptionsDocumentsCount()
        {
            var docsCount = Subscriptions.Sum(sb => sb.FreshDocumentsCount);

            if (docsCount > 0)
            {
                // For example, totals of 0 or below show nothing, 42 shows "42", and 150 shows
                // "99+". Invariant culture keeps the digits the same in every locale.
                FreshSubscriptionsCount = docsCount <= 99 ? docsCount.ToString(CultureInfo.InvariantCulture) : "99+";
            }
            else
            {
                FreshSubscriptionsCount = string.Empty;
            }
        }
        #endregion
    }
}
