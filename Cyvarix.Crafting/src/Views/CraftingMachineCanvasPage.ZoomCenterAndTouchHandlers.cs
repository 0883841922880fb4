/*
 * Keeps the same part of the document centred when the page changes size, and routes sanitized
 * touch gestures to the right canvas action. ZoomCenter inverts the draw matrix to find which
 * document point sits under the centre of the zoom-canvas rectangle, and stores that point per
 * page size. After a size change it picks a point recorded at a different size and passes a
 * translation to its TranslateDrawMatrix callback, so that point moves back to the centre.
 * TouchGestureHandlers checks scrollbar touches first and then switches on the view model's
 * CraftingTouchMode. Pan and pinch edit the shared DrawMatrix and refresh the scrollbars and
 * surface. Zoom-to-rectangle and box select track start and end points in zoomToRectanglePoints,
 * act on them when the touch ends, and then return to default mode.
 */
using MetadataExtractor.Formats.Jpeg;
using System.Security.Cryptography;
using Microsoft.Maui.Controls.Compatibility;
using Newtonsoft.Json;
using SkiaSharp;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views.Controls;
using Cyvarix.Crafting.Views.Modals;
using quasaBex.SewingAssistant;
using CraftingDocumentNS;
using quasaBex.App.Shared.Canvas;

namespace Cyvarix.Crafting.Views;

public partial class CraftingMachineCanvasPage : ContentPage
{
    class ZoomCenter
    {
        /// <summary>
        /// This must be assigned before any member is used, because the getter calls TryGetTarget
        /// on it directly. The weak reference means this helper does not keep the page alive.
        /// </summary>
        internal WeakReference<CraftingMachineCanvasPage> CraftingMachineCanvasPageWeak = null;
        /// <summary>
        /// Yields null once the page has been collected, which is why the public methods test it
        /// with ?. first.
        /// </summary>
        private CraftingMachineCanvasPage CraftingMachineCanvasPage
        {
            get
            {
                if (CraftingMachineCanvasPageWeak.TryGetTarget(out var self))
                {
                    return self;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// The centre of the zoom rectangle, in pixels, is mapped through the inverse draw matrix
        /// to a document point. It is stored with the page size and a fresh counter, and any older
        /// entry of the same size is removed. So there is at most one entry per size and the newest
        /// wins: recording (800,600,#1), then (600,800,#2), then (800,600,#3) leaves #2 and #3.
        /// </summary>
        internal void RecordCurrentZoomCenter()
        {
            if (CraftingMachineCanvasPage?.BindingContext == null)
                return;
            var width = CraftingMachineCanvasPage.Width;
            var height = CraftingMachineCanvasPage.Height;
            // A page that has not been laid out has no positive size, so nothing useful could be
            // recorded.
            if (width <= 0 || height <= 0)
                return;

            var drawMatrix = CalculateMatrix();
            var frame = ZoomCanvasRectangleInSKUnits();
            SKMatrix inverseDrawMatrix;
            // A matrix that cannot be inverted, such as one with zero scale, records nothing.
            if (drawMatrix.TryInvert(out inverseDrawMatrix))
            {

                var zoomCenter = inverseDrawMatrix.MapPoint(frame.MidX, frame.MidY);

                _counter++;
                _recordedZoomCenters.Add((width, height, _counter, zoomCenter));
                var back = _recordedZoomCenters.Last();
                // The ToArray snapshot lets entries be removed from the list while it is being
                // enumerated.
                foreach (var old in _recordedZoomCenters.ToArray().Where(v => v.width == back.width && v.height == back.height && v.counter != back.counter))
                {
                    _recordedZoomCenters.Remove(old);
                }
            }
        }

        /// <summary>
        /// First records the centre for the current size. It then prefers a centre recorded at a
        /// size that differs in both width and height. Otherwise it does nothing when the list is
        /// empty or the latest entry already has the requested size, and in any remaining case it
        /// falls back to the midpoint of the SVG canvas.
        /// </summary>
        internal void TryToCorrectZoomCenterAfterOrientationSwitch(double width, double height)
        {
            if (CraftingMachineCanvasPage?.BindingContext == null)
                return;
            if (width > 0 && height > 0)
            {
                RecordCurrentZoomCenter();
                SKPoint ptCenter;
                // Two entries are needed: the one just recorded and at least one earlier one.
                var caseBefore2 = _recordedZoomCenters.Count() >= 2;
                if (caseBefore2 && TryToFindBackToBackWithDifferentSize(width, height, out var candidate))
                {
                    ptCenter = candidate.ptCenter;
                }
                else
                {
                    var caseSame_Input_Output = _recordedZoomCenters.Count() < 1
                                                        || (_recordedZoomCenters.ElementAt(_recordedZoomCenters.Count() - 1).width == width
                                                        && _recordedZoomCenters.ElementAt(_recordedZoomCenters.Count() - 1).height == height);
                    if (caseSame_Input_Output)
                        return;
                    if (CraftingMachineCanvasPage.BindingContext is CraftingMachineCanvasPageViewModel vm)
                        ptCenter = new SKPoint(vm.SvgCanvasWidth * 0.5f, vm.SvgCanvasHeight * 0.5f);
                    else
                        ptCenter = new SKPoint(0f, 0f);
                }

                var frame = ZoomCanvasRectangleInSKUnits();
                var drawMatrix = CalculateMatrix();
                // This is where the chosen document point lands now, in pixels. The shift moves it
                // onto the frame centre: with the frame centre at (400,300) and the point at
                // (250,500), the shift is (150,-200).
                var currCenterPostTransLCS = drawMatrix.MapPoint(ptCenter);
                var translate_x = frame.MidX - currCenterPostTransLCS.X;
                var translate_y = frame.MidY - currCenterPostTransLCS.Y;
                // The matrix is changed only through this callback. If nothing is assigned, the
                // default does nothing and only the recording takes effect.
                TranslateDrawMatrix.Invoke(translate_x, translate_y);
                RecordCurrentZoomCenter();

                // Only the entry recorded after the correction is kept, so the next size change is
                // compared against the corrected view.
                while (_recordedZoomCenters.Count() > 1)
                {
                    _recordedZoomCenters.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// The default no-op means an unwired helper can still be called without failing.
        /// </summary>
        internal Action<float, float> TranslateDrawMatrix { get; set; } = new Action<float, float>((x, y) => { });

        /// <summary>
        /// CalculateZoomCanvasRectangle is scaled by display density so it is in the same pixel
        /// space as the matrix. At density 2, (10,20,410,620) becomes (20,40,820,1240).
        /// </summary>
        private SKRect ZoomCanvasRectangleInSKUnits()
        {
            var frame = this.CraftingMachineCanvasPage.CalculateZoomCanvasRectangle();
            var displayDensity = this.CraftingMachineCanvasPage._displayDensity;
            frame = new SKRect(frame.Left * displayDensity, frame.Top * displayDensity,
                               frame.Right * displayDensity, frame.Bottom * displayDensity);
            return frame;
        }

        /// <summary>
        /// Builds the matrix from the page size in pixels, the SVG canvas size and the view model's
        /// DrawMatrix. Both recording and correction use it, so a point mapped one way maps back
        /// the other.
        /// </summary>
        private SKMatrix CalculateMatrix()
        {
            var displayDensity = this.CraftingMachineCanvasPage._displayDensity;
            var vm = this.CraftingMachineCanvasPage.ViewModel;

            var width = this.CraftingMachineCanvasPage.Width * displayDensity;
            var height = this.CraftingMachineCanvasPage.Height * displayDensity;
            var drawMatrix = CraftingMachineCanvasPage.CalculateMatrix(width, height, vm.SvgCanvasWidth, vm.SvgCanvasHeight, vm.DrawMatrix);
            return drawMatrix;
        }

        /// <summary>
        /// Each entry holds the page size at recording time, its sequence number, and the centre in
        /// document coordinates.
        /// </summary>
        private List<(double width, double height, int counter, SKPoint point)> _recordedZoomCenters = new List<(double width, double height, int counter, SKPoint point)>();

        /// <summary>
        /// Both width and height must differ from the requested size and be positive, and the last
        /// match in list order wins. When looking for (800,600), an entry at (600,800) qualifies,
        /// but one at (800,1000) does not because its width is equal.
        /// </summary>
        private bool TryToFindBackToBackWithDifferentSize(double width, double height, out (double width, double height, int counter, SKPoint ptCenter) candidate)
        {
            var candidates = _recordedZoomCenters.Where(x => x.width > 0 && x.height > 0 && x.width != width && x.height != height);
            if (candidates.Count() > 0)
            {
                candidate = candidates.Last();
                return true;
            }
            candidate = default;
            return false;
        }

        /// <summary>
        /// Only ever increases. RecordCurrentZoomCenter uses it to tell the newest entry apart from
        /// older ones of the same size.
        /// </summary>
        private int _counter = 0;

    }

    /// <summary>
    /// Holds the page, the touch state shared across gesture callbacks, and a weak link to the
    /// sanitizer that raises them.
    /// </summary>
    private sealed class TouchGestureHandlers
    {
        public CraftingMachineCanvasPage canvasPage;
        public SharedTouchState sharedTouchState;
        public WeakReference<TouchEventsSanitizer> weakTES;
        /// <summary>
        /// The conversion is delegated to the view model, so it follows whatever draw matrix is
        /// current there.
        /// </summary>
        internal SKPoint ViewToDocument(SKPoint ptView) =>
                canvasPage.ViewModel.CanvasViewDrawCoordToDocument(ptView);
        /// <summary>
        /// Finishes a gesture. A scrollbar drag clears the touch type and refreshes the filmstrip;
        /// otherwise the action depends on the current touch mode.
        /// </summary>
        internal void OnTouchEnded(TouchEventsSanitizer touchEventsSanitizer)
        {
            if (this.sharedTouchState.IsScrollbar(out var scrollbarType))
            {
                sharedTouchState.TouchType = null;
                canvasPage.ViewModel?.BumpSvgElementCounterAndPopulateFilmstripEtc(true);
                return;
            }

            switch (canvasPage.ViewModel.CraftingTouchMode)
            {
                case CraftingTouchMode.@default:
                    {
                        canvasPage.OnOneFingerEndHandler_Default(sharedTouchState);
                        canvasPage.ViewModel?.BumpSvgElementCounterAndPopulateFilmstripEtc(true);
                    }
                    break;
                case CraftingTouchMode.pan: break;
                case CraftingTouchMode.zoomToRectangle:
                    var frame = canvasPage.ViewModel.RectForZoomToRect();
                    if (frame != null)
                    {
                        var frameValue = frame.Value;
                        var dragDependentOffsetDocumentMinimumDist = 0.0f;
                        // The threshold is 6 times the display density in pixels. It is turned
                        // into a document distance by mapping a horizontal offset through the
                        // inverse DrawMatrix. At density 3 that is 18 pixels; with a DrawMatrix
                        // scale of 2 it becomes 9 document units, so a 5×4 drag is treated like a
                        // tap and zooms about its centre. If the matrix cannot be inverted, the
                        // threshold stays 0 and ZoomToRectangle is always used.
                        var _5MM = 6 * (float)DeviceDisplay.MainDisplayInfo.Density;
                        if (canvasPage.ViewModel.DrawMatrix.TryInvert(out var ZoomToMatrix))
                        {
                            dragDependentOffsetDocumentMinimumDist = ZoomToMatrix.MapPoint(_5MM, 0).X - ZoomToMatrix.MapPoint(0, 0).X;
                        }
                        if (frameValue.Width < dragDependentOffsetDocumentMinimumDist && frameValue.Height < dragDependentOffsetDocumentMinimumDist)
                        {
                            canvasPage.ViewModel._canvasPage.OnZoom(110, new SKPoint(frameValue.MidX, frameValue.MidY));
                        }
                        else
                        {
                            canvasPage.ViewModel._canvasPage.ZoomToRectangle(frameValue);
                        }
                    }
                    // Clearing the points and restoring default mode makes this mode act once per
                    // gesture; box select below does the same.
                    canvasPage.ViewModel.zoomToRectanglePoints = null;
                    canvasPage.ViewModel.CraftingTouchMode = CraftingTouchMode.@default;
                    break;
                case CraftingTouchMode.boxSelect:
                    var selectFrame = canvasPage.ViewModel.RectForZoomToRect();
                    if (selectFrame != null)
                    {
                        var frameValue = selectFrame.Value;

                        canvasPage.InvalidateSurface();
                        canvasPage.ViewModel.SelectByRectangle(frameValue.Left, frameValue.Top, frameValue.Right, frameValue.Bottom);
                    }
                    canvasPage.ViewModel.zoomToRectanglePoints = null;
                    canvasPage.ViewModel.CraftingTouchMode = CraftingTouchMode.@default;
                    break;
            }
        }

        /// <summary>
        /// weakTES may no longer have a target, in which case no press coordinate is passed on.
        /// Elements are cloned before any mutation, and the pre-undo function is captured here, so
        /// that later deltas in the same drag can be undone. The selection rectangle's elements are
        /// replaced with those bounded by the selection box.
        /// </summary>
        internal void OnFirstTouchMovedDefault(TouchEventsSanitizer.TouchPointsVector[] pts)
        {
            TouchEventsSanitizer? tes = null;
            if (weakTES.TryGetTarget(out var tesObject))
            {
                tes = tesObject as TouchEventsSanitizer;
            }
            canvasPage.OnFirstTouchMovedEventHandler_Default(tes?.MostRecentPressedCoordinate, pts, sharedTouchState);
            sharedTouchState.SelectionChangeCount = 0;
            // Without a view model, a no-op pre-undo function is used.
            sharedTouchState.AddPreUndo = canvasPage.ViewModel?.CraftingDocument.MakeAddPreUndoFunction() ?? UndoStack.PreNoop;
            canvasPage.ViewModel?.CraftingDocument.CloneElementsBeforeMutation();
            if (canvasPage.SelectionRectangle is IWithReplaceableSelectedSvgElements withReplaceableSelectedSvgElements
                && canvasPage.ViewModel?.CraftingDocument?.ElementsToDrawBoundedInSelectionBox() is (_, var elementsToDraw))
            {
                withReplaceableSelectedSvgElements.ReplaceSelection(elementsToDraw);
            }
            canvasPage.ViewModel?.BumpSvgElementCounter();
        }

        /// <summary>
        /// Scrollbar drags are ignored here. Pan, zoom-to-rectangle and box select install a no-op
        /// pre-undo, since they do not edit the document.
        /// </summary>
        internal void OnFirstTouchMoved(TouchEventsSanitizer touchEventsSanitizer, TouchEventsSanitizer.TouchPointsVector[] pts)
        {
            if (sharedTouchState.IsScrollbar(out var scrollbarType))
            {
                return;
            }

            switch (canvasPage.ViewModel.CraftingTouchMode)
            {
                case CraftingTouchMode.@default:
                    OnFirstTouchMovedDefault(pts);
                    break;
                case CraftingTouchMode.pan:
                    this.sharedTouchState.AddPreUndo = UndoStack.PreNoop;
                    break;
                case CraftingTouchMode.zoomToRectangle:
                    // Only a single finger starts a rectangle. It begins at the sanitizer's
                    // recorded press point when there is one, rather than at the first move point,
                    // so it starts where the finger went down. Start and end are equal at first.
                    if (pts.Length == 1)
                    {
                        var ptStart = pts[0].ptDocument;
                        ptStart = touchEventsSanitizer?.MostRecentPressedCoordinate.ptDocument ?? ptStart;
                        canvasPage.ViewModel.zoomToRectanglePoints = (ptStart, ptStart);
                        this.sharedTouchState.AddPreUndo = UndoStack.PreNoop;
                    }
                    break;
                case CraftingTouchMode.boxSelect:
                    if (pts.Length == 1)
                    {
                        // Box select clears the current selection first unless multiple selection
                        // is on, in which case the existing selection is left in place.
                        if (canvasPage.ViewModel?.IsMultipleSelection == false)
                        {
                            canvasPage.ViewModel?.SelectNoneAndRefreshUI();
                        }
                        var ptStart = pts[0].ptDocument;
                        ptStart = touchEventsSanitizer?.MostRecentPressedCoordinate.ptDocument ?? ptStart;
                        canvasPage.ViewModel.zoomToRectanglePoints = (ptStart, ptStart);
                        this.sharedTouchState.AddPreUndo = UndoStack.PreNoop;
                    }
                    break;
            }
            return;
        }

        /// <summary>
        /// Scrollbar drags take priority. A null result from the scrollbar handler keeps the
        /// previous scrollbar parameters.
        /// </summary>
        internal void OnOneFingerDelta(TouchEventsSanitizer touchEventsSanitizer, float x, float y, SKPoint absDocCoord)
        {
            if (sharedTouchState.IsScrollbar(out var scrollbarType))
            {
                var scrollbarParams = canvasPage.ScrollbarDeltaHander(x, y, scrollbarType, canvasPage._scrollbarParams, canvasPage._lastScrollbar, canvasPage.CanvasView, canvasPage.ViewModel);
                if (scrollbarParams != null)
                {
                    canvasPage._scrollbarParams = scrollbarParams;
                }
                return;
            }

            switch (canvasPage.ViewModel.CraftingTouchMode)
            {
                case CraftingTouchMode.pan:
                    // The delta is multiplied by ScaleX for both axes. At scale 2, a delta of
                    // (3,-1) translates by (6,-2).
                    var scale = canvasPage.ViewModel.DrawMatrix.ScaleX;
                    canvasPage.ViewModel.DrawMatrix = canvasPage.ViewModel.DrawMatrix.PostConcat(SKMatrix.CreateTranslation(x * scale, y * scale));
                    canvasPage.UpdateScrollbarPosition();
                    canvasPage.CanvasView.InvalidateSurface();
                    break;
                case CraftingTouchMode.zoomToRectangle:
                    if (canvasPage.ViewModel.zoomToRectanglePoints != null)
                    {
                        var startPt = canvasPage.ViewModel.zoomToRectanglePoints.Value.start;
                        // The start point stays fixed while the end follows the finger in document
                        // coordinates.
                        canvasPage.ViewModel.zoomToRectanglePoints = (startPt, absDocCoord);
                        canvasPage.CanvasView.InvalidateSurface();
                    }
                    break;
                case CraftingTouchMode.boxSelect:
                    if (canvasPage.ViewModel.zoomToRectanglePoints != null)
                    {
                        var startPt = canvasPage.ViewModel.zoomToRectanglePoints.Value.start;
                        canvasPage.ViewModel.zoomToRectanglePoints = (startPt, absDocCoord);
                        canvasPage.CanvasView.InvalidateSurface();
                    }
                    break;
                case CraftingTouchMode.@default:
                    canvasPage.OnOneFingerDeltaHandler_Default(x, y, absDocCoord, sharedTouchState);
                    break;
            }
            return;
        }

        /// <summary>
        /// A pinch cancels any rectangle in progress, then scales about pt. With scale 1.1 at
        /// (100,100), the point (200,100) moves to (210,100).
        /// </summary>
        internal void OnPinch(TouchEventsSanitizer touchEventsSanitizer, float scale, SKPoint pt)
        {
            if (sharedTouchState.IsScrollbar(out var scrollbarType))
            {
                return;
            }

            switch (canvasPage.ViewModel.CraftingTouchMode)
            {
                case CraftingTouchMode.zoomToRectangle:
                    canvasPage.ViewModel.zoomToRectanglePoints = null;
                    break;
                case CraftingTouchMode.boxSelect:
                    canvasPage.ViewModel.zoomToRectanglePoints = null;
                    break;
            }

            canvasPage.ViewModel.DrawMatrix = canvasPage.ViewModel.DrawMatrix.PostConcat(SKMatrix.CreateScale(scale, scale, pt.X, pt.Y));
            canvasPage.UpdateScrollbarPosition();
            canvasPage.CanvasView.InvalidateSurface();
        }

        /// <summary>
        /// Only zoomToRectangle is cancelled here, not box select. The translation is scaled by
        /// ScaleX, as in a one-finger pan.
        /// </summary>
        internal void OnTwoFingerPan(TouchEventsSanitizer touchEventsSanitizer, TouchEventsSanitizer.XY xy)
        {
            if (sharedTouchState.IsScrollbar(out var scrollbarType))
            {
                return;
            }

            if (canvasPage.ViewModel.CraftingTouchMode == CraftingTouchMode.zoomToRectangle)
            {
                canvasPage.ViewModel.zoomToRectanglePoints = null;
            }
            canvasPage.ViewModel.DrawMatrix = canvasPage.ViewModel.DrawMatrix.PostConcat(SKMatrix.CreateTranslation(xy.X * canvasPage.ViewModel.DrawMatrix.ScaleX, xy.Y * canvasPage.ViewModel.DrawMatrix.ScaleX));
            canvasPage.UpdateScrollbarPosition();
            canvasPage.CanvasView.InvalidateSurface();
        }

        /// <summary>
        /// Lifting while more than one finger was down abandons a zoom rectangle and requests a
        /// redraw.
        /// </summary>
        internal void OnReleased((TouchEventsSanitizer mostRecent, int touchPointsCount, bool isFirstMoveEventPostPress) releaseInfo)
        {
            if (canvasPage.ViewModel.CraftingTouchMode == CraftingTouchMode.zoomToRectangle && releaseInfo.touchPointsCount > 1)
            {
                canvasPage.ViewModel.zoomToRectanglePoints = null;
                canvasPage.CanvasView.InvalidateSurface();
            }
        }

        /// <summary>
        /// Checks run in order: an open context menu blocks the tap, then scrollbars are tested
        /// with testThumbNotBounds true and then false, then an ongoing scrollbar touch blocks it.
        /// In default mode, a tap inside the selected object's boundaries keeps the selection; any
        /// other tap selects the element at that point. A tap in box select mode does nothing.
        /// </summary>
        internal void OnTap(TouchEventsSanitizer touchEventsSanitizer, TouchEventsSanitizer.TouchPointsVector xy)
        {
            if (canvasPage.ViewModel.IsContextMenuDisplayed)
            {
                return;
            }

            if (canvasPage.HitTestScrollbars(new[] { xy }, testThumbNotBounds: true) is TouchType touchedScrollbarVert)
            {
                canvasPage.PerformScrollTap(xy.ptView, touchedScrollbarVert);
                return;
            }
            if (canvasPage.HitTestScrollbars(new[] { xy }, testThumbNotBounds: false) is TouchType touchedScrollbarHoriz)
            {
                canvasPage.PerformScrollTap(xy.ptView, touchedScrollbarHoriz);
                return;
            }
            if (this.sharedTouchState.IsScrollbar(out var scrollbarType))
            {
                return;
            }

            var pt = xy.ptDocument;
            switch (canvasPage.ViewModel.CraftingTouchMode)
            {
                case CraftingTouchMode.pan: break;
                case CraftingTouchMode.zoomToRectangle:
                    canvasPage.ViewModel._canvasPage.OnZoom(110.0d, new SKPoint(pt.X, pt.Y));
                    canvasPage.ViewModel.zoomToRectanglePoints = null;
                    canvasPage.ViewModel.CraftingTouchMode = CraftingTouchMode.@default;
                    break;
                case CraftingTouchMode.@default:
                    if (canvasPage.DetectHitOfSelectedObjectBoundaries(pt) == false)
                    {
                        canvasPage.ViewModel.SelectSvgElement(xy.ptDocument, true);
                    }
                    break;
            }
        }
    }
}
