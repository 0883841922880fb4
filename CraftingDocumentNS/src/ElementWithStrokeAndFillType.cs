/*
 * Holds fill and stroke styling parsed from string attribute values, and path data that is checked
 * with SkiaSharp before it is kept; PathProperties is a public snapshot of the same values copied
 * from a path element. Each Set method parses one string into its typed property. Colour setters
 * keep the previous value when the text is not understood. Length and opacity setters reset to
 * null. Stroke width and path data throw instead. The setters don't depend on each other, so they
 * can be called in any order.
 */
using SkiaSharp;
using System;
using System.Globalization;

namespace CraftingDocumentNS
{
    /// <summary>
    /// Mutable style state filled in one attribute at a time. Each nullable property stays null
    /// until its setter stores a value, and FillRule holds the enum's default value until
    /// SetFillRule matches a keyword.
    /// </summary>
    class ElementWithStrokeAndFill
    {
        internal FillRule FillRule { get; set; }
        internal CraftingDocumentRGB? Fill { get; set; }
        internal CraftingDocumentRGB? Stroke { get; set; }
        internal float? StrokeWidth { get; set; }

        internal void SetStrokeWidth(string strokeWidth)
        {
            // float.Parse with the invariant culture accepts "0.5" on any machine, and malformed
            // or null text throws rather than leaving StrokeWidth as it was.
            float sw = float.Parse(strokeWidth, CultureInfo.InvariantCulture);
            StrokeWidth = sw;
        }

        internal void SetFillRule(string fillRule)
        {
            // Matching is exact and case-sensitive, so null or a value such as "EvenOdd" leaves
            // FillRule unchanged.
            if (fillRule?.Equals("evenodd") == true)
            {
                FillRule = FillRule.evenodd;
            }
            else if (fillRule?.Equals("nonzero") == true)
            {
                FillRule = FillRule.nonzero;
            }
        }

        internal void SetFillColour(string fillColor)
        {
            // The text "none" counts as success and clears Fill to null, while text that fails to
            // parse leaves the earlier Fill in place.
            if (TryParseColour(fillColor, out CraftingDocumentRGB? rrggbb))
            {
                Fill = rrggbb;
            }
        }

        internal void SetStrokeColour(string fillColor)
        {
            // Same rules as the fill setter, so "none" clears Stroke and unreadable text keeps it.
            if (TryParseColour(fillColor, out CraftingDocumentRGB? rrggbb))
            {
                Stroke = rrggbb;
            }
        }

        /// <summary>
        /// Only two forms are accepted: "none", or "#" followed by hex digits. Anything else, such
        /// as a named colour or rgb(...), returns false with a null result.
        /// </summary>
        private bool TryParseColour(string fillColor, out CraftingDocumentRGB? rrggbb)
        {
            if (fillColor == "none")
            {
                rrggbb = null;
                return true;
            }

            if (fillColor.StartsWith("#"))
            {
                var hex = fillColor.Substring(1);
                if (hex.Length == 3)
                {
                    // The short form doubles each digit, so "#f80" becomes "ff8800", giving r=255,
                    // g=136, b=0.
                    hex = new string(new[] { hex[0], hex[0], hex[1], hex[1], hex[2], hex[2] });
                }
                // Other lengths are parsed as they stand and only the low 24 bits are read, so
                // "#80ff0000" gives r=255, g=0, b=0. Text that is not hex, or has more digits than
                // a uint holds, fails.
                if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint color))
                {
                    rrggbb = null;
                    return false;
                }
                rrggbb = new CraftingDocumentRGB
                {
                    r = (byte)((color >> 16) & 0xFF),
                    g = (byte)((color >> 8) & 0xFF),
                    b = (byte)((color >> 0) & 0xFF),
                };
                return true;
            }

            rrggbb = null;
            return false;
        }

        internal float? StrokeCutLength { get; set; }

        /// <summary>
        /// Unlike the colour setters, unparseable text resets the value to null instead of keeping
        /// the old one. NumberStyles.Float also accepts exponents such as "1e-1".
        /// </summary>
        internal void SetStrokeCutLength(string cutLength)
        {
            if (float.TryParse(cutLength, NumberStyles.Float, CultureInfo.InvariantCulture, out float val))
            {
                StrokeCutLength = val;
            }
            else
            {
                StrokeCutLength = null;
            }
        }

        internal float? StrokeGapLength { get; set; }

        internal void SetStrokeGapLength(string gapLength)
        {
            if (float.TryParse(gapLength, NumberStyles.Float, CultureInfo.InvariantCulture, out float val))
            {
                StrokeGapLength = val;
            }
            else
            {
                StrokeGapLength = null;
            }
        }

        internal float? StrokeOpacity { get; set; }

        /// <summary>
        /// No range check is made, so values such as 2 or -1 are stored as given.
        /// </summary>
        internal void SetStrokeOpacity(string opacity)
        {
            if (float.TryParse(opacity, NumberStyles.Float, CultureInfo.InvariantCulture, out float val))
            {
                StrokeOpacity = val;
            }
            else
            {
                StrokeOpacity = null;
            }
        }

        internal float? FillOpacity { get; set; }

        internal void SetFillOpacity(string opacity)
        {
            if (float.TryParse(opacity, NumberStyles.Float, CultureInfo.InvariantCulture, out float val))
            {
                FillOpacity = val;
            }
            else
            {
                FillOpacity = null;
            }
        }

        public string SvgPathData { get; set; }

        internal void SetPathD(string pathD)
        {
            // validate whether the string value of SvgPathData can be parsed via SkiaSharp:

            var canBeParsed = SKPath.ParseSvgPathData(pathD) != null;

            if (!canBeParsed)
            {
                // The throw happens before the assignment, so a rejected string leaves SvgPathData
                // at its previous value.
                throw new CraftingDocumentOpenSaveException("Unable to parse svg.path.d data.",
                    innerException: null);
            }

            SvgPathData = pathD;
        }
    }

    /// <summary>
    /// Collections of path properties in sizes of SVG path, Crafting path and element
    /// </summary> 
    public class PathProperties
    {
        /// <summary>
        /// New instances report cut until SetPathProperties overwrites the type.
        /// </summary>
        public CraftingPathType PathType { get; set;} = CraftingPathType.cut;
        public string PenType { get; set; }
        public FillRule FillRule { get; set; }
        public CraftingDocumentRGB? Fill { get; set; }
        public CraftingDocumentRGB? Stroke { get; set; }
        public float? StrokeWidth { get; set; }
        public float? StrokeCutLength { get; set; }
        public float? StrokeGapLength { get; set; }
        public float? StrokeOpacity { get; set; }
        public CraftingGuideColor? GuideColor { get; set; }

        /// <summary>
        /// Copies the element's type, pen and style values field by field, and keeps nullable
        /// values as they are, so null still means unset in the copy.
        /// </summary>
        public void SetPathProperties(ICraftingDocumentPathElement pathElement)
        {
            PathType = pathElement.PathType;
            PenType = pathElement.PenType;
            Stroke = pathElement.Stroke;
            StrokeWidth = pathElement.StrokeWidth;
            StrokeCutLength = pathElement.StrokeCutLength;
            StrokeGapLength = pathElement.StrokeGapLength;
            StrokeOpacity = pathElement.StrokeOpacity;
            Fill = pathElement.Fill;
            FillRule = pathElement.FillRule;
            GuideColor = pathElement.GuideColor;
        }
    }
}
