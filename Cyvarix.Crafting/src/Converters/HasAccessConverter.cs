/*
 * Tells whether any of a User's purchased subscriptions lists the converter parameter's text among
 * its access entries.
 */
using System.Globalization;
using quasaBex.App.Shared.Models;

namespace Cyvarix.Crafting.Converters;

public class HasAccessConverter: IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A non-User value yields null, not false. A user whose subscription list is null yields
        // false.
        if (!(value is User user))
            return null;
        
        var result = user.PurchasedSubscriptions?.Any(s => s.Access.Contains(parameter?.ToString()));
        
        return result ?? false;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return new NotImplementedException();
    }
}
