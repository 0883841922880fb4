/*
 * Shows the shape selected in a CommonShapesViewModel on a SkiaSharp canvas over a grid, and
 * rebuilds drawing state when view-model properties change. When the advanced tab's visibility
 * flag changes, AddPathElementBounds turns the shape's first SVG path into a crafting document
 * scaled to fit 203.2 units, publishes its size to the view model and resets the transform
 * settings. Border-related changes call CreateBorder at once, while seam-margin changes are
 * debounced through a counter and a 300 ms timer. Each paint draws the grid sized from the element
 * dimensions, then draws the document centred and scaled to fit the view.
 */
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels;
using CommunityToolkit.Maui.Core.Extensions;
using CraftingDocumentNS;
using SkiaSharp;
using SkiaSharp.Views.Maui.Controls;
using SkiaSharp.Views.Maui;
using System.ComponentModel;

namespace Cyvarix.Crafting.Views
{
    public partial class AdvancedShapesTab : ContentView
    {
       

        /// <summary>
        /// Debounce token for seam-margin edits: each change takes a new value, and only the timer
        /// holding the latest value rebuilds the seam allowance.
        /// </summary>
        private int _selectedSeamMarginChangedCounter = 0;
        private readonly int _sidePadding = 5;
        private SKMatrix _canvasTranslateMatrix;

        public AdvancedShapesTab()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Subscribes only when the new BindingContext is a CommonShapesViewModel, because
            // _viewModel is null for any other type.
            if (_viewModel != null)
                _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        [Obsolete]
        private async void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The BindingContext may have changed since the subscription, so the handler re-checks
            // that a view model is present.
            if (_viewModel == null)
                return;
            if (e.PropertyName == nameof(_viewModel.IsAdvancedTabVisible))
            {

                canvasViewImage?.InvalidateSurface();
                // Both the working sizes and their clone copies start from the freshly scaled
                // bounds; DrawImageFitToCanvas sizes the view from the clone values.
                SKRect contentBounds = AddPathElementBounds();
                _viewModel.ElementHeight = contentBounds.Height;
                _viewModel.ElementWidth = contentBounds.Width;
                _viewModel.ElementHeightClone = contentBounds.Height;
                _viewModel.ElementWidthClone = contentBounds.Width;

                _viewModel.ShapetransformRotation = 0;
                _viewModel.prevRotationValue = 0;
                _viewModel.SelectedPickerItem = _viewModel.PickerItemSource.FirstOrDefault();
                _viewModel.IsBorderAvailable = false;
                _viewModel.TransformLockProportions = true;
                _viewModel.ChangeToDefaultValues(false);
                ScrollToTop();
            }
            else if (e.PropertyName == nameof(_viewModel.SelectedSvgElementCounter))
            {
                canvasViewImage?.InvalidateSurface();
            }
            else if (e.PropertyName == nameof(_viewModel.ElementHeight) ||
                e.PropertyName == nameof(_viewModel.ElementWidth))
            {
                _viewModel.IsElementHeightWidthChanged = true;
                canvasViewImage?.InvalidateSurface();
            }
            else if (e.PropertyName == nameof(_viewModel.MaterialColor) ||
                    e.PropertyName == nameof(_viewModel.ExcludeHolesSwitch) ||
                    e.PropertyName == nameof(_viewModel.IsAddborderGroupedToggled) ||
                    e.PropertyName == nameof(_viewModel.IsRoundCornerSelected) ||
                    e.PropertyName == nameof(_viewModel.AddBorderMarginInMm))
            {
                // Nothing is rebuilt while the view model's _isDefaultSet flag is set.
                if (!_viewModel._isDefaultSet)
                {
                    // A MaterialColor change made while the Shell's current page has a modal page
                    // on its navigation stack waits 250 ms before the border is rebuilt.
                    if (e.PropertyName == nameof(_viewModel.MaterialColor) && 
                         Application.Current.MainPage is Shell shell && shell.CurrentPage.Navigation.ModalStack.Any())
                    {
                        await Task.Delay(250);
                    }
                    // The progress flag is posted to the main thread from a pool thread, so
                    // awaiting Task.Run only waits until the post is queued, not until the flag is
                    // applied.
                    await Task.Run(() =>
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            _viewModel.IsInProgress = true;
                        });
                    });

                    _viewModel.CreateBorder();
                    canvasViewImage?.InvalidateSurface();
                }
            }
            else if (e.PropertyName == nameof(_viewModel.AddSeamMarginInMm))
            {
                if (!_viewModel._isDefaultSet)
                {
                    await Task.Run(() =>
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            _viewModel.IsInProgress = true;
                        });
                    });
                    // Example: edits at 0, 100 and 200 ms take ids 1, 2 and 3; the timers firing
                    // at 300 and 400 ms see the counter at 3 and skip, and only the one at 500 ms
                    // calls CreateSeamAllowance. Every timer still repaints.
                    var labelId = Interlocked.Increment(ref _selectedSeamMarginChangedCounter);
                    Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
                    {
                        if (labelId == _selectedSeamMarginChangedCounter)
                        {
                            _viewModel.CreateSeamAllowance();
                        }
                        canvasViewImage?.InvalidateSurface();
                        // Returning false makes the timer fire once instead of repeating.
                        return false;
                    });
                }
            }
        }

        private SKRect AddPathElementBounds()
        {
            // Returns an empty rectangle unless a shape is both present and marked selected.
            if (_viewModel.SelectedShape is not null && _viewModel.SelectedShape.ItemSelected)
            {
                var svgPathData = _viewModel.SelectedShape.SamplesPathData.FirstOrDefault();
                var compoundPath = new List<ICraftingDocumentElement>();
                var pathElementToCanvas = ElementFactory.CreateCutPathWithSvgPathData(svgPathData, new CraftingDocumentRGB { r = 0xAA, g = 0x81, b = 0xAC });
                compoundPath.Add(pathElementToCanvas);
                // A null bounds result becomes an empty rectangle, so the size check below fails
                // and no scaling is applied.
                var bounds = compoundPath.CalculateTotalTransformedBounds() ?? new SKRect(0, 0, 0, 0);
                if (bounds.Width > 0 && bounds.Height > 0)
                {


                    float maxWidth = 8f;
                    float maxHeight = 8f;

                    // Scales uniformly so the larger side becomes 8 × 25.4 = 203.2 units. Example:
                    // bounds of 406.4 × 101.6 give scales of 0.5 and 2, the minimum 0.5 yields
                    // 203.2 × 50.8. Smaller shapes are enlarged the same way.
                    var scaleX = (maxWidth * 25.4) / bounds.Width;
                    var scaleY = (maxHeight * 25.4) / bounds.Height;
                    var minScale = (float)Math.Min(scaleX, scaleY);

                    pathElementToCanvas.TransformElement(SKMatrix.CreateScale(minScale, minScale));
                    // Bounds are measured again after the transform, so the returned size is the
                    // scaled one.
                    bounds = compoundPath.CalculateTotalTransformedBounds() ?? new SKRect(0, 0, 0, 0);

                }

                _viewModel.bounds = bounds;

                var rectDoc = CraftingDocument.Create();
                // The new document reuses the scaled element's Transform, so it draws at the same
                // size as the measured bounds.
                rectDoc.AddPath(svgPathData, new CraftingDocumentRGB { r = 0xAA, g = 0x81, b = 0xAC }, FillRule.nonzero, new CraftingDocumentRGB { r = 0xAA, g = 0x81, b = 0xAC }, 1.00f, null, pathElementToCanvas.Transform, new CraftingDocumentRGB { r = 0xAA, g = 0x81, b = 0xAC });
                _viewModel.pathElementToCanvas = pathElementToCanvas;
                _viewModel.craftingDocument = rectDoc;
                // Both properties receive the same document instance.
                _viewModel.craftingDocumentClone = rectDoc;
                return bounds;

            }
            return new SKRect(0, 0, 0, 0);
        }

        /// <summary>
        /// Evaluates to null whenever the BindingContext is not a CommonShapesViewModel, which is
        /// why each handler checks it first.
        /// </summary>
        private CommonShapesViewModel _viewModel => BindingContext as CommonShapesViewModel;

        /// <summary>
        /// Number of grid cells drawn for every 203.2 units of the element's larger side.
        /// </summary>
        private int SquareSizeInDips => 10;

        private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            if (_viewModel == null)
            {
                return;
            }
            var canvas = e.Surface.Canvas;
            canvas.Clear(SKColor.Parse("#e1f3e9"));
            
            float totalWidthCm, totalHeightCm;

            // All branches use the larger of the two dimensions for both axes, so the grid is
            // always square in cells. Example: a larger side of 101.6 gives 101.6 / 203.2 × 10 = 5
            // cells each way.
            if (_viewModel.ElementHeight == _viewModel.ElementWidth)
            {
                totalWidthCm = (_viewModel.ElementHeight / 203.2f) * SquareSizeInDips;
                totalHeightCm = (_viewModel.ElementHeight / 203.2f) * SquareSizeInDips;
            }
            else if (_viewModel.ElementHeight > _viewModel.ElementWidth)
            {
                totalWidthCm = (_viewModel.ElementHeight / 203.2f) * SquareSizeInDips;
                totalHeightCm = (_viewModel.ElementHeight / 203.2f) * SquareSizeInDips;
            }
            else
            {
                totalWidthCm = (_viewModel.ElementWidth / 203.2f) * SquareSizeInDips;
                totalHeightCm = (_viewModel.ElementWidth / 203.2f) * SquareSizeInDips;
            }
            

            // Cell size in pixels stretches the square cell count across the surface, so cells are
            // not square on a non-square view.
            float cellWidth = e.Info.Width / totalWidthCm;
            float cellHeight = e.Info.Height / totalHeightCm;
            using (var paint = new SKPaint())
            {
                paint.Color = SKColor.Parse("#91afca");
                paint.StrokeWidth = 1;

                // Draw vertical lines
                for (int i = 0; i <= totalWidthCm; i++)
                {
                    float x = i * cellWidth;
                    canvas.DrawLine(x, 0, x, e.Info.Height, paint);
                }

                // Draw horizontal lines
                for (int i = 0; i <= totalHeightCm; i++)
                {
                    float y = i * cellHeight;
                    canvas.DrawLine(0, y, e.Info.Width, y, paint);
                }
            }
            if(_viewModel.SelectedShape != null)
            {
                if (_viewModel.SelectedShape.ItemName != null && _viewModel.pathElementToCanvas != null)
                {

                    float viewWidth = canvas.LocalClipBounds.Width;
                    float viewHeight = canvas.LocalClipBounds.Height;

                    // These density-scaled sizes are passed to CalculateMatrix, whose result
                    // depends only on the canvas argument.
                    var viewPortWidth = e.Info.Width * (float)DeviceDisplay.MainDisplayInfo.Density;
                    var viewPortHeight = e.Info.Height * (float)DeviceDisplay.MainDisplayInfo.Density;

                    SKMatrix mtx = CalculateMatrix(
                    viewPortWidth,
                    viewPortHeight,
                    viewWidth,
                    viewHeight,
                    SKMatrix.Identity, // This represents the SVG -> Canvas transformation we are calculating
                    canvas: canvas);
                    var drawParams = new CanvasDrawParams
                    {
                        IsAntialiased = true,
                        RemoveFillForCutPaths = false
                    };

                    // Maps a point in canvas coordinates back into document coordinates by
                    // inverting the same matrix used for drawing; the inverse is recomputed on
                    // each call.
                    SKPoint FromCanvasPointToDocPoint(SKPoint ptCanvasViewDraw)
                    {
                        var ptCanvasViewDrawInverted = mtx.Invert();
                        return ptCanvasViewDrawInverted.MapPoint(ptCanvasViewDraw);
                    }
                    drawParams.SetupUnitConversion(FromCanvasPointToDocPoint, (float)DeviceDisplay.MainDisplayInfo.Density);

                    // The canvas matrix is restored when the block ends, so the centring
                    // translation and the fit scale apply only to the document drawing.
                    using (new SKAutoCanvasRestore(canvas, true))
                    {
                        canvas.SetMatrix(mtx);
                        // canvas.Scale is concatenated after the translation set just above, so
                        // document coordinates are scaled about the canvas centre.
                        DrawImageFitToCanvas(canvas);
                        _viewModel?.craftingDocument?.DrawElements(canvas, drawParams);
                    }
                }

            }
        }

        private SKMatrix CalculateMatrix(double viewWidth, double viewHeight, double svgViewBoxWidth, double svgViewBoxHeight, SKMatrix drawMatrix, SKCanvas canvas)
        {
            // The translation moves the document origin to the centre of the device clip bounds;
            // the size parameters do not affect the result.
            var midX = canvas.DeviceClipBounds.MidX;
            var midY = canvas.DeviceClipBounds.MidY;
            SKMatrix translateMatrix = drawMatrix.PreConcat(SKMatrix.CreateTranslation(midX, midY));
            return translateMatrix;
        }
        private void canvasViewImage_Touch(object sender, SKTouchEventArgs e)
        {
            // Every touch event only requests a repaint.
            canvasViewImage.InvalidateSurface();
        }
        private void OnShapeRotationChanged(object sender, EventArgs e)
        {
            // Rotation handling is left to the view model's timer-based method.
            _viewModel?.OnTransformRotationChangedOnTimer();
        }

        private void DrawImageFitToCanvas(SKCanvas canvas)
        {
            // Adds a margin around the element before fitting: 100 units below a size of 700,
            // otherwise 500.
            var extraWidth = _viewModel.ElementWidthClone < 700 ? 100 : 500;
            var extraHeight = _viewModel.ElementHeightClone < 700 ? 100 : 500;

            var totalWidth = (_viewModel.ElementWidthClone ) + extraWidth;
            var totalHeight = (_viewModel.ElementHeightClone ) + extraHeight;

            var viewPortWidth = canvas.LocalClipBounds.Width;

            var scaleX = viewPortWidth / totalWidth;
            // Each scale uses the matching side of the view, which need not be square.
            var scaleY = canvas.LocalClipBounds.Height / totalHeight;
            // Example: a 203.2 × 50.8 element in a 400 × 300 view gives totals of 303.2 × 150.8,
            // scales of about 1.32 and 1.99, and the smaller 1.32 is applied so both sides fit.
            var targetScale = Math.Min(scaleX, scaleY);

            canvas.Scale(targetScale);

        }

        private void ScrollToTop()
        {
            // Scrolls only when the view is not already at the top, and the animated scroll is
            // dispatched to run asynchronously.
            if (scrollViewAdvanced.ScrollY > 0)
            {
                Dispatcher.Dispatch(async () =>
                {
                    await scrollViewAdvanced.ScrollToAsync(0, 0, true);
                });
            }
        }

        private void MainGridTapped(object sender, TappedEventArgs e)
        {
            // Only on Windows, tapping the main grid gives focus to the hidden entry unless it
            // already has it.
            if (DeviceInfo.Platform == DevicePlatform.WinUI && !hiddenEntry.IsFocused)
            {
                hiddenEntry.Focus();
            }
        }
    }
}
