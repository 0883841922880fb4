using CraftingDocumentNS;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views.Controls;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using System;
using System.Linq;

namespace Cyvarix.Crafting.Views;

/// <summary>
/// C# that defines the logic behind th e minimal  Crafting Machine Canvas Page functionality.
/// This is referenced by the XAML code behind by <see cref="CraftingMachineCanvasPage.xaml"/>.
/// </summary>
public partial class CraftingMachineCanvasPage : ContentPage
{
    /// <summary>
    /// Only the selected elements are checked. Without a selection rectangle there is no IsOutside
    /// flag to set, so the elements are not examined at all.
    /// </summary>
    private void SetSelectionRectangleIsOutsideProperty(
    IEnumerable<ICraftingDocumentElement> embeddedSvgElements,
    IEnumerable<ICraftingDocumentElement> otherElements)
    {
        if (SelectionRectangle == null)
        {
            return;
        }

        SelectionRectangle.IsOutside = GridSelectedElementOutside(embeddedSvgElements, otherElements);
    }

    /// <summary>
    /// Returns how many document units make one real-world millimetre at the current zoom. For
    /// example, 160 / 25.4 ≈ 6.30 pixels per mm; at density 2 with DrawMatrix.ScaleX 4 this gives
    /// 6.30 * 2 / 4 ≈ 3.15 document units per mm. The result changes whenever DrawMatrix or the
    /// density changes.
    /// </summary>
    internal float RealWorldMmAsDocumentUnit()
    {
        // Compute the conversion from mm to document units.
        return 160f / 25.4f * _displayDensity / ViewModel.DrawMatrix.ScaleX; // 160 user interface pixels per inch.
    }

    [Obsolete]
    public void UpdateSelectionObjectsAndRedraw()
    {
        #region Initial clean-up before checking selection.

        // The flag and the rectangle are cleared first, so a stale rectangle is never kept when
        // the new selection is empty or the multi-selection bounds have no value.
        IsLetteringElementSelected = false;
        SelectionRectangle = null;

        var selectedObjectsAndGroups = ViewModel.CraftingDocument.SelectedObjectsAndGroups;
        ViewModel.HasGroupedElements = ViewModel.CraftingDocument.CanUngroup();
        ViewModel.HasAttachedElements = ViewModel.CraftingDocument.CanDetach();

        // Friendly names to indicate what kind of object is selected (Multiple / Image / Path / ...)
        var selected = CraftingSelectionEnum.None;
        var selectedMultiple = MultipleSelectionStateEnum.None;

        // Calling IndividualSwitchToggled here, whenever individual transform is on, resets that
        // mode before the new selection is set up.
        if (ViewModel.TransformIndividually)
        {
            ViewModel.IndividualSwitchToggled();
        }

        #endregion

        #region Setup firstSelectedElementOrSentinelGroup and SelectionRectangle depending on what is selected.

        if (selectedObjectsAndGroups.Count() > 0)
        {
            // Update Selection Rectangle and related values in the view model
            if (selectedObjectsAndGroups.Count() == 1)
            {
                var firstSelectedElementOrSentinelGroup = selectedObjectsAndGroups.ElementAt(0);

                SelectionRectangle = WithRealWorldMmParam(SvgSelectionRectangle.CreateForSingleSelection(firstSelectedElementOrSentinelGroup, false, ViewModel.MeasurementUnits == MeasurementUnitsEnum.Metric, true));

                // lastFiveTimes is reset for every new selection rectangle.
                lastFiveTimes = 0;
                SelectionRectangle.updateSelectionRectangleStatusBox(true);

                ViewModel?.SetupSelectionPercentage();
                // Must run after SelectionRectangle is assigned, because it reads the rectangle's
                // size.
                UpdatePanelParameters();

                selected = firstSelectedElementOrSentinelGroup.ElementType() switch
                {
                    CraftingElementType.embeddedSvg => CraftingSelectionEnum.Path,
                    CraftingElementType.image => CraftingSelectionEnum.Image,
                    CraftingElementType.lettering => CraftingSelectionEnum.Lettering,                  
                    _ => CraftingSelectionEnum.None
                };

                if (firstSelectedElementOrSentinelGroup.ElementType() is CraftingElementType.lettering)
                {
                    IsLetteringElementSelected = true;
                }                
            }

            // Multiple selection rectangle.
            else
            {
                // Calculate bounds of selected elements
                var elementsToDrawInSelectionBox = ViewModel?.CraftingDocument?.ElementsToDrawBoundedInSelectionBox();
                // When the document returns no bounds, SelectionRectangle stays null, but the
                // apply button is still shown below.
                if (elementsToDrawInSelectionBox.HasValue)
                {
                    var (firstSelectedElementOrSentinelGroup, elementsToDrawBoundedInSelectionBox) = elementsToDrawInSelectionBox.Value;
                    bool firstSelectedElementOrSentinelGroupNotNull = firstSelectedElementOrSentinelGroup is not null;

                    SelectionRectangle = WithRealWorldMmParam(SvgSelectionRectangle.CreateForMultiOrGroupSelection(ViewModel.CraftingDocument.SelectedObjects, elementsToDrawBoundedInSelectionBox, firstSelectedElementOrSentinelGroupNotNull, ViewModel.MeasurementUnits == MeasurementUnitsEnum.Metric, true));
                    ViewModel?.SetupSelectionPercentage();
                    SelectionRectangle.updateSelectionRectangleStatusBox(true);

                    lastFiveTimes = 0;

                    UpdatePanelParameters();

                    // A null first element means a plain multi-selection with no group, so the
                    // group name is cleared.
                    ViewModel.GroupName = firstSelectedElementOrSentinelGroup != null ? firstSelectedElementOrSentinelGroup.Name : "";

                    selected = CraftingSelectionEnum.Multiple;
                    selectedMultiple = MultipleSelectionStateEnum.Multiple;
                    if (firstSelectedElementOrSentinelGroupNotNull)
                    {
                        // A non-null first element means the selection is a group. It becomes an
                        // attached group or an ordinary group depending on its type.
                        selectedMultiple = firstSelectedElementOrSentinelGroup.IsAttachedGroupType() ? MultipleSelectionStateEnum.Attached : MultipleSelectionStateEnum.Group;
                    }
                }
            }

            // Setup other details of the selection.
            ViewModel.ShowApplyButton = true;
            ViewModel.ShowMultiplyError = false;

            void UpdatePanelParameters()
            {
                ViewModel.TransformRotation = 0;
                ViewModel.SelectionWidthInMm = SelectionRectangle.WidthInDmm();
                ViewModel.SelectionHeightInMm = SelectionRectangle.HeightInDmm();
                // Recompute the mapping that expresses the document units,  for example 25400 (1 inch), in real-world mm.
                ViewModel.CraftingDocument.UpdateSize(ViewModel.SelectionWidthInMm, ViewModel.SelectionHeightInMm);
            }

            SvgSelectionRectangle WithRealWorldMmParam(SvgSelectionRectangle selectionRectangle)
            {
                if (selectionRectangle != null)
                {
                    // The lambda calls RealWorldMmAsDocumentUnit each time it runs, so the
                    // conversion follows later zoom changes instead of being fixed now.
                    selectionRectangle.RealWorldMmAsDocumentUnit = mm => RealWorldMmAsDocumentUnit() * mm;
                }
                return selectionRectangle;
            }

        }
        // Nothing selected
        else if (ViewModel.CraftingDocument.Elements.OfType<ICraftingDocumentImageElement>()
                .Any(item => item.ContainedUsage == CraftingUsage.capturematguide))
        {
            selected = CraftingSelectionEnum.None;

            // If CapturedMat exists, nothing selected
            ViewModel.DisableMultiplyMode();

            // When there is no selection rectangle we disable the NewMultiply mode and setup the CapturdMat Guide Switch initial state
            // setup and retrieve the initial Captured Mat Opacity guide value once
            if(!initialSetupCapturedMatOpacity)
            {
                // Update the initial CCM guide switch on
                ViewModel?.OnCraftingCapturedMatGuideOpacityDebounced();
                // The captured-mat opacity guide is set up only once per page instance, on the
                // first update where nothing is selected and a captured mat exists.
                initialSetupCapturedMatOpacity = true;
            }

        }
        else
        {

            ViewModel.ShowApplyButton = false;
            ViewModel.DisableMultiplyMode();
        }

        #endregion

        // Populate edit panel Tabs and controls for the top right panel, if visible
        ViewModel.PopulateEditPanelTabs(selected, selectedMultiple);
    }

    /// <summary>
    /// Get all SVG elements that are embedded SVG elements and not marker lines or captured mats.
    /// </summary>
    IEnumerable<ICraftingDocumentElement> GetEmbeddedSvgElements => (ViewModel is null || ViewModel.CraftingDocument is null) ? null : ViewModel.CraftingDocument.Elements.Where(x => x.ElementType() is CraftingElementType.embeddedSvg && x is EmbeddedSvgElement svgElement && svgElement.ContainedUsage != CraftingUsage.guide && svgElement.ContainedUsage != CraftingUsage.capturematguide);

    /// <summary>
    /// Keeps raster bitmaps, AWC images, lettering and EmbeddedSvg-typed elements, leaving out
    /// marker lines and captured mats.
    /// </summary>
    IEnumerable<ICraftingDocumentElement> GetOtherElements()
    {
        return (ViewModel?.CraftingDocument?.Elements).Where(x  => (x.ElementType() == CraftingElementType.image && x.ElementTypeUsage() != CraftingUsage.guide && x.ElementTypeUsage() != CraftingUsage.capturematguide) ||
                                                                           (x.ElementType() == CraftingElementType.image && x.ElementTypeUsage() != CraftingUsage.guide && x.ElementTypeUsage() != CraftingUsage.capturematguide) ||
                                                                           (x.ElementType() == CraftingElementType.lettering && x.ElementTypeUsage() != CraftingUsage.guide && x.ElementTypeUsage() != CraftingUsage.capturematguide) ||
                                                                           (x.ElementType() == CraftingElementType.embeddedSvg && x.ElementTypeUsage() != CraftingUsage.guide && x.ElementTypeUsage() != CraftingUsage.capturematguide));
    }

    /// <summary>
    /// Adds the translation that centres the view box in the view. It is pre-concatenated, so it is
    /// applied in document units before drawMatrix scales them. For example, a view 1000 wide with
    /// a view box 600 wide gives x = 200.
    /// </summary>
    private static SKMatrix CalculateMatrix(double viewWidth, double viewHeight, double svgViewBoxWidth, double svgViewBoxHeight, SKMatrix drawMatrix)
    {
        double x = viewWidth / 2 - svgViewBoxWidth / 2;
        double y = viewHeight / 2 - svgViewBoxHeight / 2;

        return drawMatrix.PreConcat(SKMatrix.CreateTranslation((float)x, (float)y));

    }

    /// <summary>
    /// A missing boundary counts as inside. Edges lying exactly on the canvas border also count as
    /// inside.
    /// </summary>
    private bool IsInside(SKRect? boundary, double width, double height)
    {
        if (boundary.HasValue)
        {
            // Show a visual indicator when the image is outside of the defined canvas.
            var bounds = boundary.Value;
            // The bounds are compared against 0..width and 0..height in document units, the same
            // units as SvgCanvasWidth and SvgCanvasHeight.
            return bounds.Left >= 0 && bounds.Top >= 0 && bounds.Right <= width && bounds.Bottom <= height;
        }

        return true; // Default to true if no bounds are provided
    }

    /// <summary>
    /// Sets IsOutsideCanvas on every checked element, both true and false. Returns true if any
    /// element lies outside. Empty input returns false before any flag is touched.
    /// </summary>
    private bool GridElementOutside(IEnumerable<ICraftingDocumentElement> embeddedSvgElements, IEnumerable<ICraftingDocumentElement> otherElements)
    {
        // Nothing to check.
        if (!embeddedSvgElements.Any() && !otherElements.Any())
        {
            return false;
        }

        bool hasInsideElementFlag = true;
        // This value is used in the final check. Each embedded SVG element replaces it in the loop
        // below, so the final check uses the last SVG's bounds, or the total bounds of
        // otherElements when there are no SVG elements.
        var documentBoundsNullable = otherElements.CalculateTotalTransformedBoundsWithStrokesEtc();
        var canvasWidth = ViewModel.SvgCanvasWidth;
        var canvasHeight = ViewModel.SvgCanvasHeight;

        foreach (var element in otherElements)
        {
            if (element is ICraftingElementLeaf leaf)
            {
                var bounds = leaf.TightTransformedBoundingRect();
                if (!IsInside(bounds, canvasWidth, canvasHeight))
                {
                    if (element is ICraftingDocumentElement documentElement)
                    {
                        documentElement.IsOutsideCanvas = true;
                    }
                    hasInsideElementFlag = false;
                }
                else
                {
                    if (element is ICraftingDocumentElement documentElement)
                        documentElement.IsOutsideCanvas = false;
                }
            }
        }

        foreach (var element in embeddedSvgElements)
        {
            if (element is EmbeddedSvgElement svgElement)
            {
                documentBoundsNullable = svgElement.TightTransformedBoundingRect();
                if (!IsInside(documentBoundsNullable, canvasWidth, canvasHeight))
                {
                    if (element is ICraftingDocumentElement documentElement)
                    {
                        documentElement.IsOutsideCanvas = true;
                        hasInsideElementFlag = false;
                    }
                }
                else
                {
                    if (element is ICraftingDocumentElement documentElement)
                    {
                        documentElement.IsOutsideCanvas = false;
                    }
                }
            }
        }

        // Returns false only when both the last checked bounds and every individual element are
        // inside.
        if (IsInside(documentBoundsNullable, canvasWidth, canvasHeight))
        {
            if (hasInsideElementFlag)
            {
                return false;
            }
        }


        return true;
    }

    /// <summary>
    /// Looks only at selected elements. It only ever sets IsOutsideCanvas to true; flags on
    /// elements found inside are left as they were. Returns false when nothing is selected.
    /// </summary>
    private bool GridSelectedElementOutside(IEnumerable<ICraftingDocumentElement> embeddedSvgElements, IEnumerable<ICraftingDocumentElement> otherElements)
    {
        if (embeddedSvgElements != null && !embeddedSvgElements.Any() && otherElements != null && !otherElements.Any())
        {
            return false;
        }

        var selectionOtherElements = otherElements.Where(x => x.IsSelected);
        var selectionEmbeddedSvgElements = embeddedSvgElements.Where(x => x.IsSelected);

        if (selectionOtherElements != null && !selectionOtherElements.Any() && selectionEmbeddedSvgElements != null && !selectionEmbeddedSvgElements.Any())
        {
            return false;
        }
        
        var canvasWidth = ViewModel.SvgCanvasWidth;
        var canvasHeight = ViewModel.SvgCanvasHeight;

        bool outsideCanvas = false;

        //Set IsOutside for the selected embeddedSvgElements
        foreach (var element in selectionEmbeddedSvgElements)
        {
            if (element is EmbeddedSvgElement svgElement)
            {
                var bounds = svgElement.TightTransformedBoundingRect();
                if (!IsInside(bounds, canvasWidth, canvasHeight))
                {
                    if (element is ICraftingDocumentElement documentElement)
                    {
                        documentElement.IsOutsideCanvas = true;
                        outsideCanvas = true;
                    }
                }
            }
        }
        
        //Set IsOutside for the selected otherElements
        foreach (var element in selectionOtherElements)
        {
            // Bounds here include strokes, unlike the tight bounds used for the SVG elements.
            var bounds = new[] { element }.CalculateTotalTransformedBoundsWithStrokesEtc();
            if (!IsInside(bounds, canvasWidth, canvasHeight))
            {                
                if (element is ICraftingDocumentElement documentElement)
                {
                    documentElement.IsOutsideCanvas = true;
                    outsideCanvas = true;
                }
            }
        }

        return outsideCanvas;
    }

    #region Component Event Handlers

    /// <summary>
    /// Change the right panel row span when the filmstrip is visible or not.
    /// </summary>
    private async Task OnToggleFilmStripAsync()
    {
        //Populate the film strip.
        if (ViewModel.ShowFilmStrip)
        {
            // Start a delayed thread to give time for UI to render before being cloned
            // as suggested at: https://github.com/dotnet/maui/issues/21139
            Dispatcher.StartTimer(TimeSpan.FromMilliseconds(250), () =>
            {
                // Returning false stops the timer, so the film strip is populated once, 250 ms
                // after it is shown.
                ViewModel.Update_PopulateFilmstrip_SaveCCM(false);
                return false;
            });

            SetRightPanelSize();
            FilmStripControl.HorizontalOptions = LayoutOptions.Fill;
        }
        else
        {
            FilmStripControl.HorizontalOptions = LayoutOptions.Start;
            SetRightPanelSize();
        }
    }

    private void SetRightPanelSize()
    {
        // Row span 2 when the film strip is shown leaves the bottom row for the strip; otherwise
        // the panel spans all 3 rows.
        Microsoft.Maui.Controls.Grid.SetRowSpan(rightPanelPlaceholder, ViewModel.ShowFilmStrip ? 2 : 3);
    }

    private void OnTouch(object sender, SKTouchEventArgs e)
    {
        // This removes odd touches that are genreated when a normal touch with the stylus (hover) happens
        TouchEventsSanitizer.OnTouch(e);

        // Marking the touch as handled lets the canvas keep receiving the rest of the touch
        // sequence.
        e.Handled = true;
    }

    /// <summary>
    /// Zooms so that zoomDocumentPoint stays at the same screen position. The point is mapped to
    /// the screen before and after scaling, and the difference is added as a translation. The
    /// percentage is relative to the current zoom: 150 multiplies the existing scale by 1.5, and
    /// 100 leaves it unchanged.
    /// </summary>
    /// <summary>
    /// Pinch zoom: scales by the ratio about the document point under the fingers' centre (in view pixels).
    /// </summary>
    private void ZoomScrollBy1FingerAnd2Finger(SKPoint centerInView, float scaleChangeRatio)
    {
        var vm = ViewModel;
        if (vm is null || CanvasView is null)
            return;
        double density = DeviceDisplay.MainDisplayInfo.Density;
        float cw = (float)(CanvasView.Width * density), ch = (float)(CanvasView.Height * density);
        var viewMatrix = vm.DrawMatrix.PostConcat(CalculateMatrix(cw, ch, vm.SvgCanvasWidth, vm.SvgCanvasHeight, vm.DrawMatrix));
        if (viewMatrix.TryInvert(out var inverse))
            OnZoom(scaleChangeRatio * 100, inverse.MapPoint(centerInView));
    }

    public void OnZoom(double percentage, SKPoint zoomDocumentPoint)
    {
        CraftingMachineCanvasPageViewModel vm = ViewModel;
        var view = CanvasView;

        if (vm is null || view is null)
        {
            return;
        }

        double zoom = percentage / 100;
        double scale = DeviceDisplay.MainDisplayInfo.Density;
        float cw = (float)(view.Width * scale);
        float ch = (float)(view.Height * scale);

        var matviewractual = vm.DrawMatrix.PostConcat(CalculateMatrix(cw, ch, ViewModel.SvgCanvasWidth, ViewModel.SvgCanvasHeight, vm.DrawMatrix));
        var skpactual = matviewractual.MapPoint(zoomDocumentPoint.X, zoomDocumentPoint.Y);

        // PostConcat scales the current matrix, including its translation. This is why the point
        // drifts on screen and the correction below is needed.
        var newdrawmat = vm.DrawMatrix.PostConcat(SKMatrix.CreateScale((float)zoom, (float)zoom));
        var matviewnew = newdrawmat.PostConcat(CalculateMatrix(cw, ch, ViewModel.SvgCanvasWidth, ViewModel.SvgCanvasHeight, newdrawmat));
        var skpnew = matviewnew.MapPoint(zoomDocumentPoint.X, zoomDocumentPoint.Y);


        var tran = newdrawmat.PostConcat(SKMatrix.CreateTranslation(skpactual.X - skpnew.X, skpactual.Y - skpnew.Y));

        vm.DrawMatrix = tran;
    }

    /// <summary>
    /// Same as the point-based zoom, but the document point under the centre of the view is the one
    /// kept fixed.
    /// </summary>
    private void OnZoom(double percentage)
    {
        CraftingMachineCanvasPageViewModel vm = ViewModel;
        var view = CanvasView;

        if (vm is null || view is null)
        {
            return;
        }

        double zoom = percentage / 100;
        double scale = DeviceDisplay.MainDisplayInfo.Density;
        float cw = (float)(view.Width * scale);
        float ch = (float)(view.Height * scale);

        var matactual = vm.DrawMatrix.PostConcat(CalculateMatrix(cw, ch, ViewModel.SvgCanvasWidth, ViewModel.SvgCanvasHeight, vm.DrawMatrix));
        // Inverts the full view matrix to find which document point is currently shown at the view
        // centre.
        var center = matactual.Invert().MapPoint(cw * 0.5f, ch * 0.5f);

        var newdrawmat = vm.DrawMatrix.PostConcat(SKMatrix.CreateScale((float)zoom, (float)zoom));

        var mat = newdrawmat.PostConcat(CalculateMatrix(cw, ch, ViewModel.SvgCanvasWidth, ViewModel.SvgCanvasHeight, newdrawmat));

        var center2 = mat.MapPoint(center.X, center.Y);

        var tran = newdrawmat.PostConcat(SKMatrix.CreateTranslation(cw * 0.5f - center2.X, ch * 0.5f - center2.Y));

        vm.DrawMatrix = tran;
    }

    public void UpdateWidthHeightRequest()
    {
    }

    /// <summary>
    /// zoomSelectedRectangle must have a value, because .Value is read without a check. The whole
    /// DrawMatrix is replaced, so the previous zoom and pan are discarded.
    /// </summary>
    private void UpdateZoom(SKRect? zoomSelectedRectangle, SKRect zoomCanvasRectangle, float zoomPaddingOnEachSideInMm, float docCoordinateCentreX, float docCoordinateCentreY)
    {
        CraftingMachineCanvasPageViewModel vm = ViewModel;
        // The padding is given in millimetres on each side, so it is doubled here. With a padding
        // of 5, 10 mm is removed, which is 10 / 25.4 * 160 ≈ 63 pixels at density 1 and about 126
        // at density 2.
        var view = CanvasView;

        // Apply scaling compensation on Windows machines using pixels as units, so that when we use the ruler and zoom to fit, we see a correct 10 cm gap between 0 and 10 cm.
        double scale = DeviceDisplay.MainDisplayInfo.Density;
        var canvasWidthInPixels = (float)(view.Width * scale);
        var canvasHeightInPixels = (float)(view.Height * scale);

        var paddingExtraInTenthMm = zoomPaddingOnEachSideInMm * 2;

        // zoomCanvasRectangle is in device-independent units, so it is multiplied by the density
        // to get physical pixels, the same unit as canvasWidthInPixels.
        float r = zoomCanvasRectangle.Width * (float)scale - paddingExtraInTenthMm / 25.4f * 160f * (float)scale; // Pixel width of the zoom rectangle minus the padding on both sides converted to pixels.
        float r2 = zoomCanvasRectangle.Height * (float)scale - paddingExtraInTenthMm / 25.4f * 160f * (float)scale; // Pixel height of the zoom rectangle minus the padding on both sides converted to pixels.

        // Keep image proportions but fit it into the space available - fit to the width or height depending on the both aspect ratios.
        float scaleFactor = Math.Min(r / zoomSelectedRectangle.Value.Width, r2 / zoomSelectedRectangle.Value.Height); // for example, How many pixels per selected rectangle pixel? Minimum scale wins.

        // 1) Take pixels on screen (*scale), look at selected rectangle, decide how many pixels are expected to correspond to one 'pixel' in document units.
        // Show this many physical pixels for Document 'pixels'
        vm.DrawMatrix = SKMatrix.CreateScale(scaleFactor, scaleFactor);

        // The centring translation from CalculateMatrix is added here, just as when drawing. This
        // lets sc match the real on-screen position of the document centre.
        var m1 = vm.DrawMatrix.PostConcat(CalculateMatrix(canvasWidthInPixels, canvasHeightInPixels, ViewModel.SvgCanvasWidth, ViewModel.SvgCanvasHeight, vm.DrawMatrix));

        // Takes original document point and computes where it would be with the change in draw scale which we just added.
        // We get the x,y location where that original screen point will be, in the scaled screen coordinate system.
        SKPoint sc = m1.MapPoint(docCoordinateCentreX, docCoordinateCentreY);

        // The target is the middle of the visible zoom area, not of the whole canvas view. This
        // keeps the fitted content clear of the film strip, ruler and right panel.
        var viewMidX = zoomCanvasRectangle.MidX * (float)scale;
        var viewMidY = zoomCanvasRectangle.MidY * (float)scale;

        // Translation from this point where original point will be moved in the 'zoom to fit' window, to the middle of the zoom window
        vm.DrawMatrix = vm.DrawMatrix.PostConcat(SKMatrix.CreateTranslation(viewMidX - sc.X, viewMidY - sc.Y));

        UpdateWidthHeightRequest();

        // Force a redraw the SkiaSharp canvas, ready for when this page is loaded.
        view.InvalidateSurface();
    }

    /// <summary>
    /// Zoom to fit a specific selected rectangle inside the zoom area.
    /// </summary>
    public void ZoomToRectangle(SKRect zoomSelectedRectangle)
    {
        var zoomCanvasRectangle = CalculateZoomCanvasRectangle();
        var docCoordinateCentreX = zoomSelectedRectangle.MidX;
        var docCoordinateCentreY = zoomSelectedRectangle.MidY;
        // Uses 5 mm of padding on each side, centred on the middle of the requested rectangle.
        UpdateZoom(zoomSelectedRectangle, zoomCanvasRectangle, 5, docCoordinateCentreX, docCoordinateCentreY);
    }

    /// <summary>
    /// Zoom on just the canvas.
    /// </summary>
    public void ZoomToCanvas()
    {
        if (ViewModel == null)
        {
            return;
        }
        var zoomSelectedRectangle = new SKRect(0, 0, ViewModel.SvgCanvasWidth, ViewModel.SvgCanvasHeight);
        var zoomCanvasRectangle = CalculateZoomCanvasRectangle();
        var docCoordinateCentreX = ViewModel.SvgCanvasWidth * 0.5f;
        var docCoordinateCentreY = ViewModel.SvgCanvasHeight * 0.5f;
        UpdateZoom(zoomSelectedRectangle, zoomCanvasRectangle, 5, docCoordinateCentreX, docCoordinateCentreY);
    }

    /// <summary>
    /// Zoom to fit that is done when the zoom to fit selection button is used.
    /// </summary>
    public void ZoomToSelection()
    {
        if (SelectionRectangle != null)
        {
            var bounds = SelectionRectangle.Bounds;
            var zoomCanvasRectangle = CalculateZoomCanvasRectangle();
            // When nothing is selected, the zoom falls back to the bounds of all elements. It does
            // nothing when the document is empty or has no bounds.
            UpdateZoom(SelectionRectangle.Bounds, zoomCanvasRectangle, 5, bounds.MidX, bounds.MidY);
        }
        else if (ViewModel.CraftingDocument.Elements.ToArray().Length != 0)
        {
            var bounds = ViewModel.CraftingDocument.Elements.CalculateTotalTransformedBounds();
            if (bounds.HasValue)
            {
                var b = bounds.Value;
                var zoomCanvasRectangle = CalculateZoomCanvasRectangle();
                UpdateZoom(bounds.Value, zoomCanvasRectangle, 5, b.MidX, b.MidY);
            }
        }
    }

    /// <summary>
    /// Returns the left, top, right and bottom of the view in page coordinates. The last two values
    /// are edges, not sizes. Each ancestor's offset is added, and the scroll offset of any
    /// ScrollView is subtracted so that the result is the visible position.
    /// </summary>
    private static (float Left, float Top, float Right, float Bottom) GetAbsolutePosition(View view)
    {
        float absoluteX = (float)view.X;
        float absoluteY = (float)view.Y;

        float elementWidth = (float)(view.X + view.Width);
        float elementHeight = (float)(view.Y + view.Height);

        // Traverse the parent hierarchy to calculate the absolute position
        if (view.Parent is View parent)
        {
            while (parent != null)
            {
                absoluteX += (float)parent.X;
                elementWidth += (float)parent.X;

                absoluteY += (float)parent.Y;
                elementHeight += (float)parent.Y;

                if (parent is ScrollView scrollView)
                {
                    absoluteX -= (float)scrollView.ScrollX;
                    elementWidth -= (float)scrollView.ScrollX;

                    absoluteY -= (float)scrollView.ScrollY;
                    elementHeight -= (float)scrollView.ScrollY;
                }


                // The walk stops at the first parent that is not a View, such as the page itself.
                if (parent.Parent is View newParent)
                {
                    parent = newParent;
                }
                else
                {
                    break;
                }
            }
        }

        return (absoluteX, absoluteY, elementWidth, elementHeight);
    }

    // Return a rectangle representing the screen rectange area visible below the home button and right of the filmstrip or home button.
    private SKRect CalculateZoomCanvasRectangle()
    {
        // Before the getAbsolutePosition method can be used the initial panel placements need to be done first.
        var canvasPosition = GetAbsolutePosition(CanvasView);
        // The area starts below the home button and spans the full canvas width and height. The
        // edges below then shrink it for the panels that are shown.
        var zoomCanvasRectangle = new SKRect(0, GetAbsolutePosition(homeButtonFrame).Bottom, canvasPosition.Right, canvasPosition.Bottom);

        zoomCanvasRectangle.Left = ViewModel.ShowFilmStrip ? GetAbsolutePosition(homeButtonFrame).Right : GetAbsolutePosition(FilmStripControl).Right;

        // Exclude the Ruler from the Zoom to Fit bounds when it is visible
        if (ViewModel.IsRulerVisible)
        {
            var ruler = new CraftingCanvasRuler();
            // When the ruler is visible, its gap and size take the place of the left and top edges
            // chosen above.
            zoomCanvasRectangle.Left = canvasPosition.Left + ruler.LeftGapInDips + ruler.RulerWidthHeightInDips.Item1;
            zoomCanvasRectangle.Top = canvasPosition.Top + ruler.TopGapInDips + ruler.RulerWidthHeightInDips.Item2;
        }

        if (ViewModel.ShowFilmStrip)
        {
            var fs = GetAbsolutePosition(FilmStripControl);
            zoomCanvasRectangle.Bottom = fs.Top;
        }

        // Right hand right panel will only be visible when an editor panel is selected in the ViewModel
        if (!string.IsNullOrEmpty(ViewModel.SelectedTopRightItem?.ItemClassID))
            zoomCanvasRectangle.Right = GetAbsolutePosition(rightPanelPlaceholder).Left;

        // Converts the area from page coordinates to coordinates relative to CanvasView, which is
        // the space UpdateZoom expects.
        zoomCanvasRectangle.Offset(-canvasPosition.Left, -canvasPosition.Top);
        return zoomCanvasRectangle;
    }

    #region Gestures Handlers

    private void PinchGestureRecognizer_PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
    {
        ViewModel.ToolbarSelectedItemCommand.Execute(null);
    }

    private void PanGestureRecognizer_PanUpdated(object sender, PanUpdatedEventArgs e)
    {
        ViewModel.ToolbarSelectedItemCommand.Execute(null);
    }

    public void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
    {
        if (e.Status == GestureStatus.Running)
        {
            // Only Running updates zoom, so the start and end of a pinch do not change the view.
            // The scale is converted to a percentage relative to the current zoom.
            int pinch = PinchZoomHandlerMacCatalyst.CalculateZoomValue(e.Scale); // to scale to percentage as shown in the left edit panel default zoom value.                                                
            OnZoom(pinch);
        }
    }

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
    }
    #endregion
    #endregion

    #region Menu controls
    // EDIT

    private void EditMenu_SizeChanged(object sender, EventArgs e)
    {
    }

    private void EditMenu_Clicked(object sender, EventArgs e)
    {
    }

    // FILE

    private void FileMenu_SizeChanged(object sender, EventArgs e)
    {
    }

    private void FileMenu_Clicked(object sender, EventArgs e)
    {
    }

    // OBJECT

    private void ObjectMenu_SizeChanged(object sender, EventArgs e)
    {
    }

    private void ObjectMenu_Clicked(object sender, EventArgs e)
    {
    }

    // VIEW

    private void ViewMenu_SizeChanged(object sender, EventArgs e)
    {
    }


    private void ViewMenu_Clicked(object sender, EventArgs e)
    {
    }

    // OUTPUT

    private void OutputMenu_SizeChanged(object sender, EventArgs e)
    {
    }

    private void OutputMenu_Clicked(object sender, EventArgs e)
    {
    }

    private void OnDoubleTapped(object sender, EventArgs e)
    {
        OpenTextEditor();
    }

    // HELP

    private void HelpMenu_SizeChanged(object sender, EventArgs e)
    {
    }

    private void HelpMenu_Clicked(object sender, EventArgs e)
    {
    }

    /**  
     * Defines how the keyboard interacts when a menu button is clicked.
     *
     *  @param[in]     pageName    Name which represents the current page in use.
     *  @param[in]     keyCode     When pressed, defines what key is pressed on the keyboard.
     *  @param[in]     clickedMenuItem     Defines which menu item is clicked.
     *  @param[in]     strokeKey     Stroke to be used for shortcut key defined (Optional)
     *  @return none
     */
    public void HandleMenuItemEvent(string pageName, int keyCode, string clickedMenuItem, string strokeKey = "")
    {
    }

    /**  
     * Performs corresponding Undo operation via code behind when the flyout item is clicked.
     *  @return none
     */
    public void UndoMenuFlyoutItem_Clicked(object sender, EventArgs e)
    {
        ViewModel.OnUndo();
    }

    /**  
     * Performs corresponding Redo operation via code behind when the flyout item is clicked.
     *  @return none
     */
    public void RedoMenuFlyoutItem_Clicked(object sender, EventArgs e)
    {
        ViewModel.OnRedo();
    }

    /**  
     * Performs corresponding Cut operation via code behind when the flyout item is clicked.
     *  @return none
     */
    public void CutMenuFlyoutItem_Clicked(object sender, EventArgs e)
    {
        ViewModel.OnCutSelected();
    }

    /**  
     * Performs corresponding Copy operation via code behind when the flyout item is clicked.
     *  @return none
     */
    public void CopyMenuFlyoutItem_Clicked(object sender, EventArgs e)
    {
        ViewModel.OnCopySelected();
    }

    /**  
     * Performs corresponding Paste operation via code behind when the flyout item is clicked.
     *  @return none
     */
    public void PasteMenuFlyoutItem_Clicked(object sender, EventArgs e)
    {
        ViewModel.OnPasteSelected();
    }

    /**  
     * Performs corresponding Duplicate operation via code behind when the flyout item is clicked.
     *  @return none
     */
    public void DuplicateMenuFlyoutItem_Clicked(object sender, EventArgs e)
    {
        ViewModel.OnDuplicateSelected();
    }

    /**  
     * Performs corresponding Delete operation via code behind when the flyout item is clicked.
     *  @return none
     */
    public void DeleteMenuFlyoutItem_Clicked(object sender, EventArgs e)
    {
        ViewModel.OnDeleteSelected();
    }
    #endregion
}
