/*
 * Writes debug messages and exceptions through the NLog logger named by FileTargetName, but only
 * when running on UWP; on any other platform both methods do nothing.
 */
using NLog;
using Xamarin.Forms;

namespace Architect.MobileApp.Services
{
    public static class LogService
    {
        public const bool WriteLogs = true;
        /// <summary>
        /// Passed as the logger name to LogManager.GetLogger by both methods below.
        /// </summary>
        public const string FileTargetName = "file";

        // https://github.com/NLog/NLog/wiki/Performance
        // https://github.com/NLog/NLog/wiki/Configuration-file#asynchronous-wrappers
        // https://github.com/NLog/NLog/wiki/Nlog.config-sample-from-the-quickstartpdf-in-the-Wiki
        // https://github.com/NLog/NLog/wiki/AsyncWrapper-target

        public static void LogDebug(string message)
        {
            // Compares against the Xamarin.Forms platform string, so non-UWP platforms skip
            // logging entirely.
            if (Device.RuntimePlatform == "UWP")
                LogManager.GetLogger(FileTargetName)?.Debug(message);
        }

        public static void LogError(System.Exception ex)
        {
            if (Device.RuntimePlatform == "UWP")
                LogManager.GetLogger(FileTargetName)?.Error(ex);
        }
    }
}
