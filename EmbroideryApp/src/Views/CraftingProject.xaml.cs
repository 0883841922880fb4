/*
 * Handles touch input and selection for a crafting canvas page. Screen points are mapped into
 * document space, and hit tests only match leaves whose material colour equals the view model's
 * selected colour. The view model's DrawMatrix, CraftProjectTouchMode and zoomToRectanglePoints,
 * together with the page's SelectionRectangle, hold the state these handlers share. A drag starts
 * in OnFirstTouchMovedEvent, which decides whether the touch captures a selection handle and
 * records this in the shared CraftingTouchState. OnOneFingerDelta then either moves the selection
 * or pans the view, and OnOneFingerEnd finishes a box selection.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using Svg.Skia;
using EmbroideryApp.Services;
using EmbroideryApp.Views.Controls;
using EmbroideryApp.ViewModels;
using EmbroideryApp.Models;
using CommunityToolkit.Maui.Views;
using EmbroideryApp.Extensions;
using BottomSheet = The49.Maui.BottomSheet.BottomSheet;
using SharpHook;
using System.Windows.Input;
using Microsoft.Maui.Platform;
using System.Xml.Linq;
using SkiaSharp.Extended.UI.Controls;
using System.Linq;
using EmbroideryApp.Controls;
using System.ComponentModel.DataAnnotations;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Canvas;
using quasaBex.App.Shared.Extensions;
using CraftingDocumentNS;
using Microsoft.Maui.Devices;

namespace EmbroideryApp.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CraftingProject : ContentPage, ITouchCanvasViewHandlerDelegate
{
    private SKSvg svgCraftingMat;
    private CraftingProjectViewModel viewModel;
    private SvgSelectionRectangle _selectionRectangle;
    private readonly IPreferences _preferences;
    private const float MarginValue = 3f;
    private bool isInitialized;
    private readonly II18n _i18n;
    private TaskPoolGlobalHook hookKey;
    private MenuBarItem editMenu;
    private int _zoomToCanvasInSizingCounter;

    void ITouchCanvasViewHandlerDelegate.InitCanvasViewDrawCoordToDocument(TouchEventsSanitizer tes)
    {
        // A weak reference is used so the lambda stored on the sanitizer does not keep the page
        // alive; once the page is collected, points pass through unchanged.
        System.WeakReference<CraftingProject> weakSelf = new(this);

        tes.CanvasViewDrawCoordToDocument = 
            (SKPoint ptCanvasViewDraw) =>
            {
                if (weakSelf.TryGetTarget(out CraftingProject keepSelfAlive))
                {
                    var rcBounds = keepSelfAlive._touchCanvasViewHandler.DrawBounds;
                    var DrawMatrix = keepSelfAlive._viewModel?.DrawMatrix ?? SKMatrix.Identity;

                    // This offset centres the mat inside the draw bounds. For example, bounds 1000
                    // wide and a mat 300 mm wide give 500 - 150 = 350.
                    var imgWidthTranslation = rcBounds.Width * 0.5f - keepSelfAlive._viewModel.CraftingMatWidthInMm * 0.5f;
                    var imgHeightTranslation = rcBounds.Height * 0.5f - keepSelfAlive._viewModel.CraftingMatHeightInMm * 0.5f;
                    var translateImgCenter = SKMatrix.CreateTranslation(-imgWidthTranslation, -imgHeightTranslation);

                    // The inverse of the view matrix is applied first, and then the centring
                    // offset is removed. With the numbers above, an inverse-mapped x of 400
                    // becomes the document x 50.
                    SKMatrix M_rev = DrawMatrix.Invert();
                    M_rev = M_rev.PostConcat(translateImgCenter);
                    return M_rev.MapPoint(ptCanvasViewDraw);
                }
                return ptCanvasViewDraw;
            };
    }

    CraftingDocumentNS.ICraftingDocumentElement FindLeafOrAttachedGroupByClickPoint(CraftingDocumentNS.ICraftingDocument doc, SKPoint ptDocument, Func<float, float> RealWorldMmAsDocumentUnit)
    {
        // With no view model the filter falls back to white, so only white-material leaves can be
        // hit.
        Microsoft.Maui.Graphics.Color matColor = _viewModel?.SelectedMaterialColor ?? Colors.White;

        var matHitTest = (CraftingDocumentNS.ICraftingElementLeaf leaf) =>
        {
            var leafOrGroup = leaf as CraftingDocumentNS.ICraftingDocumentElement;
            return leafOrGroup != null && ColoursAreEquivalent(leafOrGroup.MaterialColor(), matColor);
        };

        // The hit tolerance is one real-world millimetre converted to document units at the
        // current zoom, so it stays the same physical size as the user zooms.
        var minStrokeWidth = RealWorldMmAsDocumentUnit(1.0f);

        var hitObject = doc.RootElement.HitTest(ptDocument, minStrokeWidth, matHitTest);
        // A leaf inside an attached group is replaced by the topmost attached group, so the whole
        // group gets selected instead of the single leaf.
        var groupObject = hitObject?.TopMostAttachedGroupElement();
        if (groupObject != null)
            hitObject = groupObject;
        return hitObject;
    }

    CraftingDocumentNS.ICraftingDocumentElement FindFirstLeafInMaterial(CraftingDocumentNS.ICraftingDocument doc)
    {
        Microsoft.Maui.Graphics.Color matColor = _viewModel?.SelectedMaterialColor ?? Colors.White;

        var matHitTest = (CraftingDocumentNS.ICraftingElementLeaf leaf) =>
        {
            // Unlike the click hit test, this filter only accepts path elements and reads their
            // MaterialColor property directly.
            var pathElement = leaf as CraftingDocumentNS.ICraftingDocumentPathElement;
            return pathElement != null && ColoursAreEquivalent(pathElement.MaterialColor, matColor);
        };

        var firstLeaf = doc.RootElement.GetFirstElementInColor(matHitTest);
        return firstLeaf;
    }
    /// <summary>
    /// Compares a 0-255 document colour with a 0-1 MAUI colour scaled to 0-255. With a tolerance of
    /// 0.8, r=200 matches Red=200/255 (difference near 0) but not Red=201/255 (difference 1).
    /// </summary>
    bool ColoursAreEquivalent(CraftingDocumentNS.CraftingDocumentRGB color1, Microsoft.Maui.Graphics.Color color2)
    {
        double epsilon = 0.8;
        double red1 = color1.r;
        double green1 = color1.g;
        double blue1 = color1.b;

        float red2 = color2.Red * 255f;
        float green2 = color2.Green * 255f;
        float blue2 = color2.Blue * 255f;

        bool isEquivalent = Math.Abs(red1 - red2) < epsilon &&
                            Math.Abs(green1 - green2) < epsilon &&
                            Math.Abs(blue1 - blue2) < epsilon;

        return isEquivalent;
    }

    void ITouchCanvasViewHandlerDelegate.OnOneFingerTap(TouchEventsSanitizer sanitizer, CraftingTouchState sharedCraftingTouchState, TouchEventsSanitizer.TouchPointsVector touchPointsVector)
    {
        // While box-select mode is active, taps are ignored; the box is handled by the delta and
        // end callbacks instead.
        if (_viewModel.CraftProjectTouchMode == CraftProjectTouchMode.boxSelect)
            return;

        var doc = _viewModel?.CurrentCraftingDocument;
        if (doc == null)
            return;

        SKPoint ptDocument = touchPointsVector.ptDocument;
        var hitObject = FindLeafOrAttachedGroupByClickPoint(doc, ptDocument, RealWorldMmAsDocumentUnit());
        if (hitObject != null && IsManualModeEnabled())
        {
            // The Ctrl-key state from the view model is passed along with the hit element, so how
            // the selection is extended depends on SetSelectedElement.
            doc.SetSelectedElement(hitObject, viewModel.IsCtrlBtnPressed);
            var selectedObjects = doc.SelectedObjectsAndGroups;
            // One selected item gets a single-selection rectangle and several get a multi/group
            // rectangle. With zero items the previous SelectionRectangle is left unchanged.
            if (selectedObjects.Count() == 1)
                SelectionRectangle = GetSvgSelectionRectangleForSingleSelection(selectedObjects.ElementAt(0));
            else if (selectedObjects.Count() > 1)
                SelectionRectangle = GetSvgSelectionRectangleForMultiOrGroupSelection(selectedObjects);
        }
        else
        {
            // A tap on empty space clears the selection, unless it lands on the current
            // rectangle's rotation axis or rotation handle.
            bool didntHitObjectsForMove = !DetectHitOfSelectedObjectBoundaries(ptDocument);
            if (didntHitObjectsForMove)
                DeselectShape();
        }
    }

    /// <summary>
    /// Returns true only for the rotation axis and rotation handle. Taps on corners or on the
    /// rectangle body are not counted here.
    /// </summary>
    bool DetectHitOfSelectedObjectBoundaries(SKPoint ptDoc)
    {
        if (SelectionRectangle == null)
            return false;
        if (SelectionRectangle?.HitRotationAxisTest(ptDoc) == true)
            return true;
        if (SelectionRectangle?.HitRotationHandleTest(ptDoc) == true)
            return true;
        return false;
    }

    SvgSelectionRectangle GetSvgSelectionRectangleForSingleSelection(CraftingDocumentNS.ICraftingDocumentElement craftingDocumentElement)
    {
        var selectionRect = SvgSelectionRectangle.CreateForSingleSelection(craftingDocumentElement);
        // The rectangle gets a converter that reads the zoom each time it is called, so its
        // millimetre-based sizes follow later zoom changes.
        selectionRect.RealWorldMmAsDocumentUnit = RealWorldMmAsDocumentUnit();
        selectionRect.HideScaleHandlers();
        return selectionRect;
    }

    SvgSelectionRectangle GetSvgSelectionRectangleForMultiOrGroupSelection(IEnumerable<CraftingDocumentNS.ICraftingDocumentElement> selectedObjects)
    {
        // The same selection is passed as both arguments.
        var selectionRect = SvgSelectionRectangle.CreateForMultiOrGroupSelection(selectedObjects, selectedObjects);
        selectionRect.RealWorldMmAsDocumentUnit = RealWorldMmAsDocumentUnit();
        selectionRect.HideScaleHandlers();
        return selectionRect;
    }

    void SelectAll()
    {
        var doc = _viewModel?.CurrentCraftingDocument;
        if (doc == null)
            return;
        // The whole document is selected, but the rectangle is built only from items whose hex
        // colour matches the selected material colour (case-insensitive). If nothing matches, the
        // rectangle is cleared while the document selection stays.
        doc.SetSelectedAll();
        var tempList = doc.SelectedObjectsAndGroups.Where(item => item.MaterialColor().Hex.Equals(_viewModel.SelectedMaterialColor.ToHex(), StringComparison.OrdinalIgnoreCase)).ToList();
        if (tempList.Any())
        {
            var selectedObjects = tempList;
            SelectionRectangle = GetSvgSelectionRectangleForMultiOrGroupSelection(selectedObjects);
        }
        else
            SelectionRectangle = null;
    }

    public bool SelectByRectangle(float left, float top, float right, float bottom)
    {
        var doc = _viewModel?.CurrentCraftingDocument;
        if (doc == null)
            return false;

        bool requiresRenderedDocument = false;
        // The pre-undo function is captured before the selection changes and is invoked only when
        // SelectByRectangle reports true.
        Action preActionUndoFunctionOrNull = doc.MakeAddPreUndoFunction();
        if (doc.SelectByRectangle((left, top, right, bottom), requiresRenderedDocument) == true)
        {
            preActionUndoFunctionOrNull();
            return true;
        }
        return false;
    }

    void Boxselect()
    {
        // Acts as a toggle: default mode switches to boxSelect, and any other mode returns to
        // default.
        _viewModel.CraftProjectTouchMode = _viewModel.CraftProjectTouchMode != CraftProjectTouchMode.@default ? CraftProjectTouchMode.@default : CraftProjectTouchMode.boxSelect;
    }

    void DeselectShape()
    {
        var doc = _viewModel?.CurrentCraftingDocument;
        if (doc == null)
            return;
        // Both the document selection and the on-screen rectangle are cleared so they stay
        // consistent.
        doc.SetSelectedNone();
        SelectionRectangle = null;
    }

    /// <summary>
    /// Returns a converter from millimetres to document units that reads the current density and
    /// DrawMatrix.ScaleX on every call. For example, density 2 and ScaleX 4 give a ratio of
    /// 6.2992125 * 2 / 4 ≈ 3.15, so 1 mm maps to about 3.15 units.
    /// </summary>
    public Func<float, float> RealWorldMmAsDocumentUnit()
    {
        WeakReference<CraftingProjectViewModel> vmWeak = new WeakReference<CraftingProjectViewModel>(_viewModel);
        WeakReference<CraftingProject> cpWeak = new WeakReference<CraftingProject>(this);

        return (float x) =>
        {
            float ratio = 1.0f;
            // If either the view model or the page has been collected, the ratio stays 1 and
            // values pass through unchanged.
            if (vmWeak != null && vmWeak.TryGetTarget(out var viewModel) &&
                cpWeak != null && cpWeak.TryGetTarget(out var craftingProject))
                ratio = 6.2992125f * craftingProject._displayDensity / viewModel.DrawMatrix.ScaleX;
            return x * ratio;
        };
    }


    bool IsManualModeEnabled()
    {
        return true;
    }

    public void SelectFirstShape()
    {
        var doc = _viewModel?.CurrentCraftingDocument;
        if (doc == null)
            return;

        // Picks the first path element in the selected material colour. If there is none, the
        // selection is cleared.
        var firstLeaf = FindFirstLeafInMaterial(doc);
        if (firstLeaf != null && IsManualModeEnabled())
        {
            doc.SetSelectedElement(firstLeaf, false);
            var selectedObjects = doc.SelectedObjectsAndGroups;
            if (selectedObjects.Count() == 1)
                SelectionRectangle = GetSvgSelectionRectangleForSingleSelection(selectedObjects.ElementAt(0));
            else if (selectedObjects.Count() > 1)
                SelectionRectangle = GetSvgSelectionRectangleForMultiOrGroupSelection(selectedObjects);
        }
        else
            DeselectShape();
    }

    public void MoveDesignUsingArrowKey(float x, float y)
    {
        var doc = _viewModel?.CurrentCraftingDocument;
        if (doc == null)
            return;
        if (_viewModel == null)
            return;
        // Arrow keys only move shapes while a selection rectangle exists. Only selected leaf
        // objects (not groups) in the selected colour are moved.
        if(SelectionRectangle != null)
        {
            var filteredElements = doc.SelectedObjects
                    .Where(item => item.MaterialColor().Hex.Equals(_viewModel.SelectedMaterialColor.ToHex(), StringComparison.OrdinalIgnoreCase))
                    .ToList();

            foreach (var selectedObject in filteredElements)
            {
                // Each element is translated by (x, y) in root document space. The rectangle is
                // rebuilt after every element.
                TransformElement(selectedObject, SKMatrix.CreateTranslation(x, y));
            }
        }
    }

    public void TransformElement(CraftingDocumentNS.ICraftingDocumentElement element, SKMatrix M)
    {
        try
        {
            // The element's local transform is lifted into root space by appending its parent's
            // total matrix. M is applied there, and the result is brought back to local space with
            // the parent's inverse. With a parent scale of 2 and M a translation of 10, the local
            // translation changes by 5.
            SKMatrix m2 = element.Transform.ToSKMatrix();
            SKMatrix totalMatrixForParent = element.Parent.GetTotalMatrix();
            CraftingDocumentNS.CraftingMatrix mat;
            m2 = m2.PostConcat(totalMatrixForParent);
            m2 = m2.PostConcat(M);
            mat = CraftingDocumentNS.CraftingMatrix.FromSKMatrix(m2.PostConcat(totalMatrixForParent.Invert()));
            element.Transform = mat;

            //Refresh Rectangle
            var doc = _viewModel?.CurrentCraftingDocument;
            if (doc == null)
                return;

            var tempList = doc.SelectedObjectsAndGroups.Where(item => item.MaterialColor().Hex.Equals(_viewModel.SelectedMaterialColor.ToHex(), StringComparison.OrdinalIgnoreCase)).ToList();
            if (tempList.Count() == 1)
                SelectionRectangle = GetSvgSelectionRectangleForSingleSelection(tempList.ElementAt(0));
            else if (tempList.Count() > 1)
                SelectionRectangle = GetSvgSelectionRectangleForMultiOrGroupSelection(tempList);
        }
        catch (Exception e)
        {
            // Any exception, for example one from a null Parent, is logged to the console and
            // swallowed. In that case the selection rectangle is not refreshed.
            Console.WriteLine("Exception in TransformElement " + e.Message);
        }
    }

    void ITouchCanvasViewHandlerDelegate.OnOneFingerDelta(TouchEventsSanitizer sanitizer, CraftingTouchState sharedCraftingTouchState, float xDocDelta, float yDocDelta, SKPoint skPoint)
    {
        void DrawMatrixMove(CraftingProjectViewModel _viewModel, float x, float y)
        {
            SKMatrix drawMatrix = _viewModel.DrawMatrix;
            // The deltas are in document units and the translation is appended after DrawMatrix,
            // so they are multiplied by ScaleX to get canvas pixels (delta 5 at ScaleX 2 moves
            // 10). ScaleX is used for both axes.
            _viewModel.DrawMatrix = drawMatrix.PostConcat(SKMatrix.CreateTranslation(x * drawMatrix.ScaleX, y * drawMatrix.ScaleX));
            canvasView.InvalidateSurface();
        }

        if (this._viewModel?.CurrentCraftingDocument == null || this._viewModel == null)
            return;

        if (this._viewModel.CraftProjectTouchMode == CraftProjectTouchMode.@default)
        {
            // In default mode, dragging pans the view unless a selection exists and the first
            // touch captured one of its handles or its body.
            if (SelectionRectangle == null)
            {
                DrawMatrixMove(this._viewModel, xDocDelta, yDocDelta);
                return;
            }

            if (!sharedCraftingTouchState.HasCapturedTracker)
            {
                DrawMatrixMove(this._viewModel, xDocDelta, yDocDelta);
                return;
            }

            OnOneFingerDeltaHandler_Default(sharedCraftingTouchState, xDocDelta, yDocDelta, skPoint);
        }
        else
        {
            if (this._viewModel.zoomToRectanglePoints != null)
            {
                // In box-select mode the first corner stays anchored and the second corner follows
                // the finger.
                var pts = this._viewModel.zoomToRectanglePoints.Value;
                this._viewModel.zoomToRectanglePoints = (pts.Item1, skPoint);
                canvasView.InvalidateSurface();
            }
        }
    }

    void OnOneFingerDeltaHandler_Default(CraftingTouchState sharedCraftingTouchState, float x, float y, SKPoint absDocCoord)
    {
        var doc = _viewModel?.CurrentCraftingDocument;
        if (doc == null || _viewModel == null)
            return;

        if (!IsManualModeEnabled())
            return;

        if (!sharedCraftingTouchState.HasCapturedTracker)
        {
            // This repeats the pan path of OnOneFingerDelta for the case where no handle was
            // captured.
            _viewModel.DrawMatrix = _viewModel.DrawMatrix.PostConcat(SKMatrix.CreateTranslation(x * _viewModel.DrawMatrix.ScaleX, y * _viewModel.DrawMatrix.ScaleX));
            canvasView.InvalidateSurface();
            return;
        }

        if (SelectionRectangle == null)
            return;

        // The new point is the last accepted touch point plus this delta.
        SKPoint reportPoint = new SKPoint()
        {
            X = sharedCraftingTouchState.TouchPoint.X + x,
            Y = sharedCraftingTouchState.TouchPoint.Y + y
        };
        var transformResult = _viewModel._canvasTransformService.ApplySelectionTransform(SelectionRectangle, doc.SelectedObjects, sharedCraftingTouchState, x, y, reportPoint, absDocCoord);

        // Only rejectedPoint stops processing. Any other non-valid result continues like a valid
        // one.
        if (transformResult != CanvasTransformService.ApplySelectionTransformResult.valid)
        {
            if (transformResult == CanvasTransformService.ApplySelectionTransformResult.rejectedPoint)
            {
                // TouchPoint is not advanced here, so the next delta is added to the last accepted
                // point.
                return;
            }
        }

        if (SelectionRectangle is SvgSelectionRectangle srect)
        {
            // For translate drags the rectangle's own translation is moved by the same delta so it
            // tracks the moved objects.
            if (sharedCraftingTouchState.TouchType == TouchType.translate)
            {
                SvgSelectionRectangle.XY xy = srect.Translation;
                xy.x += x;
                xy.y += y;
                srect.Translation = xy;
            }
        }
        canvasView.InvalidateSurface();
        // Saving the report point makes the next delta build on this one.
        sharedCraftingTouchState.TouchPoint = reportPoint;
    }

    void ITouchCanvasViewHandlerDelegate.OnTwoFingerPan(TouchEventsSanitizer tes, TouchEventsSanitizer.XY pt)
    {
        if (_viewModel != null)
        {
            SKMatrix drawMatrix = _viewModel.DrawMatrix;
            // Two-finger pans use the same ScaleX scaling as one-finger pans.
            _viewModel.DrawMatrix = drawMatrix.PostConcat(SKMatrix.CreateTranslation(pt.X * drawMatrix.ScaleX, pt.Y * drawMatrix.ScaleX));
            canvasView.InvalidateSurface();
        }
    }

    void ITouchCanvasViewHandlerDelegate.OnOneFingerEnd(TouchEventsSanitizer tes, CraftingTouchState sharedCraftingTouchState)
    {
        // Only box-select mode needs work when the finger lifts. Ending a drag in other modes does
        // nothing here.
        switch (_viewModel.CraftProjectTouchMode)
        {
            case CraftProjectTouchMode.boxSelect:
                {
                    var rectOpt = _viewModel.RectForBoxSelect();
                    if(rectOpt.HasValue)
                    {
                        var rect = rectOpt.Value;

                        if (_viewModel.DrawMatrix.TryInvert(out var drawMatrixInverse))
                        {
                            var minSelectRadiusInCraftingDeviceMm = (6.0f * (float)Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo.Density);
                            _ = drawMatrixInverse.MapPoint(minSelectRadiusInCraftingDeviceMm, 0.0f).X;
                            _ = drawMatrixInverse.MapPoint(0.0f, 0.0f).X;
                        }

                        rectOpt = null;
                        canvasView.InvalidateSurface();
                        // The document selection is set from the box, and then the rectangle is
                        // rebuilt only from selected items in the selected material colour. It is
                        // cleared if none match.
                        SelectByRectangle(rect.Left, rect.Top, rect.Right, rect.Bottom);
                        var tempList = _viewModel?.CurrentCraftingDocument.SelectedObjectsAndGroups.Where(item => item.MaterialColor().Hex.Equals(_viewModel.SelectedMaterialColor.ToHex(), StringComparison.OrdinalIgnoreCase)).ToList();
                        if (tempList.Any())
                        {
                            var selectedObjects = tempList;
                            SelectionRectangle = GetSvgSelectionRectangleForMultiOrGroupSelection(selectedObjects);
                        }
                        else
                            SelectionRectangle = null;
                    }
                    // Whether or not a box was formed, the box points are cleared and the mode
                    // returns to default, so each box selection lasts for one drag.
                    _viewModel.zoomToRectanglePoints = null;
                    _viewModel.CraftProjectTouchMode = CraftProjectTouchMode.@default;
                }
                break;
        }
    }

    /// <summary>
    /// Does nothing. In default mode the capture fields in the shared touch state are overwritten
    /// when the next first-touch event arrives.
    /// </summary>
    void ITouchCanvasViewHandlerDelegate.OnReleasedOrCancel(TouchEventsSanitizer tes, CraftingTouchState sharedCraftingTouchState)
    {
    }


    void ITouchCanvasViewHandlerDelegate.OnFirstTouchMovedEvent(TouchEventsSanitizer tes, CraftingTouchState sharedCraftingTouchState, TouchEventsSanitizer.TouchPointsVector[] touchPointsVectorArray)
    {
        // Only single-finger starts are handled; multi-touch starts leave the shared state as it
        // was.
        if (touchPointsVectorArray.Length == 1)
        {
            switch (_viewModel.CraftProjectTouchMode)
            {
                case CraftProjectTouchMode.@default:
                    {
                        // If a handle or the body is hit, the drag captures it, and the type,
                        // start point and corner are recorded for later deltas. Otherwise capture
                        // is cleared, so the deltas pan the view.
                        if (HandleFirstTouchPressedForSelection(touchPointsVectorArray[0].ptDocument, out TouchType? touchType, out PathHandleType? rectCorner))
                        {
                            sharedCraftingTouchState.HasCapturedTracker = true;
                            sharedCraftingTouchState.TouchType = touchType;
                            sharedCraftingTouchState.TouchPoint = touchPointsVectorArray[0].ptDocument;

                            sharedCraftingTouchState.RectCorner = rectCorner;
                        }
                        else
                        {
                            sharedCraftingTouchState.TouchType = touchType;
                            sharedCraftingTouchState.HasCapturedTracker = false;
                        }
                    }
                    break;
                default:
                    {
                        if (touchPointsVectorArray.Length == 1)
                        {
                            DeselectShape();

                            var ptDocument = touchPointsVectorArray[0].ptDocument;
                            // The sanitizer's most recent pressed coordinate is preferred over the
                            // moved point, so the box starts where the finger went down.
                            ptDocument = tes?.MostRecentPressedCoordinate.ptDocument ?? ptDocument;

                            _viewModel.zoomToRectanglePoints = (ptDocument, ptDocument);
                        }
                    }
                    break;
            }
        }
    }

    
    void ITouchCanvasViewHandlerDelegate.OnTwoFingerPinch(TouchEventsSanitizer tes, float scale, SKPoint pt)
    {
        if (_viewModel != null)
        {
            SKMatrix drawMatrix = _viewModel.DrawMatrix;
            // The pivot is applied after DrawMatrix, so pt is in canvas coordinates and that
            // canvas point stays fixed. For example, a scale of 1.1 at (100,100) keeps (100,100)
            // in place.
            _viewModel.DrawMatrix = drawMatrix.PostConcat(SKMatrix.CreateScale(scale, scale, pt.X, pt.Y));
            canvasView.InvalidateSurface();
        }
    }

    /// <summary>
    /// Hit priority is corner (scale), then rotation handle, then body (translate). Both outputs
    /// stay null on a miss or when there is no rectangle.
    /// </summary>
    bool HandleFirstTouchPressedForSelection(SKPoint ptDocument, out TouchType? touchType, out PathHandleType? rectCorner)
    {
        rectCorner = null;
        touchType = null;

        if (SelectionRectangle != null)
        {
            var cornerHit = SelectionRectangle.HitCornerTest(ptDocument);
            if (cornerHit != null)
            {
                touchType = TouchType.scale;
                rectCorner = cornerHit;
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
        return false;
    }

    void DrawSelectionRectangle(SKCanvas canvas, SKMatrix mtx)
    {
        if (SelectionRectangle != null)
        {
            // The canvas state is saved here and restored on dispose, so the matrix set for the
            // rectangle does not affect later drawing.
            using (new SKAutoCanvasRestore(canvas, true)){
                canvas.SetMatrix(mtx);
                SelectionRectangle.Paint(canvas);
            }
        }
    }

    void ITouchCanvasViewHandlerDelegate.OnPaintSurface(SKPaintSurfaceEventArgs args)
    {
        // The paint callback is forwarded to OnPaintSurfaceImpl.
        OnPaintSurfaceImpl(args);
    }
}
