// Stand-in for the Xamarin.Essentials package, whose netstandard build throws for device APIs:
// DeviceDisplay, the phone's screen, whose orientation the platform stand-in sets.

namespace Xamarin.Essentials
{
    /// <summary>
    /// The device's screen.
    /// </summary>
    public static class DeviceDisplay
    {
        /// <summary>
        /// The main screen; portrait unless the platform stand-in sets another value.
        /// </summary>
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(DisplayOrientation.Portrait);
    }

    /// <summary>
    /// The state of a screen.
    /// </summary>
    public readonly struct DisplayInfo
    {
        /// <summary>
        /// Describes a screen held in the given orientation.
        /// </summary>
        public DisplayInfo(DisplayOrientation orientation)
        {
            Orientation = orientation;
        }

        /// <summary>
        /// How the screen is held.
        /// </summary>
        public DisplayOrientation Orientation { get; }
    }

    /// <summary>
    /// How a screen is held.
    /// </summary>
    public enum DisplayOrientation
    {
        /// <summary>
        /// Not known.
        /// </summary>
        Unknown,

        /// <summary>
        /// Taller than wide.
        /// </summary>
        Portrait,

        /// <summary>
        /// Wider than tall.
        /// </summary>
        Landscape
    }
}
