// Stand-in for the Xamarin.Essentials package, whose netstandard build throws for device APIs:
// Connectivity, the phone's network state, which the platform stand-in sets.

namespace Xamarin.Essentials
{
    /// <summary>
    /// The device's network state.
    /// </summary>
    public static class Connectivity
    {
        /// <summary>
        /// The current network access; Internet unless the platform stand-in sets another value.
        /// </summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    /// <summary>
    /// How far the device can reach over the network.
    /// </summary>
    public enum NetworkAccess
    {
        /// <summary>
        /// No network at all.
        /// </summary>
        None,

        /// <summary>
        /// Full internet access.
        /// </summary>
        Internet
    }
}
