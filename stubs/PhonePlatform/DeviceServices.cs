// Stands in for the phone platform (Forms.Init and a platform head): the platform services the
// app's view models get from DependencyService — the push provider's topic subscriptions, the
// OS permission to notify, and the OS settings app.
using System.Collections.Generic;
using System.Threading.Tasks;
using Architect.MobileApp.Models;
using Architect.MobileApp.Services;
using Architect.MobileApp.Services.Repositories;
using Xamarin.Forms;

namespace PhonePlatform
{
    /// <summary>
    /// The push provider's side of topic subscriptions: the set of topics this device is
    /// subscribed to, by Subscription.TopicName.
    /// </summary>
    internal sealed class PushTopicService : IPushTopicService
    {
        private readonly Phone _phone;

        public PushTopicService(Phone phone)
        {
            _phone = phone;
        }

        public Task SubscribeToTopicAsync(Subscription subscription)
        {
            _phone.SubscribedTopics.Add(subscription.TopicName);
            return Task.CompletedTask;
        }

        public Task UnsubscribeFromTopicAsync(Subscription subscription)
        {
            _phone.SubscribedTopics.Remove(subscription.TopicName);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Subscribes to, or unsubscribes from, the topic of every subscription the app stores.
        /// </summary>
        public async Task HandleSubscriptionsToTopicsAsync(bool subscribe)
        {
            IList<Subscription> subscriptions = await DependencyService.Get<SubscriptionRepository>().GetItemsAsync();
            foreach (Subscription subscription in subscriptions)
            {
                if (subscribe)
                {
                    await SubscribeToTopicAsync(subscription);
                }
                else
                {
                    await UnsubscribeFromTopicAsync(subscription);
                }
            }
        }
    }

    /// <summary>
    /// The OS permission to show notifications: the phone's setting.
    /// </summary>
    internal sealed class LocalNotificationsService : ILocalNotificationsService
    {
        private readonly Phone _phone;

        public LocalNotificationsService(Phone phone)
        {
            _phone = phone;
        }

        public bool AreNotificationsEnabled()
        {
            return _phone.NotificationsAllowed;
        }
    }

    /// <summary>
    /// Opens the OS settings app: shown and counted by the phone.
    /// </summary>
    internal sealed class AppSettingsHelper : IAppSettingsHelper
    {
        private readonly Phone _phone;

        public AppSettingsHelper(Phone phone)
        {
            _phone = phone;
        }

        public Task OpenAppSettings()
        {
            _phone.ShowSettingsOpened();
            return Task.CompletedTask;
        }
    }
}
