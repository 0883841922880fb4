using SkiaSharp;
using SkiaSharp.Views.Maui.Controls;

namespace Cyvarix.Crafting.Views
{
    /// <summary>
    /// Mostly calculations of the scrollbar, but also stores scrollbar parameters.
    /// Assigns scrollbar width and height when in SK 1:1 scaling from user's perspective.
    /// </summary>
    internal class CraftingScrollbar
    {
        private readonly ScrollbarParams _scrollbarParams;
        private readonly float _mDpi;
        private readonly CraftingCanvasRuler? _rulerOrNull;

        /// <summary>
        /// Check if panel is open. If so, relayout scrollbar to avoid the panel.
        /// </summary>
        public bool IsPanelOpen { get; set; }

        /// <summary>
        /// Check if pictures strip is expanded. If so, relayout scrollbar to avoid the strip.
        /// </summary>
        public bool IsFilmstripExpanded { get; set; }

        /// <summary>
        /// Top bound of pictures strip, value in dips.
        /// </summary>
        public float FilmstripTopInDips { get; set; }

        /// <summary>
        /// Bottom bound (probably 0), value in dips.
        /// </summary>
        public float BottomInDips { get; set; }

        /// <summary>
        /// Right bound of the panel, value in dips.
        /// </summary>
        public float RightInsidePanelInDips { get; set; }

        /// <summary>
        /// Right bound (probably 0), value in dips.
        /// </summary>
        public float RightInDips { get; set; }

        /// <summary>
        /// Left bound of the toolbar, value in dips.
        /// </summary>
        public float ToolbarLeftInDips { get; set; }

        /// <summary>
        /// Top bound of the toolbar, value in dips.
        /// </summary>
        public float ToolbarTopInDips { get; set; }

        /// <summary>
        /// Right edge of the filmstrip item-list framework element, value in dips.
        /// </summary>
        public float FilmstripRightEdgeInDips { get; set; }

        /// <summary>
        /// Dimension of the whole scrollbar, value in pixels.
        /// </summary>
        public float barDimPx => 24f * _mDpi;

        /// <summary>
        /// Dimension of the scrollbar thumb, value in pixels.
        /// </summary>
        public float thumbDimPx => 16f * _mDpi;

        /// <summary>
        /// Padding of the scrollbar bound box, value in pixels.
        /// </summary>
        private float scrollPadPx => 4f * _mDpi;

        /// <summary>
        /// Padding of at each end, value in pixels.
        /// </summary>
        private float _8dipsAsPx => 8f * _mDpi;

        internal RectPx Rect(SKCanvasView canvasView)
        {
            // Only called when a ruler exists; the caller checks isRuler first, which makes the
            // null-forgiving operator hold.
            float RulerRightPx() => (_rulerOrNull!.RulerWidthHeightInDips.Item1 + _rulerOrNull.LeftGapInDips) * _mDpi;
            float RulerTopPx() => (_rulerOrNull!.RulerWidthHeightInDips.Item2 + _rulerOrNull.TopGapInDips) * _mDpi;

            float L1() => ToolbarLeftInDips * _mDpi;   // ToolbarLeftInDips value
            float L2() => FilmstripRightEdgeInDips * _mDpi;   // FilmstripRightEdgeInDips value
            float L3() => RulerRightPx();   // RulerWidthHeightInDips, LeftGapInDips value

            float T1() => ToolbarTopInDips * _mDpi;   // ToolbarTopInDips value
            float T2() => RulerTopPx();   // RulerWidthHeightInDips, TopGapInDips value

            float R1() => RightInDips * _mDpi;   // RightInDips value
            float R2() => RightInsidePanelInDips * _mDpi;   // RightInsidePanelInDips value

            float B1() => BottomInDips * _mDpi;   // BottomInDips value
            float B2() => FilmstripTopInDips * _mDpi;   // FilmstripTopInDips value

            bool isRuler = _rulerOrNull != null;

            // An expanded filmstrip moves the bottom bound up to its top; otherwise the bottom
            // bound is used.
            if (IsFilmstripExpanded)   // Filmstrip is expanded
            {
                return new RectPx
                {
                    leftPx = isRuler ? L3() : L1(),
                    topPx = isRuler ? T2() : T1(),
                    rightPx = IsPanelOpen ? R2() : R1(),
                    bottomPx = B2()
                };
            }
            else   // Filmstrip is collapsed
            {
                return new RectPx
                {
                    leftPx = isRuler ? L3() : L2(),
                    topPx = isRuler ? T2() : T1(),
                    rightPx = IsPanelOpen ? R2() : R1(),
                    bottomPx = B1()
                };
            }
        }

        internal enum ScrollerKind { scrollBounds, scrollBoundsInner, scrollThumb }
        internal struct RectPx
        {
            internal float leftPx;
            internal float topPx;
            internal float rightPx;
            internal float bottomPx;

            /// <summary>
            /// Positive values shrink the rectangle on every side.
            /// </summary>
            internal RectPx Inset(float left, float top, float right, float bottom) => new RectPx
            {
                leftPx = leftPx + left,
                topPx = topPx + top,
                rightPx = rightPx - right,
                bottomPx = bottomPx - bottom
            };
        }

        internal CraftingScrollbar(CraftingCanvasRuler? rulerOrNull, ScrollbarParams scrollbarParams)
        {
            // Density converts dips to pixels for every size and bound; it is read once here, so a
            // later change in display density is not picked up.
            _mDpi = (float)DeviceDisplay.MainDisplayInfo.Density;
            _rulerOrNull = rulerOrNull;
            _scrollbarParams = scrollbarParams;
        }
        public SKColor ScrollFillColor { get; set; } = SKColors.Transparent;
        public SKColor ThumbFillColor { get; set; } = SKColors.Gray.WithAlpha(76);
        public SKColor ThumbStrokeColor { get; set; } = SKColors.DarkGray.WithAlpha(76);

        internal bool HasHorizontalScroller { get; set; }
        internal bool HasVerticalScroller { get; set; }

        private static float Lerp(float a, float b, float p)
        {
            // p of 0 gives a and p of 1 gives b; values outside 0 to 1 extrapolate.
            return a * (1 - p) + b * p;
        }
        private static IEnumerable<(float, float, float, float, ScrollerKind)> ScrollerCalculation(
            CraftingScrollbar sb, RectPx r, float xysize, float xypos, bool isOneBarOnly
            )
        {
            // Horizontal layout is computed here; the vertical bar reuses it by swapping x and y
            // before and after the call.
            float x1, y1, x2, y2, y1a, y2a;

            // assume horizontal for now
            x1 = r.leftPx;
            // When both bars show, the horizontal bar stops one bar dimension short of the right
            // edge so it does not overlap the vertical bar in the corner.
            x2 = isOneBarOnly ? r.rightPx : r.rightPx - sb.barDimPx;
            y1 = r.bottomPx - sb.barDimPx;
            y2 = r.bottomPx;
            y1a = y2 - sb.thumbDimPx;
            y2a = y2;

            yield return (x1, y1, x2, y2, ScrollerKind.scrollBounds);
            var barSpan1 = (x1 + sb.scrollPadPx, x2 - sb.scrollPadPx);
            // The inner track shrinks by half the thumb length at each end, so the thumb centre
            // travels only within it. Example: 200 px span, xysize 0.25, gives 25 px off each end
            // and a 150 px centre range.
            var barSpan2 = (barSpan1.Item1 + xysize * (barSpan1.Item2 - barSpan1.Item1) * 0.5f, barSpan1.Item2 - xysize * (barSpan1.Item2 - barSpan1.Item1) * 0.5f);
            yield return (barSpan2.Item1, y1, barSpan2.Item2, y2, ScrollerKind.scrollBoundsInner);
            // The thumb centre moves linearly across the inner track: xypos 0 puts it at the inner
            // start, 1 at the inner end.
            var posAdj = Lerp(barSpan2.Item1, barSpan2.Item2, xypos);
            // Thumb length is xysize times the padded span, centred on posAdj, so at xypos 0 or 1
            // its edge meets the padded span's end.
            yield return (posAdj - (barSpan1.Item2 - barSpan1.Item1) * 0.5f * xysize, y1a, posAdj + (barSpan1.Item2 - barSpan1.Item1) * 0.5f * xysize, y2a, ScrollerKind.scrollThumb);
        }
        internal IEnumerable<(float lleft, float ltop, float lright, float lbottom, ScrollerKind kind)> HorizontalScrollerRects(SKCanvasView canvasView, float xpos)
        {
            // Nothing is returned when there is no horizontal bar, so callers using First on the
            // result must check HasHorizontalScroller first.
            if (!HasHorizontalScroller)
            {
                yield break;
            }

            // Both bars keep 8 dips of margin from every bound.
            var rectPx = Rect(canvasView).Inset(_8dipsAsPx, _8dipsAsPx, _8dipsAsPx, _8dipsAsPx);

            foreach (var x in ScrollerCalculation(
                this,
                rectPx,
                _scrollbarParams.xsize,
                xpos,
                isOneBarOnly: !HasVerticalScroller
                ))
                yield return x;
        }
        internal IEnumerable<(float lleft, float ltop, float lright, float lbottom, ScrollerKind kind)> VerticalScrollerRects(SKCanvasView canvasView, float ypos)
        {
            if (!HasVerticalScroller)
            {
                yield break;
            }

            var rectPx = Rect(canvasView);

            var orgRect = rectPx.Inset(_8dipsAsPx, _8dipsAsPx, _8dipsAsPx, _8dipsAsPx);
            // Swapping left/top and right/bottom turns the vertical case into a horizontal one:
            // the bar then sits along the right edge, and lvg swaps the results back.
            var rotatedRect = new RectPx
            {
                leftPx = orgRect.topPx,
                topPx = orgRect.leftPx,
                rightPx = orgRect.bottomPx,
                bottomPx = orgRect.rightPx
            };

            var gs = ScrollerCalculation(
                this,
                rotatedRect,
                _scrollbarParams.ysize,
                ypos,
                isOneBarOnly: !HasHorizontalScroller
                );

            foreach (var x in gs)
                yield return lvg(x);
        }

        internal (float, float) ThumbTrackersSpace(SKCanvasView canvasView)
        {
            // Axes without a scrollbar report 1 rather than 0.
            float xInternal = 1f, yInternal = 1f;
            if (HasHorizontalScroller)
            {
                // Only the outer track rectangle is needed here, so the thumb position passed in
                // does not matter.
                var (x1, _, x2, _, _) = HorizontalScrollerRects(canvasView, 0.0f).Where(x => x.Item5 == ScrollerKind.scrollBounds).First();
                xInternal = x2 - x1;
            }
            if (HasVerticalScroller)
            {
                var (_, y1, _, y2, _) = VerticalScrollerRects(canvasView, 0.0f).Where(x => x.Item5 == ScrollerKind.scrollBounds).First();
                yInternal = y2 - y1;
            }
            return (xInternal, yInternal);
        }
        internal (float, float) PixelsToPercentageMappings(SKCanvasView canvasView)
        {
            // Defaults make the mapping 1 per pixel on an axis that has no scrollbar.
            float x1 = 0f, x2 = 1f;
            if (HasHorizontalScroller)
            {
                var (x1thumb0, _, x2thumb0, _, _) = HorizontalScrollerRects(canvasView, 0.0f).Where(x => x.Item5 == ScrollerKind.scrollThumb).First();
                var (x1thumb1, _, x2thumb1, _, _) = HorizontalScrollerRects(canvasView, 1.0f).Where(x => x.Item5 == ScrollerKind.scrollThumb).First();

                // Thumb centres at positions 0 and 1 mark the ends of the travel in pixels.
                x1 = (x1thumb0 + x2thumb0) / 2f;
                x2 = (x1thumb1 + x2thumb1) / 2f;
            }

            float y1 = 0f, y2 = 1f;
            if (HasVerticalScroller)
            {
                var (_, y1thumb0, _, y2thumb0, _) = VerticalScrollerRects(canvasView, 0.0f).Where(x => x.Item5 == ScrollerKind.scrollThumb).First();
                var (_, y1thumb1, _, y2thumb1, _) = VerticalScrollerRects(canvasView, 1.0f).Where(x => x.Item5 == ScrollerKind.scrollThumb).First();

                y1 = (y1thumb0 + y2thumb0) / 2f;
                y2 = (y1thumb1 + y2thumb1) / 2f;
            }

            // Returns percentage per pixel: one over the distance the thumb centre travels from
            // position 0 to 1. Example: a 150 px travel gives about 0.0067 per pixel. A zero
            // travel, when xsize or ysize is 1, divides by zero.
            return (1f / (x2 - x1), 1f / (y2 - y1));
        }
        /// <summary>
        /// Swaps x and y in a rectangle tuple; it undoes the rotation used for the vertical bar.
        /// </summary>
        internal static (float, float, float, float, ScrollerKind) lvg((float, float, float, float, ScrollerKind) v) => (v.Item2, v.Item1, v.Item4, v.Item3, v.Item5);
    }

    /// <summary>
    /// Maps coordinates of a view to coordinates of a document with help of a matrix.
    /// </summary>
    internal class CraftingScrollbarMapper
    {
        private readonly SKMatrix _mtx;
        private readonly Rect _doc;
        private readonly Rect _view;
        internal struct Rect
        {
            internal float x1, y1;
            internal float x2, y2;
        }
        internal Rect Doc => _doc;
        internal Rect View => _view;

        internal CraftingScrollbarMapper(SKMatrix mtx, Rect doc, Rect view)
        {
            _mtx = mtx;
            _doc = doc;
            _view = view;
        }

        private static float Clamp(float lo, float hi, float val)
        {
            if (val < lo) return lo;
            if (val > hi) return hi;
            return val;
        }
        private static float Lerp(float a, float b, float x)
        {
            return a * (1 - x) + b * x;
        }

        /// <summary>
        /// The matrix that shows the document at scroll positions xpos and ypos (0 = start, 1 = end):
        /// the document point then at the view's top left, and the matrix with the scale kept, moved
        /// further by deltaX and deltaY.
        /// </summary>
        internal (SKPoint docTopLeft, SKMatrix matrix) CalculateNewMatrix(float xpos, float ypos, float deltaX, float deltaY)
        {
            float viewWidth = (_view.x2 - _view.x1) / _mtx.ScaleX, viewHeight = (_view.y2 - _view.y1) / _mtx.ScaleY;
            float docX = Lerp(_doc.x1, Math.Max(_doc.x1, _doc.x2 - viewWidth), Clamp(0, 1, xpos));
            float docY = Lerp(_doc.y1, Math.Max(_doc.y1, _doc.y2 - viewHeight), Clamp(0, 1, ypos));
            var matrix = _mtx;
            matrix.TransX = _view.x1 - docX * _mtx.ScaleX + deltaX;
            matrix.TransY = _view.y1 - docY * _mtx.ScaleY + deltaY;
            return (new SKPoint(docX, docY), matrix);
        }
    }
}
