/*
 * Maps an int to true when it is not zero, for one-way use in bindings.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace quasaBex.SewingAssistant.Converters
{
    public class NonZeroToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed int passes this check. A long, a string or null falls through to false.
            if (value is int intValue)
            {
                return intValue != 0;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throws, so this converter can only serve bindings that never push values back.
            throw new NotImplementedException();
        }
    }
}
