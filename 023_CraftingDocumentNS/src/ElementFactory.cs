/*
 * Turns SVG-like XML nodes into document elements, builds simple path elements from numbers, and
 * provides helpers for transforms and path data. Create picks an element class by node name and
 * then has that element read its own node. TryParse and WriteTransformAndName use the same
 * matrix(a b c d e f) text, so a transform written by one is accepted by the other. The path
 * helpers work on SKPath and SVG path strings: they split combined data into one string per
 * subpath, test for a close command and find the winding direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SkiaSharp;
using System.Xml.Serialization;

namespace CraftingDocumentNS
{
    public static class ElementFactory
    {
        public static ICraftingDocumentElement CreateCutPathWithSvgPathData(string svgPathData, CraftingDocumentRGB materialColor)
        {
            return new PathElement() { SvgPathData = svgPathData, MaterialColor = materialColor};
        }

        /// <summary>
        /// Builds a straight two-point score line with an identity transform, no fill, white
        /// material and a black stroke one unit wide; for (0,0) to (10,5) the data reads M0,0
        /// L10,5, with the numbers formatted by ToStringInvariant.
        /// </summary>
        public static ICraftingDocumentElement CreateDefaultScoreLine(float x0, float y0, float x1, float y1)
        {
            return new PathElement() {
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
        }

        // This is the main factory method that the rest of the library should use.
        internal static ICraftingDocumentElement Create(XmlNode node)
        {
            // Dispatch is by exact, case-sensitive node name, and the chosen element fills itself
            // through Read. Any other name, including a prefixed one, returns null, so callers
            // have to skip null results.
            if (node.Name == "g")
            {
                var e = new GroupElement();
                e.Read(node);
                return e;
            }
            if (node.Name == "path")
            {
                var e = new PathElement();
                e.Read(node);
                return e;
            }
            if (node.Name == "lettering")
            {
                var e = new LetteringElement();
                e.Read(node);
                return e;
            }
            if (node.Name == "image")
            {
                ICraftingDocumentElement element = null;

                // Embedded images from Inkscape
                XmlAttribute href = node.Attributes["xlink:href"];
                // The data URI prefix of xlink:href picks the class: PNG and JPG both give
                // RasterImageElement, base64 SVG gives EmbeddedSvgElement, and any other value
                // leaves element null.
                if (element == null && href != null)
                {
                    if (href.Value.StartsWith(RasterImageElement.pngDataHeaderUri)) { element = new RasterImageElement(); } // embedded PNG
                    if (href.Value.StartsWith(RasterImageElement.jpgDataHeaderUri)) { element = new RasterImageElement(); } // embedded JPG
                    if (href.Value.StartsWith("data:image/svg+xml;base64")) { element = new EmbeddedSvgElement(); } // embedded SVG (in case we export as is someday)
                }

                // Embedded images stored in the "encrypted" attribute
                XmlAttribute encrypted = node.Attributes["encrypted"]; // embedded PNG or JPG
                // The encrypted attribute is checked only when href gave no match, so a recognised
                // href wins when both are present.
                if (element == null && encrypted != null)
                {
                    if (encrypted.Value.StartsWith(RasterImageElement.pngDataHeaderUri)) { element = new RasterImageElement(); } // embedded PNG
                    if (encrypted.Value.StartsWith(RasterImageElement.jpgDataHeaderUri)) { element = new RasterImageElement(); } // embedded JPG
                    if (encrypted.Value.StartsWith("data:image/svg+xml;base64")) { element = new EmbeddedSvgElement(); } // embedded SVG (in case we export as is someday)
                }

                // If we recognized this node as an embedded image of some form...
                if (element != null)
                {
                    // Only an element that implements ICraftingElementXml can read the node;
                    // otherwise null is returned, just as for an unrecognised image.
                    var e = element as ICraftingElementXml;
                    if (e != null)
                    {
                        e.Read(node);
                        return element;
                    }
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Accepts only matrix(a b c d e f), with numbers separated by spaces, commas or both; for
        /// example "matrix(1,0,0,1,10,20)" gives a=1, d=1, e=10, f=20 and 0 for the rest. Any other
        /// shape or count returns false with a new CraftingMatrix.
        /// </summary>
        internal static bool TryParse(string transform, out CraftingMatrix matrix)
        {
            transform = transform.Trim();
            if (!transform.StartsWith("matrix("))
            {
                return FailWithEmptyMatrix(out matrix);
            }

            transform = transform.Substring(7);
            if (!transform.EndsWith(")"))
            {
                return FailWithEmptyMatrix(out matrix);
            }
            transform = transform.Substring(0, transform.Length - 1);
            transform = transform.Replace(",", " ");

            var split = transform.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length != 6)
            {
                return FailWithEmptyMatrix(out matrix);
            }

            matrix = new CraftingMatrix();
            // Parsing ignores the machine's culture, so 1.5 always reads as one and a half; a
            // token that isn't a number makes float.Parse throw instead of returning false.
            var m = split.Select(x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            matrix.a = m[0];
            matrix.b = m[1];
            matrix.c = m[2];
            matrix.d = m[3];
            matrix.e = m[4];
            matrix.f = m[5];
            return true;
        }

        /// <summary>
        /// Both values go out as attributes, so the writer must be on an open start element.
        /// Transform numbers are space-separated and culture-invariant, which TryParse accepts
        /// back; a null transform or name is left out.
        /// </summary>
        internal static void WriteTransformAndName(XmlWriter xtw, CraftingMatrix transform, string name)
        {
            if (transform != null)
            {
                var m = transform;
                xtw.WriteAttributeString("transform", "matrix(" + m.a.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    + " " + m.b.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    + " " + m.c.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    + " " + m.d.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    + " " + m.e.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    + " " + m.f.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")");
            }

            if (name != null)
            {
                xtw.WriteAttributeString("name", name);
            }
        }

        // Helper method for separating a string like "MxxxxxMxxxxxMxxxxx" into an array of strings like "Mxxxxx" for path node splitting
        internal static IEnumerable<string> GetIndividualPaths(string svgPathData)
        {
            // Splits on both m and M; a relative move is made absolute from the point it is
            // relative to, and text before the first move is kept with an "M" in front of it.
            var paths = svgPathData.Split(new char[] { 'm', 'M' });
            var pathsWithMs = new List<string>();

            // offset marks where each piece starts in the original string, and adding the length
            // plus one skips the split character, so for i > 0 the character at start - 1 is the m
            // or M that opened the piece.
            for (int i = 0, offset = 0; i < paths.Count(); i++)
            {
                int start = offset;
                offset += paths[i].Length + 1;
                if (i > 0 && svgPathData[start - 1] == 'm')
                {
                    // The coordinate pairs after the move stay relative lines.
                    var pair = System.Text.RegularExpressions.Regex.Match(paths[i], @"^\s*([-+]?(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?)[\s,]*([-+]?(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?)[\s,]*");
                    // Parsing the text before this move with a trailing zero relative move makes
                    // LastPoint the pen position the move is measured from, even after a closed
                    // subpath; if that text won't parse or no number pair follows, the piece is
                    // kept as it is.
                    using (SKPath before = SKPath.ParseSvgPathData(svgPathData.Substring(0, start - 1) + " m0,0"))
                    {
                        if (before != null && pair.Success)
                        {
                            var rest = paths[i].Substring(pair.Length);
                            // Example: in "M10,10 L20,10 m5,5 3,0" the pen is at (20,10), so "5,5
                            // 3,0" becomes "25,15 l3,0". The added l keeps later pairs relative,
                            // because pairs after an M would be absolute lines; it is left out
                            // when a command letter comes next.
                            paths[i] = (before.LastPoint.X + float.Parse(pair.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture)).ToStringInvariant() + ","
                                + (before.LastPoint.Y + float.Parse(pair.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture)).ToStringInvariant()
                                + (rest.Length > 0 && !char.IsLetter(rest[0]) ? " l" : " ") + rest;
                        }
                    }
                }
                // Pieces that are empty or only whitespace are dropped, such as the text before a
                // leading M, so an empty input gives an empty list.
                if (!String.IsNullOrEmpty(paths[i])) { paths[i] = paths[i].Trim(); }
                if (!String.IsNullOrEmpty(paths[i])) { pathsWithMs.Add("M" + paths[i]); }
            }
            return pathsWithMs;
        }

        /// <summary>
        /// Searches the SVG text of the whole path, so a close command in any subpath makes it
        /// return true, not only one in the last subpath.
        /// </summary>
        internal static bool IsPathClosed(SKPath path)
        {
            var svgPathData = path.ToSvgPathData();
            if (svgPathData.Contains("z")) { return true; }
            if (svgPathData.Contains("Z")) { return true; }
            return false;
        }

        /// <summary>
        /// Treats every stored point as one polygon, across all contours and including curve
        /// control points, and sums the signed-area terms (x2 - x1) * (y2 + y1) over its edges.
        /// </summary>
        internal static PathDirection GetPathDirection(SKPath path)
        {
            var sum = 0.0;
            var pointCount = path.PointCount;
            if (pointCount < 3) { return PathDirection.Unknown; }
            var points = path.Points;
            var p1 = points[0];
            for (int i = 1; i < pointCount; ++i)
            {
                var p2 = points[i];
                sum += (p2.X - p1.X) * (p2.Y + p1.Y);
                p1 = p2;
            }
            // The closing edge back to the first point is added only when the last point differs
            // from it; a repeated start point would add a zero-length edge anyway.
            if (p1 != points[0])
            {
                SKPoint p2 = points[0];
                sum += (p2.X - p1.X) * (p2.Y + p1.Y);
            }

            // swapped from normal because svg goes with the Y axis going down normally
            if (sum < 0) { return PathDirection.Clockwise; }
            // Example: (0,0), (10,0), (10,10) sums to 0 + 0 + (0 - 10) * (10 + 0) = -100, which is
            // Clockwise. A sum of exactly 0, as for collinear points, comes out Anticlockwise.
            return PathDirection.Anticlockwise;
        }

        internal static bool FailWithEmptyMatrix(out CraftingMatrix matrix)
        {
            matrix = new CraftingMatrix();
            return false;
        }
    }
}
