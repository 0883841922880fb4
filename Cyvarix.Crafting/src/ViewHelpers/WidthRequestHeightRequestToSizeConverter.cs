/*
 * Scales a width and height request by the product of two multipliers and returns the result as a
 * Size for a multi-binding; converting back is not supported.
 */
using System.Globalization;
using Microsoft.Maui.Graphics;

namespace Cyvarix.Crafting.ViewHelpers
{
    public class WidthRequestHeightRequestToSizeConverter : IMultiValueConverter
    {
        public object Convert(object?[] values, Type targetType, object? parameter, CultureInfo culture)
        {
            var widthRequest = (double)values[0];
            var heightRequest = (double)values[1];
            // All four values must be boxed doubles or the casts throw; for example 100 by 50 with
            // multipliers 2 and 1.5 gives a Size of 300 by 150.
            var sizeMultiplier = ((double)values[2]) * ((double)values[3]);

            var widthRequestAfterMultiplier = widthRequest * sizeMultiplier;
			  var heightRequestAfterMultiplier = heightRequest * sizeMultiplier;

            return new Size { Width = widthRequestAfterMultiplier, Height = heightRequestAfterMultiplier };
        }

        public object[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
	    {
            throw new NotSupportedException();
	    }
    }
}
