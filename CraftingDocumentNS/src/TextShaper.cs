using SkiaSharp;
using SkiaSharp.HarfBuzz;

namespace CraftingDocumentNS
{
    /// <summary>
    /// Shapes one line of text with HarfBuzz and spreads the glyphs by the letter gap.
    /// </summary>
    internal sealed class TextShaper : IDisposable
    {
        public sealed class Result
        {
            /// <summary>Glyph ids, one for each glyph.</summary>
            public uint[] Codepoints;
            /// <summary>Pen position of each glyph.</summary>
            public SKPoint[] Points;
            public float Width;
        }

        readonly SKShaper _shaper;

        public TextShaper(SKTypeface typeface) { _shaper = new SKShaper(typeface); }

        /// <summary>
        /// Lays the line out left aligned from (xOffset, yOffset); gap is added, in document units,
        /// after every glyph but the last.
        /// </summary>
        public Result Shape(string text, float xOffset, float yOffset, int gap, SKPaint paint)
        {
            using var font = paint.ToFont();
            var r = _shaper.Shape(text, xOffset, yOffset, font);
            var points = r.Points;
            for (int i = 0; i < points.Length; i++)
                points[i].X += i * gap;
            return new Result { Codepoints = r.Codepoints, Points = points, Width = r.Width + System.Math.Max(0, points.Length - 1) * gap };
        }

        public void Dispose() => _shaper.Dispose();
    }
}
