/*
 * Negates a bound boolean one way, so true becomes false; a non-bool value makes the cast throw.
 */
using System;
using System.Globalization;

namespace quasaBex.SewingAssistant.Converters
{
    public class InvertedBoolConverter : BaseOneWayValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !((bool)value);
        }
    }
}
