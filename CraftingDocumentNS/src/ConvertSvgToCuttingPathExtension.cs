/*
 * Turns the shapes inside the selected embedded SVG elements of a crafting document into
 * PathElement objects, each with SVG path data, a transform into document space, and fill and
 * stroke styling. ExtractPathsFromSelectedEmbeddedSvgs calls ExtractPaths for each embedded SVG.
 * ExtractPaths walks the SVG tree with Recurse and wraps each supported shape (path, rect, circle,
 * ellipse, polyline, polygon) in an SvgPathProxy through ConvertToSvgPathProxy, which then
 * supplies the style values and path data. The transform joins three parts: the viewBox-to-size
 * mapping, the embedded element's own matrix, and each shape's ancestor transforms from
 * TotalMatrix and ToMatrix. Rounded rectangles go through FormRoundedRectangle, which writes arcs
 * and then re-emits them through Skia as cubic curves.
 */
using SkiaSharp;
using Svg;
using Svg.Transforms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace CraftingDocumentNS
{
    public static class ConvertSvgToCuttingPathExtension
    {
        /// <summary>
        /// Returns false with an empty pathD when either radius is negative. A missing radius takes
        /// the other's value, and both missing become 0. Each radius is then clamped to half of its
        /// side. The outline is written with lines and quarter arcs, parsed by Skia, and re-emitted
        /// with the arcs replaced by cubic curves, so the result holds only M, L, C and Z. Any
        /// other Skia verb throws RoundedRectException.
        /// </summary>
        public static bool FormRoundedRectangle(float? rxIn, float? ryIn, float x, float y, float width, float height, out string pathD)
        {
            // Scales a vector by a factor; used below to take two thirds of a control-point
            // offset.
            SKPoint KeyFunction(SKPoint w, float @as) => new SKPoint(w.X * @as, w.Y * @as);
            if (rxIn.HasValue && rxIn.Value < 0)
            {
                pathD = "";
                return false;
            }
            if (ryIn.HasValue && ryIn.Value < 0)
            {
                pathD = "";
                return false;
            }
            if (!rxIn.HasValue && !ryIn.HasValue)
            {
                rxIn = 0;
                ryIn = 0;
            }
            if (!ryIn.HasValue && rxIn.HasValue)
            {
                ryIn = rxIn!.Value;
            }
            if (!rxIn.HasValue && ryIn.HasValue)
            {
                rxIn = ryIn!.Value;
            }
            // Example: width=20, height=10, rx=4 and ry missing gives ry=4 from above, then
            // rx=min(4,10)=4 and ry=min(4,5)=4. With rx=8 it would clamp to 10 and 5.
            float rx = Math.Min(rxIn!.Value, width / 2f), ry = Math.Min(ryIn!.Value, height / 2f);
            var sb = new StringBuilder();
            (StringBuilder sb, float rx, float ry) corner = (sb, rx, ry);
            // The corner tuple is passed by ref so every helper appends to the same builder and
            // reads the clamped radii. The order is: start at (x+rx, y), top edge, top-right arc,
            // right edge, bottom-right arc, bottom edge, bottom-left arc, left edge, and the
            // top-left arc back to the start.
            float currentX = 0, currentY = 0;
            (currentX, currentY) = AddCornerM(mx: x + rx, my: y, currentX, currentY, ref corner);
            (currentX, currentY) = AddCornerL(mx: x + width - rx, my: y, currentX, currentY, ref corner);
            (currentX, currentY) = AddCornerA(mx: x + width, my: y + ry, currentX, currentY, ref corner);

            (currentX, currentY) = AddCornerL(mx: x + width, my: y + height - ry, currentX, currentY, ref corner);
            (currentX, currentY) = AddCornerA(mx: x + width - rx, my: y + height, currentX, currentY, ref corner);

            (currentX, currentY) = AddCornerL(mx: x + rx, my: y + height, currentX, currentY, ref corner);
            (currentX, currentY) = AddCornerA(mx: x, my: y + height - ry, currentX, currentY, ref corner);

            (currentX, currentY) = AddCornerL(mx: x, my: y + ry, currentX, currentY, ref corner);
            (currentX, currentY) = AddCornerA(mx: x + rx, my: y, currentX, currentY, ref corner);

            sb.Append("Z");

            string pathString = sb.ToString();
            // Cleared so the same builder collects the re-emitted path; pathString already holds
            // the arc version.
            sb.Clear();
            // Skia parses the A commands and returns each arc as conic segments, which the Conic
            // case below turns into cubics.
            SKPath path = SKPath.ParseSvgPathData(pathString);
            // The true argument forces each contour closed, so a Close verb is reported at its
            // end.
            using (SKPath.Iterator iterator = path.CreateIterator(true))
            {
                // Next fills this buffer with the segment's points; for a line, index 0 is the
                // start and index 1 the end, which is why L writes pathPoints[1].
                SKPoint[] pathPoints = new SKPoint[4];
                bool done = false;
                while (!done)
                {
                    SKPathVerb segmentType = iterator.Next(pathPoints);
                    switch (segmentType)
                    {
                        case SKPathVerb.Conic:
                            float conic_weight = iterator.ConicWeight();
                            // pow2 = 1 splits the conic into two quadratics, returned as five
                            // points where the shared middle point ends the first and starts the
                            // second.
                            int pow2 = 1;
                            SKPoint[] quad_points = SKPath.ConvertConicToQuads(pathPoints[0], pathPoints[1], pathPoints[2], conic_weight, pow2);
                            // Steps by two because neighbouring quadratics share an endpoint; with
                            // five points, i=0 and i=2 emit two cubics.
                            for (int i = 0; i + 2 < quad_points.Length; i += 2)
                            {
                                SKPoint p0 = quad_points[i], p1 = quad_points[i + 1], p2 = quad_points[i + 2];
                                // Degree elevation: a quadratic with control p1 is the same curve
                                // as a cubic with controls p0+2/3(p1-p0) and p2+2/3(p1-p2).
                                // Example: p0=(0,0), p1=(3,0), p2=(3,3) gives controls (2,0) and
                                // (3,1).
                                SKPoint p1_q = p0 + KeyFunction(p1 - p0, .66666666f), p2_q = p2 + KeyFunction(p1 - p2, .66666666f), p = p2;

                                sb.Append($"C{FloatToInvariant.ToStringInvariant(p1_q.X)},{FloatToInvariant.ToStringInvariant(p1_q.Y)} {FloatToInvariant.ToStringInvariant(p2_q.X)},{FloatToInvariant.ToStringInvariant(p2_q.Y)} {FloatToInvariant.ToStringInvariant(p.X)},{FloatToInvariant.ToStringInvariant(p.Y)} ");
                            }
                            break;
                        case SKPathVerb.Move:
                            sb.Append("M");
                            sb.Append($"{FloatToInvariant.ToStringInvariant(pathPoints[0].X)},{FloatToInvariant.ToStringInvariant(pathPoints[0].Y)} ");
                            break;
                        case SKPathVerb.Line:
                            sb.Append("L");
                            sb.Append($"{FloatToInvariant.ToStringInvariant(pathPoints[1].X)},{FloatToInvariant.ToStringInvariant(pathPoints[1].Y)} ");
                            break;
                        case SKPathVerb.Close:
                            sb.Append("Z");
                            break;
                        case SKPathVerb.Done:
                            done = true;
                            break;
                        // The input holds only M, L, A and Z, so Quad or Cubic verbs reach this
                        // exception.
                        default:
                            throw new RoundedRectException("Unexpected SKPathVerb value.");
                    }
                }
            }
            pathD = sb.ToString();
            return true;
        }
        /// <summary>
        /// True when every unit is unitless or in user units. An empty list yields true, so a
        /// polyline with no points passes.
        /// </summary>
        internal static bool VerifyUnits(params SvgUnit[] units) => units.All(x => (x.Type.Equals(SvgUnitType.None) || x.Type.Equals(SvgUnitType.User)));
        /// <summary>
        /// Returns null for element types other than those below, and for circles, ellipses and
        /// polys whose geometry uses other units; the walker then skips them. Rectangle units are
        /// checked later, inside its proxy.
        /// </summary>
        private static SvgPathProxy? ConvertToSvgPathProxy(SvgElement elem)
        {
            if (elem is SvgPath svgPath)
            {
                return new SvgPathProxy_Path(svgPath);
            }
            if (elem is SvgRectangle svgRectangle)
            {
                return new SvgPathProxy_Rectangle(svgRectangle);
            }
            if (elem is SvgCircle svgCircle)
            {
                if (!VerifyUnits(svgCircle.Radius, svgCircle.CenterX, svgCircle.CenterY))
                    return null;
                // A circle passes its single radius as both radii, so it shares the ellipse path
                // builder.
                return new SvgPathProxy_EllipseOrCircle(svgCircle, svgCircle.Radius.Value, svgCircle.Radius.Value, svgCircle.CenterX.Value, svgCircle.CenterY.Value);
            }
            if (elem is SvgEllipse svgEllipse)
            {
                if (!VerifyUnits(svgEllipse.RadiusX, svgEllipse.RadiusY, svgEllipse.CenterX, svgEllipse.CenterY))
                    return null;
                return new SvgPathProxy_EllipseOrCircle(svgEllipse, svgEllipse.RadiusX.Value, svgEllipse.RadiusY.Value, svgEllipse.CenterX.Value, svgEllipse.CenterY.Value);
            }
            // The full-name comparison requires the runtime type to be exactly SvgPolyline, so
            // subclasses fall through. Polylines are built open (false) and polygons closed
            // (true).
            if (elem is SvgPolyline svgPolyline && elem.GetType().FullName == new SvgPolyline().GetType().FullName)
            {
                var pts = svgPolyline.Points;
                if (!VerifyUnits(pts.Select(x => x).ToArray()))
                    return null;
                return new SvgPathProxy_Poly(svgPolyline, pts, false);
            }
            if (elem is SvgPolygon svgPolygon && elem.GetType().FullName == new SvgPolygon().GetType().FullName)
            {
                var pts = svgPolygon.Points;
                if (!VerifyUnits(pts.Select(x => x).ToArray()))
                    return null;
                return new SvgPathProxy_Poly(svgPolygon, pts, true);
            }
            return null;
        }
        /// <summary>
        /// Returns the failed status when no embedded SVG is selected or none yields a path.
        /// ElementsToBeRemoved lists every selected embedded SVG, including ones that produced no
        /// paths. PathStrokes lines up with NewPaths by index.
        /// </summary>
        public static ExtractedPathsResult ExtractPathsFromSelectedEmbeddedSvgs(this ICraftingDocumentElement rootElement, CraftingPathType extractPathType = CraftingPathType.cut)
        {
            // Get all selected EmbeddedSvgElements
            var svgs = rootElement.Enumerate().Where(x => x.ElementType() == CraftingElementType.embeddedSvg).Where(x => x.IsSelected).ToArray();
            if (svgs.Length == 0)
            {
                return ExtractedPathsResult.FromStatus(ExtractPathsStatus.failed_no_valid_paths_found);
            }

            var elementsToBeRemoved = svgs;
            List<ICraftingDocumentElement> newPaths = new();
            List<(CraftingDocumentRGB? Stroke, float? StrokeWidth)> strokes = new();
            foreach (var svg in svgs)
            {
                // An element that reports the embedded SVG type but is not an EmbeddedSvgElement
                // is skipped, yet it stays in elementsToBeRemoved.
                if (svg is not EmbeddedSvgElement embSvg)
                    continue;

                foreach (var path in ExtractPaths(embSvg, extractPathType))
                {
                    newPaths.Add(path);
                    if (path is PathElement pathElem)
                    {
                        strokes.Add((pathElem.Stroke, pathElem.StrokeWidth));
                    }
                    else
                    {
                        // Adds a placeholder so strokes keeps the same indices as newPaths.
                        strokes.Add((null, 0));
                    }
                }
            }

            if (newPaths.Count == 0)
            {
                return ExtractedPathsResult.FromStatus(ExtractPathsStatus.failed_no_valid_paths_found);
            }

            return new ExtractedPathsResult()
            {
                ElementsToBeRemoved = elementsToBeRemoved.ToList(),
                NewPaths = newPaths,
                PathStrokes = strokes,
                Status = ExtractPathsStatus.ok
            };
        }

        /// <summary>
        /// Depth-first pre-order: an element is yielded before its descendants, in child order.
        /// Items from the nested call are tested again with the same predicate before being passed
        /// up.
        /// </summary>
        static IEnumerable<SvgElement> Recurse(SvgElement elem, Func<SvgElement, bool> ShouldYield)
        {
            if (ShouldYield(elem))
                yield return elem;

            foreach (var child in elem?.Children ?? Enumerable.Empty<SvgElement>())
            {
                foreach (var item in Recurse(child, ShouldYield))
                {
                    if (ShouldYield(item))
                        yield return item;
                }
            }
        }

        /// <summary>
        /// An iterator, so nothing runs until the caller enumerates it. It first builds the
        /// document-to-output matrix and the stroke width factor. Then, for each supported shape,
        /// it resolves the fill, stroke, transform and path data, skipping shapes that fail any
        /// step.
        /// </summary>
        static IEnumerable<ICraftingDocumentElement> ExtractPaths(EmbeddedSvgElement embSvg, CraftingPathType extractPathType)
        {
            var doc = embSvg.SvgDocument;

            //Fill when no color is present
            CraftingDocumentRGB defaultFill = new CraftingDocumentRGB()
            {
                r = 255,
                g = 255,
                b = 255
            };

            // The viewBox mapping is used only when the document has both a viewBox and a width
            // and height; otherwise the fixed scale below stays.
            bool hasViewBox = doc.ViewBox != SvgViewBox.Empty;
            bool hasDimensions = doc is not null && !doc.Width.IsNone && !doc.Height.IsNone;

            // Fallback: a uniform scale by this constant applied to SVG user coordinates.
            SKMatrix totalMatrix = SKMatrix.CreateScale(0.264583320f, 0.264583320f);
            
            if (hasViewBox && hasDimensions && doc is not null)
            {
                //Add view port, width, height scaling
                try
                {
                    // First, normalize the SVG content by translating the viewbox center to origin
                    // This ensures consistent scaling regardless of viewbox offset
                    var (minX, minY, width, height) = (doc.ViewBox.MinX, doc.ViewBox.MinY, doc.ViewBox.Width, doc.ViewBox.Height);
                    // If ConvertToMm returns null, the null-forgiving .Value throws and the catch
                    // keeps the fallback scale.
                    float targetWidth = EmbeddedSvgElement.ConvertToMm(doc!.Width)!.Value,
                        targetHeight = EmbeddedSvgElement.ConvertToMm(doc!.Height)!.Value;
                    // Calculate the viewbox center
                    float vbCenterX = minX + width / 2f, vbCenterY = minY + height / 2f;
                    // Translate to align viewbox center with origin
                    SKMatrix normalizeTransform = SKMatrix.CreateTranslation(-vbCenterX, -vbCenterY);
                    // Scale from viewbox dimensions to target dimensions
                    float scaleX = targetWidth / width;
                    float scaleY = targetHeight / height;
                    normalizeTransform = normalizeTransform.PostConcat(SKMatrix.CreateScale(scaleX, scaleY));
                    // Then translate to position content correctly in the target SVG size
                    normalizeTransform = normalizeTransform.PostConcat(SKMatrix.CreateTranslation(targetWidth * 0.5f, targetHeight * 0.5f));

                    // Example: viewBox 10 20 100 50 with width 200 mm and height 100 mm. The
                    // centre is (60,45) and the scales are 2 and 2. Point (10,20) goes to
                    // (-50,-25), then (-100,-50), then (0,0), and (110,70) ends at (200,100). The
                    // axes are scaled independently.
                    totalMatrix = normalizeTransform;
                }
                catch (Exception)
                {
                    // Fall back to simple scaling
                }
            }

            // Apply the element's instance transform
            totalMatrix = totalMatrix.PostConcat(embSvg.GetTotalMatrix());

            // Calculate stroke width transformation factor for unitless stroke widths
            float strokeWidthFactor = 0.264583320f; // Default matches the simple fallback scaling
            
            // Uses the smaller axis scale. Example: viewBox 100×50 mapped to 50×50 mm gives scales
            // 0.5 and 1, so the factor is 0.5.
            if (hasDimensions && hasViewBox)
            {
                // Calculate the overall scale factor that SVG is doing internally
                float targetWidth = EmbeddedSvgElement.ConvertToMm(doc!.Width)!.Value;
                float targetHeight = EmbeddedSvgElement.ConvertToMm(doc!.Height)!.Value;
                float viewBoxWidth = doc.ViewBox.Width;
                float viewBoxHeight = doc.ViewBox.Height;
                float scaleX = targetWidth / viewBoxWidth;
                float scaleY = targetHeight / viewBoxHeight;
                strokeWidthFactor = Math.Min(scaleX, scaleY);
            }

            //Loop through paths
            foreach (var path in Recurse(doc!, x => ConvertToSvgPathProxy(x) is not null)
                    .Select(x => ConvertToSvgPathProxy(x)!))
            {
                // Any fill rule other than NonZero maps to even-odd.
                FillRule fillRule = (path.FillRule != SvgFillRule.NonZero) ?
                    FillRule.evenodd : FillRule.nonzero;
                float fillOpacity = path.FillOpacity;
                // A fill that is not a solid colour server, such as null, becomes opaque white and
                // so counts as filled.
                var fill = path.Fill as SvgColourServer ?? new SvgColourServer(Color.FromArgb(255, 255, 255));
                // True only when the fill is the library's None or NotSet paint server.
                bool fillIsNone = fill == SvgPaintServer.None || fill == SvgPaintServer.NotSet;
                float strokeOpacity = path.StrokeOpacity;
                float strokeWidth = 1.0f;

                // Set fallbacks if not present
                // Handle stroke width according to its unit
                {
                    var unit = path.StrokeWidth;
                    // Unitless widths are in SVG coordinates and are scaled by the factor:
                    // stroke-width 2 with factor 0.5 gives 1. Other units go through ConvertToMm.
                    if (unit.Type == SvgUnitType.None || unit.Type == SvgUnitType.User) // unitless "42.0"
                    {
                        // Unitless values are scaled by the viewport transformation factor
                        strokeWidth = unit.Value * strokeWidthFactor;
                    }
                    else
                    {
                        // All other units - use direct conversion
                        strokeWidth = EmbeddedSvgElement.ConvertToMm(unit)!.Value;
                    }
                }
                // A stroke that is not a solid colour server falls back to black.
                var stroke = path.Stroke as SvgColourServer ?? new SvgColourServer(Color.FromArgb(0, 0, 0));

                bool hadNoStroke = false;
                if (stroke == SvgPaintServer.None || stroke == SvgPaintServer.NotSet)
                {
                    hadNoStroke = true;
                }
                // Paths other than cut paths count as unstroked when no stroke is specified
                if (extractPathType != CraftingPathType.cut && path.Stroke is null)
                {
                    // For cut extraction a null stroke is not flagged here; it has already become
                    // black above, so the shape stays stroked.
                    hadNoStroke = true;
                }

                // Pen extraction drops unstroked shapes; other path types keep them with Stroke
                // set to null.
                if (hadNoStroke && extractPathType == CraftingPathType.pen)
                    continue;

                //Calculate element matrix

                // We need to apply transformations in the right order - starting with the total matrix
                // and then applying each element's transform in sequence
                SKMatrix elementMatrix = SKMatrix.CreateIdentity();

                // Apply total matrix first (contains our scaling factors)
                elementMatrix = totalMatrix.PreConcat(TotalMatrix(path.Element));

                // Get path data and create path element
                if (!path.TryGetPathD(out var pathString))
                    continue;
                // Shapes that yield no path data, or whose data the cleanup rejects, produce no
                // element.
                if (PathElementHelpers.CleanupSvgPathDataOrReject(pathString) is not string svgPathData)
                    continue;

                PathElement? pt = null;
                // The transform is totalMatrix pre-concatenated with the shape's ancestor chain. A
                // point first goes through the shape's own and ancestor transforms, then the
                // viewBox mapping or fallback scale, and last the embedded element's matrix.
                pt = new PathElement()
                {
                    SvgPathData = svgPathData,
                    Transform = CraftingMatrix.FromSKMatrix(elementMatrix),
                    Fill = fillIsNone ? null : new CraftingDocumentRGB()
                    {
                        r = fill.Colour.R,
                        g = fill.Colour.G,
                        b = fill.Colour.B,
                    },
                    FillOpacity = fillOpacity,
                    FillRule = fillRule,
                    MaterialColor = FillToMaterialColor(fillIsNone, fill)
                    ?? defaultFill,
                    Stroke = hadNoStroke ? null : new CraftingDocumentRGB()
                    {
                        r = stroke.Colour.R,
                        g = stroke.Colour.G,
                        b = stroke.Colour.B,
                    },
                    StrokeOpacity = strokeOpacity,
                    StrokeWidth = strokeWidth,
                    IsProtected = embSvg.IsProtected
                };

                // Path data stays in the shape's own coordinates; only Transform places it in the
                // document.
                yield return pt;
            }
        }

        /// <summary>
        /// Walks from the element up to the root, post-concatenating each level's transforms. The
        /// element's own transform is therefore applied to points first and the outermost
        /// ancestor's last. Null gives identity.
        /// </summary>
        internal static SKMatrix TotalMatrix(SvgElement? elem)
        {
            SKMatrix mt = SKMatrix.CreateIdentity();

            while (elem is not null)
            {
                var m1 = ToMatrix(elem.Transforms);
                mt = mt.PostConcat(m1);
                elem = elem.Parent;
            }

            return mt;
        }
        /// <summary>
        /// SVG matrix(a,b,c,d,e,f) means x' = a·x + c·y + e and y' = b·x + d·y + f. This matches
        /// Skia's ScaleX, SkewX, TransX and SkewY, ScaleY, TransY, so the points map in order and
        /// the perspective row stays identity.
        /// </summary>
        internal static SKMatrix ToMatrix(SvgMatrix svgMatrix)
        {
            //Converting in to correct SKMatrix Type.
            return new SKMatrix()
            {
                ScaleX = svgMatrix.Points[0],
                SkewY = svgMatrix.Points[1],
                SkewX = svgMatrix.Points[2],
                ScaleY = svgMatrix.Points[3],
                TransX = svgMatrix.Points[4],
                TransY = svgMatrix.Points[5],
                Persp0 = 0,
                Persp1 = 0,
                Persp2 = 1
            };
        }
        /// <summary>
        /// Joins a transform list by pre-concatenation, so the last listed transform acts on points
        /// first. Example: translate(10,0) scale(2) maps (1,0) to (2,0), then (12,0). Null or empty
        /// lists give identity, and transform kinds not matched below are skipped.
        /// </summary>
        internal static SKMatrix ToMatrix(SvgTransformCollection? svgTransformCollection)
        {
            SKMatrix aggregatedMatrix = SKMatrix.CreateIdentity();

            if (svgTransformCollection is null)
                return aggregatedMatrix;

            foreach (var item in (List<SvgTransform>)svgTransformCollection)
            {
                if (item is SvgMatrix matrix)
                {
                    SKMatrix matrix1 = ToMatrix(matrix);
                    aggregatedMatrix = aggregatedMatrix.PreConcat(matrix1);
                }
                else if (item is SvgRotate rotate)
                {
                    // Rotates by degrees about (CenterX, CenterY).
                    SKMatrix matrix1 = SKMatrix.CreateRotationDegrees(rotate.Angle, rotate.CenterX, rotate.CenterY);
                    aggregatedMatrix = aggregatedMatrix.PreConcat(matrix1);
                }
                else if (item is SvgScale scale)
                {
                    SKMatrix matrix1 = SKMatrix.CreateScale(scale.X, scale.Y);
                    aggregatedMatrix = aggregatedMatrix.PreConcat(matrix1);
                }
                else if (item is SvgSkew skew)
                {
                    // SVG skew angles are in degrees and Skia takes the tangent: skewX(45) gives
                    // kx = 1.
                    float kx = (float)Math.Tan(Math.PI * skew.AngleX / 180);
                    float ky = (float)Math.Tan(Math.PI * skew.AngleY / 180);
                    SKMatrix matrix1 = SKMatrix.CreateSkew(kx, ky);
                    aggregatedMatrix = aggregatedMatrix.PreConcat(matrix1);
                }
                else if (item is SvgTranslate translate)
                {
                    SKMatrix matrix1 = SKMatrix.CreateTranslation(translate.X, translate.Y);
                    aggregatedMatrix = aggregatedMatrix.PreConcat(matrix1);
                }
            }

            return aggregatedMatrix;
        }
        /// <summary>
        /// Each AddCorner helper appends one command with invariant number formatting and returns
        /// its endpoint as the new current point.
        /// </summary>
        static (float, float) AddCornerM(float mx, float my, float currentX, float currentY, ref (StringBuilder sb, float rx, float ry) a)
        {
            a.sb.Append($"M{FloatToInvariant.ToStringInvariant(mx)},{FloatToInvariant.ToStringInvariant(my)} ");
            return (mx, my);
        }
        static (float, float) AddCornerL(float mx, float my, float currentX, float currentY, ref (StringBuilder sb, float rx, float ry) a)
        {
            a.sb.Append($"L{FloatToInvariant.ToStringInvariant(mx)},{FloatToInvariant.ToStringInvariant(my)} ");
            return (mx, my);
        }
        /// <summary>
        /// Uses the shared radii, no axis rotation, large-arc 0 and sweep 1. Each corner is the
        /// short quarter arc turning the same way the outline travels, which is clockwise on a
        /// y-down canvas.
        /// </summary>
        static (float, float) AddCornerA(float mx, float my, float currentX, float currentY, ref (StringBuilder sb, float rx, float ry) a)
        {
            a.sb.Append($"A " +
                $"{FloatToInvariant.ToStringInvariant(a.rx)} {FloatToInvariant.ToStringInvariant(a.ry)} " +
                $"0 " +
                $"0 1 " +
                $"{FloatToInvariant.ToStringInvariant(mx)} {FloatToInvariant.ToStringInvariant(my)} ");
            return (mx, my);
        }
        /// <summary>
        /// Thrown by FormRoundedRectangle when Skia reports a segment verb it does not convert.
        /// </summary>
        public class RoundedRectException : Exception { public RoundedRectException(string s) : base(s) { } }
        /// <summary>
        /// A common view over the supported shapes. Element is the node whose ancestor transforms
        /// place the path.
        /// </summary>
        interface SvgPathProxy
        {
            SvgFillRule FillRule { get; }
            float FillOpacity { get; }
            SvgPaintServer Fill { get; }
            SvgPaintServer Stroke { get; }
            float StrokeOpacity { get; }
            SvgUnit StrokeWidth { get; }
            bool TryGetPathD(out string pathD);
            SvgElement Element { get; }
        }
        class SvgPathProxy_Path : SvgPathProxy
        {
            private readonly SvgPath _path;

            public SvgPathProxy_Path(SvgPath path)
            {
                this._path = path;
            }

            SvgFillRule SvgPathProxy.FillRule => _path.FillRule;
            float SvgPathProxy.FillOpacity => _path.FillOpacity;
            SvgPaintServer SvgPathProxy.Fill => _path.Fill;
            SvgPaintServer SvgPathProxy.Stroke => _path.Stroke;
            float SvgPathProxy.StrokeOpacity => _path.StrokeOpacity;
            SvgUnit SvgPathProxy.StrokeWidth => _path.StrokeWidth;
            SvgElement SvgPathProxy.Element => _path;
            /// <summary>
            /// Returns the raw d attribute text, or false when the attribute is absent.
            /// </summary>
            bool SvgPathProxy.TryGetPathD(out string pathD) => _path.TryGetAttribute("d", out pathD!);
        }
        class SvgPathProxy_Rectangle : SvgPathProxy
        {
            private readonly SvgRectangle _rect;

            public SvgPathProxy_Rectangle(SvgRectangle rect)
            {
                this._rect = rect;
            }

            SvgFillRule SvgPathProxy.FillRule => _rect.FillRule;
            float SvgPathProxy.FillOpacity => _rect.FillOpacity;

            SvgPaintServer SvgPathProxy.Fill => _rect.Fill;

            SvgPaintServer SvgPathProxy.Stroke => _rect.Stroke;

            float SvgPathProxy.StrokeOpacity => _rect.StrokeOpacity;

            SvgUnit SvgPathProxy.StrokeWidth => _rect.StrokeWidth;

            SvgElement SvgPathProxy.Element => _rect;

            /// <summary>
            /// Corner radii must be unitless or user units, else false with an empty pathD.
            /// Position and size must be all unitless or all user units; a mix of the two is
            /// rejected with a null pathD. Any exception also returns false.
            /// </summary>
            bool SvgPathProxy.TryGetPathD(out string pathD)
            {
                try
                {
                    float? cornerX = null, cornerY = null;
                    if (!_rect.CornerRadiusX.IsNone)
                    {
                        if (!VerifyUnits(_rect.CornerRadiusX))
                        {
                            pathD = "";
                            return false;
                        }

                        cornerX = _rect.CornerRadiusX.Value;
                    }
                    if (!_rect.CornerRadiusY.IsNone)
                    {
                        if (!VerifyUnits(_rect.CornerRadiusY))
                        {
                            pathD = "";
                            return false;
                        }

                        cornerY = _rect.CornerRadiusY.Value;
                    }
                    var theSvgUnitTypes = new[] { _rect.X.Type, _rect.Y.Type, _rect.Width.Type, _rect.Height.Type };
                    if (!(theSvgUnitTypes.All(x => (x.Equals(SvgUnitType.None))) || theSvgUnitTypes.All(x => (x.Equals(SvgUnitType.User)))))
                    {
                        pathD = null!;
                        return false;
                    }

                    var x = _rect.X.Value;
                    var y = _rect.Y.Value;
                    var width = _rect.Width.Value;
                    var height = _rect.Height.Value;
                    // A rounded outline is built when any radius is given, unless both are exactly
                    // zero. A single 0 with the other missing still goes to FormRoundedRectangle.
                    if ((cornerX.HasValue || cornerY.HasValue) && !(cornerX == 0 && cornerY == 0))
                    {
                        return ConvertSvgToCuttingPathExtension.FormRoundedRectangle(cornerX, cornerY, x, y, width, height, out pathD);
                    }
                    else
                    {
                        var NW = FloatToInvariant.ToStringInvariant(x);
                        var NS = FloatToInvariant.ToStringInvariant(y);
                        var SE = FloatToInvariant.ToStringInvariant(x + width);
                        var SW = FloatToInvariant.ToStringInvariant(y + height);
                        // Example: x=1, y=2, width=3, height=4 gives "M1,2 L4,2 4,6 1,6z". The
                        // pairs after L are implicit line-tos.
                        pathD = $"M{NW},{NS} L{SE},{NS} {SE},{SW} {NW},{SW}z";
                        return true;
                    }
                }
                catch { pathD = null!; return false; }
            }
        }
        /// <summary>
        /// Geometry comes from values checked and passed in at construction; only styling is read
        /// from the element.
        /// </summary>
        class SvgPathProxy_EllipseOrCircle : SvgPathProxy
        {
            private readonly SvgElement _elem;
            private readonly float _radiusX;
            private readonly float _radiusY;
            private readonly float _centreX;
            private readonly float _centreY;

            public SvgPathProxy_EllipseOrCircle(SvgElement elem, float radiusX, float radiusY, float centreX, float centreY)
            {
                this._elem = elem;
                this._radiusX = radiusX;
                this._radiusY = radiusY;
                this._centreX = centreX;
                this._centreY = centreY;
            }

            SvgFillRule SvgPathProxy.FillRule => _elem.FillRule;
            float SvgPathProxy.FillOpacity => _elem.FillOpacity;
            SvgPaintServer SvgPathProxy.Fill => _elem.Fill;
            SvgPaintServer SvgPathProxy.Stroke => _elem.Stroke;
            float SvgPathProxy.StrokeOpacity => _elem.StrokeOpacity;
            SvgUnit SvgPathProxy.StrokeWidth => _elem.StrokeWidth;
            SvgElement SvgPathProxy.Element => _elem;
            bool SvgPathProxy.TryGetPathD(out string pathD)
            {
                float v = 0.55191505f;
                // Thirteen unit-circle points: start at the top (0,-1), then for each quarter two
                // control points offset by v along the tangent and an endpoint, passing right,
                // bottom and left, and back to the top. XY scales and moves each one.
                var pts = new (float, float)[] { (0, -1), (v, -1), (1, -v), (1, 0), (1, v), (v, 1), (0, 1), (-v, 1), (-1, v), (-1, 0), (-1, -v), (-v, -1), (0, -1) }.Select(x => XY(x)).ToArray();
                StringBuilder sb = new StringBuilder();

                foreach ((var v2, var count) in pts.Select((v, c) => (v, c)))
                {
                    var (x, y) = v2;
                    string prefix = "";
                    // Index 0 opens with M. Indices 1, 4, 7 and 10 start the four C commands, and
                    // each C takes three points.
                    if (count == 0) prefix = "M";
                    else if ((count - 1) % 3 == 0) prefix = "C";
                    sb.Append($"{prefix}{FloatToInvariant.ToStringInvariant(x)},{FloatToInvariant.ToStringInvariant(y)} ");
                }

                sb.Append('Z');
                pathD = sb.ToString();
                return true;
            }
            (float, float) XY((float, float) xy)
            {
                // Example: radii 10 and 5 with centre (50,50) map (1,0) to (60,50) and (0,-1) to
                // (50,45).
                var absX = (xy.Item1 * _radiusX) + _centreX;
                var absY = (xy.Item2 * _radiusY) + _centreY;

                return (absX, absY);
            }
        }
        /// <summary>
        /// Reads coordinates from a flat list in which x and y alternate.
        /// </summary>
        class SvgPathProxy_Poly : SvgPathProxy
        {
            private readonly SvgElement _elem;
            private readonly SvgPointCollection _points;
            private readonly bool _isClosed;

            public SvgPathProxy_Poly(SvgElement elem, SvgPointCollection points, bool isClosed)
            {
                this._elem = elem;
                this._isClosed = isClosed;
                this._points = points;
            }

            SvgFillRule SvgPathProxy.FillRule => _elem.FillRule;
            float SvgPathProxy.FillOpacity => _elem.FillOpacity;
            SvgPaintServer SvgPathProxy.Fill => _elem.Fill;
            SvgPaintServer SvgPathProxy.Stroke => _elem.Stroke;
            float SvgPathProxy.StrokeOpacity => _elem.StrokeOpacity;
            SvgUnit SvgPathProxy.StrokeWidth => _elem.StrokeWidth;
            SvgElement SvgPathProxy.Element => _elem;
            bool SvgPathProxy.TryGetPathD(out string pathD)
            {
                StringBuilder sb = new StringBuilder();
                float x = 0, y = 0;

                // An even index stores x and an odd index writes the pair. Example: "0 0 10 0 10
                // 10" gives "M0,0 L10,0 10,10 ", and a polygon adds Z. A trailing unpaired x is
                // ignored. No points gives "" or "Z", still returning true.
                foreach ((var v, var count) in _points.Select((v, c) => (v, c)))
                {
                    string prefix = "";
                    if (count % 2 == 0)
                        x = v.Value;
                    else
                    {
                        y = v.Value;

                        // Only the first pair gets M and the second L; later pairs have no prefix
                        // and are implicit line-tos.
                        int switchNum = count / 2;
                        if (switchNum == 0)
                            prefix = "M";
                        if (switchNum == 1)
                            prefix = "L";
                        sb.Append($"{prefix}{FloatToInvariant.ToStringInvariant(x)},{FloatToInvariant.ToStringInvariant(y)} ");
                    }
                }
                if (_isClosed)
                    sb.Append('Z');
                pathD = sb.ToString();
                return true;
            }
        }
        /// <summary>
        /// Returns the fill's RGB, or null when the fill is none; the caller then uses the white
        /// default.
        /// </summary>
        static System.Nullable<CraftingDocumentRGB> FillToMaterialColor(bool fillIsNone, SvgColourServer fill)
        {
            if (!fillIsNone)
            {
                return new CraftingDocumentRGB()
                {
                    r = fill.Colour.R,
                    g = fill.Colour.G,
                    b = fill.Colour.B,
                };
            }
            else
            {
                return null;
            }
        }
    }
}
