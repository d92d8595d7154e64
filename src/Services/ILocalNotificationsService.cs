namespace Architect.MobileApp.Services
{
    /// <summary>
    /// Локальные уведомления (реализуется платформой)
    /// </summary>
    public interface ILocalNotificationsService
    {
        /// <summary>
        /// Есть ли у приложения право отправлять уведомления
        /// </summary>
        bool AreNotificationsEnabled();
    }
}
