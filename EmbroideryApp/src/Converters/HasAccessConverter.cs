/*
 * Reports whether a User has access to a feature named by the converter parameter. It is true only
 * when some purchased subscription's Access contains the parameter's string form; a non-User value
 * or a null subscription list gives false.
 */
using Microsoft.Maui.Controls;
using quasaBex.App.Shared.Authorization;
using quasaBex.App.Shared.Models;
using System;
using System.Globalization;
using System.Linq;

namespace EmbroideryApp.Converters;

public class HasAccessConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is User user && user.PurchasedSubscriptions?.Any(s => s.Access.Contains(parameter?.ToString())) == true;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return new NotImplementedException();
    }
}
