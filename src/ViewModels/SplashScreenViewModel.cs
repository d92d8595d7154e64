/*
 * Drives the splash screen: it exposes header text, a progress value and icon layout properties
 * for the view, and runs startup work in InitApplication. InitApplication starts a timer that
 * moves Progress toward 1. It then awaits, in order, table creation, default data setup with
 * pruning of subscription documents, four API cache refreshes that each log their own errors, and
 * push topic subscription handling. It finishes by setting Progress to 1, which stops the timer.
 * ChangeOrientationCommand switches the icon size and top padding between vertical and horizontal
 * values. The constructor subscribes to the "NotificationChannelError" message so the channel
 * error dialog can appear during startup.
 */
using Architect.MobileApp.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Architect.MobileApp.Services.ApiConnectors;
using Xamarin.Essentials;
using Architect.MobileApp.Services.Repositories;
using Architect.MobileApp.Services;
using Architect.MobileApp.Services.Helpers;

namespace Architect.MobileApp.ViewModels
{
    public class SplashScreenViewModel : NotifyModel
    {
        private double progress;

        /// <summary>
        /// Expression-bodied properties, so DependencyService.Get runs on every access and nothing
        /// is stored in a field.
        /// </summary>
        BlockApiConnector _blockApiConnector => DependencyService.Get<BlockApiConnector>();
        BlocksStatisticsApiConnector _blockStatisticsApiConnector => DependencyService.Get<BlocksStatisticsApiConnector>();
        AuthorityApiConnector _authorityApiConnector => DependencyService.Get<AuthorityApiConnector>();
        DocumentTypeApiConnector _documentTypeApiConnector => DependencyService.Get<DocumentTypeApiConnector>();

        public string TopHeader 
        { 
            get => topHeader; 
            set => SetProperty(ref topHeader, value); 
        }

        public string BottomHeader 
        { 
            get => bottomHeader; 
            set => SetProperty(ref bottomHeader, value); 
        }

        public double Progress
        {
            get => progress;
            set => SetProperty(ref progress, value);
        }

        public int IconWidth
        {
            get => iconWidth;
            set => SetProperty(ref iconWidth, value);
        }

        public int IconHeight
        {
            get => iconHeight;
            set => SetProperty(ref iconHeight, value);
        }

        public Thickness PanelPadding
        {
            get => panelPadding;
            set => SetProperty(ref panelPadding, value);
        }

        public Command ChangeOrientationCommand { get; set; }

        private string topHeader = string.Empty;
        private string bottomHeader = string.Empty;
        /// <summary>
        /// These defaults equal the vertical-orientation values that
        /// ExecuteChangeOrientationCommand sets.
        /// </summary>
        private int iconWidth = 196;
        private int iconHeight = 196;
        private Thickness panelPadding = new Thickness(10, 80, 10, 0);

        public SplashScreenViewModel()
        {
            TopHeader = "ОФИЦИАЛЬНЫЙ ИНТЕРНЕТ-ПОРТАЛ ПРАВОВОЙ ИНФОРМАЦИИ";
            BottomHeader = "ОФИЦИАЛЬНОЕ ОПУБЛИКОВАНИЕ" + Environment.NewLine + "ПРАВОВЫХ АКТОВ";

            // The view must pass a bool command parameter, true meaning vertical orientation.
            ChangeOrientationCommand = new Command<bool>((bool isVerticalOrientation) => { ExecuteChangeOrientationCommand(isVerticalOrientation); });

            // Shows the push-channel error dialog when ErrorService sends
            // "NotificationChannelError" while the splash screen is shown.
            MessagingCenter.Subscribe<Application>(this, "NotificationChannelError", async (sender) =>
            {
                await DependencyService.Get<DialogService>().ShowDialog("Ошибка", "Невозможно установить соединение с каналом push уведомлений. Попробуйте перезагрузить приложение.", "OK");
            });
        }

        /// <summary>
        /// Vertical gives a 196 by 196 icon with 80 top padding; any other orientation gives 112 by
        /// 112 with 40.
        /// </summary>
        private void ExecuteChangeOrientationCommand(bool isVerticalOrientation)
        {
            IconWidth = isVerticalOrientation ? 196 : 112;
            IconHeight = isVerticalOrientation ? 196 : 112;
            PanelPadding = new Thickness(10, isVerticalOrientation ? 80 : 40, 10, 0);
        }

        /// <summary>
        /// Returning false ends the Device.StartTimer repetition. Each tick halves the remaining
        /// distance, for example 0 to 0.5 to 0.75 to 0.875, so ticks alone only approach 1. Only
        /// the final assignment in InitApplication makes the next tick return false.
        /// </summary>
        private bool OnTimerTick()
        {
            if (Progress >= 1) return false;

            Progress += (1 - Progress) / 2;
            return true;
        }

        public async Task InitApplication()
        {
            // The timer ticks independently while the awaited steps below run, giving the progress
            // bar movement during startup.
            Device.StartTimer(TimeSpan.FromSeconds(0.4), OnTimerTick);

            // InitDatabase is awaited first so the tables are created before AddData queries the
            // repositories.
            await InitDatabase();
            await AddData();
            // Each refresh step catches and logs its own exceptions, so a failed request neither
            // stops the later steps nor fails startup.
            await RefreshBlocksCache();
            await RefreshBlocksStatisticsCache();
            await RefreshAuthoritiesCache();
            await RefreshDocumentTypesCache();

            IPushTopicService pushTopicService = DependencyService.Get<IPushTopicService>();
            // Defaults to true if the key is missing, though AddData has already stored true in
            // that case.
            await pushTopicService.HandleSubscriptionsToTopicsAsync(Preferences.Get("IsNeedSubscriptionsNotification", true));

            // Once Progress is 1, the next timer tick returns false and the timer stops.
            Progress = 1;
        }

        private async Task InitDatabase()
        {
            DataBaseService dataBaseService = DependencyService.Get<DataBaseService>();
            await dataBaseService.CreateTables();
        }

        /// <summary>
        /// Ensures a main compilation and the notification preference exist, then deletes old
        /// viewed documents of each subscription.
        /// </summary>
        private async Task AddData()
        {
            CompilationRepository compilationRep = DependencyService.Get<CompilationRepository>();
            // The main compilation is created only when none is found, so repeated launches do not
            // add duplicates.
            Compilation compilation = await compilationRep.GetMainItemAsync();
            if (compilation == null)
            {
                compilation = new Compilation
                {
                    Name = "Общее (все избранные документы)",
                    IsMain = true
                };

                await compilationRep.AddItemAsync(compilation);
            }

            // The default is written only when the key is absent, so a stored false value is kept.
            if (!Preferences.ContainsKey("IsNeedSubscriptionsNotification"))
            {
                Preferences.Set("IsNeedSubscriptionsNotification", true);
            }

            SubscriptionRepository subscriptionRepository = DependencyService.Get<SubscriptionRepository>();
            IList<Subscription> subscriptions = await subscriptionRepository.GetItemsAsync();
            // Without subscriptions there are no subscription documents to prune.
            if (subscriptions.Count == 0) return;

            SubscriptionDocumentsRepository subscriptionDocumentsRepository = DependencyService.Get<SubscriptionDocumentsRepository>();
            foreach (Subscription subscription in subscriptions)
            {
                // Only the date part of LastRefreshDate is passed, with the time of day dropped.
                // Each returned document is then deleted individually by Id.
                List<SubscriptionDocument> items = await subscriptionDocumentsRepository.GetOldViewedItemsAsync(subscription.Id, subscription.LastRefreshDate.Date);
                foreach (SubscriptionDocument item in items)
                {
                    await subscriptionDocumentsRepository.DeleteItemAsync(item.Id);
                }
            }
        }

        private async Task RefreshBlocksCache()
        {
            try
            {
                await _blockApiConnector.RefeshAndGetItemsAsync();
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
            }
        }

        private async Task RefreshBlocksStatisticsCache()
        {
            try
            {
                // Both calls share one try block, so if the daily refresh throws, the weekly
                // refresh is skipped.
                await _blockStatisticsApiConnector.RefeshAndGetDailyItemsAsync();
                await _blockStatisticsApiConnector.RefeshAndGetWeeklyItemsAsync();
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
            }
        }

        private async Task RefreshAuthoritiesCache()
        {
            try
            {
                await _authorityApiConnector.RefeshAndGetItemsAsync();
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
            }
        }

        private async Task RefreshDocumentTypesCache()
        {
            try
            {
                await _documentTypeApiConnector.RefeshAndGetAllItemsAsync();
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
            }
        }
    }
}
