/*
 * Handles one-finger, two-finger, tap and release gestures on the crafting canvas, shows and
 * places the toolbar submenu, and paints the canvas. InitializeTouchEventsSanitizer attaches
 * callbacks to the TouchEventsSanitizer, and all of them share one SharedTouchState. When a touch
 * first moves, it is classified as a scrollbar drag, a rotation-axis drag, a corner scale, a
 * rotation, a translate or a new selection. Later deltas use that type to either pan the view or
 * change the selection, and a tap on a scrollbar track scrolls by a page. Painting builds one
 * matrix and draws the background, the elements and the overlays in a fixed order.
 */
#nullable disable
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using quasaBex.App.Shared.Canvas;
using quasaBex.App.Shared.Models;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using CraftingDocumentNS;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Views.Controls;
using System.Linq;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Embroidery;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Layouts;
using Svg.Skia;
using System.Xml.Linq;

using Rect = Microsoft.Maui.Graphics.Rect;
using Point = Microsoft.Maui.Graphics.Point;
using Svg;
using Colors = Microsoft.Maui.Graphics.Colors;
using System.Windows.Input;
using quasaBex.SewingAssistant;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;
using Cyvarix.Crafting.ViewModels.Modals;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Storage;

namespace Cyvarix.Crafting.Views;

public partial class CraftingMachineCanvasPage : ContentPage
{
    /// <summary>
    /// Rotates the selection from the stored touch point to ptNext about RotationAxisPoint, applies
    /// the matching translation correction, and then moves the selected document elements by the
    /// net change in the rectangle's matrix. It does nothing unless the rectangle implements
    /// ISvgSelectionBoxAdjust. The x and y parameters are not read in the body.
    /// </summary>
    private void OnOneFingerDeltaForRotation(
    float x,
    float y,
       Controls.ISelectionRectangle selectionRectangle,
       SKPoint ptNext,
       SharedTouchState sharedTouchState
       )
    {
        if (selectionRectangle is Controls.ISvgSelectionBoxAdjust selectionBoxAdjustCmd)
        {
            var selectionRectangleBase = selectionRectangle as Controls.ISelectionRectangleBaseDelegate;
            RotationOperation rotationOperation = new RotationOperation();
            // This is a snapshot taken before any adjustment; it is inverted later to get this
            // step's change.
            var matrixBeforeRotation = selectionRectangleBase.Matrix;
            // The lambda reads Matrix each time it is called instead of copying it now, so later
            // calls see the rectangle after AdjustRotation.
            rotationOperation.CalculateMatrix = () => selectionRectangleBase.Matrix;
            // The drag runs from the last stored document touch point to the new point ptNext.
            rotationOperation.MouseDragLast = sharedTouchState.TouchPoint;
            rotationOperation.MouseDrag = ptNext;
            rotationOperation.Pivot = selectionRectangle.RotationAxisPoint;
            rotationOperation.RotationInRadians = selectionRectangleBase.RotationInRadians;
            rotationOperation.ScaleX = selectionRectangleBase.ScaleX;
            rotationOperation.ScaleY = selectionRectangleBase.ScaleY;
            float deltaAngle = rotationOperation.CalculateRotation();
            selectionBoxAdjustCmd.AdjustRotation(deltaAngle);

            // The angle is brought into the -π..π range and converted to degrees, then rounded to
            // one decimal. For example, 0.5236 rad gives 30.0004°, and Round(300.004)/10 gives
            // 30.0.
            double d2 = Cyvarix.Crafting.Embroidery.MathsHelpers.CorrectAngleInRadiansToMinusPiPlusPiRange(selectionRectangleBase.RotationInRadians, 1) * (180 / Math.PI);
            d2 = Math.Round(d2 * 10) / 10;
            ViewModel.TransformRotation = d2;

            // The correction is computed after AdjustRotation has run, so it reflects the rotated
            // state.
            var tupleTranslate = rotationOperation.CalculateTranslationCorrection();
            selectionBoxAdjustCmd.AdjustTranslate(tupleTranslate.Item1, tupleTranslate.Item2);
            var matrixAfter = selectionRectangleBase.Matrix;

            // If the old matrix cannot be inverted, the rectangle has still turned but the
            // elements are not moved for this step.
            if(matrixBeforeRotation.TryInvert(out var beforeToDocumentIdentity))
            {
                // In SkiaSharp, after.PreConcat(inverse(before)) maps a point through the old
                // matrix inverse first and then through the new matrix. Applying it to each
                // element therefore moves the element by exactly this step's change.
                var matrixCummulativeToDocIdentity = matrixAfter.PreConcat(beforeToDocumentIdentity);

                foreach (var element in ViewModel.CraftingDocument.SelectedObjects)
                {
                    // Null entries in SelectedObjects are skipped.
                    if (element != null)
                    {
                        element.TransformElement(matrixCummulativeToDocIdentity);
                    }
                }
            }
            
        }
    }
    /// <summary>
    /// Attaches the gesture callbacks. A single SharedTouchState is created here and captured by
    /// every lambda, so the touch type, capture flag and touch point set on first movement are
    /// visible to the delta, end, tap and release handlers.
    /// </summary>
    private void InitializeTouchEventsSanitizer()
    {
        // The view point is mapped through the inverse of DrawMatrix as it is at call time, so the
        // mapping follows the current zoom and pan.
        TouchEventsSanitizer.CanvasViewDrawCoordToDocument
            = (ptView) =>
            {
                ViewModel.DrawMatrix.TryInvert(out var invertedDrawingMatrix);
                return invertedDrawingMatrix.MapPoint(ptView);
            };

        SharedTouchState sharedTouchState = new();
        // The callbacks reach the sanitizer through this weak reference and return early if the
        // target is gone.
        var weakTES = new WeakReference<quasaBex.App.Shared.Canvas.TouchEventsSanitizer>(TouchEventsSanitizer);

        TouchEventsSanitizer.OnOneFingerEnd = (sender) =>
           {
               if (!weakTES.TryGetTarget(out var tes))
               {
                   return;
               }
               OnOneFingerEndHandler_Default(sharedTouchState);
           };


        TouchEventsSanitizer.OnFirstTouchMovedEvent =
        (
            sender,
            pts
        ) =>
        {
            if (!weakTES.TryGetTarget(out var tes))
            {
                return;
            }
            // The sanitizer's most recently pressed coordinate is passed along; the handler
            // prefers it over the current points as the gesture origin.
            OnFirstTouchMovedEventHandler_Default(sender.MostRecentPressedCoordinate, pts, sharedTouchState);
        };


        TouchEventsSanitizer.OnOneFingerDelta =
            (
                sender,
                x,
                y,
                        absDocCoord
            ) =>
            {
                if (!weakTES.TryGetTarget(out var tes))
                {
                    return;
                }

                OnOneFingerDeltaHandler_Default(x, y, absDocCoord, sharedTouchState);
            };
        TouchEventsSanitizer.OnTwoFingerPinch = (
            sender,
            scaleChangeRatio,
            ptCenter2Fingers) =>
        {
            // This handler builds its own weak reference to the current sanitizer each time it
            // runs.
            var weakTES = new WeakReference<quasaBex.App.Shared.Canvas.TouchEventsSanitizer>(TouchEventsSanitizer);
            if (!weakTES.TryGetTarget(out var tes))
            {
                return;
            }

            // Zooms about the midpoint between the two fingers by the ratio of the change in
            // finger spread.
            ZoomScrollBy1FingerAnd2Finger(ptCenter2Fingers, scaleChangeRatio);

        };


        TouchEventsSanitizer.OnTwoFingerPan =
            (
                sender,
                dxy
            ) =>
            {
                if (!weakTES.TryGetTarget(out var tes))
                {
                    return;
                }
                // When TouchModeSelectionHandler is set, its out parameter replaces the starting
                // value. When it is null, the current DrawMatrix stays in use.
                SKMatrix refToDraw = ViewModel.DrawMatrix;
                ViewModel.TouchModeSelectionHandler?.GetDrawingMatrix(
                    (mtx) => ViewModel.DrawMatrix = mtx, out refToDraw);

                // PostConcat applies the translation after the existing transform, so dxy moves
                // the drawing in view pixels whatever the zoom.
                refToDraw = refToDraw.PostConcat(SKMatrix.CreateTranslation(dxy.X, dxy.Y));

                ViewModel.DrawMatrix = refToDraw;
                UpdateScrollbarPosition();
                CanvasView.InvalidateSurface();
            };

        TouchEventsSanitizer.OnReleasedOrCancel
            = (tuple) =>
            {
                // A new TouchGestureHandlers is built for each release and is given the page, the
                // shared state and the weak reference.
                new TouchGestureHandlers { canvasPage = this, sharedTouchState = sharedTouchState, weakTES = weakTES }.OnReleased(tuple);
            };

        TouchEventsSanitizer.OnOneFingerTap
            = (se, pts) =>
            {
                if (!weakTES.TryGetTarget(out var tes))
                {
                    return;
                }

                // using !TouchType.HasValue indicates that no action was identified for a touch
                if (!sharedTouchState.TouchType.HasValue && sharedTouchState.StarterTouchType.HasValue)
                {

                    // A tap that never became an action but began on a scrollbar pages that
                    // scrollbar. Any other starter type does nothing.
                    switch (sharedTouchState.StarterTouchType)
                    {
                        case TouchType.scrollbarVertical:
                        case TouchType.scrollbarHorizontal:
                            PerformScrollTap(pts.ptView, sharedTouchState.StarterTouchType.Value);
                            break;

                   }
                    return;
                }



            };
    }

    /// <summary>
    /// Scrolls one page toward the tap. A tap before the thumb scrolls by -1 page, a tap after it
    /// by +1, and a tap on the thumb does nothing.
    /// </summary>
    private void PerformScrollTap(SKPoint ptView, TouchType value)
    {
        void Page(float dir_x, float dir_y, bool vertical, bool horizontal)
        {
            // The origin and a one-page document offset are both mapped through DrawMatrix, and
            // the difference is taken off the translation. For example, at scale 2 with ypage_mm
            // 50 and dir_y 1, TransY drops by 100 pixels. The vertical and horizontal flags are
            // not read.
            SKMatrix mtx = ViewModel.DrawMatrix;
            SKPoint ptConvertedView = mtx.MapPoint(0, 0);

            SKPoint ptChanged = mtx.MapPoint(dir_x * _scrollbarParams.xpage_mm, dir_y * _scrollbarParams.ypage_mm);
            mtx.TransX -= (ptChanged.X - ptConvertedView.X);
            mtx.TransY -= (ptChanged.Y - ptConvertedView.Y);
            ViewModel.DrawMatrix = mtx;
            // The surface is redrawn only when UpdateScrollbarPosition returns true.
            if (UpdateScrollbarPosition())
            {
                CanvasView.InvalidateSurface();
            }
        }

        if (_lastScrollbar == null) return;
        else if (ViewModel == null) return;
        else if (CanvasView == null) return;

        if (value == TouchType.scrollbarVertical)
        {
            // Only the thumb rectangle is used, and the first one found decides the direction.
            var xx = _lastScrollbar.VerticalScrollerRects(CanvasView, _scrollbarParams.ypos).Where(x => x.kind == CraftingScrollbar.ScrollerKind.scrollThumb);
            if (!xx.Any()) return;
            var xxx = xx.First();

            // For example, with a thumb from ltop 200 to lbottom 260, a tap at Y 150 gives -1, at
            // 300 gives +1, and at 230 gives 0.
            float dir_y =
                ptView.Y < (xxx.ltop) ? -1 : (ptView.Y > (xxx.lbottom) ? 1 : 0);

            if (dir_y != 0)
                Page(0, dir_y, true, false);
        }
        else if (value == TouchType.scrollbarHorizontal)
        {
            var xx = _lastScrollbar.HorizontalScrollerRects(CanvasView, _scrollbarParams.xpos).Where(x => x.kind == CraftingScrollbar.ScrollerKind.scrollThumb);
            if (!xx.Any()) return;
            var xxx = xx.First();


            float dir_x =
                ptView.X < (xxx.lleft) ? -1 : (ptView.X > (xxx.lright) ? 1 : 0);
            if (dir_x != 0)
                Page(dir_x, 0, false, true);
        }
    }

    /// <summary>
    /// Returns true when ptDoc hits a corner, the rotation axis or the rotation handle. A hit on
    /// the rectangle's body alone returns false.
    /// </summary>
    private bool DetectHitOfSelectedObjectBoundaries(SKPoint ptDoc)
    {
        if (SelectionRectangle == null)
            return false;

        if (SelectionRectangle.HitCornerTest(ptDoc) != null)
        {
            return true;
        }
        else
        {
            if (SelectionRectangle.HitRotationAxisTest(ptDoc) == true)
            {
                return true;
            }
            else
            {
                if (SelectionRectangle.HitRotationHandleTest(ptDoc) == true)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Ends a captured one-finger gesture. Only translate triggers a redraw; every other listed
    /// type ends without any action here.
    /// </summary>
    private void OnOneFingerEndHandler_Default(SharedTouchState sharedTouchState)
    {
        if (!sharedTouchState.HasCapturedTracker)
            return;
        if (sharedTouchState.TouchType == null)
            return;

        switch (sharedTouchState.TouchType)
        {
            case TouchType.rotation:
            case TouchType.scale:
            case TouchType.rotationAxis:
            case TouchType.selectedOneNoMove:
            case TouchType.flipDoNothing:
                break;

            case TouchType.scrollbarVertical:
            case TouchType.scrollbarHorizontal:
                break;

            case TouchType.translate:
                {
                    CanvasView.InvalidateSurface();
                }
                break;
        }
    }

    /// <summary>
    /// Decides what a press at ptDocument does. With no selection, it tries to select the element
    /// under the point, which gives selectedOneNoMove. Otherwise it checks, in this order, the
    /// rotation axis, a corner, the rotation handle and then the body. An earlier match wins where
    /// these overlap. When nothing is hit it returns false with both out values null.
    /// </summary>
    private bool HandleFirstTouchPressedForSelection(
        SKPoint ptDocument,
        out TouchType? touchType,
        out PathHandleType? rectCorner
        )
    {
        rectCorner = null;
        touchType = null;

        if (SelectionRectangle == null)
        {
            // handle selection of a new object
            if (ViewModel.SelectSvgElement(ptDocument))
            {
                touchType = TouchType.selectedOneNoMove;
                return true;
            }

        }
        // This is also reached when there was no selection and the selection attempt failed. The
        // check is repeated here rather than using an else branch.
        if (SelectionRectangle != null)
        {
            if (SelectionRectangle.HitRotationAxisTest(ptDocument) == true)
            {
                touchType = TouchType.rotationAxis;
                return true;
            }

            PathHandleType? rc1 = SelectionRectangle.HitCornerTest(ptDocument);
            if (rc1 != null)
            {

                touchType = TouchType.scale;
                rectCorner = rc1;
                return true;
            }
            else
            {
                if (SelectionRectangle.HitRotationHandleTest(ptDocument) == true)
                {
                    touchType = TouchType.rotation;
                    return true;
                }
                else
                {

                    if (SelectionRectangle.HitTest(ptDocument))
                    {
                        touchType = TouchType.translate;
                        return true;
                    }

                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the scrollbar type whose thumb, or whose whole bounds, contains the first touch
    /// point's view coordinate. The vertical scrollbar is tested before the horizontal one, so an
    /// overlap counts as vertical. Returns null before any scrollbar has been recorded.
    /// </summary>
    TouchType? HitTestScrollbars(
        quasaBex.App.Shared.Canvas.TouchEventsSanitizer.TouchPointsVector[] pts,
        bool testThumbNotBounds)
    {
        if (_lastScrollbar == null)
            return null;

        // Each scroller's rectangle set is paired with its TouchType. Both sets are requested
        // before the loop checks whether that scroller is present.
        foreach (var (collectionVerticalScrollers, identifier) in new (IEnumerable<(float lleft, float ltop, float lright, float lbottom, CraftingScrollbar.ScrollerKind kind)> collectionVerticalScrollers, TouchType)[]
        {
          (_lastScrollbar.VerticalScrollerRects(CanvasView, _scrollbarParams.ypos), TouchType.scrollbarVertical),
          (_lastScrollbar.HorizontalScrollerRects(CanvasView, _scrollbarParams.xpos) , TouchType.scrollbarHorizontal)
        })
        {
            if (_lastScrollbar.HasHorizontalScroller == false)
            {
                if (identifier == TouchType.scrollbarHorizontal)
                    continue;
            }
            if (_lastScrollbar.HasVerticalScroller == false)
            {
                if (identifier == TouchType.scrollbarVertical)
                    continue;
            }

            var search = CraftingScrollbar.ScrollerKind.scrollBounds;
            if (testThumbNotBounds) search = CraftingScrollbar.ScrollerKind.scrollThumb;
            // First() needs at least one rectangle of the requested kind; on an empty sequence it
            // throws InvalidOperationException.
            var (lleft, ltop, lright, lbottom, kind) = collectionVerticalScrollers.Where(x => x.kind == search).First();


            var ptView = pts.First().ptView;

            // The test includes all four edges.
            if (
                lleft <= ptView.X && ptView.X <= lright &&
                    ltop <= ptView.Y && ptView.Y <= lbottom
                    )
            {
                return identifier;
            }
        }
        return null;
    }

    /// <summary>
    /// Classifies the gesture once, when the touch first moves. A scrollbar thumb hit takes
    /// priority; it sets only TouchType and leaves HasCapturedTracker as it was.
    /// </summary>
    private void OnFirstTouchMovedEventHandler_Default(
        quasaBex.App.Shared.Canvas.TouchEventsSanitizer.TouchPointsVector? mostRecentPressed,
        quasaBex.App.Shared.Canvas.TouchEventsSanitizer.TouchPointsVector[] pts, SharedTouchState sharedTouchState)
    {

        var hitTest = HitTestScrollbars(pts, true);
        if (hitTest != null)
        {
            sharedTouchState.TouchType = hitTest;
            return;
        }

        // The origin is the sanitizer's most recently pressed point if there is one. Otherwise the
        // sole point is used, but only when there is exactly one touch. With several touches and
        // no pressed point, the state is left unchanged.
        quasaBex.App.Shared.Canvas.TouchEventsSanitizer.TouchPointsVector? midpoint = null;
        if (mostRecentPressed != null)
        {
            midpoint = mostRecentPressed.Value;
        }
        else
        {
            if (pts.Length == 1)
            {
                midpoint = pts[0];
            }
        }

        if (midpoint.HasValue)
        {
            if (HandleFirstTouchPressedForSelection(
            midpoint.Value.ptDocument,
            out var touchTypeHandled,
            out var rectCornerClicked))
            {
                // Capturing makes the following deltas change the selection, and TouchPoint
                // becomes the document anchor that those deltas build on.
                sharedTouchState.HasCapturedTracker = true;
                sharedTouchState.TouchType = touchTypeHandled;
                sharedTouchState.TouchPoint = midpoint.Value.ptDocument;
                sharedTouchState.RectCorner = rectCornerClicked;
            }
            else
            {
                // On a miss, touchTypeHandled is null, so TouchType is cleared and capture is
                // released. Later deltas then pan the canvas, and a tap sees no identified action.
                sharedTouchState.TouchType = touchTypeHandled;
                sharedTouchState.HasCapturedTracker = false;
            }

        }


    }

    /// <summary>
    /// Handles one step of a one-finger move, where x and y are the change since the last step.
    /// Without capture it pans the view. With capture it passes the move to ApplySelectionTransform
    /// and then advances the stored touch point.
    /// </summary>
    private void OnOneFingerDeltaHandler_Default(float x, float y,
                                                 SKPoint absDocCoord,
                                                 SharedTouchState sharedTouchState)
    {
        if (!sharedTouchState.HasCapturedTracker)
        {
            // The pan is scaled by the current ScaleX. For example, at zoom 2 a delta of (3,1)
            // moves the drawing by (6,2).
            var dmat = ViewModel.DrawMatrix;
            ViewModel.DrawMatrix = dmat.
                PostConcat(SKMatrix.CreateTranslation(x * ViewModel.DrawMatrix.ScaleX, y * ViewModel.DrawMatrix.ScaleX));

            UpdateScrollbarPosition();

            CanvasView.InvalidateSurface();
            return;
        }

        if (SelectionRectangle == null)
            return;

        // remember the last location for next time
        var ptLast =
            new SKPoint() { X = sharedTouchState.TouchPoint.X + x, Y = sharedTouchState.TouchPoint.Y + y };

        // AddPreUndo runs only on the step where the counter becomes 1, so it records the state
        // once, before the first change.
        sharedTouchState.SelectionChangeCount += 1;
        if (sharedTouchState.SelectionChangeCount == 1)
        {
            sharedTouchState.AddPreUndo();
        }

        ApplySelectionTransformResult r =
                ApplySelectionTransform(x, y, SelectionRectangle,
                                        ptLast,
                                        absDocCoord,
                                        sharedTouchState);
        // A rejected point returns early, which leaves TouchPoint and the surface unchanged.
        if (r == CraftingMachineCanvasPage.ApplySelectionTransformResult.rejectedPoint)
        {
            return;

        }


        var dd = SelectionRectangle;
        {
            if (SelectionRectangle != null)
            {
                // For translate, the rectangle's Translation is also moved by the raw delta.
                if (sharedTouchState.TouchType == TouchType.translate)
                {
                    var tos = dd.Translation;
                    tos.x = tos.x + x;
                    tos.y = tos.y + y;
                    dd.Translation = tos;
                }
            }
        }

        CanvasView.InvalidateSurface();

        sharedTouchState.TouchPoint = ptLast;
    }

    /// <summary>
    /// Places the submenu in the page's AbsoluteLayout. The save and settings buttons use fixed
    /// positions. For other items, the top is aligned with the selected toolbar item relative to
    /// the toolbar. The height is limited to the space between topLeftBar and FilmStripControl, and
    /// the first candidate top that fits is used.
    /// </summary>
    private void PositionSubMenu()
    {
        var subMenuHeightHeadPadding = -16d;
        var bottomPadding = -40f;

        if (ViewModel?.SelectedToolbarItem is null || ViewModel?.SubMenuItemSource is null)
            return;

        if (ViewModel.SelectedToolbarItem.ItemClassID == "SaveButton")
        {
            positionSubMenu(96, subMenuHeightHeadPadding);
            return;
        }

        if (ViewModel.SelectedToolbarItem.ItemClassID == "SettingsButton")
        {
            positionSubMenu(249.6, subMenuHeightHeadPadding);
            return;
        }

        //Obtaining bottommost position of selected ToolbarItem In the ToolBar
        (float absoluteX, float absoluteY, float width, float height) absPositionForToolbarSelectedItem;
        // If the selected item has no view in the toolbar, the submenu is not moved.
        if (toolBar.LookupElementByItem(ViewModel?.SelectedToolbarItem) is View selectedToolbarView)
        {
            absPositionForToolbarSelectedItem = GetAbsolutePosition(selectedToolbarView);
        }
        else
        {
            return;
        }

        //Obtaining offset of toolbar
        var absoluteToolBarPosition = GetAbsolutePosition(toolBar);

        //Calculate the absolute coordinates In the window For the submenu
        var latestFolderPositionInWindow = absPositionForToolbarSelectedItem.absoluteY - absoluteToolBarPosition.Top + subMenuHeightHeadPadding;

        //Calculate the submenu height
        float submenuHeight = (float)subMenu.HeightRequest;

        // The space between topLeftBar's bottom and FilmStripControl's top, less 40. When this is
        // zero or less, the height is not clamped.
        var availableHeight = GetAbsolutePosition(FilmStripControl).Top - GetAbsolutePosition(topLeftBar).Bottom + bottomPadding;


        if (0 < availableHeight && availableHeight < submenuHeight)
        {
            submenuHeight = availableHeight;
        } 

        double adjustedPosition = 0d;

        //Determine position: latest position vs position which is above the saved folder items
        foreach (var idx in new int[] { 1, 2, 3 })
        {
            // Case 1 aligns with the item. Case 2 works out to availableHeight minus
            // submenuHeight, so the bottom sits at the limit. For example, with 400 available, a
            // height of 240 and an aligned top of 300, case 1 fails because 540 > 400, and case 2
            // gives 160, which fits. Case 3 is -16, which fails the non-negative test, yet it is
            // still used when nothing fits because the loop leaves the last value.
            adjustedPosition = 0;
            switch (idx)
            {
                case 1:
                    adjustedPosition = latestFolderPositionInWindow;
                    break;

                case 2:
                    adjustedPosition = latestFolderPositionInWindow;
                    var spaceRequired = adjustedPosition + (submenuHeight - availableHeight);

                    adjustedPosition = adjustedPosition - spaceRequired;

                    break;

                case 3:
                    adjustedPosition = subMenuHeightHeadPadding;
                    break;
            }

            if (SpaceAvailableInWindow((float)adjustedPosition))
                break;
        }

        // move the submenu so that it does not float off the screen
        positionSubMenu(0, adjustedPosition);

        // A top fits when it is not negative and top plus height stays within availableHeight.
        bool SpaceAvailableInWindow(float adjustedPosition)
        {
            if (adjustedPosition >= 0 && adjustedPosition + submenuHeight <= availableHeight)
                return true;

            return false;
        }

        // Sets the bounds and the PositionProportional flag on subMenu together.
        void positionSubMenu(double left, double top)
        {
            AbsoluteLayout.SetLayoutBounds(subMenu, new Rect(left, top, 1, 1));
            AbsoluteLayout.SetLayoutFlags(subMenu, AbsoluteLayoutFlags.PositionProportional);
        }
    }



    // subMenu is the page's only sub menu.
    private void hideAllSubMenus() => subMenu.IsVisible = false;

    /// <summary>
    /// With a selected item, it hides the submenu, marks matching items IsActive, and fades the
    /// submenu in over 150 ms if any counted group matched. In the selection group, only Alignment
    /// counts, and in the top-left bar only the save and settings buttons count. With no selected
    /// item, a visible submenu fades out over 100 ms and is then hidden.
    /// </summary>
    private async Task HandleToolbarFlyoutOrHide()
    {
        CraftingMachineCanvasPageViewModel tvm = ViewModel;
        if (ViewModel.SelectedToolbarItem is not null)
        {
            hideAllSubMenus();
            bool any = false;

            if (tvm.ToolbarItemSource is not null)
            {
                foreach (var x in tvm.ToolbarItemSource)
                {
                    if (ViewModel.SelectedToolbarItem == x)
                    {
                        x.IsActive = true;
                        any = true;
                    }
                }
            }
            if (tvm.SelectionToolgroupItemSource is not null)
            {
                foreach (var x in tvm.SelectionToolgroupItemSource)
                {
                    if (ViewModel.SelectedToolbarItem == x)
                    {
                        if (x.ItemClassID == "Alignment")
                        {
                            x.IsActive = true;
                            any = true;
                        }
                    }
                }
            }
            if (tvm.ClipboardToolgroupItemSource is not null)
            {
                foreach (var x in tvm.ClipboardToolgroupItemSource)
                {
                    if (ViewModel.SelectedToolbarItem == x)
                    {
                        // Clipboard matches become active but do not set any, so on their own they
                        // do not open the submenu.
                        x.IsActive = true;

                    }
                }
            }
            if (tvm.FinalToolgroupItemSource is not null)
            {
                foreach (var x in tvm.FinalToolgroupItemSource)
                {
                    if (ViewModel.SelectedToolbarItem == x)
                    {
                        x.IsActive = true;
                        any = true;
                    }
                }
            }

            if (tvm.TopLeftBarItemSource is not null)
            {
                foreach (var x in tvm.TopLeftBarItemSource)
                {
                    if (ViewModel.SelectedToolbarItem == x)
                    {
                        if (x.ItemClassID == "SaveButton" || x.ItemClassID == "SettingsButton")
                        {
                            x.IsActive = true;
                            any = true;
                        }
                    }
                }
            }

            if (any)
            {
                // Opacity is set to 0 first so the fade starts from transparent. PositionSubMenu
                // runs after HeightRequest is set because it reads that value.
                subMenu.Opacity = 0;
                subMenu.Margin = new Thickness(0, 0, 0, 0);
                if (ViewModel.SubMenuItemSource is not null)
                {
                    // Each submenu row is 48 units high, so five items request 240.
                    subMenu.HeightRequest = ViewModel.SubMenuItemSource.Count * 48;
                    if (ViewModel.SubMenuItemSource.Any(x => x.ItemClassID.ToString() == "insertFromLibrary"))
                    {
                        // The width is 460 when an insertFromLibrary item is present and 360
                        // otherwise.
                        subMenu.WidthRequest = 460;
                    }
                    else
                    {
                        subMenu.WidthRequest = 360;
                    }
                }
                PositionSubMenu();
                subMenu.IsVisible = true;
                await subMenu.FadeTo(1, 150,
                    easing: Easing.CubicInOut);
            }
        }
        else
        {
            // hide submenu
            if (subMenu.IsVisible)
            {
                // fade it out then make invisible
                await subMenu.FadeTo(0, 100,
                    easing: Easing.CubicInOut);
                subMenu.IsVisible = false;
                hideAllSubMenus();
            }
        }
    }

    /// <summary>
    /// Paints one frame. It records the zoom centre, builds the composite matrix, runs and clears
    /// the one-shot pre-paint handlers, and then draws each layer over the previous one, with the
    /// scrollbars last.
    /// </summary>
    private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs args)
    {
        if (ViewModel == null) return;

        _zoomCenter?.RecordCurrentZoomCenter();

        SKCanvas canvas = args.Surface.Canvas;

        SKImageInfo imageInfo = args.Info;

        ViewModel.DrawBounds = imageInfo.Rect;

        SKMatrix mtx = CalculateMatrix(imageInfo.Width,
                                       imageInfo.Height,
                                                ViewModel.SvgCanvasWidth,
                                                       ViewModel.SvgCanvasHeight,
                                                              ViewModel.DrawMatrix);


        // While DrawMatrix equals SKMatrix.Empty, the painting is skipped and ZoomToCanvas is
        // scheduled. The timer callback returns false, so it runs once, 5 ms later.
        if (ViewModel.DrawMatrix == SKMatrix.Empty)
        {
            Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), () =>
            {
                ZoomToCanvas();
                return false;
            });
            return;
        }

        // Each queued handler gets the paint args and this frame's matrix. The list is then
        // cleared, so each handler runs for one frame only.
        foreach (var dnPreDraw in _prePaintTempHandler)
        {
            dnPreDraw((args, mtx));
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
    /// Draws the selection rectangle in document coordinates. It shows the dimension box when the
    /// size or angle has changed since the last check, and starts the timer that hides it again.
    /// </summary>
    private void DrawSelectionRectangle(SKCanvas canvas, SKMatrix mtx)
    {
        if (SelectionRectangle != null)
        {
            using (new SKAutoCanvasRestore(canvas, true))
            {
                canvas.SetMatrix(mtx);

                SelectionRectangle.updateSelectionRectangleStatus(true);
                SelectionRectangle.UpdateIsMatric(ViewModel.MeasurementUnits == MeasurementUnitsEnum.Metric);
                // ShowDiamentionBox also stores the current angle and size, so it is called only
                // once here for each paint.
                if (ShowDiamentionBox())
                {
                    lastFiveTimes = 0;
                    SelectionRectangle.updateSelectionRectangleStatusBox(true);
                }

                SelectionRectangle.Paint(canvas);
                ExecuteAfterDelayWithDeviceTimer(canvas);
            }
        }
    }

    /// <summary>
    /// Cancels the previous pending timer so that only the newest paint's timer acts. After one
    /// second with no change, it hides the dimension box and redraws. lastFiveTimes stops these
    /// redraws once it reaches 5. The canvas argument is not read.
    /// </summary>
    private void ExecuteAfterDelayWithDeviceTimer(SKCanvas canvas)
    {
        _cts?.Cancel();
        _cts = new();
        var token = _cts.Token;
        try
        {
            Dispatcher.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (token.IsCancellationRequested) return false;
                // This call also refreshes the stored values, so the redraw it may trigger
                // compares against the current state.
                if (!ShowDiamentionBox())
                {
                    lastFiveTimes++;
                    if (SelectionRectangle != null)
                    {
                        SelectionRectangle.updateSelectionRectangleStatusBox(false);
                    }
                    if (lastFiveTimes < 5)
                        InvalidateSurface();
                }
                // Return false to stop the timer
                return false;
            });
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Returns true when the rotation, width or height differs from the stored values, then stores
    /// the current ones. All three stored values being zero counts as a first call and returns
    /// false. Any exception returns false.
    /// </summary>
    private bool ShowDiamentionBox()
    {
        try
        {
            if (SelectionRectangle == null) return false;
            if (lastAngle == 0 && lastHeight == 0 && lastWidth == 0) isLastAngleChanged = false;
            else if (lastAngle != SelectionRectangle.RotationInRadians || lastWidth != SelectionRectangle.WidthInDmm() || lastHeight != SelectionRectangle.HeightInDmm()) isLastAngleChanged = true;
            else isLastAngleChanged = false;

            lastAngle = SelectionRectangle.RotationInRadians;
            lastWidth = SelectionRectangle.WidthInDmm();
            lastHeight = SelectionRectangle.HeightInDmm();

            return isLastAngleChanged;
        }
        catch (Exception)
        {
        }
        return false;
    }

    /// <summary>
    /// Under mtx, fills the document area from (0,0) to SvgCanvasWidth by SvgCanvasHeight with the
    /// background colour. It then draws the grid, the guide lines, the elements, the duplicates and
    /// the tiles in that stacking order. SKAutoCanvasRestore restores the matrix afterwards.
    /// </summary>
    void DrawBackgroundAndGrid(SKCanvas canvas, SKMatrix mtx)
    {
        using (new SKAutoCanvasRestore(canvas, true))
        {
            canvas.SetMatrix(mtx);

            canvas.DrawRect(0, 0,
                        ViewModel.SvgCanvasWidth,
                        ViewModel.SvgCanvasHeight,
                            new SKPaint() { Color = SKColor.Parse(ViewModel.BackgroundColor.ToHex()) });

            DrawGrid(canvas);
            DrawHorizontalLines(canvas);
            DrawVerticalLines(canvas);


            DrawElements(canvas, mtx);
            DrawMultiplyDuplicates(canvas);
            DrawTiles(canvas);
        }
    }







}
