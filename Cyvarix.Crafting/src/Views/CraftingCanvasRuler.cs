/*
 * Draws the horizontal and vertical measuring rulers around a document canvas with SkiaSharp. It
 * labels them in centimetres or inches, and shades the span covered by the current selection. Draw
 * lays out two rounded ruler strips from the canvas clip bounds and picks a font size. It draws
 * the unit name in the shared corner, then clips to the strips and hands off to DrawMarkersMm or
 * DrawMarkersInches. Those two place labels and ticks by mapping millimetre positions through
 * DocumentTransform. The zoom-dependent DrawPrecisionStyle decides how many ticks and labels
 * survive at each scale.
 */
using SkiaSharp;

namespace Cyvarix.Crafting.Views
{
    /// <summary>
    /// Canvas, DocumentTransform, MainDisplayDensity and Units must all be set before Draw runs.
    /// Canvas is dereferenced without a null check, and a density of zero would make the dip scale
    /// divide by zero.
    /// </summary>
    internal class CraftingCanvasRuler
    {
        /// <summary>
        /// Tick density levels. Full draws every label and tick. Less drops the finest ticks
        /// (single millimetres, or sixteenths of an inch). Minimal drops the labels and keeps only
        /// major lines plus, for inches, the half-inch ticks.
        /// </summary>
        private enum EDrawPrecisionStyle
        {
            Full,
            Less,
            Minimal,
        }

        /// <summary>
        /// Maps document coordinates in millimetres to canvas pixels, as the 10 mm per centimetre
        /// and 25.4 mm per inch steps below assume; it is used both for tick positions and for the
        /// selection overlay.
        /// </summary>
        public SKMatrix DocumentTransform { get; set; }

        /// <summary>
        /// Ruler thickness in dips. Item2 is the height of the horizontal strip and Item1 the width
        /// of the vertical strip.
        /// </summary>
        public (float width, float height) RulerWidthHeightInDips => (32, 32);

        public SKCanvas? Canvas { get; set; }

        /// <summary>
        /// Pixels per dip; every dip constant in this class is multiplied by it before reaching the
        /// canvas, and it is divided out again to express the zoom in dips.
        /// </summary>
        public float MainDisplayDensity { get; internal set; }

        /// <summary>
        /// Dip offset of both ruler strips from the left edge of the canvas; TopGapInDips does the
        /// same from the top.
        /// </summary>
        public float LeftGapInDips = 68;

        public float TopGapInDips = 68;


        /// <summary>
        /// For example: DipsRepresenting1mm shows how many Dips in 1 mm
        /// </summary>
        private float DipsRepresenting1mm => (DocumentTransform.MapPoint(1, 0).X - DocumentTransform.MapPoint(0, 0).X) / MainDisplayDensity;

        /// <summary>
        /// Picks a density from the on-screen size of one millimetre in dips. For metric, 1.2 dips
        /// per mm gives Minimal, 2.0 gives Less and 3.0 gives Full. The inch thresholds are lower
        /// (0.9 and 1.8), so at 1.2 dips per mm inches use Less, because sixteenth-inch ticks are
        /// farther apart than millimetre ticks.
        /// </summary>
        private EDrawPrecisionStyle DrawPrecisionStyle
        {
            get
            {
                if (this.Units == MeasurementUnitsEnum.Metric)
                {
                    var TenRounded = DipsRepresenting1mm;
                    if (TenRounded < 1.6)
                    {
                        return EDrawPrecisionStyle.Minimal;
                    }
                    else if (TenRounded < 2.5)
                    {
                        return EDrawPrecisionStyle.Less;
                    }
                }
                else
                {
                    var TenRounded = DipsRepresenting1mm;
                    if (TenRounded < 0.9)
                    {
                        return EDrawPrecisionStyle.Minimal;
                    }
                    else if (TenRounded < 1.8)
                    {
                        return EDrawPrecisionStyle.Less;
                    }
                }

                return EDrawPrecisionStyle.Full;
            }

        }

        public MeasurementUnitsEnum Units { get; set; }

        /// <summary>
        /// GridWidth and GridHeight are the document size in millimetres. selectedRectangle is in
        /// document coordinates and is mapped through DocumentTransform when its overlay is drawn.
        /// </summary>
        public void Draw(float GridWidth, float GridHeight, SKRect selectedRectangle)
        {
            // Converts a rectangle given in dips to device pixels by scaling all four edges by the
            // display density.
            SKRect SKRectFromDipUnits(float left, float top, float right, float bottom)
            {
                left = left * MainDisplayDensity;
                top = top * MainDisplayDensity;
                right = right * MainDisplayDensity;
                bottom = bottom * MainDisplayDensity;
                return new SKRect(left, top, right, bottom);
            };

            // Shrinks the label font when the larger grid side has many whole units. A 200 by 150
            // mm metric grid gives max(20, 15) = 20 cm, so Full uses 14 dips. A 3000 mm grid gives
            // 300 cm, so Full uses 10 dips, and Less or Minimal use 7.
            float CalculateFontSize(EDrawPrecisionStyle drawMethodForFontSize)
            {
                float fontSizeSmallSmallIgnore = 14f * MainDisplayDensity;
                float fontSizeSmall = 10f * MainDisplayDensity;
                float fontSizeSmallMinimalIgnore = 7f * MainDisplayDensity;

                double maxValue;
                if (this.Units == MeasurementUnitsEnum.Metric)
                {
                    maxValue = Math.Max(GridWidth / 10d, GridHeight / 10d);
                }
                else
                {
                    maxValue = Math.Max(GridWidth / 25.4, GridHeight / 25.4);
                }

                // Flooring means a side of 999 mm (99.9 cm) still counts as under 100.
                maxValue = Math.Floor(maxValue);
                switch (drawMethodForFontSize)
                {
                    case EDrawPrecisionStyle.Full:
                        {
                            if (maxValue < 100)
                            {
                                return fontSizeSmallSmallIgnore;
                            }
                            else
                            {
                                return fontSizeSmall;
                            }
                        }
                    case EDrawPrecisionStyle.Less:
                    case EDrawPrecisionStyle.Minimal:
                        {
                            if (maxValue < 100)
                            {
                                return fontSizeSmall;
                            }
                            else
                            {
                                return fontSizeSmallMinimalIgnore;
                            }
                        }
                }

                // Reached only for an enum value outside the three named styles.
                return fontSizeSmall;
            }

            // Ruler length in whole-and-fractional inches; the metric branch below replaces both
            // with centimetres before the markers are drawn.
            double Width = GridWidth / 25.4;
            double Height = GridHeight / 25.4;

            var MainTabBk = new SKColor(0xED, 0xE8, 0xD6);

            var transparentColor = SKColors.Transparent;
            var rulerTextAndLineColor = new SKColor(0x49, 0x2D, 0x00);

            // The strips stop 8 dips short of the right and bottom clip edges, measured in dips so
            // SKRectFromDipUnits can scale them back.
            var rightBordersOffset = (Canvas.LocalClipBounds.Right / MainDisplayDensity) - 8;
            var bottomBordersOffset = (Canvas.LocalClipBounds.Bottom / MainDisplayDensity) - 8;

            // Rect1 is the horizontal strip and Rect2 the vertical one. They overlap in a 32 by 32
            // dip corner square at the gap offsets.
            var Rect1 = SKRectFromDipUnits(this.LeftGapInDips, this.TopGapInDips, rightBordersOffset, TopGapInDips + RulerWidthHeightInDips.Item2);
            var Rect2 = SKRectFromDipUnits(this.LeftGapInDips, this.TopGapInDips, LeftGapInDips + RulerWidthHeightInDips.Item1, bottomBordersOffset);

            // roundedPath collects both rounded strips so the marker drawing can later be clipped
            // to their combined outline.
            var roundedPath = new SKPath();
            float roundness = 12 * MainDisplayDensity;
            Canvas.DrawRoundRect(Rect1, roundness, roundness, new SKPaint { Color = MainTabBk, Style = SKPaintStyle.Fill });
            roundedPath.AddRoundRect(Rect1, roundness, roundness);

            Canvas.DrawRoundRect(Rect2, roundness, roundness, new SKPaint { Color = MainTabBk, Style = SKPaintStyle.Fill, });
            roundedPath.AddRoundRect(Rect2, roundness, roundness);

            Canvas.DrawRoundRect(Rect1, roundness, roundness, new SKPaint { Color = transparentColor, Style = SKPaintStyle.Stroke, });
            Canvas.DrawRoundRect(Rect2, roundness, roundness, new SKPaint { Color = transparentColor, Style = SKPaintStyle.Stroke, });

            // Computed once here for the font size; the marker methods read the property again
            // themselves.
            var drawMethod = DrawPrecisionStyle;

            // Right-aligned, so the unit name ends at its anchor point; the horizontal labels use
            // a left-aligned clone instead.
            var markersTextStyle = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = rulerTextAndLineColor,
                TextSize = CalculateFontSize(drawMethod),
                TextAlign = SKTextAlign.Right,
                Typeface = CraftingCanvasRulerFonts.PoppinsLatinSemibold,
                IsAntialias = true,
            };

            var markersLineStyle = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = rulerTextAndLineColor,
                IsAntialias = true,
            };

            // Translucent fill (alpha 0x2A) drawn beneath the ticks to mark the selection's extent
            // on each ruler.
            var selectionStyle = new SKPaint
            {
                Color = new SKColor(0x49, 0x2D, 0x00, 0x2A),
                Style = SKPaintStyle.Fill,
            };


            if (this.Units.Equals(MeasurementUnitsEnum.Metric))
            {
                Width = GridWidth / 10;
                Height = GridHeight / 10;

                // The unit name goes in the shared corner square before clipping, so the clip set
                // up next does not hide it. The x offset differs from the "in" case below because
                // the text is right-aligned and "cm" is wider.
                Canvas.DrawText("cm", new SKPoint(Rect1.Left + (29 * this.MainDisplayDensity), Rect2.Top + (21 * this.MainDisplayDensity)), markersTextStyle);
            }
            else
            {

                Canvas.DrawText("in", new SKPoint(Rect1.Left + (22 * MainDisplayDensity), Rect2.Top + (21 * MainDisplayDensity)), markersTextStyle);
            }

            // Saves the canvas state and restores it on dispose, so the clip applies only to the
            // markers and not to later drawing on the same canvas.
            using (new SKAutoCanvasRestore(Canvas, true))
            {
                SKPath cliPath = new SKPath();

                // cliPath is exactly the overlapping corner square of the two strips.
                cliPath.AddRect(new SKRect(Rect2.Left, Rect1.Top, Rect2.Right, Rect1.Bottom), SKPathDirection.Clockwise);
                Canvas.ClipPath(roundedPath, SKClipOperation.Intersect, false);
                // After intersecting with the strip outline, subtracting the corner keeps
                // horizontal and vertical ticks out of the area that holds the unit name.
                Canvas.ClipPath(cliPath, SKClipOperation.Difference, false);
                if (this.Units.Equals(MeasurementUnitsEnum.Metric))
                {
                    DrawMarkersMm(Width, Height, Rect1, Rect2, markersTextStyle, markersLineStyle, selectedRectangle, selectionStyle);
                }
                else
                {
                    DrawMarkersInches(Width, Height, Rect1, Rect2, markersTextStyle, markersLineStyle, selectedRectangle, selectionStyle);
                }
            }
        }

        /// <summary>
        /// width and Height are lengths in inches and may be fractional. Positions stay in
        /// millimetres and step by 25.4 per inch and 12.7/8 = 1.5875 (one sixteenth inch) per tick.
        /// </summary>
        private void DrawMarkersInches(double width, double Height, SKRect rect1, SKRect rect2, SKPaint markersTextStyle, SKPaint markersLineStyle, SKRect selectionRectangle, SKPaint selectionStyle)
        {
            var pressPrecision = DrawPrecisionStyle;

            float markerValue = 0;
            float currentInch = 0;

            // Only the x coordinates of the mapped selection edges matter for the horizontal band,
            // which spans from 9 dips below the strip's midline to its bottom.
            var selectionStart = DocumentTransform.MapPoint(selectionRectangle.Left, 0).X;
            var selectionEnd = DocumentTransform.MapPoint(selectionRectangle.Right, 0).X;
            var selectionOverlay = new SKRect(selectionStart, rect1.MidY + (9 * MainDisplayDensity), selectionEnd, rect1.Bottom);
            Canvas.DrawRoundRect(selectionOverlay, 1, 1, selectionStyle);

            // Cloned so the horizontal numbers can be left-aligned, starting 2 dips right of their
            // major line, without changing the shared right-aligned paint.
            var LabelStyle = markersTextStyle.Clone();
            LabelStyle.TextAlign = SKTextAlign.Left;
            // Inclusive bound: a width of 3.4 inches yields labels 0 to 3, and one of exactly 3
            // also yields 0 to 3.
            for (double i = 0; i <= width; i++)
            {
                var labelStart = DocumentTransform.MapPoint(currentInch, 0).X;

                if (pressPrecision != EDrawPrecisionStyle.Minimal)
                {
                    float FontSizeOffset = LabelStyle.TextSize * 0.5f;
                    Canvas.DrawText(i.ToString(), new SKPoint(labelStart + (2 * MainDisplayDensity), rect1.MidY - (6 * MainDisplayDensity) + FontSizeOffset), LabelStyle);
                }

                Canvas.DrawLine(labelStart, rect1.MidY - (8 * MainDisplayDensity), labelStart, rect1.Bottom, markersLineStyle);
                currentInch += 25.4f;
                // When width is a whole number, the last label has no subdivisions after it. A
                // fractional width still gets a full inch of ticks after its last label, limited
                // only by the clip.
                if (i != width)
                {
                    // Runs over sixteenth-inch offsets inside one inch. Tick length is chosen by
                    // comparing the float-accumulated offset with 0.001 tolerance against 6.35 and
                    // 19.05 (quarters), 12.7 (half) and other sixteenths.
                    for (float currentEights = 12.7f / 8; currentEights < 25.4; currentEights += 12.7f / 8)
                    {
                        // markerValue is a running millimetre position kept separately from
                        // currentInch. The tick sits one step ahead of it and it advances once per
                        // inner iteration.
                        float marketCoordinate = DocumentTransform.MapPoint(markerValue + (12.7f / 8), 0).X;
                        if (Math.Abs((6.35) - currentEights) <= 0.001 || Math.Abs((19.05 - currentEights)) <= 0.001)
                        {
                            if (pressPrecision != EDrawPrecisionStyle.Minimal)
                            {
                                Canvas.DrawLine(marketCoordinate, rect1.MidY + (4 * MainDisplayDensity), marketCoordinate, rect1.Bottom, markersLineStyle);
                            }
                        }
                        else if (Math.Abs((12.7) - currentEights) <= 0.001)
                        {
                            // The half-inch tick is drawn at every precision level, so Minimal
                            // still shows halves between the unlabeled inch lines.
                            Canvas.DrawLine(marketCoordinate, rect1.MidY - (1 * MainDisplayDensity), marketCoordinate, rect1.Bottom, markersLineStyle);
                        }
                        else
                        {
                            if (pressPrecision == EDrawPrecisionStyle.Full)
                            {
                                // Skips an offset that accumulates to within 0.001 of 25.4, which
                                // would land on the next inch's major line.
                                if (Math.Abs(25.4 - currentEights) > 0.001)
                                    Canvas.DrawLine(marketCoordinate, rect1.MidY + (10 * MainDisplayDensity), marketCoordinate, rect1.Bottom, markersLineStyle);
                            }
                        }

                        markerValue += 12.7f / 8;
                    }
                }
            }//Rect1

            // Only the y coordinates of the mapped selection edges matter for the vertical band,
            // which spans from 8 dips right of the strip's midline to its right edge.
            var selectStartY = DocumentTransform.MapPoint(0, selectionRectangle.Top).Y;
            var selectEndY = DocumentTransform.MapPoint(0, selectionRectangle.Bottom).Y;

            selectionOverlay = new SKRect(rect2.MidX + (8 * MainDisplayDensity), selectStartY, rect2.Right, selectEndY);
            Canvas.DrawRoundRect(selectionOverlay, 1, 1, selectionStyle);

            // currentMilli plays the role of markerValue for the vertical strip, starting again at
            // zero.
            var currentMilli = 0f;
            currentInch = 0;
            //Rect2
            for (double i = 0; i <= Height; i++)
            {
                float labelStartY = DocumentTransform.MapPoint(0, currentInch).Y;

                if (pressPrecision != EDrawPrecisionStyle.Minimal)
                {
                    float FontSizeOffset = LabelStyle.TextSize * 0.5f;
                    // Vertical labels are drawn rotated by -90 degrees with the original
                    // right-aligned paint; the offset from half the font size nudges them toward
                    // the strip's right side.
                    this.Canvas.DrawTextRotated(-90, i.ToString(), new SKPoint(rect2.MidX - (6 * MainDisplayDensity) + FontSizeOffset, labelStartY + 2 * MainDisplayDensity), markersTextStyle);
                }

                Canvas.DrawLine(rect2.MidX - (8 * MainDisplayDensity), labelStartY, rect2.Right, labelStartY, markersLineStyle);
                currentInch += 25.4f;
                // Same inclusive loop and end rule as the horizontal strip, but the tick start
                // offsets from the midline differ slightly (9 dips instead of 10 for sixteenths).
                if (i != Height)
                {
                    for (float currentEights = 12.7f / 8; currentEights < 25.4; currentEights += 12.7f / 8)
                    {
                        float marketCoordinateY = DocumentTransform.MapPoint(0, currentMilli + (12.7f / 8)).Y;
                        if (Math.Abs((6.35) - currentEights) <= 0.001 || Math.Abs((19.05 - currentEights)) <= 0.001)
                        {
                            if (pressPrecision != EDrawPrecisionStyle.Minimal)
                            {
                                Canvas.DrawLine(rect2.MidX + (4 * MainDisplayDensity), marketCoordinateY, rect2.Right, marketCoordinateY, markersLineStyle);
                            }
                        }
                        else if (Math.Abs((12.7) - currentEights) <= 0.001)
                        {
                            Canvas.DrawLine(rect2.MidX - (1 * MainDisplayDensity), marketCoordinateY, rect2.Right, marketCoordinateY, markersLineStyle);
                        }
                        else
                        {
                            if (pressPrecision == EDrawPrecisionStyle.Full)
                            {
                                if (Math.Abs(25.4 - currentEights) > 0.001)
                                    Canvas.DrawLine(rect2.MidX + (9 * MainDisplayDensity), marketCoordinateY, rect2.Right, marketCoordinateY, markersLineStyle);
                            }
                        }

                        // Advances in step with currentEights, so the next tick is one sixteenth
                        // inch farther down.
                        currentMilli += 12.7f / 8;
                    }
                }
            }
        }

        /// <summary>
        /// Metric counterpart of DrawMarkersInches. width and Height are in centimetres, positions
        /// are whole millimetres, and the subdivisions are nine 1 mm ticks between centimetre
        /// lines.
        /// </summary>
        private void DrawMarkersMm(double width, double Height, SKRect rect1, SKRect rect2, SKPaint markersTextStyle, SKPaint markersLineStyle, SKRect selectionRectangle, SKPaint selectionStyle)
        {
            var pressPrecision = DrawPrecisionStyle;

            int markerValue = 0;
            int currentCm = 0;

            var selectionStart = DocumentTransform.MapPoint(selectionRectangle.Left, 0).X;
            var selectionEnd = DocumentTransform.MapPoint(selectionRectangle.Right, 0).X;
            // The metric selection band starts 8 dips below the midline, one dip higher than the
            // inch version.
            var selectionOverlay = new SKRect(selectionStart, rect1.MidY + (8 * MainDisplayDensity), selectionEnd, rect1.Bottom);

            Canvas.DrawRoundRect(selectionOverlay, 1, 1, selectionStyle);

            var LabelStyle = markersTextStyle.Clone();
            LabelStyle.TextAlign = SKTextAlign.Left;
            for (double i = 0; i <= width; i++)
            {
                float labelStart = DocumentTransform.MapPoint(currentCm, 0).X;

                if (pressPrecision != EDrawPrecisionStyle.Minimal)
                {
                    float FontSizeOffset = LabelStyle.TextSize * 0.5f;
                    Canvas.DrawText(i.ToString(), new SKPoint(labelStart + (2 * MainDisplayDensity), rect1.MidY - (6 * MainDisplayDensity) + FontSizeOffset), LabelStyle);
                }

                Canvas.DrawLine(labelStart, rect1.MidY - (8 * MainDisplayDensity), labelStart, rect1.Bottom, markersLineStyle);
                currentCm += 10;
                // A whole-number width, such as a 300 mm grid giving 30 cm, leaves the last
                // centimetre line without ticks after it.
                if (i != width)
                {
                    if (pressPrecision != EDrawPrecisionStyle.Minimal)
                    {
                        // In Minimal no millimetre ticks are drawn at all, unlike inches, which
                        // keep their half-inch tick.
                        for (double j = 0; j < 9; j++)
                        {

                            float markerCoordinateY = DocumentTransform.MapPoint(markerValue + 1f, 0).X;
                            // j == 4 draws the 5 mm tick at markerValue + 1. In the first
                            // centimetre, j runs 0 to 8, giving ticks at 1 to 9 mm with the longer
                            // one at 5.
                            if (j == 4)
                            {
                                Canvas.DrawLine(markerCoordinateY, rect1.MidY + (3 * MainDisplayDensity), markerCoordinateY, rect1.Bottom, markersLineStyle);
                            }
                            else
                            {
                                // Plain millimetre ticks appear only in Full; Less keeps just the
                                // 5 mm tick.
                                if (pressPrecision == EDrawPrecisionStyle.Full)
                                {
                                    Canvas.DrawLine(markerCoordinateY, rect1.MidY + (9 * MainDisplayDensity), markerCoordinateY, rect1.Bottom, markersLineStyle);
                                }
                            }

                            markerValue++;
                        }

                        // Nine increments in the loop plus this one advance markerValue by 10 per
                        // centimetre, keeping ticks aligned with currentCm.
                        markerValue++;
                    }
                }
            } //Rect1

            var selectStartY = DocumentTransform.MapPoint(0, selectionRectangle.Top).Y;
            var selectEndY = DocumentTransform.MapPoint(0, selectionRectangle.Bottom).Y;

            selectionOverlay = new SKRect(rect2.MidX + (8 * MainDisplayDensity), selectStartY, rect2.Right, selectEndY);
            Canvas.DrawRoundRect(selectionOverlay, 1, 1, selectionStyle);
            

            // Running millimetre position for vertical ticks; it advances 10 per centimetre, like
            // markerValue.
            var currentMilli = 0;
            currentCm = 0;
            for (double i = 0; i <= Height; i++)
            {
                //Rect2
                float labelStartY = DocumentTransform.MapPoint(0, currentCm).Y;

                if (pressPrecision != EDrawPrecisionStyle.Minimal)
                {
                    float FontSizeOffset = LabelStyle.TextSize * 0.5f;
                    // Same rotated, right-aligned label placement as the inch ruler, positioned at
                    // each centimetre line.
                    this.Canvas.DrawTextRotated(-90, i.ToString(), new SKPoint(rect2.MidX - (6 * MainDisplayDensity) + FontSizeOffset, labelStartY + 2 * MainDisplayDensity), markersTextStyle);
                }

                Canvas.DrawLine(rect2.MidX - (8 * MainDisplayDensity), labelStartY, rect2.Right, labelStartY, markersLineStyle);
                currentCm += 10;
                if (i != Height)
                {
                    if (pressPrecision != EDrawPrecisionStyle.Minimal)
                    {
                        for (double j = 0; j < 9; j++)
                        {
                            var markerCoordinateY = DocumentTransform.MapPoint(0, currentMilli + 1).Y;

                            // The 5 mm tick on the vertical strip starts 2 dips right of the
                            // midline, one dip closer than its horizontal counterpart.
                            if (j == 4)
                            {
                                Canvas.DrawLine(rect2.MidX + (2 * MainDisplayDensity), markerCoordinateY, rect2.Right, markerCoordinateY, markersLineStyle);
                            }
                            else
                            {
                                if (pressPrecision == EDrawPrecisionStyle.Full)
                                {
                                    Canvas.DrawLine(rect2.MidX + (9 * MainDisplayDensity), markerCoordinateY, rect2.Right, markerCoordinateY, markersLineStyle);
                                }
                            }

                            currentMilli++;
                        }
                    }

                    // This tenth increment sits outside the precision check, so currentMilli
                    // advances even in Minimal, where no ticks read it.
                    currentMilli++;
                }
            }
        }
    }
}
