/*
 * Binding converter that reports whether a string equals a configured text, or whether it differs
 * from it when IsNeedEquals is false.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace Architect.MobileApp.Services.Converters
{
    public class SpecificTextToBoolConverter : IValueConverter
    {
        public string SpecificText { get; set; }
        public bool IsNeedEquals { get; set; }

        public SpecificTextToBoolConverter()
        {
            IsNeedEquals = true;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (IsNeedEquals)
            {
                // Uses ordinal, case-sensitive string equality. A null value matches only a null
                // SpecificText, and a non-string value makes the cast throw.
                return (string)value == SpecificText;
            }
            else
            {
                return (string)value != SpecificText;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Passes the value back unchanged, with no reverse mapping.
            return value;
        }
    }
}
