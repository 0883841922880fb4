/*
 * Turns pointer drags and side-panel values into geometric changes on the current selection of a
 * crafting canvas page: moving, corner scaling, rotating, and setting width, height or angle
 * directly. Most paths follow the same sequence. They record the selection box matrix, change the
 * box through ISvgSelectionBoxAdjust (scale or rotation), and correct its translation so a chosen
 * point stays put. They then build the delta between the new and old box matrices and apply it to
 * every element in ViewModel.CraftingDocument.SelectedObjects. ApplySelectionTransform dispatches
 * drag input by touch type. The scale path also writes the resulting size, percentages and
 * lettering point size back to the view model.
 */
using CommunityToolkit.Maui.Core;
using Cyvarix.Crafting.Embroidery;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.Views.Controls;
using CraftingDocumentNS;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using SharpHook;
using SkiaSharp;
using quasaBex.App.Shared.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CraftingElementTypeExtension = CraftingDocumentNS.CraftingElementTypeExtension;
using ICraftingDocumentElement = CraftingDocumentNS.ICraftingDocumentElement;
using ICraftingDocumentLetteringElement = CraftingDocumentNS.ICraftingDocumentLetteringElement;
using CraftingExtensions = CraftingDocumentNS.CraftingExtensions;

namespace Cyvarix.Crafting.Views;

public partial class CraftingMachineCanvasPage : ContentPage
{
    private CancellationTokenSource? _cts;

    private float lastAngle = 0;

    private float lastWidth = 0;

    private float lastHeight = 0;

    private bool isLastAngleChanged = false;

    private int lastFiveTimes = 0;
    private CraftingScrollbar? _lastScrollbar;
    private ZoomCenter _zoomCenter;
    private const double FilmStripHeight = 88;
    private readonly II18n _i18n;
    private bool _isRightPanelInitialized = false;

    // Coachmark Variables
    private double canvasCoachmarkPosX;
    private double canvasCoachmarkPosY;
    private double topLeftbarCoachmarkPosX;
    private double topLeftbarCoachmarkPosY;
    private double filmstripCoachmarkPosX;
    private double filmstripCoachmarkPosY;
    private double rightPanelCoachmarkPosX;
    private double rightPanelCoachmarkPosY;
    private TaskPoolGlobalHook hookKey;

    /// <summary>
    /// Smallest width or height that is still used as a divisor when computing a new scale;
    /// anything closer to zero leaves that axis's scale unchanged instead of producing an infinite
    /// or huge factor.
    /// </summary>
    private double toleranceForDimensionScaling => .000001;

    #region Views
    MenuBarItem menuFile;
    MenuFlyoutItem menuItemHome;
    MenuFlyoutSubItem menuItemInsert;
    MenuFlyoutItem menuItemFromDevice, menuItemFromVault, menuItemFromLibrary, menuItemSave, menuItemSaveAs, menuItemExit;
    MenuBarItem menuEdit;
    MenuFlyoutItem menuItemUndo, menuItemRedo, menuItemCut, menuItemCopy, menuItemPaste, menuItemDuplicate, menuItemDelete,
    menuItemMoveUp, menuItemMoveDown, menuItemMoveRight, menuItemMoveLeft, menuItemMultipleSelect, menuItemSelectAll,
    menuItemSelectNone, menuItemBoxSelect, menuItemSettings;
    MenuBarItem menuObject;
    MenuFlyoutSubItem menuSubItemAdd;
    MenuFlyoutItem menuItemLettering, menuItemSampleDesign, menuItemBasicShape, menuItemVerticalLine, menuItemHorizontalLine, menuItemGroup, menuItemUnGroup, menuItemAttach, menuItemDetach, menuItemHide, menuItemShowAll, menuItemLock, menuItemUnlockAll;
    MenuFlyoutSubItem menuSubItemAlign;
    MenuFlyoutItem menuItemHzlAlnLeft, menuItemHzlAlnCenter, menuItemHzlAlnRight, menuItemHzlDistribute, menuItemVtlAlnTop, menuItemVtlAlnCenter, menuItemVtlAlnBottom, menuItemVtlDistribute;
    MenuFlyoutSubItem menuSubItemArrange;
    MenuFlyoutItem menuItemMoveToFront, menuItemMoveForward, menuItemMoveBackward, menuItemMoveToBack, menuItemWeld, menuItemMakeHoles, menuItemUndoHoles, menuItemAddBorder;
    MenuBarItem menuView;
    MenuFlyoutItem menuItemCanvasColor, menuItemGridColor;
    MenuFlyoutSubItem menuSubItemGridSize;
    MenuFlyoutItem menuItemFivemm, menuItemTenmm, menuItemQuarterInch, menuItemHalfInch, menuItemOneInch;
    MenuFlyoutItem menuItemHideRuler, menuItemHideGrid, menuItemZoomIn, menuItemZoomOut, menuItemZoomToCanvas, menuItemZoomToSelection;
    MenuBarItem menuOutput;
    MenuFlyoutSubItem menuSubItemOutput;
    MenuFlyoutItem menuItemManageMachines, menuItemSetupConnection, menuItemMachineInfo, menuItemUpdateFirmware, menuItemSendToMachine, menuItemLanguageSettings;
    MenuBarItem menuWindow, menuHelp;
    MenuFlyoutItem menuItemVisitWeb, menuItemCheckFoUpdates;

    private SvgSelectionRectangle? _selectionRectangle;
    #endregion

    private quasaBex.App.Shared.Services.IWalkthroughPreference _walkThroughPreference;
    private bool IsLetteringElementSelected = false;

    private DateTime? lastExecutionTime;
    private bool updateLastState = false;
    private bool initialSetupCapturedMatOpacity = false;

    public double _screenWidth;
    public double _screenHeight;
    const int MmToDmm = 10;


    /// <summary>
    /// Routes one drag step to the handler for the touch type recorded in sharedTouchState, and
    /// tells the caller whether the new point was accepted. Only the scale branch can return
    /// rejectedPoint; every other case, including unknown types, accepts.
    /// </summary>
    private ApplySelectionTransformResult ApplySelectionTransform(float x, float y, ISelectionRectangle selectionRectangle, SKPoint ptNext, SKPoint absDocCoord, SharedTouchState sharedTouchState)
    {
        switch (sharedTouchState.TouchType)
        {
            case TouchType.rotationAxis:
                // Moving the rotation axis only relocates the pivot used by later rotations; no
                // element is transformed.
                selectionRectangle.RotationAxisPoint = absDocCoord;
                return ApplySelectionTransformResult.acceptedPoint;
            case TouchType.translate:
                // Each selected element is shifted by the x and y offsets directly; the selection
                // rectangle itself is not adjusted in this branch.
                foreach (var elt in ViewModel.CraftingDocument.SelectedObjects)
                {
                    if (elt != null)
                    {
                        elt.TranslateElement(x, y);
                    }
                }
                return ApplySelectionTransformResult.acceptedPoint;
            case TouchType.scale:
                return OnOneFingerDeltaForScale(selectionRectangle, ptNext, sharedTouchState);
            case TouchType.rotation:
                OnOneFingerDeltaForRotation(x, y, selectionRectangle, ptNext, sharedTouchState);
                return ApplySelectionTransformResult.acceptedPoint;
            // These touch types change nothing, but still accept the point so the caller keeps
            // tracking the gesture.
            case TouchType.selectedOneNoMove:
            case TouchType.flipDoNothing:
                return ApplySelectionTransformResult.acceptedPoint;
            default:
                break;
        }
        return ApplySelectionTransformResult.acceptedPoint;
    }

    /// <summary>
    /// Resizes the whole selection as one unit to a typed width or height, keeping its centre
    /// fixed. The box is rescaled first, and the same change is then pushed to each selected
    /// element as a matrix delta.
    /// </summary>
    public void OnSetWidthOrHeightFromPanel(ISelectionRectangle selectionRectangle, float newWidthOrHeightInMm, WH widthOrHeight)
    {
        if (selectionRectangle is ISvgSelectionBoxAdjust bsi)
        {
#pragma warning disable IDE0090
            var del = selectionRectangle as ISelectionRectangleBaseDelegate;
#pragma warning restore IDE0090
            new ScaleOperation();

            // Captured before SetScale so the delta matrix below can be built from the old and new
            // box matrices.
            var saveMatrix = del!.Matrix;
            SKPoint centerPoint = selectionRectangle.CenterPoint;
            SKPoint centerPointInDocumentPixels;
            // The centre is converted into the box's own coordinate space so it can be re-mapped
            // after scaling; a non-invertible matrix aborts with nothing changed.
            if (saveMatrix.TryInvert(out SKMatrix inverseMatrix))
            {
                centerPointInDocumentPixels = inverseMatrix.MapPoint(centerPoint);
            }
            else
            {
                return;
            }

            float currentSelectdWidth = selectionRectangle.WidthInDmm();
            float currentSelectdHeight = selectionRectangle.HeightInDmm();

            float newScaleX = del.ScaleX;
            float newScaleY = del.ScaleY;

            // Only the requested axis is rescaled proportionally. With ScaleX 1.0, a current width
            // of 50 and a requested 75, newScaleX becomes 1.0 × 75/50 = 1.5, while ScaleY stays as
            // it was.
            if (widthOrHeight == WH.width)
            {
                if (Math.Abs(currentSelectdWidth) >= toleranceForDimensionScaling)
                {
                    newScaleX = del.ScaleX * (newWidthOrHeightInMm / currentSelectdWidth);
                }
            }
            else
            {
                if (Math.Abs(currentSelectdHeight) >= toleranceForDimensionScaling)
                {
                    newScaleY = del.ScaleY * (newWidthOrHeightInMm / currentSelectdHeight);
                }
            }

            // Scale
            bsi.SetScale(newScaleX, newScaleY);

            // Keep the centre of the selection in place
            SKPoint scaledCenterPoint = del.Matrix.MapPoint(centerPointInDocumentPixels);
            // Shifts the box by the gap between where the centre was and where the new matrix puts
            // it, so the resize grows or shrinks around the centre.
            bsi.AdjustTranslate(centerPoint.X - scaledCenterPoint.X, centerPoint.Y - scaledCenterPoint.Y);

            // Calculate transformation needed for the selected objects
            if (saveMatrix.TryInvert(out SKMatrix saveMatrixInverted))
            {
                // The new box matrix pre-concatenated with the inverse of the old one maps any
                // point from its old position to its new one. Applying it to each element makes
                // them follow the box exactly.
                SKMatrix saveMatrixTransformation = del.Matrix.PreConcat(saveMatrixInverted);

                // Transform along with translation correction
                foreach (var elt in ViewModel.CraftingDocument.SelectedObjects)
                {
                    if (elt != null)
                    {
                        elt.TransformElement(saveMatrixTransformation);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resizes each selected top-level element or group on its own rather than the selection as a
    /// whole. Each one's new scale is computed from its own width or height, and each is re-centred
    /// on the selection's centre. The surface is redrawn once at the end.
    /// </summary>
    public void OnSetWidthOrHeightFromPanelTransformIndividually(ISelectionRectangle selectionRectangle, float newWidthOrHeightInMm, WH widthOrHeight)
    {
        // Maintain original bounding rect
        // Compare with individual height and width

        SvgSelectionRectangle? WithRealWorldMmParam(SvgSelectionRectangle? rectangle)
        {
            if (rectangle != null)
            {
                rectangle.RealWorldMmAsDocumentUnit = mm => RealWorldMmAsDocumentUnit() * mm;
            }
            return rectangle;
        }

        // The selection box is rebuilt from the current selected objects and groups before any
        // change. The rebuilt box replaces the page-level SelectionRectangle and is reported in
        // metric or imperial units according to the view model.
        SelectionRectangle = WithRealWorldMmParam(SvgSelectionRectangle.CreateForMultiOrGroupSelection(
            ViewModel.CraftingDocument.SelectedObjects,
            ViewModel.CraftingDocument.SelectedObjectsAndGroups,
            debug: true,
            isMetric: ViewModel.MeasurementUnits == MeasurementUnitsEnum.Metric,
            calculateOrigRectOnly: true));
        // The caller's rectangle argument is overwritten, so everything below works on the rebuilt
        // box.
        selectionRectangle = SelectionRectangle;

        if (selectionRectangle is ISvgSelectionBoxAdjust boxSelectionInterface)
        {
#pragma warning disable IDE0090
            var del = selectionRectangle as ISelectionRectangleBaseDelegate;
#pragma warning restore IDE0090
            new ScaleOperation();

            // Record the original Matrix
            var originalSelectionBoxMatrix = del!.Matrix;
            SKPoint centerPoint = selectionRectangle.CenterPoint;
            SKPoint centerPointInDocumentPixels;
            if (originalSelectionBoxMatrix.TryInvert(out SKMatrix originalSelectionBoxMatrixInverse))
            {
                centerPointInDocumentPixels = originalSelectionBoxMatrixInverse.MapPoint(centerPoint);
            }
            else
            {
                return;
            }
            // The original request is kept separately because newWidthOrHeightInMm is reassigned
            // inside the loop for each element, while the step check must keep seeing the caller's
            // value.
            float widthOrHeightParam = newWidthOrHeightInMm;
            var debouncerValue = 0.1f;
            foreach (var elt in ViewModel.CraftingDocument.SelectedObjectsAndGroups)
            {
                if (elt != null)
                {
                    // skip children of groups as parent handles group
                    if (CraftingElementTypeExtension.IsGroupType(elt.Parent)) continue;
                    var currentSelectdWidth = CraftingExtensions.getElementWidth(elt);
                    var currentSelectdHeight = CraftingExtensions.getElementHeight(elt);

                    var newScaleX = del.ScaleX;
                    var newScaleY = del.ScaleY;

                    if (widthOrHeight == WH.width)
                    {
                        // A request of exactly 0.1 is treated as a one-step nudge rather than a
                        // target size. The size becomes this element's own size plus or minus 0.1,
                        // depending on which numeric button was clicked. With an element 40 wide
                        // and minus clicked, the target is 39.9 and newScaleX = ScaleX × 39.9/40.
                        if (widthOrHeightParam == debouncerValue)
                        {
                            if (NumericControlHelper.Instance.IsMinusClicked())
                                newWidthOrHeightInMm = (float)(currentSelectdWidth - 0.1);
                            else
                                newWidthOrHeightInMm = (float)(currentSelectdWidth + 0.1);
                        }

                        if (Math.Abs(currentSelectdWidth) >= toleranceForDimensionScaling)
                        {
                            newScaleX = del.ScaleX * (newWidthOrHeightInMm / currentSelectdWidth);
                        }
                    }
                    else
                    {
                        if (widthOrHeightParam == debouncerValue)
                        {
                            if (NumericControlHelper.Instance.IsMinusClicked())
                                newWidthOrHeightInMm = (float)(currentSelectdHeight - 0.1);
                            else
                                newWidthOrHeightInMm = (float)(currentSelectdHeight + 0.1);
                        }

                        if (Math.Abs(currentSelectdHeight) >= toleranceForDimensionScaling)
                        {
                            newScaleY = del.ScaleY * (newWidthOrHeightInMm / currentSelectdHeight);
                        }
                    }

                    // Create scaling matrix for this specific element
                    SKMatrix scaleMatrix = SKMatrix.CreateScale(newScaleX, newScaleY);

                    // Apply scaling to the current original matrix
                    SKMatrix newMatrix = SKMatrix.Concat(del.Matrix, scaleMatrix);

                    // Transform the element
                    elt.TransformElement(newMatrix);

                    // Calculate translation correction to maintain center position
                    SKPoint rotatedCenterPoint = newMatrix.MapPoint(centerPointInDocumentPixels);
                    // After the element is transformed by the box matrix combined with its own
                    // scale, it is moved back so the selection centre maps to where it was before.
                    elt.TranslateElement(centerPoint.X - rotatedCenterPoint.X, centerPoint.Y - rotatedCenterPoint.Y);

                    // Select element
                    elt.IsSelected = true;
                }
            }

            // Requests a redraw once, after every element has been updated.
            InvalidateSurface();
        }
    }

    /// <summary>
    /// Handles a drag on one of the selection box's corner handles. It rejects the point when
    /// resizing is disabled, when no corner is recorded or when the computed scale is not positive.
    /// Otherwise it rescales the box and the selected elements and refreshes the size values shown
    /// in the view model.
    /// </summary>
    private ApplySelectionTransformResult OnOneFingerDeltaForScale(ISelectionRectangle selectionRectangle, SKPoint ptNext, SharedTouchState sharedTouchState)
    {
        // A locked selection is flagged with red corners so the user sees why nothing moves, and
        // the drag point is refused.
        if (((SvgSelectionRectangle)selectionRectangle).IsDisableResize)
        {
            ((SvgSelectionRectangle)selectionRectangle).IsRedCorners = true;
            return ApplySelectionTransformResult.rejectedPoint;
        }
        // Scaling needs to know which handle was grabbed; without a recorded corner the point is
        // rejected.
        if (sharedTouchState.RectCorner is not null and PathHandleType rectCorner)
        {
            if (selectionRectangle is SvgSelectionRectangle svgSr)
            {
                if (selectionRectangle is ISvgSelectionBoxAdjust svgBoxSelector)
                {
#pragma warning disable IDE0090
                    var del = selectionRectangle as ISelectionRectangleBaseDelegate;
#pragma warning restore IDE0090
                    ScaleOperation scaleOperation = new();
                    // Record the original Matrix
                    var originalSelectionBoxMatrix = del!.Matrix; //  don't modify independent object
                    // A function that returns the original selection box matrix
                    scaleOperation.CalculateMatrix = () => del.Matrix;
                    // Mouse drag last point in pixels
                    scaleOperation.MouseDragLast = sharedTouchState.TouchPoint;
                    // Mouse drag current point;
                    scaleOperation.MouseDrag = ptNext;
                    // The pivot is taken from the handle type that was grabbed. Any handle type
                    // other than these four leaves the operation's pivot at whatever
                    // ScaleOperation starts with.
                    if (sharedTouchState.RectCorner == PathHandleType.scaleRightBottom)
                    {
                        scaleOperation.Pivot = (selectionRectangle.BottomRightPoint); //  This point is relative to the transformation matrix 
                    }
                    else if (sharedTouchState.RectCorner == PathHandleType.scaleLeftBottom)
                    {
                        scaleOperation.Pivot = (selectionRectangle.BottomLeftPoint); //  This point is relative to the transformation matrix 
                    }
                    else if (sharedTouchState.RectCorner == PathHandleType.scaleLeftTop)
                    {
                        scaleOperation.Pivot = (selectionRectangle.TopLeftPoint); //  This point is relative to the transformation matrix 
                    }
                    else if (sharedTouchState.RectCorner == PathHandleType.scaleRightTop)
                    {
                        scaleOperation.Pivot = (selectionRectangle.TopRightPoint); //  This point is relative to the transformation matrix 
                    }
                    scaleOperation.RotationInRadians = (del.RotationInRadians);
                    scaleOperation.ScaleX = (del.ScaleX);
                    scaleOperation.ScaleY = (del.ScaleY);

                    (float x, float y)? newScaleTuple;
                    // With proportions locked, the clicked corner's path point, the box centre and
                    // the dragged point give a single factor, with flips taken into account, that
                    // is applied to both axes. Otherwise each axis is scaled freely from the drag
                    // movement.
                    if (ViewModel?.EffectiveTransformLockProportions ?? false)
                    {
                        // First throws if no corner path matches the grabbed handle type, so the
                        // handle type must be one present in CornerPathsAndTypes.
                        var pt = svgSr.CornerPathsAndTypes.Where(x => x.Type == sharedTouchState.RectCorner).First().Item1;
                        // provide the startPoint (corner element of clicked corner), centerpoint and dragged endPoint
                        var scale = CanvasHelpers.CalculateScaleXProportion(selectionRectangle.CenterPoint, pt, ptNext, sharedTouchState.RectCorner.GetValueOrDefault(), del.IsHorizontalFlipped, del.IsVerticalFlipped);
                        newScaleTuple = scaleOperation.CalculateScaleProportional(del.ScaleX, del.ScaleY, scale);
                    }
                    else
                    {
                        newScaleTuple = scaleOperation.CalculateScaleNonProportional();
                    }

                    if (newScaleTuple is (float, float) newScale)
                    {
                        var tolerance = 0.0000001f;
                        // Both factors must be strictly positive; a drag that would collapse or
                        // invert the box falls through to rejectedPoint and leaves everything
                        // unchanged.
                        if (newScale.Item1 > tolerance && newScale.Item2 > tolerance)
                        {
                            // Scale
                            svgBoxSelector.SetScale(newScale.Item1, newScale.Item2);

                            // Perform translation correction to keep opposite side fixed
                            (float tx, float ty) = scaleOperation.CalculateTranslationCorrection();
                            svgBoxSelector.AdjustTranslate(tx, ty);

                            // Calculate transformation needed for the selected objects
                            var saveMatrix = del.Matrix;
                            // The delta is built against the matrix captured before SetScale and
                            // AdjustTranslate, so it carries both the scaling and the translation
                            // correction.
                            if (originalSelectionBoxMatrix.TryInvert(out SKMatrix saveMatrixInverted))
                            {
                                SKMatrix saveMatrixTransformation = saveMatrix.PreConcat(saveMatrixInverted);
                                // Transform along with translation correction
                                foreach (var elt in ViewModel.CraftingDocument.SelectedObjects)
                                {
                                    if (elt != null)
                                    {
                                        elt.TransformElement(saveMatrixTransformation);
                                    }
                                }
                            }

                            // Width and height are stored first because the percentage calculation
                            // and GetUpdatedSize both read them.
                            ViewModel.SelectionWidthInMm = SelectionRectangle.WidthInDmm();
                            ViewModel.SelectionHeightInMm = SelectionRectangle.HeightInDmm();
                            var (width, height) = ViewModel.CalculateUpdatedWidthHeightPercentages();
                            ViewModel.SelectionWidthPercentage = width;
                            ViewModel.SelectionHeightPercentage = height;
                            ViewModel.LetteringSizePoints = ConvertMMtoPoints(GetUpdatedSize());
                            ViewModel.CraftingDocument.UpdateSize(ViewModel.SelectionWidthInMm, ViewModel.SelectionHeightInMm);
                            // Every lettering element in the selection gets the same size, derived
                            // from the combined width and height of the whole selection rather
                            // than from its own bounds.
                            foreach (var elt in ViewModel.CraftingDocument.SelectedObjects)
                            {
                                if (elt is ICraftingDocumentLetteringElement letteringElement)
                                {
                                    letteringElement.LetterProperties.SizeInMm = GetUpdatedSize();
                                }
                            }
                            return ApplySelectionTransformResult.acceptedPoint;
                        }
                    }
                }
            }
        }
        // Reached when the selection is not an adjustable SVG box, no corner is recorded, the
        // scale could not be computed or it was not positive.
        return ApplySelectionTransformResult.rejectedPoint;
    }

    /// <summary>
    /// Sets the selection to an absolute angle typed in a panel. It converts that angle into a
    /// delta from the current rotation and turns the box by it about the rotation axis point. It
    /// then moves the selected elements by the same matrix delta as the box.
    /// </summary>
    public void OnSetRotationFromPanel(ISelectionRectangle selectionRectangle, double newAngleInRadians)
    {
        if (selectionRectangle is ISvgSelectionBoxAdjust boxSelectionInterface)
        {
#pragma warning disable IDE0090
            var del = selectionRectangle as ISelectionRectangleBaseDelegate;
#pragma warning restore IDE0090
            var rotationOperation = new RotationOperation();

            // Record the original Matrix
            var originalSelectionBoxMatrix = del!.Matrix;
            // A function that returns the original selection box matrix
            rotationOperation.CalculateMatrix = () => del.Matrix;
            // Mouse drag last point in pixels
            rotationOperation.MouseDragLast = new SKPoint(0, 0);
            // Mouse drag current point
            rotationOperation.MouseDrag = new SKPoint(0, 0);
            // Rotation centre
            rotationOperation.Pivot = selectionRectangle.RotationAxisPoint;
            rotationOperation.RotationInRadians = del.RotationInRadians;
            rotationOperation.ScaleX = (del.ScaleX);
            rotationOperation.ScaleY = (del.ScaleY);

            // Only the difference is applied: with the current rotation at 0.5 rad and a request
            // of 1.2 rad, the box turns by 0.7 rad. Requesting the current angle gives a delta of
            // 0 and changes nothing.
            var deltaAngle = (float)(newAngleInRadians - del.RotationInRadians);
            // The pivot is registered before the box rotates so the translation correction
            // computed next is measured about it.
            rotationOperation.SetRotationPoint(rotationOperation.Pivot);
            boxSelectionInterface.AdjustRotation(deltaAngle);

            // Perform translation correction to keep opposite side fixed
            (float tx, float ty) = rotationOperation.CalculateTranslationCorrection();
            boxSelectionInterface.AdjustTranslate(tx, ty);

            // Calculate transformation needed for the selected objects
            var saveMatrix = del.Matrix;
            // If the original matrix cannot be inverted, the box has still rotated but the
            // elements are left where they were.
            if (originalSelectionBoxMatrix.TryInvert(out SKMatrix saveMatrixInverted))
            {
                SKMatrix saveMatrixTransformation = saveMatrix.PreConcat(saveMatrixInverted);
                // Transform along with translation correction
                foreach (var elt in ViewModel.CraftingDocument.SelectedObjects)
                {
                    if (elt != null)
                    {
                        elt.TransformElement(saveMatrixTransformation);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Converts millimetres to typographic points, where one point is 1/72 inch, i.e. 25.4/72 ≈
    /// 0.35278 mm. For example, 10 mm / 0.35278 ≈ 28.35, which becomes 28. Math.Round on a decimal
    /// rounds midpoints to the nearest even integer.
    /// </summary>
    public int ConvertMMtoPoints(decimal mm)
    {
        decimal pt = 0.3527777777777777777777777778m;   // for point in MM
        return (int)Math.Round(mm/pt);
    }

    /// <summary>
    /// Derives a single size from the sum of the selection's stored width and height divided by a
    /// fixed factor. For example, width 40 and height 20 give 60 / 3.0725 ≈ 19.53. The
    /// double-to-decimal cast throws OverflowException if the result is NaN, infinite or out of
    /// decimal range.
    /// </summary>
    public decimal GetUpdatedSize()
    {
        return (decimal)((ViewModel.SelectionWidthInMm + ViewModel.SelectionHeightInMm) / 3.072509605);
    }

}
