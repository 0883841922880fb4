/*
 * Base for value converters that only convert forward: subclasses supply Convert, and ConvertBack
 * always throws NotSupportedException naming the concrete subclass.
 */
using System.Globalization;

namespace quasaBex.ProjectReader.Converters;

public abstract class BaseOneWayValueConverter : IValueConverter
{
    public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException(GetType().Name + " is a one-way converter");
}
