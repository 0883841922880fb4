using System.Collections;
using System.Globalization;

namespace quasaBex.SewingAssistant.Converters
{
    /// <summary>Visible (true) when the value is null.</summary>
    public class NullToVisibilityConverter : BaseOneWayValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value == null;
    }

    /// <summary>Visible (true) when the value is not null.</summary>
    public class NotNullToVisibilityConverter : BaseOneWayValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value != null;
    }

    /// <summary>Visible (true) when the string is not empty.</summary>
    public class EmptyStringToVisibilityConverter : BaseOneWayValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrEmpty(value as string);
    }

    /// <summary>Visible (true) when the list has items.</summary>
    public class EmptyListToVisibilityConverter : BaseOneWayValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is IEnumerable list && list.GetEnumerator().MoveNext();
    }

    /// <summary>Visible (true) when any of the bound values is null.</summary>
    public class AnyNullToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) => values == null || values.Any(v => v == null);

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException(GetType().Name + " is a one-way converter");
    }
}
