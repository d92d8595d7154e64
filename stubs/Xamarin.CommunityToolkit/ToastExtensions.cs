// Stand-in for the Xamarin.CommunityToolkit package, which NuGet does not serve here:
// the DisplayToastAsync extension. The toast itself is handed to the platform stand-in through
// the ToastShown event.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Extensions
{
    /// <summary>
    /// Shows short messages (toasts) over a page or view.
    /// </summary>
    public static class ToastExtensions
    {
        /// <summary>
        /// Raised for every toast, with the element it was shown over as sender and the message as
        /// argument; the platform stand-in subscribes and shows the toast.
        /// </summary>
        public static event EventHandler<string> ToastShown;

        /// <summary>
        /// Shows the message as a toast; the task completes once the toast's duration has passed.
        /// </summary>
        public static Task DisplayToastAsync(this VisualElement element, string message, int durationMilliseconds = 3000)
        {
            ToastShown?.Invoke(element, message);
            return Task.Delay(durationMilliseconds);
        }
    }
}
