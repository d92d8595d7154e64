// Stand-in for the Xamarin.Essentials package, whose netstandard build throws for device APIs:
// Share, which hands a share request to the platform stand-in through the Requested event.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Opens the system share sheet.
    /// </summary>
    public static class Share
    {
        /// <summary>
        /// Raised for every share request; the platform stand-in shows it.
        /// </summary>
        public static event EventHandler<ShareTextRequest> Requested;

        /// <summary>
        /// Asks the system to share the request's text or link.
        /// </summary>
        public static Task RequestAsync(ShareTextRequest request)
        {
            Requested?.Invoke(null, request);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// What to share: a link and the title of the share sheet.
    /// </summary>
    public class ShareTextRequest
    {
        /// <summary>
        /// The link to share.
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// The title of the share sheet.
        /// </summary>
        public string Title { get; set; }
    }
}
