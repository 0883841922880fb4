/*
 * Maps an int to true only when it is zero, for one-way use in bindings.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace quasaBex.SewingAssistant.Converters;

public class ZeroToBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only a boxed int is tested: 0 gives true and 5 gives false. Null or a string such as "0"
        // gives false.
        if (value is int intValue)
        {
            return intValue == 0;
        }
        // Non-int input returns false here, just as it does in the nonzero converter. The two
        // converters therefore give the same result for such input.
        return false;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
