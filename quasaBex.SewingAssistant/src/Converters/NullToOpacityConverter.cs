/*
 * Dims a bound element when its value is missing: null gives half opacity and any other value
 * gives full opacity.
 */
using Microsoft.Maui.Controls;
using System;
using System.Globalization;

namespace quasaBex.SewingAssistant.Converters
{
    public class NullToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both branches are typed double, so the non-null case boxes 1.0, not an int.
            return value == null ? 0.5 : 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
