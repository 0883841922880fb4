using System;
using System.Collections.Generic;
using Microsoft.Maui.Graphics;

/// <summary>
/// Produces exactly height rows, each with one colour per entry in hueValuesForColumns; row 0 is
/// always the grayscale ramp.
/// </summary>
public static class ColorSwatchGenerator
{
    /// <summary>
    /// Hues are in degrees and may be any value, including negative ones. Saturation and lightness
    /// outside 0-1 are clamped, not rejected.
    /// </summary>
    public static List<List<Color>> GenerateColorSwatch(
        float[] hueValuesForColumns,
        int height,
        float startSaturation, // Saturation for the TOP ROW of the colored gradient (after grayscale)
        float endSaturation,   // Saturation for the BOTTOM ROW
        float startLightness,  // Lightness for the TOP ROW of the colored gradient (after grayscale)
        float endLightness)    // Lightness for the BOTTOM ROW
    {
        if (hueValuesForColumns == null || hueValuesForColumns.Length == 0)
        {
            throw new ArgumentException("hueValuesForColumns array cannot be null or empty.", nameof(hueValuesForColumns));
        }
        if (height < 1) // Need at least 1 row for the grayscale base, ideally more for color.
        {
            throw new ArgumentOutOfRangeException(nameof(height), "Height must be at least 1 for the grayscale row.");
        }

        int width = hueValuesForColumns.Length;
        var resultGrid = new List<List<Color>>();

        // --- 1. Generate the Grayscale Base Row ---
        List<Color> grayscaleRow = new List<Color>();
        // With width 5 the lightness runs 1, 0.75, 0.5, 0.25, 0. A single column gets plain white.
        for (int x = 0; x < width; x++)
        {
            // t_width goes from 1.0 (left, lightest gray) to 0.0 (right, darkest gray)
            float t_width = width > 1 ? 1.0f - ((float)x / (width - 1)) : 1.0f;
            // For grayscale, Saturation is always 0, and Lightness varies along the width.
            // Hue doesn't matter for Saturation = 0.
            Color grayColor = FromHsl(0f, 0f, t_width); // Hue (any), Saturation (0), Lightness (gradient)
            grayscaleRow.Add(grayColor);
        }
        resultGrid.Add(grayscaleRow);

        // --- 2. Generate the Colored Gradient Block ---
        // These rows will have varying saturation and lightness, and the specified hues.
        // The `height` parameter should reflect the *total* number of rows including the grayscale row.
        // So, if `height` is 10, the grayscale row is 1, and there are 9 colored gradient rows.
        for (int y = 1; y < height; y++)
        {
            List<Color> coloredGradientRow = new List<Color>();

            // t_height_colored goes from 0.0 (top of colored gradient) to 1.0 (bottom)
            // This factor determines the S and L for this specific row in the colored block.
            float t_height_colored;
            // Covers height 2, where height - 2 would be zero and the division below would make t
            // NaN.
            if (height <= 2) // If height is 1 (just grayscale) or 2 (grayscale + 1 colored row)
            {
                t_height_colored = 0; // The single colored row uses the "start" S/L values
            }
            else // height > 2, so we have multiple colored rows
            {
                // y-1 because 'y' starts at 1 for this loop. We want t_height to go 0.0 for the first colored row.
                // (height-2) is the total number of colored rows.
                t_height_colored = (float)(y - 1) / (height - 2);
            }

            // Interpolate Saturation and Lightness for this entire row based on the 't_height_colored' factor
            float currentSaturation = startSaturation + (endSaturation - startSaturation) * t_height_colored;
            // With height 5 there are 3 coloured rows, at t = 0, 0.5 and 1.
            float currentLightness = startLightness + (endLightness - startLightness) * t_height_colored;

            for (int x = 0; x < width; x++)
            {
                // Every coloured row reuses the same hue for a column, so each column reads as one
                // hue at different strengths.
                float hue = hueValuesForColumns[x]; // Hue varies with the column

                // Ensure currentSaturation and currentLightness are clamped within 0-1
                currentSaturation = Math.Max(0, Math.Min(1, currentSaturation));
                currentLightness = Math.Max(0, Math.Min(1, currentLightness));

                Color cellColor = FromHsl(hue, currentSaturation, currentLightness);
                coloredGradientRow.Add(cellColor);
            }
            resultGrid.Add(coloredGradientRow);
        }

        return resultGrid;
    }

    private static Color FromHsl(float hue, float saturation, float lightness)
    {
        // Wraps any degree value into [0, 360), so -30 becomes 330 and 725 becomes 5. The second
        // modulo is needed because C# % keeps the sign of a negative operand.
        hue = (hue % 360f + 360f) % 360f;
        saturation = Math.Max(0, Math.Min(1, saturation));
        lightness = Math.Max(0, Math.Min(1, lightness));

        // FromHsla takes hue as a 0-1 fraction, so 330 degrees is passed as about 0.917.
        return Color.FromHsla(hue / 360f, saturation, lightness, 1f);
    }
}
