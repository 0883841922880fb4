using SkiaSharp;

namespace Cyvarix.Crafting.Views;

/// <summary>
/// The typeface of the canvas ruler labels (the system's when Poppins is not installed).
/// </summary>
internal static class CraftingCanvasRulerFonts
{
    public static SKTypeface PoppinsLatinSemibold { get; } = SKTypeface.FromFamilyName("Poppins", SKFontStyle.Bold) ?? SKTypeface.Default;

    /// <summary>
    /// Draws text turned by degrees about its own start point.
    /// </summary>
    public static void DrawTextRotated(this SKCanvas canvas, float degrees, string text, SKPoint point, SKPaint paint)
    {
        canvas.Save();
        canvas.RotateDegrees(degrees, point.X, point.Y);
        canvas.DrawText(text, point.X, point.Y, paint);
        canvas.Restore();
    }
}
