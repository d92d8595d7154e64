using System.Threading.Tasks;

namespace Architect.MobileApp.Services
{
    /// <summary>
    /// Системные настройки приложения (реализуется платформой)
    /// </summary>
    public interface IAppSettingsHelper
    {
        /// <summary>
        /// Открыть системные настройки приложения
        /// </summary>
        Task OpenAppSettings();
    }
}
