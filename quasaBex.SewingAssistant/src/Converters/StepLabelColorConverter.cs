/*
 * Chooses a step label's text color from the step's Completed flag and the app's requested theme:
 * one pair of colors for completed steps and another pair otherwise, each picked by whether the
 * theme is dark.
 */
using quasaBex.App.Shared.Helpers;
using System.Globalization;
using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Converters;

public class StepLabelColorConverter : IMultiValueConverter
{
    public object Convert(object?[]? values, Type? targetType, object? parameter, CultureInfo? culture)
    {
        if (values != null && values.Length == 2)
        {
            if (values[0] is LearningDetail currentField && values[1] is ObservableRangeCollection<LearningDetail> learningDetailList)
            {
                // The computed index is never used and the flag is read from the item itself, so
                // an item outside the list still counts as completed.
                var index = learningDetailList.IndexOf(currentField);
                if (currentField.Completed)
                {
                    return Application.Current?.RequestedTheme == AppTheme.Dark
                        ? Color.FromArgb("#F4F4FA")
                        : Color.FromArgb("#FFF");
                }
            }
        }
        
        // With no current Application the comparison is false, so the light-theme color is
        // returned.
        return Application.Current?.RequestedTheme == AppTheme.Dark
            ? Color.FromArgb("#E1E3E9")
            : Color.FromArgb("#4E2F5D");
    }

    public object[] ConvertBack(object? value, Type?[]? targetTypes, object? parameter, CultureInfo? culture)
    {
        throw new NotSupportedException();
    }
}
