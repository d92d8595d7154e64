/*
 * Keeps the count of fresh subscription documents for the main screen and connects subscription
 * changes to push topics. The constructor registers MessagingCenter handlers and then starts a
 * first count load. It also runs one update check on a new thread and starts a five-minute timer.
 * Added or deleted subscriptions trigger a count reload through "RefreshSubscriptionsCount", and
 * the push topic is changed only while the "IsNeedSubscriptionsNotification" preference is true.
 * When that preference is false, the app instead updates subscriptions itself through
 * SubscriptionService, both at startup and on every timer tick.
 */
using Architect.MobileApp.Services;
using Architect.MobileApp.Services.Repositories;
using Architect.MobileApp.ViewModels;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace Architect.MobileApp.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        private SubscriptionRepository _subscriptionRepository => DependencyService.Get<SubscriptionRepository>();

        public Command LoadSubscriptionsCommand { get; set; }
        public Command UpdateSubscriptionsCommand { get; set; }

        private string freshSubscriptionsCount = string.Empty;
        public string FreshSubscriptionsCount { get => freshSubscriptionsCount; set => SetProperty(ref freshSubscriptionsCount, value); }
        
        public MainViewModel()
        {
            LoadSubscriptionsCommand = new Command(async () => await ExecuteLoadSubscriptionsCommand());
            UpdateSubscriptionsCommand = new Command(async () => await ExecuteUpdateSubscriptionsCommand());

            MessagingCenter.Subscribe<Application>(this, "NotificationChannelError", async (sender) =>
            {
                await DialogService.ShowDialog(
                       "Ошибка",
                       "Невозможно установить соединение с каналом push уведомлений. Попробуйте перезагрузить приложение.",
                       "OK");
            });

            // The count is reloaded first, and the push topic is subscribed afterwards, only if
            // notifications are enabled. The preference defaults to true when it has never been
            // set.
            MessagingCenter.Subscribe<Application, Architect.MobileApp.Models.Subscription>(this, "AddSubscription", async (sender, subscription) =>
            {
                MessagingCenter.Send(Application.Current, "RefreshSubscriptionsCount");
                
                if (Preferences.Get("IsNeedSubscriptionsNotification", true))
                {
                    await DependencyService.Get<IPushTopicService>().SubscribeToTopicAsync(subscription);
                }
            });

            // Because HomeViewModel also listens for this message, one send here both reloads this
            // badge and marks the home subscriptions list for refreshing.
            MessagingCenter.Subscribe<Application>(this, "RefreshSubscriptionsCount", (sender) => LoadSubscriptionsCommand.Execute(null));

            MessagingCenter.Subscribe<Application, Architect.MobileApp.Models.Subscription>(this, "DeleteSubscription", async (sender, subscription) =>
            {
                MessagingCenter.Send(Application.Current, "RefreshSubscriptionsCount");

                if (Preferences.Get("IsNeedSubscriptionsNotification", true))
                {
                    await DependencyService.Get<IPushTopicService>().UnsubscribeFromTopicAsync(subscription);
                }
            });

            LoadSubscriptionsCommand.Execute(null);

            new Thread(OnPageShow).Start();
            // OnTimerTick returns true, so the timer repeats every five minutes for as long as the
            // app runs.
            Device.StartTimer(TimeSpan.FromMinutes(5), OnTimerTick);
        }

        /// <summary>
        /// Updates subscriptions one by one, waiting for each before starting the next. An
        /// exception stops the loop for the remaining items.
        /// </summary>
        private async Task ExecuteUpdateSubscriptionsCommand()
        {
            var subscriptions = await _subscriptionRepository.GetItemsAsync();

            foreach (var subscription in subscriptions)
            {
                await SubscriptionService.UpdateSubscription(subscription);
            }            
        }

        /// <summary>
        /// Runs once, on the thread started in the constructor, and uses the same preference check
        /// as the timer.
        /// </summary>
        private void OnPageShow()
        {
            if (Preferences.Get("IsNeedSubscriptionsNotification", true) == false)
            {
                UpdateSubscriptionsCommand.Execute(null);
            }
        }

        private bool OnTimerTick()
        {
            if (Preferences.Get("IsNeedSubscriptionsNotification", true) == false)
            {
                UpdateSubscriptionsCommand.Execute(null);
            }
            return true;
        }

        private async Task ExecuteLoadSubscriptionsCommand()
        {
            // A reload requested while a load is still running is skipped, so a message that
            // arrives during a load does not start a second one.
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            
            try
            {
                var items = await _subscriptionRepository.GetItemsAsync();
                // Uses the same badge rule as HomeViewModel, applied to a fresh read from the
                // repository.
                var docsCount = items.Sum(sb => sb.FreshDocumentsCount);

                if (docsCount > 0)
                {
                    FreshSubscriptionsCount = docsCount <= 99 ? docsCount.ToString(CultureInfo.InvariantCulture) : "99+";
                }
                else
                {
                    FreshSubscriptionsCount = string.Empty;
                }                
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
