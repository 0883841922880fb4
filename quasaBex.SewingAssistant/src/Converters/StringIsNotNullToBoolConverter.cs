/*
 * Two one-way converters turn a bound value into a flag: one is true only for a non-empty string,
 * the other for any non-null object.
 */
using System;
using System.Globalization;

namespace quasaBex.SewingAssistant.Converters
{
    public class StringIsNotNullToBoolConverter : BaseOneWayValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and "" both give false; a value that is not a string makes the cast throw.
            return !string.IsNullOrEmpty((string)value);
        }
    }

    public class ObjectIsNotNullToBoolConverter : BaseOneWayValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Empty strings count as present here, unlike the string converter above.
            return value != null;
        }
    }
}
