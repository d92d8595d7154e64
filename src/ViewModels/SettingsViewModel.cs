/*
 * Settings screen that keeps a single switch for subscription notifications in Preferences and
 * acts on it through push topic subscriptions. The constructor reads the stored value, defaulting
 * to true, and every set writes it back under the same key. HandleSubscriptionsCommand reads the
 * backing field, so the switch has to be updated before the command runs. Turning it on subscribes
 * when notifications are allowed; otherwise it asks the user and either opens app settings or
 * turns the switch back off.
 */
using Architect.MobileApp.Services;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Architect.MobileApp.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        bool _isNeedSubscriptionsNotification;

        public SettingsViewModel()
        {
            Title = "НАСТРОЙКИ";
            // Setting through the property writes the stored value back, so the default true is
            // persisted on first construction.
            IsNeedSubscriptionsNotification = Preferences.Get("IsNeedSubscriptionsNotification", true);
            HandleSubscriptionsCommand = new Command(async () => await ExecuteHandleSubscriptionsCommand());
        }

        public Command HandleSubscriptionsCommand { get; private set; }

        public bool IsNeedSubscriptionsNotification
        {
            get => _isNeedSubscriptionsNotification;
            set
            {
                // Written before SetProperty and on every set, even when the value is unchanged.
                Preferences.Set("IsNeedSubscriptionsNotification", value);
                SetProperty(ref _isNeedSubscriptionsNotification, value);
            }
        }

        static async Task HandleSubscriptions(bool subscribe)
        {
            // Passes the flag through to the push topic service: true subscribes to topics, false
            // unsubscribes.
            await DependencyService.Get<IPushTopicService>().HandleSubscriptionsToTopicsAsync(subscribe);
        }

        async Task ExecuteHandleSubscriptionsCommand()
        {
            // Uses the backing field, so the command acts on whatever the switch holds when it
            // runs.
            if (_isNeedSubscriptionsNotification)
            {
                // Включаем подписки

                // Если у приложения есть право отправлять уведомления, - продолжаем
                if (DependencyService.Get<ILocalNotificationsService>().AreNotificationsEnabled())
                {
                    await HandleSubscriptions(true);
                }
                else
                {
                    // Если у приложения нет права отправлять уведомления, - спрашиваем об этом,
                    // при положительном ответе переходим в системные настройки для дачи этого права,
                    // при отрицательном ответе отменяем возможность подписок
                    var isNeedEnable = await DialogService.ShowDialog(
                        "Включите уведомления",
                        "Узнавайте о новых опубликованных документах в разделах, на которые вы подписаны",
                        accept: "OK",
                        cancel: "Не сейчас");
                    if (isNeedEnable)
                    {
                        var appSettingsHelper = DependencyService.Get<IAppSettingsHelper>();
                        // With no registered helper, settings are not opened, but subscribing
                        // still follows below.
                        if (appSettingsHelper != null)
                        {
                            await appSettingsHelper.OpenAppSettings();
                        }
                        // После того как вернемся из настроек, начинаем подписываться на обновления
                        await HandleSubscriptions(true);
                    }
                    else
                    {
                        // Declining switches the setting off and persists it; no unsubscribe call
                        // is made on this path.
                        IsNeedSubscriptionsNotification = false;
                    }
                }
            }
            else
            {
                // Выключаем подписки
                await HandleSubscriptions(false);
            }
        }
    }
}
