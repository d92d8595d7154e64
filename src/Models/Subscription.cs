/*
 * SQLite table models for topic subscriptions and for the documents linked to them through
 * SubscriptionId. Subscription.Name is unique, and TopicName joins BlockCode and CategoryCode
 * without being stored.
 */
using SQLite;
using System;

namespace Architect.MobileApp.Models
{
	[Table("Subscriptions")]
	public class Subscription : DbEntity
	{
        /// <summary>
        /// Each new instance starts at the current UTC time plus three hours; assigning
        /// LastRefreshDate replaces that value.
        /// </summary>
        private DateTime _lastRefreshDate = DateTime.UtcNow.AddHours(3);

        public string BlockCode { get; set; }

        public string CategoryCode { get; set; }

        public int FreshDocumentsCount { get; set; }

        [Unique]
        public string Name { get; set; }

        /// <summary>
        /// Block "A" and category "B" give "A_B"; a null code contributes nothing, so a null
        /// category gives "A_".
        /// </summary>
        [Ignore]
        public string TopicName => BlockCode + "_" + CategoryCode;

        /// <summary>
        /// Дата последнего обновления
        /// </summary>
        public DateTime LastRefreshDate 
        { 
            get => _lastRefreshDate; 
            set => _lastRefreshDate = value; 
        }
	}

    [Table("SubscriptionDocuments")]
    public class SubscriptionDocument : DbEntity
    {
        /// <summary>
        /// Дата, когда документ был добавлен в подписку
        /// </summary>
        public DateTime CreationDate { get; set; }

        public string EoNumber { get; set; }

        public int SubscriptionId { get; set; }

        /// <summary>
        /// Признак прочитанности
        /// </summary>
        public bool Viewed { get; set; }
    }
}
