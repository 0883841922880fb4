/*
 * Returns the text completed when the bound learning step is found in the list and marked
 * completed, and an empty string otherwise, including for wrong input or a missing item.
 */
using quasaBex.App.Shared.Helpers;
using System.Globalization;
using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Converters;

public class StepBackgroundColorConverter : IMultiValueConverter
{
    public object Convert(object?[]? values, Type? targetType, object? parameter, CultureInfo? culture)
    {
        if (values != null && values.Length == 2)
        {
            if (values[0] is LearningDetail currentField && values[1] is ObservableRangeCollection<LearningDetail> learningDetailList)
            {
                var index = learningDetailList.IndexOf(currentField);
                // The index check keeps a missing item from being looked up at -1.
                if (index >= 0 && learningDetailList[index].Completed)
                {
                    return "completed";
                }
            }
        }

        return "";
    }

    public object[] ConvertBack(object? value, Type?[]? targetTypes, object? parameter, CultureInfo? culture)
    {
        throw new NotSupportedException();
    }
}
