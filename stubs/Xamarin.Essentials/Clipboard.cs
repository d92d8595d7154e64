// Stand-in for the Xamarin.Essentials package, whose netstandard build throws for device APIs:
// Clipboard, which holds the copied text for the platform stand-in to read.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The device clipboard, holding one text.
    /// </summary>
    public static class Clipboard
    {
        private static string _text;

        /// <summary>
        /// Puts the text on the clipboard.
        /// </summary>
        public static Task SetTextAsync(string text)
        {
            _text = text;
            return Task.CompletedTask;
        }

        /// <summary>
        /// The text on the clipboard, or null when nothing was copied.
        /// </summary>
        public static Task<string> GetTextAsync()
        {
            return Task.FromResult(_text);
        }
    }
}
