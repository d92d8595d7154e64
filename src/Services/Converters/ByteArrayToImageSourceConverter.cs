/*
 * Turns a bound byte array into a Xamarin.Forms image source for one-way bindings; ConvertBack
 * always returns null.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace Architect.MobileApp.Services.Converters
{
    public class ByteArrayToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ImageSource imageSource = null;
            if (value != null)
            {
                // A non-null value that is not a byte[] makes this cast throw.
                byte[] imageAsBytes = (byte[])value;
                // The factory builds a new MemoryStream over the same array each time the image
                // source asks for a stream.
                imageSource = ImageSource.FromStream(() => new MemoryStream(imageAsBytes));
            }
            return imageSource;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
