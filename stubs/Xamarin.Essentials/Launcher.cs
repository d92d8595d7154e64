// Stand-in for the Xamarin.Essentials package, whose netstandard build throws for device APIs:
// Launcher, which hands an address to open to the platform stand-in through the Opened event.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Opens addresses in the app the system picks for them.
    /// </summary>
    public static class Launcher
    {
        /// <summary>
        /// Raised for every address opened; the platform stand-in shows it.
        /// </summary>
        public static event EventHandler<Uri> Opened;

        /// <summary>
        /// Asks the system to open the address.
        /// </summary>
        public static Task OpenAsync(Uri uri)
        {
            Opened?.Invoke(null, uri);
            return Task.CompletedTask;
        }
    }
}
