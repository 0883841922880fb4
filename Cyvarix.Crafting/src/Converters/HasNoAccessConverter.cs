/*
 * Returns true when the value is not a User, or when none of the user's subscription features
 * contains the parameter text.
 */
using System.Globalization;
using quasaBex.App.Shared.Models;

namespace Cyvarix.Crafting.Converters;

public class HasNoAccessConverter: IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (!(value is User user))
            return true;
        
        // If the feature enumeration is null, the negated result is null, which falls back to
        // true.
        var result = !user.EnumerateSubscriptionFeatures()?.Any(s => s.Contains(parameter?.ToString()));

        return result ?? true;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return new NotImplementedException();
    }
}
