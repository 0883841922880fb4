/*
 * Picks the color of the line joining a learning step to the step before it in its list: purple
 * when both are completed, light gray otherwise, and transparent for the first item, which has no
 * predecessor.
 */
using quasaBex.App.Shared.Helpers;
using System.Globalization;
using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Converters;

public class LineVisibilityConverterLower : IMultiValueConverter
{
    public object Convert(object?[]? values, Type? targetType, object? parameter, CultureInfo? culture)
    {
        if (values != null && values.Length == 2)
        {
            if (values[0] is LearningDetail currentField && values[1] is ObservableRangeCollection<LearningDetail> learningDetailList)
            {
                var index = learningDetailList.IndexOf(currentField);
                // IndexOf gives -1 for an item not in the list, so that case also reaches the else
                // branch and gets Transparent.
                if (index > 0)
                {
                    if (learningDetailList[index].Completed && learningDetailList[index - 1].Completed)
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
