/*
 * Builds document elements: straight score and cut lines from two points, a cut path from given
 * path data, and elements read back from XML nodes by tag name. It also holds helpers that
 * elements share for reading and writing. These parse and write an SVG matrix transform, split
 * path data into absolute subpaths, and test a SkiaSharp path for closure and winding direction.
 * The helpers keep no state. TryParse reads the six-number matrix form that WriteTransformAndName
 * writes, both with invariant culture, so a written transform reads back.
 */
using SkiaSharp;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;

namespace CraftingDocumentNS
{
    public static class ElementFactory
    {
        /// <summary>
        /// Only the path data and material color are set. Stroke, transform and path type keep
        /// PathElement's own defaults.
        /// </summary>
        public static ICraftingDocumentElement CreateCutPathWithSvgPathData(string svgPathData, CraftingDocumentRGB materialColor)
        {
            PathElement element = new PathElement
            {
                SvgPathData = svgPathData,
                MaterialColor = materialColor
            };
            return element;
        }
        /// <summary>
        /// The coordinates are written with invariant culture, so (0,0) to (10,5.5) gives "M0,0
        /// L10,5.5" whatever the current locale. This method differs from CreateDefaultCutLine only
        /// in PathType.
        /// </summary>
        public static ICraftingDocumentElement CreateDefaultScoreLine(float x0, float y0, float x1, float y1)
        {
            PathElement manualScore = new PathElement()
            {
                StrokeWidth = 1,
                SvgPathData = "M" + x0.ToStringInvariant() + "," + y0.ToStringInvariant() + " L" + x1.ToStringInvariant() + "," + y1.ToStringInvariant(),
                Transform = CraftingMatrix.CreateIdentity(),
                Fill = null,

                FillOpacity = 1,
                FillRule = FillRule.nonzero,
                MaterialColor = new CraftingDocumentRGB() { r = 255, g = 255, b = 255 },
                PathType = CraftingPathType.score,
                Stroke = new CraftingDocumentRGB() { r = 0, g = 0, b = 0 },
                StrokeOpacity = 1
            };
            return manualScore;
        }

        public static ICraftingDocumentElement CreateDefaultCutLine(float x0, float y0, float x1, float y1)
        {
            PathElement manualCut = new PathElement()
            {
                StrokeWidth = 1,
                SvgPathData = "M" + x0.ToStringInvariant() + "," + y0.ToStringInvariant() + " L" + x1.ToStringInvariant() + "," + y1.ToStringInvariant(),
                Transform = CraftingMatrix.CreateIdentity(),
                Fill = null,

                FillOpacity = 1,
                FillRule = FillRule.nonzero,
                MaterialColor = new CraftingDocumentRGB() { r = 255, g = 255, b = 255 },
                PathType = CraftingPathType.cut,
                Stroke = new CraftingDocumentRGB() { r = 0, g = 0, b = 0 },
                StrokeOpacity = 1
            };
            return manualCut;
        }
        /// <summary>
        /// Picks the element class from the tag name and lets that element read its own attributes.
        /// Tag names other than g, path, lettering and image give null.
        /// </summary>
        internal static ICraftingDocumentElement Create(XmlNode node)
        {
            if (node.Name == "g")
            {
                GroupElement newElement = new GroupElement();
                newElement.Read(node);
                return newElement;
            }
            if (node.Name == "path")
            {
                PathElement newElement = new PathElement();
                newElement.Read(node);
                return newElement;
            }
            if (node.Name == "lettering")
            {
                LetteringElement newElement = new LetteringElement();
                newElement.Read(node);
                return newElement;
            }
            if (node.Name == "image")
            {
                ICraftingDocumentElement newElement = null;
                XmlAttribute xlinkAttribute = node.Attributes["xlink:href"];
                // The image kind is taken from the data URI prefix of xlink:href. The two raster
                // prefixes both give RasterImageElement, and base64 SVG gives EmbeddedSvgElement.
                if ((newElement == null) && (xlinkAttribute != null))
                {
                    if (xlinkAttribute.Value.StartsWith(RasterImageElement.pngDataHeaderUri))
                        newElement = new RasterImageElement();
                    if (xlinkAttribute.Value.StartsWith(RasterImageElement.jpgDataHeaderUri))
                        newElement = new RasterImageElement();
                    if (xlinkAttribute.Value.StartsWith("data:image/svg+xml;base64"))
                        newElement = new EmbeddedSvgElement();
                }
                XmlAttribute encryptedAttribute = node.Attributes["encrypted"];
                // The encrypted attribute is consulted only when xlink:href is absent or has no
                // recognised prefix.
                if ((newElement == null) && (encryptedAttribute != null))
                {
                    if (encryptedAttribute.Value.StartsWith(RasterImageElement.pngDataHeaderUri))
                        newElement = new RasterImageElement();
                    if (encryptedAttribute.Value.StartsWith(RasterImageElement.jpgDataHeaderUri))
                        newElement = new RasterImageElement();
                    if (encryptedAttribute.Value.StartsWith("data:image/svg+xml;base64"))
                        newElement = new EmbeddedSvgElement();
                }
                // An image whose data has no recognised prefix gives null. The chosen element is
                // read only if it implements ICraftingElementXml.
                if (newElement == null) return null;
                if (newElement is ICraftingElementXml xmlElement)
                {
                    xmlElement.Read(node);
                    return newElement;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Accepts only the exact lowercase form "matrix(" through ")" with six numbers separated
        /// by commas and/or spaces. For example, "matrix(1,0,0,1,10,20)" gives a=1, b=0, c=0, d=1,
        /// e=10 and f=20. Any other shape returns false with a new CraftingMatrix. A token that is
        /// not a number makes float.Parse throw a FormatException instead.
        /// </summary>
        internal static bool TryParse(string transform, out CraftingMatrix matrix)
        {
            transform = transform.Trim();
            if (!transform.StartsWith("matrix("))
            {
                return ParseFailed(out matrix);
            }
            transform = transform.Substring(7);
            if (!transform.EndsWith(")"))
            {
                return ParseFailed(out matrix);
            }
            transform = transform.Substring(0, transform.Length - 1);
            // Turning commas into spaces lets "1,0" and "1 0" split the same way, and
            // RemoveEmptyEntries drops the gaps left by ", ".
            transform = transform.Replace(",", " ");
            var splits = transform.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (splits.Length != 6)
            {
                return ParseFailed(out matrix);
            }
            matrix = new CraftingMatrix();
            var values = splits.Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            matrix.a = values[0]; matrix.b = values[1]; matrix.c = values[2]; matrix.d = values[3]; matrix.e = values[4]; matrix.f = values[5];
            return true;
        }

        /// <summary>
        /// Either attribute is skipped when its value is null. The numbers are space-separated,
        /// which TryParse accepts.
        /// </summary>
        internal static void WriteTransformAndName(XmlWriter xtw, CraftingMatrix? transform, string? name)
        {
            if (transform != null)
            {
                var m = transform;
                xtw.WriteAttributeString("transform", $"matrix({m.a.ToString(CultureInfo.InvariantCulture)} {m.b.ToString(CultureInfo.InvariantCulture)} {m.c.ToString(CultureInfo.InvariantCulture)} {m.d.ToString(CultureInfo.InvariantCulture)} {m.e.ToString(CultureInfo.InvariantCulture)} {m.f.ToString(CultureInfo.InvariantCulture)})");
            }
            if (name != null)
            {
                xtw.WriteAttributeString("name", name);
            }
        }

        /// <summary>
        /// Splits the data at every move command into subpaths. For "M0,0 L1,1 m5,5 L6,6" this
        /// gives "M0,0 L1,1" and "M6,6 L6,6".
        /// </summary>
        internal static IEnumerable<string> GetIndividualPaths(string svgPathData)
        {
            var splits = svgPathData.Split(new char[] { 'm', 'M' });
            List<string> paths = new List<string>();
            int offset = 0;
            // The offset tracks where each piece starts in the original string, so the character
            // just before a piece, at start-1, tells whether it followed 'm' or 'M'.
            for (int i = 0; i < splits.Count(); i++)
            {
                int start = offset;
                offset += splits[i].Length + 1;
                if (i > 0 && svgPathData[start - 1] == 'm')
                {
                    // A relative move is made absolute from the point it is relative to; the
                    // coordinate pairs after it stay relative lines.
                    var pair = Regex.Match(splits[i], @"^\s*([-+]?(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?)[\s,]*([-+]?(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?)[\s,]*");
                    // Appending " m0,0" moves the pen to the current point without shifting it.
                    // After a close command, that point is the subpath start rather than the last
                    // drawn point, so LastPoint is where the relative move is measured from.
                    using (SKPath before = SKPath.ParseSvgPathData(svgPathData.Substring(0, start - 1) + " m0,0"))
                    {
                        // If the earlier data fails to parse or no coordinate pair is found, the
                        // piece is left as written and so is read as absolute.
                        if (before != null && pair.Success)
                        {
                            var rest = splits[i].Substring(pair.Length);
                            splits[i] = (before.LastPoint.X + float.Parse(pair.Groups[1].Value, CultureInfo.InvariantCulture)).ToStringInvariant() + ","
                                + (before.LastPoint.Y + float.Parse(pair.Groups[2].Value, CultureInfo.InvariantCulture)).ToStringInvariant()
                                + (rest.Length > 0 && !char.IsLetter(rest[0]) ? " l" : " ") + rest;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(splits[i]))
                {
                    splits[i] = splits[i].Trim();
                }
                if (!string.IsNullOrEmpty(splits[i]))
                {
                    // Every piece is restarted with an absolute "M".
                    paths.Add("M" + splits[i]);
                }
            }
            return paths;
        }

        /// <summary>
        /// Any close command anywhere in the data counts, so a path with several subpaths is closed
        /// when any one of them is.
        /// </summary>
        internal static bool IsPathClosed(SKPath path)
        {
            var data = path.ToSvgPathData();
            if (data.Contains("z")) return true;
            if (data.Contains("Z")) return true;
            return false;
        }

        /// <summary>
        /// Sums (x2 - x1) * (y2 + y1) over consecutive points, including the segment back to the
        /// first point. A negative sum means Clockwise, and zero or positive means Anticlockwise.
        /// For the points (0,0), (1,0), (1,1) and (0,1), the terms are 0, 0, -2 and 0, so the
        /// result is Clockwise. Curve control points are summed like any other point.
        /// </summary>
        internal static PathDirection GetPathDirection(SKPath path)
        {
            double val = 0;
            int count = path.PointCount;
            // Fewer than three points cannot enclose an area.
            if (count < 3) return PathDirection.Unknown;
            SKPoint[] points = path.Points;
            SKPoint lastPoint = points[0];
            for (int i = 1; i < count; i++)
            {
                SKPoint point = points[i];
                val += (point.X - lastPoint.X) * (point.Y + lastPoint.Y);
                lastPoint = point;
            }
            if (lastPoint != points[0])
            {
                SKPoint point = points[0];
                val += (point.X - lastPoint.X) * (point.Y + lastPoint.Y);
            }
            if (val < 0) return PathDirection.Clockwise;
            return PathDirection.Anticlockwise;
        }

        /// <summary>
        /// Assigns the out parameter so every failing branch of TryParse can return in one
        /// statement.
        /// </summary>
        internal static bool ParseFailed(out CraftingMatrix m)
        {
            m = new CraftingMatrix();
            return false;
        }
    }
}
