/*
 * Chooses a border colour from three bound values: a selection flag, the item's name and the
 * active name. Selection always wins; otherwise a case-insensitive name match gives a colour that
 * depends on the current light or dark theme. Every other case gives DefaultColor, including fewer
 * than three values or no running application. ConvertBack always throws, so the binding only
 * flows one way.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Cyvarix.Crafting.Converters
{
    public class PlanBorderStyleConverter : IMultiValueConverter
    {
        public Color SelectedColor { get; set; } = Color.FromArgb("#753E7C"); // Purple
        public Color ActiveColorLight { get; set; } = Color.FromArgb("#c9b2ca"); // grey (light)
        public Color ActiveColorDark { get; set; } = Color.FromArgb("#61395e"); // grey (dark)
        
        public Color DefaultColor { get; set; } = Colors.Transparent;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 3 || Application.Current == null)
            {
                return DefaultColor;
            }

            // Only a boxed true counts as selected; null, false or a non-bool value all fall
            // through.
            bool isSelected = values[0] is bool b && b; 
            string currentName = values[1]?.ToString();
            string activeName = values[2]?.ToString();

            if (isSelected)
                return SelectedColor;

            // A null or empty current name never matches, so two empty names don't mark an item
            // active, and a null activeName makes Equals return false.
            if (!string.IsNullOrEmpty(currentName) && currentName.Equals(activeName, StringComparison.OrdinalIgnoreCase))
            {
                // Hier ActiveColor basierend auf Theme
                bool isDark = Application.Current?.RequestedTheme == AppTheme.Dark;
                return !isDark ? ActiveColorLight : ActiveColorDark;
            }

            return DefaultColor;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
