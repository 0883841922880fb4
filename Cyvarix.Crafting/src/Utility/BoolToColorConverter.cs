/*
 * Maps a bound bool to one of two settable colors, TrueColor or FalseColor. Any non-bool value,
 * including null, gets FalseColor, and converting back is not supported.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;

namespace Cyvarix.Crafting.Utility;

public class BoolToColorConverter : IValueConverter
{
    public Color TrueColor { get; set; } = Colors.Purple;
    public Color FalseColor { get; set; } = Colors.Gray;

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is bool isSelected)
            return isSelected ? TrueColor : FalseColor;

        return FalseColor;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
