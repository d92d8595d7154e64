/*
 * Reports a push notification channel failure as a MessagingCenter message from the current
 * application, or sets a flag on App when either MessagingCenter.Instance or Application.Current
 * is null.
 */
using Architect.MobileApp;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Architect.MobileApp.Services
{
    public static class ErrorService
    {
        public static void ShowNotificationChannelError()
        {
            if (MessagingCenter.Instance == null || Application.Current == null)
            {
                App.NotificationChannelErrorOccurred = true;
                return;
            }

            MessagingCenter.Send(Application.Current, "NotificationChannelError");
        }
    }
}
