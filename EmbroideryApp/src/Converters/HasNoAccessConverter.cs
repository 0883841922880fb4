/*
 * Returns true when access should be denied. That is the case when the value is not a User, when
 * the user's subscription feature enumeration is null, or when none of its entries contains the
 * parameter's string form.
 */
using Microsoft.Maui.Controls;
using quasaBex.App.Shared.Authorization;
using quasaBex.App.Shared.Models;
using System;
using System.Globalization;
using System.Linq;

namespace EmbroideryApp.Converters;

public class HasNoAccessConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return value is not User user || user.EnumerateSubscriptionFeatures()?.Any(s => s.Contains(parameter?.ToString())) != true;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return new NotImplementedException();
    }
}
