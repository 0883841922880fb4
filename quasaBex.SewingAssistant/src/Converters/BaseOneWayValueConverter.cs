/*
 * Abstract base for value converters that work in one direction: subclasses implement Convert, and
 * ConvertBack always throws NotSupportedException.
 */
using System.Globalization;

namespace quasaBex.SewingAssistant.Converters;

/// <summary>
/// Base class for one way value converters
/// </summary>
public abstract class BaseOneWayValueConverter : IValueConverter
{
    public abstract object Convert(object value, Type targetType,
    object parameter, CultureInfo culture);

    public object ConvertBack(object value, Type targetType,
        object parameter, CultureInfo culture)
    {
        // GetType reports the concrete subclass name, not this base class.
        throw new NotSupportedException(GetType().Name + " is a one-way converter");
    }
}
