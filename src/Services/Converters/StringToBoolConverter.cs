/*
 * Binding converter that yields true for any non-empty string: null and "" give false, while
 * whitespace-only text gives true.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace Architect.MobileApp.Services.Converters
{

    public class StringToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
