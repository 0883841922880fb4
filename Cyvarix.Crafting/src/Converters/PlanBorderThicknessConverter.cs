/*
 * Maps the same three bound values as the colour converter to a border thickness: 2.0 when
 * selected, 1.0 on a case-insensitive name match, and 0.0 otherwise. Fewer than three values also
 * give 0.0, and unlike the colour converter this one works without a running application.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace Cyvarix.Crafting.Converters;

public class PlanBorderThicknessConverter : IMultiValueConverter
{
    public double SelectedThickness { get; set; } = 2.0; // z.B 2.
    public double ActiveThickness { get; set; } = 1.0; // z.B 1. 
    public double DefaultThickness { get; set; } = 0.0;

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values == null || values.Length < 3)
        {
            return DefaultThickness;
        }

        bool isSelected = values[0] is bool b && b;
        string currentName = values[1]?.ToString();
        string activeName = values[2]?.ToString();

        if (isSelected)
            return SelectedThickness;

        // Example: currentName "Oak" and activeName "OAK" give 1.0, unless the selection flag is
        // true.
        if (!string.IsNullOrEmpty(currentName) && currentName.Equals(activeName, StringComparison.OrdinalIgnoreCase))
        {
            return ActiveThickness;
        }

        return DefaultThickness;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
