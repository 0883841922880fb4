/*
 * Handles touch input, painting and the toolbar submenu for the canvas page.
 * InitializeTouchEventsSanitizer connects the sanitizer's callbacks to handlers that share one
 * SharedTouchState. The first touch move hit-tests the scrollbars and then the selection handles,
 * and records a touch type and whether a tracker is captured. Later one-finger deltas then either
 * pan DrawMatrix or transform the selection, while pinch and two-finger pan scale or move the
 * selection or the view. OnPaintSurface rebuilds the draw matrix on every frame and draws the
 * layers in a fixed order. Each selection paint restarts a one-second timer that hides the
 * dimension box once its size and angle stop changing.
 */
using quasaBex.App.Shared.Canvas;
using quasaBex.App.Shared.Models;
using CraftingDocumentNS;
using EmbroideryApp.Embroidery;
using EmbroideryApp.ViewModels;
using EmbroideryApp.Views.Controls;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using Microsoft.Maui.Dispatching;

namespace EmbroideryApp.Views;
public partial class CraftingMachineCanvasPage : ContentPage
{
    /// <summary>
    /// Rotates an ISvgSelectionBoxAdjust box by the angle swept from the last touch point to ptNext
    /// around the rotation axis point. It then applies the translation correction. The change
    /// between the box's old and new matrices is replayed on every selected object so the elements
    /// follow the box.
    /// </summary>
    void OnOneFingerDeltaForRotation(float x, float y, ISelectionRectangle selectionRectangle, SKPoint ptNext, SharedTouchState sharedTouchState)
    {
        if (selectionRectangle is ISvgSelectionBoxAdjust boxAdjust)
        {
            var del = (selectionRectangle as ISelectionRectangleBaseDelegate);

            RotationOperation rotationOperation = new RotationOperation();
            // Captured before any adjustment, because the per-element delta is measured against it
            // once rotation and translation are both applied.
            SKMatrix matrixOld = del.Matrix;
            // A lambda rather than a copy, so the operation reads the live matrix after
            // AdjustRotation has changed it.
            rotationOperation.CalculateMatrix = () => del.Matrix;
            rotationOperation.MouseDragLast = sharedTouchState.TouchPoint;
            rotationOperation.MouseDrag = ptNext;
            rotationOperation.Pivot = selectionRectangle.RotationAxisPoint;
            rotationOperation.RotationInRadians = del.RotationInRadians;
            rotationOperation.ScaleX = del.ScaleX;
            rotationOperation.ScaleY = del.ScaleY;
            float rotation = rotationOperation.CalculateRotation();
            boxAdjust.AdjustRotation(rotation);

            // The corrected angle is turned into degrees and rounded to one decimal place for the
            // view model; for example 0.5 rad gives 28.6479°, which becomes 286.479, rounds to 286
            // and ends as 28.6.
            var rv = MathsHelpers.CorrectAngleInRadiansToMinusPiPlusPiRange(del.RotationInRadians) * 180 / Math.PI;
            rv = Math.Round(rv * 10) / 10;
            ViewModel.TransformRotation = rv;

            // The correction is applied after the rotation, and matrixNew is read only after both
            // steps, so the delta contains the two together.
            var translation = rotationOperation.CalculateTranslationCorrection();
            boxAdjust.AdjustTranslate(translation.Item1, translation.Item2);
            SKMatrix matrixNew = del.Matrix;
            // When the old matrix cannot be inverted, for example at zero scale, the box still
            // moves but the selected objects are left unchanged.
            if (matrixOld.TryInvert(out SKMatrix invert))
            {
                // PreConcat yields matrixNew × inverse(old), so a point is first taken back out of
                // the old placement and then mapped into the new one.
                SKMatrix deltaNtx = matrixNew.PreConcat(invert);
                foreach (var ele in ViewModel.CraftingDocument.SelectedObjects)
                {
                    // Null entries in the selection are skipped instead of transformed.
                    if (ele is not null)
                        ele.TransformElement(deltaNtx);
                }
            }

        }
    }
    /// <summary>
    /// Installs every sanitizer callback. The closures capture the page and one SharedTouchState
    /// made per call, so a second call would replace the handlers with ones that use a fresh state.
    /// </summary>
    void InitializeTouchEventsSanitizer()
    {
        // Document mapping inverts the canvas draw matrix; a matrix that cannot be inverted gives the empty point.
        TouchEventsSanitizer.CanvasViewDrawCoordToDocument = (p) => CalculateMatrix(ViewModel.DrawBounds.Width, ViewModel.DrawBounds.Height, ViewModel.SvgCanvasWidth, ViewModel.SvgCanvasHeight, ViewModel.DrawMatrix).TryInvert(out SKMatrix inv) ? inv.MapPoint(p) : SKPoint.Empty;
        // The end, first-move and one-finger delta handlers all read and write this one instance,
        // so the touch type chosen on the first move decides what the later deltas do.
        var sharedTouchState = new SharedTouchState();
        var weakTES = new WeakReference<TouchEventsSanitizer>(TouchEventsSanitizer);

        TouchEventsSanitizer.OnOneFingerEnd = (tes) =>
        {
            OnOneFingerEndHandler_Default(sharedTouchState);
        };
        TouchEventsSanitizer.OnFirstTouchMovedEvent = (tes, pts) =>
        {
            OnFirstTouchMovedEventHandler_Default(tes.mostRecent, pts, sharedTouchState);
        };
        TouchEventsSanitizer.OnOneFingerDelta = (tes, x, y, absDocCoord) =>
        {
            OnOneFingerDeltaHandler_Default(x, y, absDocCoord, sharedTouchState);
        };


        // A factor of exactly 1 is ignored. Without a selection the pinch zooms the view around
        // pt. With a selection, the selection is scaled by the inverse factor, limited by the
        // selection's minimum size.
        TouchEventsSanitizer.OnTwoFingerPinch = (tes, delta, pt) =>
        {
            if (delta == 1.0F)
                return;
            if (SelectionRectangle is null)
            {
                // The scale about pt is pre-concatenated, so it acts in the space before the
                // existing draw matrix.
                ViewModel.DrawMatrix = ViewModel.DrawMatrix.PreConcat(SKMatrix.CreateScale(delta, delta, pt.X, pt.Y));
                // The surface is redrawn only when UpdateScrollbarPosition reports true.
                if (UpdateScrollbarPosition())
                {
                    CanvasView.InvalidateSurface();
                }
                return;
            }
            // change delta to invert to work in the opposite direction
            float deltaCorrected = 1f / delta;

            // curMinZ is the larger of the two minimum-to-current size ratios; a minimum width of
            // 10 on a width of 50 gives 0.2, a minimum height of 10 on a height of 20 gives 0.5,
            // so curMinZ is 0.5.
            var curMinZ = Math.Max(SelectionRectangle.MinimumWidth / SelectionRectangle.WidthInMM(),
            SelectionRectangle.MinimumHeight / SelectionRectangle.HeightInMM());


            // With height 20 and curMinZ 0.5, the test holds whenever the factor exceeds 40, and
            // the factor is then set to 20 / 0.5 = 40.
            var limitedCurH = SelectionRectangle.HeightInMM() / deltaCorrected;
            if (curMinZ > (float)limitedCurH)
            {
                deltaCorrected = SelectionRectangle.HeightInMM() / curMinZ;
            }
            // This check uses the factor as the height check may have left it, so the width limit
            // can lower it further.
            var limitedCurW = SelectionRectangle.WidthInMM() / deltaCorrected;
            if (curMinZ > (float)limitedCurW)
            {
                deltaCorrected = SelectionRectangle.WidthInMM() / curMinZ;
            }

            // Both axes get the same factor, which keeps the aspect ratio of the selection.
            SelectionRectangle.ScaleX *= deltaCorrected;
            SelectionRectangle.ScaleY *= deltaCorrected;
            if (SelectionRectangle is ISvgSelectionBoxAdjust boxAdjust)
            {
                ITwoFingerPinchZoomCenter adjustTwoFingerPinchZoomCenter = boxAdjust as ITwoFingerPinchZoomCenter;
                if (adjustTwoFingerPinchZoomCenter != null && adjustTwoFingerPinchZoomCenter.ZoomCenter != null)
                {
                    // The zoom-center translation is applied only when the selection shrinks; the
                    // threshold sits just under 1 so that factors of about 1 do not move the box.
                    if (deltaCorrected < 0.9998f)
                    {
                        boxAdjust.AdjustTranslate(adjustTwoFingerPinchZoomCenter.ZoomCenter.Value.Item1, adjustTwoFingerPinchZoomCenter.ZoomCenter.Value.Item2);
                    }

                }
                // Runs after any zoom-center translation, whether or not the box provides a zoom
                // center.
                boxAdjust.AdjustScale(deltaCorrected);
            }
            CanvasView.InvalidateSurface();
        };
        // One dof vertical + horizontal scroll.
        TouchEventsSanitizer.OnTwoFingerPan = (tes, d) =>
        {

            // The tuple assignment evaluates both right-hand values first. DrawMatrixDy therefore
            // takes the pre-pan TransY minus its own previous value. The pan offsets are
            // multiplied by the matrix scale factors, and the vertical correction is scaled by
            // ScaleX.
            try
            {
                // Vertical correction grows with the selection center's angle and X distance and
                // takes the sign of the horizontal pan; it is zeroed near the left edge (X below
                // 20) or far down (Y above 300). Without an SvgSelectionRectangle the correction
                // is zero; any other failure aborts the whole pan silently through the empty
                // catch.
                var dyRotationCenter = SelectionRectangle is SvgSelectionRectangle ? Math.Sign(d.x) * Math.Atan((SelectionRectangle as SvgSelectionRectangle).Center.Y / (SelectionRectangle as SvgSelectionRectangle).Center.X) * (SelectionRectangle as SvgSelectionRectangle).Center.X / 150 : 0;
                // When the selection is not an SvgSelectionRectangle, the lifted comparison with
                // null is false, so nothing is reset; the correction is already zero in that case.
                if ((SelectionRectangle as SvgSelectionRectangle)?.Center.X < 20)
                {
                    dyRotationCenter = 0;
                }
                if ((SelectionRectangle as SvgSelectionRectangle)?.Center.Y > 300)
                {
                    dyRotationCenter = 0;
                }
                (ViewModel.DrawMatrix, ViewModel.DrawMatrixDy) = (ViewModel.DrawMatrix.PostConcat(SKMatrix.CreateTranslation(d.x * ViewModel.DrawMatrix.ScaleX, d.y * ViewModel.DrawMatrix.ScaleY - dyRotationCenter * ViewModel.DrawMatrix.ScaleX)), ViewModel.DrawMatrix.TransY - ViewModel.DrawMatrixDy);
                // Unlike the pinch, this handler ignores the scrollbar result and always redraws.
                UpdateScrollbarPosition();
                CanvasView.InvalidateSurface();
            }
            catch (Exception)
            {
            }
        };

        // Only a cancel resets the sanitizer; a normal release needs no action here.
        TouchEventsSanitizer.OnReleasedOrCancel = ((quasaBex.App.Shared.Canvas.TouchEventsSanitizer TouchEventsSanitizer, int redundant, bool isCancel) info) =>
        {
            if (info.isCancel)
            {
                info.TouchEventsSanitizer.Reset();
            }
        };

        // The tap is tested against the whole scroller bounds, not the thumb, so a tap on the
        // track can page the view. A tap elsewhere becomes Unknown, which PerformScrollTap
        // ignores.
        TouchEventsSanitizer.OnOneFingerTap = (quasaBex.App.Shared.Canvas.TouchEventsSanitizer touchEventsSanitizer, TouchEventsSanitizer.TouchPointsVector pressedPt) =>
        {
            var ptView = pressedPt.ptView;
            // The null result of the hit test is converted to TouchType.Unknown.
            var value = HitTestScrollbars(new[] { pressedPt }, false) is TouchType inHitDispatch ? inHitDispatch : TouchType.Unknown;
            PerformScrollTap(ptView, value);
        };
    }
    /// <summary>
    /// Pages the view one page toward a tapped scrollbar track, up or left when the tap is before
    /// the thumb and down or right when it is after it. A tap on the thumb itself does nothing.
    /// </summary>
    void PerformScrollTap(SKPoint ptView, TouchType value)
    {
        // A tap before any scrollbar has been drawn does nothing.
        if (_lastScrollbar is null || ViewModel is null || CanvasView is null) { return; }
        // Page maps both the origin and the page vector through the draw matrix and subtracts
        // their difference from the translation, so the shift is one page in view units. With
        // scale 2, ypage_mm 50 and dir_y 1, and no rotation or skew, TransY drops by 100.
        void Page(float dir_x, float dir_y, bool vertical, bool horizontal)
        {
            SKMatrix draw = ViewModel.DrawMatrix;
            SKPoint origin = draw.MapPoint(0, 0);
            SKPoint page = draw.MapPoint(dir_x * _scrollbarParams.xpage_mm, dir_y * _scrollbarParams.ypage_mm);
            draw.TransX -= (page.X - origin.X);
            draw.TransY -= (page.Y - origin.Y);
            ViewModel.DrawMatrix = draw;
            if (UpdateScrollbarPosition())
            {
                CanvasView.InvalidateSurface();
            }

        }
        if (value == TouchType.scrollbarVertical)
        {
            // Only the thumb rect is needed here, to tell whether the tap lies before or after it.
            var found = _lastScrollbar.VerticalScrollerRects(CanvasView, _scrollbarParams.ypos).Where(x => x.thumbKind == CraftingScrollbar.ScrollerKind.scrollThumb);
            // Without a thumb rect there is no reference point, so nothing happens.
            if (!found.Any())
            {
                return;
            }
            var thumbBounds = found.First();
            // A tap above the thumb gives -1, below it gives 1, and a tap within its vertical span
            // gives 0, which means no paging.
            var scrollDir = ptView.Y < thumbBounds.top ? -1 : ptView.Y > thumbBounds.bottom ? 1 : 0;
            if (scrollDir != 0)
            {
                Page(0, scrollDir, true, false);
            }
            return;
        }
        if (value == TouchType.scrollbarHorizontal)
        {
            var found = _lastScrollbar.HorizontalScrollerRects(CanvasView, _scrollbarParams.xpos).Where(x => x.thumbKind == CraftingScrollbar.ScrollerKind.scrollThumb);
            if (!found.Any())
            {
                return;
            }
            var thumbBounds = found.First();
            // Same rule on the X axis: left of the thumb gives -1, right of it gives 1, and inside
            // gives 0.
            var scrollDir = ptView.X < thumbBounds.left ? -1 : ptView.X > thumbBounds.right ? 1 : 0;
            if (scrollDir != 0)
            {
                Page(scrollDir, 0, false, true);
            }
            return;
        }
    }

    /// <summary>
    /// Reports a hit on a corner, the rotation axis or the rotation handle. A hit on the body of
    /// the selection is not counted here.
    /// </summary>
    private bool DetectHitOfSelectedObjectBoundaries(SKPoint ptDoc)
    {

        if (SelectionRectangle is null)
            return false;
        PathHandleType? ans = SelectionRectangle?.HitCornerTest(ptDoc);
        if (ans is not null) { return true; };
        if (SelectionRectangle?.HitRotationAxisTest(ptDoc) ?? false) { return true; };
        if (SelectionRectangle?.HitRotationHandleTest(ptDoc) ?? false) { return true; };
        return false;
    }

    /// <summary>
    /// Acts only when a tracker was captured and a touch type is set. Of all the types, only
    /// translate triggers a redraw when the finger lifts.
    /// </summary>
    void OnOneFingerEndHandler_Default(SharedTouchState sharedTouchState)
    {
        if (!(sharedTouchState.HasCapturedTracker && sharedTouchState.TouchType is TouchType th)) { return; }
        switch (th)
        {
            case TouchType.scrollbarVertical:
            case TouchType.scrollbarHorizontal:
                break;
            case TouchType.translate:
                CanvasView.InvalidateSurface();
                break;
            case TouchType.rotation:
            case TouchType.rotationAxis:
            case TouchType.scale:
            case TouchType.selectedOneNoMove:
            case TouchType.flipDoNothing:
            default:
                break;

        }

    }
    /// <summary>
    /// Decides what a first touch grabs. With no selection, it tries to select an element at the
    /// point, which gives selectedOneNoMove. With a selection, the checks run in priority order:
    /// rotation axis, corner (scale, with the corner reported), rotation handle, then the body
    /// (translate). A miss returns false with both outputs null.
    /// </summary>
    bool HandleFirstTouchPressedForSelection(SKPoint ptDocument, out TouchType? touchType, out PathHandleType? rectCorner)
    {
        {
            rectCorner = null;
            touchType = null;
            if (SelectionRectangle is null)
            {
                // When selection succeeds the method returns at once, so a newly selected element
                // is never grabbed by its handles on the same touch.
                if (ViewModel.SelectSvgElement(ptDocument))
                {
                    touchType = TouchType.selectedOneNoMove;
                    return true;
                }
            }
            if (SelectionRectangle is not null)
            {
                if (SelectionRectangle.HitRotationAxisTest(ptDocument))
                {
                    touchType = TouchType.rotationAxis;
                    return true;
                }
                if (SelectionRectangle.HitCornerTest(ptDocument) is PathHandleType phth)
                {
                    touchType = TouchType.scale;
                    rectCorner = phth;
                    return true;
                }
                if (SelectionRectangle.HitRotationHandleTest(ptDocument))
                {
                    touchType = TouchType.rotation;
                    return true;
                }
                if (SelectionRectangle.HitTest(ptDocument))
                {
                    touchType = TouchType.translate;
                    return true;
                }
            }
        }

        return false;
    }
    /// <summary>
    /// Tests only the first point's view position against inclusive rect edges, the vertical
    /// scroller before the horizontal one. testThumbNotBounds chooses between the thumb rect and
    /// the whole scroller rect. Each scroller that is present must supply a rect of the searched
    /// kind, or First() throws.
    /// </summary>
    TouchType? HitTestScrollbars(TouchEventsSanitizer.TouchPointsVector[] pts, bool testThumbNotBounds)
    {
        if (_lastScrollbar is null) { return null; }
        var bounds = new[]
        {
new {
// Both rect sets are built before the presence checks below skip an absent scroller.
verticalHitBounds = _lastScrollbar.VerticalScrollerRects(CanvasView, _scrollbarParams.ypos),
thumbKind = TouchType.scrollbarVertical,
},
new {
verticalHitBounds = _lastScrollbar.HorizontalScrollerRects(CanvasView, _scrollbarParams.xpos),
thumbKind = TouchType.scrollbarHorizontal,
}
};
        foreach (var bound in bounds)
        {
            var (verticalHitBounds, thumbKind) = (bound.verticalHitBounds, bound.thumbKind);
            // A scroller that is not present cannot be hit, even when a point falls inside its
            // rects.
            if (!_lastScrollbar.HasHorizontalScroller && thumbKind == TouchType.scrollbarHorizontal) { continue; }
            if (!_lastScrollbar.HasVerticalScroller && thumbKind == TouchType.scrollbarVertical) { continue; }
            var searchThumbKind = testThumbNotBounds ? CraftingScrollbar.ScrollerKind.scrollThumb : CraftingScrollbar.ScrollerKind.scrollerBounds;
            var pressedBounds = verticalHitBounds.Where(x => x.thumbKind == searchThumbKind).First();
            var pressedPoint = pts.First().ptView;
            if (pressedBounds.left <= pressedPoint.X && pressedPoint.X <= pressedBounds.right && pressedBounds.top <= pressedPoint.Y && pressedPoint.Y <= pressedBounds.bottom)
            {
                return thumbKind;
            }
        }
        return null;
    }

    void OnFirstTouchMovedEventHandler_Default(TouchEventsSanitizer.TouchPointsVector? mostRecentPressed, TouchEventsSanitizer.TouchPointsVector[] pts, SharedTouchState sharedTouchState)
    {
        // A scrollbar hit sets the touch type and clears HasCapturedTracker, so the following deltas
        // pan the view as if nothing were captured.
        sharedTouchState.SelectionChangeCount = 0;
        // Uses the thumb rects, so only a press on a thumb is taken as a scrollbar drag.
        if (HitTestScrollbars(pts, true) is TouchType ht)
        {
            sharedTouchState.TouchType = ht;
            sharedTouchState.HasCapturedTracker = false;
            return;
        }
        else
        {
            TouchEventsSanitizer.TouchPointsVector? pressedPt = null;
            // The most recently pressed point is preferred, and the sole point is used only when
            // exactly one point is present; otherwise the state is left as it was.
            if (mostRecentPressed is TouchEventsSanitizer.TouchPointsVector tpv_mp)
            {
                pressedPt = tpv_mp;
            }
            else if (pts.Length == 1 && pts[0] is TouchEventsSanitizer.TouchPointsVector tpv0)
            {
                pressedPt = tpv0;
            }
            if (pressedPt is TouchEventsSanitizer.TouchPointsVector pt)
            {

                var ptDocument = pressedPt.Value.ptDocument;
                // On a hit the start point and corner are stored for the deltas. The count reset
                // above makes the first delta of this gesture add the undo mark.
                if (HandleFirstTouchPressedForSelection(ptDocument, out TouchType? touchType, out PathHandleType? rectCorner))
                {
                    sharedTouchState.HasCapturedTracker = true;
                    sharedTouchState.TouchType = touchType;
                    sharedTouchState.TouchPoint = ptDocument;
                    sharedTouchState.RectCorner = rectCorner;
                    return;
                }
                else
                {
                    // On a miss touchType is null, so the previous gesture's type is cleared and
                    // the deltas pan the view.
                    sharedTouchState.TouchType = touchType;
                    sharedTouchState.HasCapturedTracker = false;
                }
            }
        }
    }
    /// <summary>
    /// Without a captured tracker the finger pans the view. With one, the offset moves the stored
    /// document touch point, and ApplySelectionTransform changes the selection. A rejected point
    /// stops before the redraw and before the touch point moves on.
    /// </summary>
    void OnOneFingerDeltaHandler_Default(float x, float y, SKPoint absDocCoord, SharedTouchState sharedTouchState)
    {
        if (!sharedTouchState.HasCapturedTracker)
        {
            // Both the x and the y offset are multiplied by ScaleX.
            ViewModel.DrawMatrix = ViewModel.DrawMatrix.PostConcat(SKMatrix.CreateTranslation(x * ViewModel.DrawMatrix.ScaleX, y * ViewModel.DrawMatrix.ScaleX));
            UpdateScrollbarPosition();
            CanvasView.InvalidateSurface();
        }
        else
        {
            if (SelectionRectangle is null)
                return;
            // Deltas add up from the last accepted point in document coordinates, not from the
            // original press.
            var pointNext = new SKPoint() { X = sharedTouchState.TouchPoint.X + x, Y = sharedTouchState.TouchPoint.Y + y };
            sharedTouchState.SelectionChangeCount++;
            // The count is zeroed on each first move, so exactly one undo mark is added per
            // gesture, before its first change.
            if (sharedTouchState.SelectionChangeCount == 1)
            {
                // Create mark for undo list
                sharedTouchState.AddPreUndo();
            }
            // Returning here leaves TouchPoint unchanged, so the next delta is measured from the
            // last accepted point.
            if (ApplySelectionTransform(x, y, SelectionRectangle, pointNext, absDocCoord, sharedTouchState) is ApplySelectionTransformResult applySelectionTransformResult && applySelectionTransformResult is ApplySelectionTransformResult.rejectedPoint)
            {
                return;
            }
            if (SelectionRectangle is SvgSelectionRectangle rectangle)
            {
                // Only translate gestures copy the offset into the rectangle's Translation; other
                // touch types rely on ApplySelectionTransform alone.
                if (sharedTouchState.TouchType is TouchType tt && tt is TouchType.translate)
                {
                    var trans = rectangle.Translation;
                    trans.x += x; trans.y += y;
                    rectangle.Translation = trans;
                }
            }


            CanvasView.InvalidateSurface();
            // The touch point moves on only after a delta has been accepted and drawn.
            sharedTouchState.TouchPoint = pointNext;
        }
    }



    /// <summary>
    /// Places the submenu by setting its margin. SaveButton and SettingsButton use fixed top
    /// offsets. Any other item is aligned with its toolbar view and then moved through three
    /// fallback positions until it fits in the space available.
    /// </summary>
    void PositionSubMenu()
    {
        // A top offset of -16 and a height reduction of 40 are shared by all placements below.
        double topAfterNegMargin = -16d;
        float heightAfterNegMargin = (float)(-40d);
        if (ViewModel?.SelectedToolbarItem is null || ViewModel?.SubMenuItemSource is null) { return; }
        if (ViewModel.SelectedToolbarItem.ItemClassID == "SaveButton")
        {
            double visualTopOffset = 96f;
            PositionSubMenuInternal((double)visualTopOffset, (double)topAfterNegMargin);
            return;
        }
        if (ViewModel.SelectedToolbarItem.ItemClassID == "SettingsButton")
        {
            double visualTopOffset = 249.60000000000002;
            PositionSubMenuInternal((double)visualTopOffset, (double)topAfterNegMargin);
            return;
        }
        var selectedToolbarView = toolBar.LookupElementByItem(ViewModel?.SelectedToolbarItem) as View;
        if (selectedToolbarView is null) { return; }
        // Only the Y values are used: the item's top relative to the toolbar, plus the negative
        // margin.
        var (_, y, _, _) = GetAbsolutePosition(selectedToolbarView);
        var (_, yHost, _, _) = GetAbsolutePosition(toolBar);
        var optionalY = y - yHost + topAfterNegMargin;
        double heightOfSubMenu = subMenu.HeightRequest;
        var topGridQuadrant = GetAbsolutePosition(FilmStripControl);
        var topLeftBarQuadrant = GetAbsolutePosition(topLeftBar);
        // The space is the film strip position's second value minus the top-left bar position's
        // fourth value, less 40.
        float heightAvailable = topGridQuadrant.Item2 - topLeftBarQuadrant.Item4 + heightAfterNegMargin;
        // The submenu is shrunk to the available height only when that height is positive and
        // smaller than the submenu.
        if (0 < heightAvailable && heightAvailable < heightOfSubMenu)
        {
            heightOfSubMenu = heightAvailable;
        }

        double mayBeOoscillOfByMouse = 0;
        int[] scrollStarts = new[] { 1, 2, 3 };
        // Tries three positions: aligned with the item, shifted up so its bottom meets the
        // available height, then pinned at the top margin. The first one that fits wins, and the
        // last is used anyway. With Y 300, height 200 and available 400, the first gives 500 > 400
        // and fails; the second gives 300 - 100 = 200, which fits.
        foreach (var scrollStart in scrollStarts)
        {
            mayBeOoscillOfByMouse = 0;

            switch (scrollStart)
            {
                case 1:
                    mayBeOoscillOfByMouse = optionalY;
                    break;
                case 2:
                    {
                        mayBeOoscillOfByMouse = optionalY;
                        var scrollDistance = mayBeOoscillOfByMouse + heightOfSubMenu - heightAvailable;
                        mayBeOoscillOfByMouse -= scrollDistance;
                    }
                    break;
                case 3:
                    {
                        mayBeOoscillOfByMouse = topAfterNegMargin;
                    }
                    break;
                default:
                    break;
            }
            if (TryMoveSubMenu((float)mayBeOoscillOfByMouse) || scrollStart == scrollStarts.Last())
            {
                break;
            }
        }
        // Applies whichever offset the loop ended with as the top margin.
        PositionSubMenuInternal(0, mayBeOoscillOfByMouse);

        void PositionSubMenuInternal(double dx, double dy)
        {
            SetActiveMenu((float)dx, (float)dy);
        }
        bool TryMoveSubMenu(float translateY)
        {
            // Sets HeightRequest on every attempt, so the height chosen above is applied even when
            // no position fits.
            subMenu.HeightRequest = heightOfSubMenu;
            // A position fits when its top is not above the -16 margin and its bottom does not go
            // past the available height.
            return topAfterNegMargin <= translateY && translateY + heightOfSubMenu <= heightAvailable;
        }
        void SetActiveMenu(float translateX, float translateY)
        {
            subMenu.Margin = new Thickness(translateX, translateY, 0, 0);
            return;
        }
    }

    /// <summary>
    /// With a selected toolbar item, hides the flyout bar and marks the matching items active in
    /// each group. When one of the counted groups matched, it sizes, positions and fades in the
    /// submenu. With no selected item, a visible submenu fades out and is hidden.
    /// </summary>
    async Task HandleToolbarFlyoutOrHide()
    {
        var tvm = ViewModel;
        if (ViewModel.SelectedToolbarItem is not null)
        {
            HideToolbarFlyoutBar();

            var foundSelectedToolbar = false;
            if (tvm.ToolbarItemSource is not null)
                foreach (var item in tvm.ToolbarItemSource)
                {
                    if (ViewModel.SelectedToolbarItem == item)
                    {
                        item.IsActive = true;
                        foundSelectedToolbar = true;
                    }
                }
            if (tvm.SelectionToolgroupItemSource is not null)
                foreach (var item in tvm.SelectionToolgroupItemSource)
                {
                    // From the selection group, only the item with ItemClassID "Alignment" counts.
                    if (ViewModel.SelectedToolbarItem == item && item.ItemClassID == "Alignment")
                    {
                        item.IsActive = true;
                        foundSelectedToolbar = true;
                    }
                }
            if (tvm.ClipboardToolgroupItemSource is not null)
                foreach (var item in tvm.ClipboardToolgroupItemSource)
                {
                    // Clipboard items are marked active but never set foundSelectedToolbar, so
                    // they do not open the submenu on their own.
                    if (ViewModel.SelectedToolbarItem == item)
                    {
                        item.IsActive = true;
                    }
                }
            if (tvm.FinalToolgroupItemSource is not null)
                foreach (var item in tvm.FinalToolgroupItemSource)
                {
                    if (ViewModel.SelectedToolbarItem == item)
                    {
                        item.IsActive = true;
                        foundSelectedToolbar = true;
                    }
                }

            if (tvm.TopLeftToolbarItemSource is not null)
                foreach (var item in tvm.TopLeftToolbarItemSource)
                {
                    if (ViewModel.SelectedToolbarItem == item)
                    {
                        // From the top-left group, only the save and settings buttons count.
                        if (item.ItemClassID == "SaveButton" || item.ItemClassID == "SettingsButton")
                        {
                            item.IsActive = true;
                            foundSelectedToolbar = true;
                        }

                    }
                }


            if (foundSelectedToolbar)
            {

                // Opacity and margin are reset before the submenu is sized and positioned, so the
                // fade always starts from invisible and the margin from zero.
                subMenu.Opacity = 0.0;
                subMenu.Margin = new Thickness(0, 0, 0, 0);
                // Height allows 48 per submenu item; Count is read only after the null check.
                if (ViewModel.SubMenuItemSource is not null)
                {
                    subMenu.HeightRequest = ViewModel.SubMenuItemSource.Count * 48;
                    // A list that contains "insertFromLibrary" gets a wider submenu, 460 instead
                    // of 360.
                    if (ViewModel.SubMenuItemSource.Any(x => x.ItemClassID.ToString() == "insertFromLibrary"))
                    {
                        subMenu.WidthRequest = 460;
                    }
                    else
                        subMenu.WidthRequest = 360;
                }

                PositionSubMenu();
                subMenu.IsVisible = true;
                // PositionSubMenu has already run, so the fade-in happens at the final position;
                // ConfigureAwait(true) keeps the continuation on the captured context.
                await subMenu.FadeTo(1.0, 150, Easing.CubicInOut).ConfigureAwait(true);
            }
        }
        else
        {
            if (subMenu.IsVisible)
            {
                // The submenu is hidden only after the 100 ms fade-out has finished.
                await subMenu.FadeTo(0, 100, Easing.CubicInOut).ConfigureAwait(true);
                subMenu.IsVisible = false;

                HideToolbarFlyoutBar();
            }
        }
    }

    /// <summary>
    /// Draws one frame. DrawBounds is stored first because the touch mapping uses it to invert the
    /// canvas draw matrix. An empty DrawMatrix skips the frame and schedules a zoom-to-canvas.
    /// Otherwise the queued pre-paint handlers run, then the background, lines, ruler, selection,
    /// tool content and scrollbars are drawn in that order.
    /// </summary>
    void OnPaintSurface(object sender, SKPaintSurfaceEventArgs args)
    {

        if (ViewModel is null) { return; }
        _zoomCenter?.RecordCurrentZoomCenter();
        SKCanvas canvas = args.Surface.Canvas;
        SKImageInfo imageInfo = args.Info;
        ViewModel.DrawBounds = imageInfo.Rect;
        SKMatrix mtx = CalculateMatrix(imageInfo.Width, imageInfo.Height, ViewModel.SvgCanvasWidth, ViewModel.SvgCanvasHeight, ViewModel.DrawMatrix);
        if (ViewModel.DrawMatrix == SKMatrix.Empty)
        {
            // The timer callback returns false, so ZoomToCanvas runs once about 5 ms later and
            // nothing is drawn this frame.
            Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), () =>
            {
                ZoomToCanvas();
                return false;
            });
            return;
        }
        // Each queued handler gets this frame's arguments and matrix, and the queue is cleared so
        // each handler runs only once.
        foreach (var hndlr in _prePaintTempHandler)
        {
            hndlr((args, mtx));
        }
        _prePaintTempHandler.Clear();
        canvas.Clear(SKColor.Parse(AppColors.WizardBackground.ToHex()));
        DrawBackgroundAndGrid(canvas, mtx);
        DrawMultiplyLines(canvas, mtx);
        DrawRuler(canvas, mtx);
        DrawSelectionRectangle(canvas, mtx);
        DrawToolContent(canvas, mtx);
        DrawScrollbars(canvas, mtx);

    }

    /// <summary>
    /// The SKAutoCanvasRestore puts the previous matrix back when the method ends. A change in
    /// angle or size since the last paint resets the counter and shows the dimension box. Every
    /// paint of the selection restarts the one-second hide timer.
    /// </summary>
    void DrawSelectionRectangle(SKCanvas canvas, SKMatrix mtx)
    {
        if (SelectionRectangle != null)
        {
            using var _cs0 = new SKAutoCanvasRestore(canvas, true);
            canvas.SetMatrix(mtx);
            SelectionRectangle.updateSelectionRectangleStatus(true);
            SelectionRectangle.UpdateIsMatric(ViewModel.MeasurementUnits == MeasurementUnitsEnum.Metric);
            if (ShowDiamentionBox())
            {

                lastFiveTimes = 0;
                SelectionRectangle.updateSelectionRectangleStatusBox(true);
            }
            SelectionRectangle.Paint(canvas);
            ExecuteAfterDelayWithDeviceTimer(canvas);
        }
    }
    /// <summary>
    /// Cancels the token of the previous timer, so only the latest scheduled check acts. After one
    /// second with no change the box is hidden and the surface redrawn while the counter stays
    /// below 5. Those redraws reschedule the timer, so after a change the counter climbs from 1 to
    /// 5, giving four extra repaints about a second apart.
    /// </summary>
    void ExecuteAfterDelayWithDeviceTimer(SKCanvas canvas)
    {
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        try
        {
            Dispatcher.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
            {
                if (token.IsCancellationRequested)
                    return false;

                if (!ShowDiamentionBox())
                {
                    lastFiveTimes++;
                    SelectionRectangle?.updateSelectionRectangleStatusBox(false);

                    if (lastFiveTimes < 5)
                    {
                        InvalidateSurface();
                    }
                }

                // Returning false makes each timer fire only once.
                return false;
            });
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Compares the selection's angle and its Dmm width and height with the values stored on the
    /// previous call, then saves the new values. A second call with no change in between therefore
    /// returns false. All three stored values at zero count as a first call and return false. Any
    /// exception also gives false.
    /// </summary>
    bool ShowDiamentionBox()
    {
        try
        {
            if (SelectionRectangle == null)
                return false;

            if (lastAngle == 0 && lastHeight == 0 & lastWidth == 0)
            {
                isLastAngleChanged = false;
            }
            else if (lastAngle != SelectionRectangle.RotationInRadians || lastWidth != SelectionRectangle.WidthInDmm() || lastHeight != SelectionRectangle.HeightInDmm())
            {
                isLastAngleChanged = true;
            }
            else
            {
                isLastAngleChanged = false;
            }

            lastAngle = SelectionRectangle.RotationInRadians;
            lastWidth = SelectionRectangle.WidthInDmm();
            lastHeight = SelectionRectangle.HeightInDmm();
            return isLastAngleChanged;
        }
        catch (Exception ex)
        {
        }
        return false;
    }
    /// <summary>
    /// Under the document matrix, fills the canvas area with the background color, then draws the
    /// grid, the horizontal and vertical lines, the elements, the duplicates and the tiles, in that
    /// order. The previous matrix is restored on exit.
    /// </summary>
    private void DrawBackgroundAndGrid(SKCanvas canvas, SKMatrix mtx)
    {
        using var _cs0 = new SKAutoCanvasRestore(canvas, true);
        canvas.SetMatrix(mtx);
        canvas.DrawRect(0, 0, ViewModel.SvgCanvasWidth, ViewModel.SvgCanvasHeight, new SKPaint
        {
            Color =SKColor.Parse(ViewModel.BackgroundColor.ToHex())
        });
        DrawGrid(canvas);
        DrawHorizontalLines(canvas);
        DrawVerticalLines(canvas);
        DrawElements(canvas, mtx);
        DrawMultiplyDuplicates(canvas);
        DrawTiles(canvas);
    }
}
