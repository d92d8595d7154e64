using Architect.MobileApp.Models;
using System.Threading.Tasks;

namespace Architect.MobileApp.Services
{
    /// <summary>
    /// Подписка на темы push-уведомлений (реализуется платформой)
    /// </summary>
    public interface IPushTopicService
    {
        /// <summary>
        /// Подписаться на тему подписки
        /// </summary>
        Task SubscribeToTopicAsync(Subscription subscription);

        /// <summary>
        /// Отписаться от темы подписки
        /// </summary>
        Task UnsubscribeFromTopicAsync(Subscription subscription);

        /// <summary>
        /// Подписаться (true) или отписаться (false) от тем всех подписок
        /// </summary>
        Task HandleSubscriptionsToTopicsAsync(bool subscribe);
    }
}
