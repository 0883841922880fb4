/*
 * Picks the color of the line joining a learning step to the step after it in its list: purple
 * when both are completed, light gray otherwise, and transparent for the last item, which has no
 * successor.
 */
using quasaBex.App.Shared.Helpers;
using System.Globalization;
using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Converters;

public class LineVisibilityConverterUpper : IMultiValueConverter
{
    public object Convert(object?[]? values, Type? targetType, object? parameter, CultureInfo? culture)
    {
        if (values != null && values.Length == 2)
        {
            if (values[0] is LearningDetail currentField && values[1] is ObservableRangeCollection<LearningDetail> learningDetailList)
            {
                var index = learningDetailList.IndexOf(currentField);
                // Stops index -1 from reaching the Count test and the element lookups below, where
                // it would be read as a real position.
                if (index < 0)
                {
                    return Colors.LightGray;
                }

                // True when a next item exists: index 2 in a list of 4 passes (4 > 3), while index
                // 3 is last and gets Transparent.
                if (learningDetailList.Count > index + 1)
                {
                    if (learningDetailList[index].Completed && learningDetailList[index + 1].Completed)
                    {
                        return Color.FromArgb("#A15F9D");
                    }
                }
                else
                {
                    return Colors.Transparent;
                }
            }
        }

        return Colors.LightGray;
    }

    public object[] ConvertBack(object? value, Type?[]? targetTypes, object? parameter, CultureInfo? culture)
    {
        throw new NotSupportedException();
    }
}
