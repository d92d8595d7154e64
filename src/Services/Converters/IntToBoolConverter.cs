using System;
using System.Globalization;

using Xamarin.Forms;

namespace Architect.MobileApp.Services.Converters
{
    /// <summary>
    /// True for a count above 0. A non-int value throws on the cast.
    /// </summary>
    public class IntToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)value > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
