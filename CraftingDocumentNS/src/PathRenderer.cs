/*
 * Draws and measures one crafting path element on a SkiaSharp canvas according to its path type. A
 * caller fills in the element, canvas, untransformed path, ctm and draw parameters, then calls
 * Bound for the rectangle the drawing covers or Draw to paint it. Both dispatch on PathType to a
 * per-type method, and every drawing pass paints a copy of the path transformed by ctm, so the
 * widths given to each paint are not scaled by ctm. Most types layer several strokes from widest
 * to narrowest, so each later pass sits inside the earlier ones and leaves a visible band around
 * itself.
 */
using SkiaSharp;
using System;

namespace CraftingDocumentNS
{
    /// <summary>
    /// Renders crafting paths
    /// </summary>
    class PathRenderer
    {
        /// <summary>
        /// Source of every style value. The private properties below read through to it on each
        /// access, so changes to the element show up on the next Draw or Bound.
        /// </summary>
        public ICraftingDocumentPathElement elem;
        public SKCanvas canvas; // Canvas should already have been scaled into draw units (e.g. inches, mm, dips)
        /// <summary>
        /// Draw and bound code transforms by ctm at draw time. Bounds and drawing both work on
        /// transformed copies of this path.
        /// </summary>
        public SKPath path; // this path should be untransformed
        public SKMatrix ctm; // matrix used to transform this path

        /// <summary>
        /// Supplies unit conversion (DipsToDrawUnits, AdjustStrokeWidthForMinimumDips) and the
        /// flags that switch single-outline, multiply, border, fill-removal and antialias modes.
        /// </summary>
        public CanvasDrawParams drawParams;

        /// <summary>
        /// Read-through shortcuts to the element, so the per-type methods can use bare names.
        /// </summary>
        float? FillOpacity => elem.FillOpacity;
        CraftingDocumentRGB? Fill => elem.Fill;
        CraftingDocumentRGB? Stroke => elem.Stroke;
        float? StrokeWidth => elem.StrokeWidth;
        float? StrokeCutLength => elem.StrokeCutLength;
        float? StrokeGapLength => elem.StrokeGapLength;
        float? StrokeOpacity => elem.StrokeOpacity;
        string PenType => elem.PenType;
        CraftingPathType PathType => elem.PathType;
        CraftingGuideColor? GuideColor => elem.GuideColor;
        string SvgPathData => elem.SvgPathData;

        /// <summary>
        /// Original path is transformed. Methods we call to draw utilize transformed coordiantes.
        /// This utility method helps us make a transformed copy of the original that is safe to destroy.
        /// </summary>
        /// <returns></returns>
        SKPath MakePathCopyForUntransformedStrokeWidths()
        {
            // Copying before transforming keeps the shared path field untransformed for later
            // calls. Because ctm moves the points rather than the canvas, a stroke width set on
            // the paint afterwards keeps its size whatever ctm's scale.
            var transformedPath = new SKPath(path);
            transformedPath.Transform(ctm);
            return transformedPath;
        }

        internal SKRect? Bound()
        {
            // Each per-type method picks the margin added around the path. An unknown type, like
            // an empty path, yields null.
            switch (PathType)
            {
                case CraftingPathType.print:
                    return BoundPrintType(canvas, drawParams, path);
                case CraftingPathType.pen:
                    return BoundPenType(canvas, drawParams, path);
                case CraftingPathType.cut:
                    return BoundCutType(canvas, elem, drawParams, path);
                case CraftingPathType.perforated_cut:
                    return BoundPerforatedCutType(canvas, drawParams, path);
                case CraftingPathType.score:
                    return BoundScoreType(canvas, drawParams, path);
                case CraftingPathType.engrave:
                    return BoundEngraveType(canvas, drawParams, path);
                case CraftingPathType.deboss:
                    return BoundDebossType(canvas, drawParams, path);
                case CraftingPathType.guide:
                    return BoundGuideType(canvas, drawParams, path);
                default:
                    return null;
            }
        }

        public void Draw()
        {
            // With doSave false, disposal restores the canvas to the save count it had here,
            // undoing any saves left by the draw methods.
            using (new SKAutoCanvasRestore(canvas, false))
            {
                try
                {
                    // There is no default branch, so a type without a case draws nothing.
                    switch (PathType)
                    {
                        case CraftingPathType.print:
                            DrawPrintType(canvas, drawParams, path);
                            break;
                        case CraftingPathType.pen:
                            DrawPenType(canvas, drawParams, path);
                            break;
                        case CraftingPathType.cut:
                            DrawCutType(canvas, elem, drawParams, path);
                            break;
                        case CraftingPathType.perforated_cut:
                            DrawPerforatedCutType(canvas, drawParams, path);
                            break;
                        case CraftingPathType.score:
                            DrawScoreType(canvas, elem, drawParams, path);
                            break;
                        case CraftingPathType.engrave:
                            DrawEngraveType(canvas, drawParams, path);
                            break;
                        case CraftingPathType.deboss:
                            DrawDebossType(canvas, drawParams, path);
                            break;
                        case CraftingPathType.guide:
                            DrawGuideType(canvas, drawParams, path);
                            break;
                    }
                }
                catch (NotImplementedException)
                {
                    // silently catch exception for debugging purposes
                }
            }
        }

        /// <summary>
        /// Opacity of the translucent halo passes used by pen, perforated cut, engrave and deboss
        /// drawing.
        /// </summary>
        float StrokeOpacityForWhiteEdgingLine => 0.5f;
        /// <summary>
        /// Width of one edging band, converted with DipsToDrawUnits at draw time. With a 1-dip core
        /// c and this band e, the widths c+e, c+2e and c+3e come to 3, 5 and 7 dips.
        /// </summary>
        float ExtraStrokeWidthForWhiteEdgingLineInDips => 2.0f;

        /// <summary>
        /// Applies the same fill and stroke visibility test as DrawPrintType to choose the margin.
        /// </summary>
        SKRect? BoundPrintType(SKCanvas canvas, CanvasDrawParams drawParams, SKPath path)
        {
            var fill = Fill;

            var fillOpacity = FillOpacity ?? 1f;

            // A missing width counts as zero here, while DrawPrintType uses 1.
            var strokeWidth = (StrokeWidth == null) ? 0 : drawParams.AdjustStrokeWidthForMinimumDips(StrokeWidth.Value);

            var stroke = Stroke;

            var strokeOpacity = this.StrokeOpacity ?? 1f;

            bool hasFill = fill != null && fillOpacity > 0 ? true : false;
            bool hasStroke = stroke != null && strokeWidth > 0 && strokeOpacity > 0 ? true : false;

            // When nothing is visible the draw method paints a hairline, so the bounds still get a
            // 0.1 margin instead of none.
            if (!hasFill && !hasStroke) return BoundsUntransformed(0.1f);

            // Only the stroke widens the bounds, since the fill lies inside the path's own tight
            // bounds.
            return BoundsUntransformed(strokeWidth);
        }

        void DrawPrintType(SKCanvas canvas, CanvasDrawParams drawParams, SKPath path)
        {
            var fill = Fill;

            var fillOpacity = FillOpacity ?? 1f;

            var strokeWidth = StrokeWidth ?? 1;

            var stroke = Stroke;

            var strokeOpacity = this.StrokeOpacity ?? 1f;

            // Example: Fill set with FillOpacity 0 and no Stroke gives neither flag, so the black
            // hairline branch runs.
            bool hasFill = fill != null && fillOpacity > 0 ? true : false;
            bool hasStroke = stroke != null && strokeWidth > 0 && strokeOpacity > 0 ? true : false;

            if(!hasFill && !hasStroke)
            {
                
                // Opaque black, with 0.1 raised to the minimum visible width, so an otherwise
                // invisible element still shows its outline.
                DrawFixedWidthStrokeOnly(canvas, new CraftingDocumentRGB { r = 0, g = 0, b = 0 }, drawParams.AdjustStrokeWidthForMinimumDips(0.1f), 1, drawParams, path);
                return;
            }

            // else...
            var transformedPath = MakePathCopyForUntransformedStrokeWidths();
            // The width here is the element's own value, without the minimum-dips adjustment used
            // by the hairline and pen paths.
            DrawOriginal(canvas, drawParams, transformedPath, fill, fillOpacity, strokeWidth, stroke, strokeOpacity);
        }

        /// <summary>
        /// Uses the same minimum-adjusted width as the pen line; the 2-dip halo is not added to the
        /// margin.
        /// </summary>
        SKRect? BoundPenType(SKCanvas canvas, CanvasDrawParams drawParams, SKPath path)
        {
            var strokeWidth = (StrokeWidth ?? 0);
            var adjustedStrokeWidth = drawParams.AdjustStrokeWidthForMinimumDips(strokeWidth);
            return BoundsUntransformed(adjustedStrokeWidth);
        }

        void DrawPenType(SKCanvas canvas, CanvasDrawParams drawParams, SKPath path)
        {
            // Starts white for the halo pass and is reassigned to the pen colour for the top pass.
            CraftingDocumentRGB color = new CraftingDocumentRGB { r = 255, g = 255, b = 255 };

            var strokeWidth = (StrokeWidth ?? 1); // missing stroke width defaults to 1 mm
            var adjustedStrokeWidth = drawParams.AdjustStrokeWidthForMinimumDips(strokeWidth);

            // draw backside halo in the form of a stroked white line
            var extraStrokeWidthForEdgingLine = drawParams.DipsToDrawUnits(ExtraStrokeWidthForWhiteEdgingLineInDips);
            {
                // The halo is 2 dips wider than the pen line, so 1 dip of translucent white shows
                // on each side of it.
                var paddedAdjustedStrokeWidth = adjustedStrokeWidth + extraStrokeWidthForEdgingLine;

                DrawFixedWidthStrokeOnly(canvas, color, paddedAdjustedStrokeWidth, StrokeOpacityForWhiteEdgingLine, drawParams, path);
            }

            // draw frontside pen stroke
            {
                color = Stroke ?? new CraftingDocumentRGB { r = 0, g = 0, b = 0 }; // missing stroke defaults to black
                DrawFixedWidthStrokeOnly(canvas, color, adjustedStrokeWidth, 1, drawParams, path);
            }
        }


        // utility method that bounds fill and stroke where stroke is centered on the path and spreads out evenly,
        // into effectively a rectangular path
        SKRect? BoundsUntransformed(float strokeWidthInMm)
        {
            // This transforms a copy of the shared path, so the bounds are in the same space as the
            // drawn copies.
            var transformedPath = MakePathCopyForUntransformedStrokeWidths();
            SKRect rectBounds = transformedPath.TightBounds;
            if (rectBounds.IsEmpty)
            {
                // An empty path has no drawable area, so callers get null rather than a zero-sized
                // rectangle.
                return null;
            }

            // The stroke is centred on the path, so half its width extends on each side. A 10 by 4
            // box with width 2 becomes 12 by 6.
            rectBounds.Inflate(strokeWidthInMm * 0.5f, strokeWidthInMm * 0.5f);

            return rectBounds;
        }

        /// <summary>
        /// A fixed 0.1 margin, independent of the dip-based widths the cut draw passes use.
        /// </summary>
        SKRect? BoundCutType(SKCanvas canvas, ICraftingDocumentPathElement elem, CanvasDrawParams drawParams, SKPath path)
        {
            return BoundsUntransformed(0.1f);
        }

        void DrawCutType(SKCanvas canvas, ICraftingDocumentPathElement elem, CanvasDrawParams drawParams, SKPath path)
        {
            // decide whether there is a material matte fill
            // would only have one if the svg.path.d contains a close command, meaning goes back to start
            // The spec doesn't say that this is allowed but it seems like a good approach
            CraftingDocumentRGB? fillColor = null;


            // A plain substring test, so any z or Z anywhere in the path data counts as closed,
            // even when only one subpath closes.
            if (SvgPathData.Contains("z") || SvgPathData.Contains("Z"))
            { // description says that this indicates that the path has been closed and can be fillable
                fillColor = elem.MaterialColor;
            }

            var transformedPath = MakePathCopyForUntransformedStrokeWidths();

            // e, the edging band width of 2 dips in canvas units.
            var extraStrokeWidthForEdgingLine = drawParams.DipsToDrawUnits(ExtraStrokeWidthForWhiteEdgingLineInDips);

            // choose colors of each pass based on materialFill
            var color = elem.MaterialColor;

            // c, the 1-dip core line. Every cut width below is built from c and e.
            var cutLineStrokeWidth = drawParams.DipsToDrawUnits(1.0f);

            // Cleared before the edging width is chosen, so a path whose fill is removed gets the
            // wide material band.
            if (drawParams.RemoveFillForCutPaths)
                fillColor = null;

            var cutLineColor = color;
            // c+2e, 5 dips: the outer band painted in material colour behind the white and black
            // passes.
            var whiteEdgingLineStrokeWidth = (cutLineStrokeWidth + extraStrokeWidthForEdgingLine + extraStrokeWidthForEdgingLine);

            if (fillColor != null)
            { // missing bed color does not require a white edging line, because paths should trace material outlines
                // With a material fill, the outer stroke shrinks to the core width, so the fill
                // edge meets the later passes directly.
                whiteEdgingLineStrokeWidth = cutLineStrokeWidth;
            }

            bool drawSingleOutline = false;
            // Single-outline mode replaces the three stroke passes with one black core-width
            // stroke, plus any fill, and returns right after it.
            if(drawParams.DrawSingleOutline) {
                drawSingleOutline = true;
                cutLineColor = new CraftingDocumentRGB { r = 0, g = 0, b = 0 };
                whiteEdgingLineStrokeWidth = cutLineStrokeWidth;
            }

            // here's the original.
            DrawOriginal(canvas, drawParams, transformedPath, fillColor, 1.0f, whiteEdgingLineStrokeWidth, cutLineColor, 1.0f);

            if (drawSingleOutline) {
                return;
            }

            // And here's the rest of the drawing of lines

            CraftingDocumentRGB whiteStrokeColor = new CraftingDocumentRGB { r = 255, g = 255, b = 255 };
            CraftingDocumentRGB blackStrokeColor = new CraftingDocumentRGB { r = 0, g = 0, b = 0 };

            // White at c+e (3 dips) over the 5-dip material band, then black at c (1 dip) on top.
            // Each side shows 1 dip of material and 1 dip of white around a 1-dip black core.
            DrawOriginal(canvas, drawParams, transformedPath, null, 0, cutLineStrokeWidth + extraStrokeWidthForEdgingLine, whiteStrokeColor, 1);

            DrawOriginal(canvas, drawParams, transformedPath, null, 0, cutLineStrokeWidth, blackStrokeColor, 1);
        }

        SKRect? BoundPerforatedCutType(SKCanvas canvas, CanvasDrawParams drawParams, SKPath path)
        {
            return BoundsUntransformed(0.1f);
        }

        void DrawPerforatedCutType(SKCanvas canvas, CanvasDrawParams drawParams, SKPath path)
        {
            // decide whether there is a material matte fill
            // would only have one if the svg.path.d contains a close command, meaning goes back to start
            // The spec doesn't say that this is allowed but it seems like a good approach
            bool hasMaterialFill = (SvgPathData.Contains("z") || SvgPathData.Contains("Z")) ? true : false;

            var materialColor = elem.MaterialColor;

            var cutLineStrokeWidth = drawParams.DipsToDrawUnits(1.0f);

            // The 3 on, 3 off defaults are in canvas draw units, because the dash is applied to
            // the ctm-transformed copy.
            var cutLength = StrokeCutLength ?? 3f;
            var gapLength = StrokeGapLength ?? 3f;

            CraftingDocumentRGB? fill = null;

            var transformedPath = MakePathCopyForUntransformedStrokeWidths();


            var extraStrokeWidthForEdgingLine = drawParams.DipsToDrawUnits(ExtraStrokeWidthForWhiteEdgingLineInDips);

            var blackCutLength = cutLength + extraStrokeWidthForEdgingLine;
            var blackGapLength = gapLength - extraStrokeWidthForEdgingLine;

            // Single-outline mode draws one solid black core-width line, without dashes, and
            // returns.
            if (drawParams.DrawSingleOutline)
            {
                materialColor = new CraftingDocumentRGB { r = 0, b = 0, g = 0 };
                DrawOriginal(canvas, drawParams, transformedPath, fill, 1.0f, cutLineStrokeWidth, materialColor, 1.0f);
                return;
            }

            var whiteEdgingLineStrokeWidth = (cutLineStrokeWidth + extraStrokeWidthForEdgingLine + extraStrokeWidthForEdgingLine);

            // draw backside halo in the form of a stroked path
            {
                // Both halo passes are solid and half opaque: material at 5 dips, then white at 3
                // dips. Only the black dashes on top show the perforation.
                DrawFixedWidthStrokeOnly(canvas, materialColor, whiteEdgingLineStrokeWidth, StrokeOpacityForWhiteEdgingLine, drawParams, path);
            }

            {
                var whiteColor = new CraftingDocumentRGB { r = 255, g = 255, b = 255 };

                DrawFixedWidthStrokeOnly(canvas, whiteColor, cutLineStrokeWidth + extraStrokeWidthForEdgingLine, StrokeOpacityForWhiteEdgingLine, drawParams, path);
            }

            {
                var blackColor = new CraftingDocumentRGB { r = 0, g = 0, b = 0 };
                // Undoes the offsets applied earlier, so the dash pattern drawn is exactly
                // cutLength on and gapLength off; the defaults give 3 and 3.
                blackCutLength -= extraStrokeWidthForEdgingLine;
                blackGapLength += extraStrokeWidthForEdgingLine;
                // Opaque black dashes 1 dip wide. Phase 0 starts the pattern on a dash, and
                // because fill is null only the stroke pass paints.
                DrawDashedStroke(canvas, drawParams, transformedPath, blackColor, cutLineStrokeWidth, blackCutLength, blackGapLength, 0, 1, fill);
            }
        }

        SKRect? BoundScoreType(SKCanvas canvas, CanvasDrawParams drawParams, SKPath path)
        {
            // The bound uses a minimum-adjusted 0.2 width, not the dip widths of the score passes.
            var strokeWidth = drawParams.AdjustStrokeWidthForMinimumDips(0.2f);
            return BoundsUntransformed(strokeWidth);
        }

        void DrawScoreType(SKCanvas canvas, ICraftingDocumentPathElement elem, CanvasDrawParams drawParams, SKPath path)
        {
            if (drawParams.DrawSingleOutline)
            {
                // draw path
                var transformedPath = MakePathCopyForUntransformedStrokeWidths();
                var blackColor = new CraftingDocumentRGB { r = 0, b = 0, g = 0 };
                var blackStrokeWidth = drawParams.DipsToDrawUnits(1);
                DrawOriginal(canvas, drawParams, transformedPath, null, 1, blackStrokeWidth, blackColor, 1);
                return;
            }

            // Three layers: material at 3 dips, black at 2 dips, then a white 1-dip dashed line.
            // Each side of the white dashes shows 0.5 dip of black and 0.5 dip of material.
            var strokeWidth = drawParams.DipsToDrawUnits(3);
            DrawFixedWidthStrokeOnly(canvas, elem.MaterialColor, strokeWidth, 1, drawParams, path);

            strokeWidth = drawParams.DipsToDrawUnits(2);
            DrawFixedWidthStrokeOnly(canvas, new CraftingDocumentRGB { r = 0, g = 0, b = 0 },
                strokeWidth, 1.0f, drawParams, path);

            strokeWidth = drawParams.DipsToDrawUnits(1);
            var midPathStrokeWidth = drawParams.DipsToDrawUnits(2);

            // This paint is built directly instead of through the helpers, so UseForMultiply and
            // IsAntialiased don't affect this pass. Butt caps keep each dash and gap exactly 2
            // dips long.
            using (SKPaint midPathLinePaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColors.White,
                StrokeWidth = strokeWidth,
                StrokeCap = SKStrokeCap.Butt,
                PathEffect = SKPathEffect.CreateDash(new float[] { midPathStrokeWidth, midPathStrokeWidth }, 0)
            })
            {
                var transformedPath = MakePathCopyForUntransformedStrokeWidths();
                canvas.DrawPath(transformedPath, midPathLinePaint);
            }
        }

        SKRect? BoundEngraveType(SKCanvas canvas, CanvasDrawParams drawParams, SKPath path)
        {
            var strokeWidth = drawParams.AdjustStrokeWidthForMinimumDips(0.3f);
            return BoundsUntransformed(strokeWidth);
        }

        void DrawEngraveType(SKCanvas canvas, CanvasDrawParams drawParams, SKPath path)
        {
            var color = elem.MaterialColor;

            var cutLineStrokeWidth = drawParams.DipsToDrawUnits(1.0f);
            var extraStrokeWidthForEdgingLine = drawParams.DipsToDrawUnits(ExtraStrokeWidthForWhiteEdgingLineInDips);

            // Single-outline mode, shared with score and deboss, draws one black 1-dip stroke with
            // no fill.
            if (drawParams.DrawSingleOutline)
            {
                var transformedPath = MakePathCopyForUntransformedStrokeWidths();
                var blackColor = new CraftingDocumentRGB { r = 0, b = 0, g = 0 };
                var blackStrokeWidth = drawParams.DipsToDrawUnits(1);
                DrawOriginal(canvas, drawParams, transformedPath, null, 1, blackStrokeWidth, blackColor, 1);
                return;
            }

            // draw backside halo in the form of a stroked material-coloured line
            {
                // c+3e gives 7 dips of material at half opacity, then 5 dips of white at half
                // opacity, then 3 dips of opaque black. The result is a black core with 1-dip
                // translucent white and material bands on each side.
                var paddedAdjustedStrokeWidth = cutLineStrokeWidth + extraStrokeWidthForEdgingLine + extraStrokeWidthForEdgingLine + extraStrokeWidthForEdgingLine;
                DrawFixedWidthStrokeOnly(canvas, color, paddedAdjustedStrokeWidth, StrokeOpacityForWhiteEdgingLine, drawParams, path);
            }

            {
                color = new CraftingDocumentRGB { r = 255, g = 255, b = 255 }; // White
                var paddedAdjustedStrokeWidth = cutLineStrokeWidth + extraStrokeWidthForEdgingLine + extraStrokeWidthForEdgingLine;
                DrawFixedWidthStrokeOnly(canvas, color, paddedAdjustedStrokeWidth, StrokeOpacityForWhiteEdgingLine, drawParams, path);
            }

            // draw frontside engraving path
            {
                color = new CraftingDocumentRGB { r = 0, g = 0, b = 0 }; // Black
                var paddedAdjustedStrokeWidth = cutLineStrokeWidth + extraStrokeWidthForEdgingLine;
                DrawFixedWidthStrokeOnly(canvas, color, paddedAdjustedStrokeWidth, 1, drawParams, path);
            }
        }

        SKRect? BoundDebossType(SKCanvas canvas, CanvasDrawParams drawParams, SKPath path)
        {
            var strokeWidth = drawParams.AdjustStrokeWidthForMinimumDips(0.2f);
            return BoundsUntransformed(strokeWidth);
        }

        void DrawDebossType(SKCanvas canvas, CanvasDrawParams drawParams, SKPath path)
        {
            var color = elem.MaterialColor;

            // BASED ON DESIGN MOCKUP
            // 1mm = measurements outer halo = 1 Edge Color.
            // 1mm = middle stroke of deboss cut = Mat Stroke Color.
            // 1mm = inner stroke of Mylar Cut = White.

            var cutLineStrokeWidth = drawParams.DipsToDrawUnits(1.0f);
            var extraStrokeWidthForEdgingLine = drawParams.DipsToDrawUnits(ExtraStrokeWidthForWhiteEdgingLineInDips);

            if (drawParams.DrawSingleOutline)
            {
                var transformedPath = MakePathCopyForUntransformedStrokeWidths();
                var blackColor = new CraftingDocumentRGB { r = 0, b = 0, g = 0 };
                var blackStrokeWidth = drawParams.DipsToDrawUnits(1);
                DrawOriginal(canvas, drawParams, transformedPath, null, 1, blackStrokeWidth, blackColor, 1);
                return;
            }

            // draw backside halo in the form of a stroked material-coloured line
            {
                // Same 7, 5 and 3 dip layout as engrave, but the inner two colours swap and both
                // are opaque: black at 5 dips, then a white core at 3 dips.
                var paddedAdjustedStrokeWidth = cutLineStrokeWidth + extraStrokeWidthForEdgingLine + extraStrokeWidthForEdgingLine + extraStrokeWidthForEdgingLine;
                DrawFixedWidthStrokeOnly(canvas, color, paddedAdjustedStrokeWidth, StrokeOpacityForWhiteEdgingLine, drawParams, path);
            }

            {
                // cut line thing
                color = new CraftingDocumentRGB { r = 0, g = 0, b = 0 }; // Black
                var paddedAdjustedStrokeWidth = cutLineStrokeWidth + extraStrokeWidthForEdgingLine + extraStrokeWidthForEdgingLine;
                DrawFixedWidthStrokeOnly(canvas, color, paddedAdjustedStrokeWidth, 1, drawParams, path);
            }

            // draw frontside deboss path
            {
                color = new CraftingDocumentRGB { r = 255, g = 255, b = 255 }; // White
                var paddedAdjustedStrokeWidth = cutLineStrokeWidth + extraStrokeWidthForEdgingLine;
                DrawFixedWidthStrokeOnly(canvas, color, paddedAdjustedStrokeWidth, 1, drawParams, path);
            }
        }

        SKRect? BoundGuideType(SKCanvas canvas, CanvasDrawParams drawParams, SKPath path)
        {
            var strokeWidth = drawParams.AdjustStrokeWidthForMinimumDips(0.2f);
            return BoundsUntransformed(strokeWidth);
        }

        void DrawGuideType(SKCanvas canvas, CanvasDrawParams drawParams, SKPath path)
        {
            // Red is both the fallback for a missing GuideColor and the result of the Red case.
            CraftingDocumentRGB defaultGuideColor = new CraftingDocumentRGB { r = 255, g = 0, b = 0 }; // Red

            // An enum value without its own case reaches default, which shares Red's branch.
            CraftingDocumentRGB StrokeColour()
            {
                if (GuideColor == null) return defaultGuideColor;

                switch (GuideColor.Value)
                {
                    // https://stackoverflow.com/questions/2241447/what-is-the-default-rgb-values-of-the-colors-red-yellow-blue-green-white-an
                    default:
                    case CraftingGuideColor.Red:
                        return defaultGuideColor;
                    case CraftingGuideColor.Yellow:
                        return new CraftingDocumentRGB { r = 255, g = 255, b = 0 };
                    case CraftingGuideColor.Green:
                        return new CraftingDocumentRGB { r = 0, g = 255, b = 0 };
                    case CraftingGuideColor.Cyan:
                        return new CraftingDocumentRGB { r = 0, g = 255, b = 255 };
                    case CraftingGuideColor.Blue:
                        return new CraftingDocumentRGB { r = 0, g = 0, b = 255 };
                    case CraftingGuideColor.Magenta:
                        return new CraftingDocumentRGB { r = 255, g = 0, b = 255 };
                }
            }

            var DefaultGuideStrokeOpacity = 0.5f;
            var strokeWidth = drawParams.AdjustStrokeWidthForMinimumDips(0.2f);
            var transformedPath = MakePathCopyForUntransformedStrokeWidths();
            // No fill is drawn. The element's StrokeOpacity is used when set, otherwise 0.5.
            DrawOriginal(canvas, drawParams, transformedPath, null, 1, strokeWidth, StrokeColour(), StrokeOpacity ?? DefaultGuideStrokeOpacity);
        }

        /// <summary>
        /// Paints an already transformed path: fill first, then stroke, so the stroke covers the
        /// fill edge. A null colour skips its pass, and alpha is opacity times 255 truncated, so
        /// 0.5 gives 127.
        /// </summary>
        static void DrawOriginal(SKCanvas canvas, CanvasDrawParams drawParams, SKPath path,
            CraftingDocumentRGB? fill, float fillOpacity,
            float strokeWidth,
            CraftingDocumentRGB? stroke, float strokeOpacity)
        {

            // Multiply mode sets both opacities to 0.5, whatever values were passed in.
            if (drawParams.UseForMultiply)
            {
                fillOpacity = 0.5f;
                strokeOpacity = 0.5f;
            }

            // Checked after the multiply override, so when both flags are set the border setting
            // wins and everything draws opaque.
            if(drawParams.UsedForBorder)
            {
                fillOpacity = 1;
                strokeOpacity = 1;
            }

            // Pass 1 builds the fill paint and pass 2 the stroke paint. A pass with no colour
            // leaves paint null and draws nothing.
            foreach (var renderFill in new int[]{ 1, 2 }) {
                SKPaint paint = null;
                if(renderFill == 1 && fill != null) {
                    var dipColor = fill.Value;
                    paint = new SKPaint
                    {
                        Style = SKPaintStyle.Fill,
                        Color = new SKColor(dipColor.r, dipColor.g, dipColor.b, (byte)(fillOpacity * 255))
                    };
                }
                if(renderFill == 2 && stroke != null) {
                    var dipColor = stroke.Value;
                    paint = new SKPaint
                    {
                        Style = SKPaintStyle.Stroke,
                        Color = new SKColor(dipColor.r, dipColor.g, dipColor.b, (byte)(strokeOpacity * 255)),
                        StrokeWidth = strokeWidth,
                    };
                }

                if (path != null && paint != null)
                {
                    // Antialiasing is only ever switched on here. A false flag leaves the paint's
                    // own default.
                    if (drawParams.IsAntialiased) paint.IsAntialias = drawParams.IsAntialiased;
                    canvas.DrawPath(path, paint);
                }
            }
        }

        /// <summary>
        /// Unlike DrawOriginal, the fill ignores any opacity: it is opaque normally, alpha 127 in
        /// multiply mode, and there is no border override. strokeOn and strokeOff are the dash
        /// lengths, and strokeStart is the dash phase.
        /// </summary>
        static void DrawDashedStroke(SKCanvas canvas, CanvasDrawParams drawParams, SKPath path,
            CraftingDocumentRGB? stroke, float strokeWidth, float strokeOn, float strokeOff, float strokeStart, float strokeOpacity,
            CraftingDocumentRGB? fill)
        {

            if(drawParams.UseForMultiply)
            {
                strokeOpacity = 0.5f;
            }

            foreach (var renderFill in new int[] { 1, 2 })
            {
                SKPaint paint = null;
                if (renderFill == 1 && fill != null)
                {
                    var dipColor = fill.Value;
                    if (drawParams.UseForMultiply)
                    {
                        paint = new SKPaint
                        {
                            Style = SKPaintStyle.Fill,
                            Color = new SKColor(dipColor.r, dipColor.g, dipColor.b, 127)
                        };
                    }
                    else
                    {
                        paint = new SKPaint
                        {
                            Style = SKPaintStyle.Fill,
                            Color = new SKColor(dipColor.r, dipColor.g, dipColor.b)
                        };
                    }

                }
                if (renderFill == 2 && stroke != null)
                {
                    var dipColor = stroke.Value;
                    paint = new SKPaint
                    {
                        Style = SKPaintStyle.Stroke,
                        Color = new SKColor(dipColor.r, dipColor.g, dipColor.b, (byte)(strokeOpacity * 255)),
                        PathEffect = SKPathEffect.CreateDash(new float[] { strokeOn, strokeOff }, strokeStart),
                        StrokeWidth = strokeWidth
                    };
                }
                if (path != null && paint != null)
                {
                    if (drawParams.IsAntialiased) paint.IsAntialias = drawParams.IsAntialiased;
                    canvas.DrawPath(path, paint);
                }
            }
        }

        /// <summary>
        /// Each call paints a fresh ctm-transformed copy of the path field, leaving the field
        /// untransformed. Only UseForMultiply changes the opacity, forcing it to 0.5.
        /// </summary>
        void DrawFixedWidthStrokeOnly(SKCanvas canvas, CraftingDocumentRGB stroke, float strokeWidthInMm, float strokeOpacity, CanvasDrawParams drawParams, SKPath path)
        {

            if (drawParams.UseForMultiply)
            {
                strokeOpacity = 0.5f;
            }

            var paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = new SKColor(stroke.r, stroke.g, stroke.b).WithAlpha((byte)(strokeOpacity * 255)),
                StrokeWidth = strokeWidthInMm,
            };
            if (drawParams.IsAntialiased) paint.IsAntialias = drawParams.IsAntialiased;

            // This can create a reliance on the state of path on transformed or non-transformed copies.
            // Original path is (suppsedly) transformed. Methods we call to draw expect this to be so.
            // Here, we're stroking untransformed paths. To preserve the transformed state of the original argument, we need to make a transformed copy of
            // the input path, then make sure to leave the input unmodified.
            var transformedPath = MakePathCopyForUntransformedStrokeWidths();
            canvas.DrawPath(transformedPath, paint);
        }
    }
}
