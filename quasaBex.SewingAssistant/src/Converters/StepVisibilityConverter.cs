/*
 * Returns true only when the first bound integer is less than the second; wrong or missing values
 * give false.
 */
using System.Globalization;

namespace quasaBex.SewingAssistant.Converters;

public class StepVisibilityConverter : IMultiValueConverter
{
    public object Convert(object[]? values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values != null && values.Length == 2 &&
            values[0] is int itemIndex && values[1] is int currentIndex)
        {
            // Equal values give false: item 3 with current 3 yields false, item 2 yields true.
            return itemIndex < currentIndex;
        }

        return false;
    }

    public object[] ConvertBack(object? value, Type?[]? targetTypes, object? parameter, CultureInfo? culture)
    {
        throw new NotSupportedException();
    }
}
