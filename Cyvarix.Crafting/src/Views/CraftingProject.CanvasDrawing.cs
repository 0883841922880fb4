/*
 * Renders the crafting canvas with SkiaSharp and keeps the view model's DrawMatrix, which places
 * document millimetres on the screen. OnSizeAllocated rearranges the grid for portrait or
 * landscape and, after a short debounce, calls ZoomToCanvas. ZoomToCanvas passes the mat size and
 * the usable canvas rectangle to UpdateZoom, which rebuilds DrawMatrix from scratch. OnZoom
 * instead scales the existing DrawMatrix about the view centre. OnPaintSurfaceImpl adds a centring
 * shift through CalculateMatrix and draws the layers in order: the mat picture that LoadSvg keeps
 * in svgCraftingMat, the material, a border, the document elements and the selection. The border
 * drawers also write margin values back into the view model on every paint.
 */
using System.Linq;
using System.Reflection;
using CraftingDocumentNS;
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using Svg.Skia;

namespace Cyvarix.Crafting.Views;

public partial class CraftingProject : ContentPage, ITouchCanvasViewHandlerDelegate
{
        /// <summary>
        /// Zoom is relative: the scale is post-multiplied onto the current DrawMatrix, so two calls
        /// at 110 give 1.21 of the starting size, not 1.1.
        /// </summary>
        private void OnZoom(double percentage)
        {
            var vm = _viewModel;
            var canvasView = this.canvasView;

            // Without a view model or a native view there is no matrix to change or canvas size to
            // measure.
            if ((vm == null) || (canvasView == null))
                return;

            // Calculate zoom factor
            var zoomFactor = percentage / 100.0;
            // Get current canvas size
            var displayInfo = DeviceDisplay.MainDisplayInfo;
            // The view size is in device-independent units, so it is multiplied by density to
            // compare with matrix output in pixels. A 400 by 300 view at density 2 gives cw 800,
            // ch 600 and a screen centre of (400, 300).
            var density = displayInfo.Density;

            float cw = (float)(canvasView.Width * density);
            float ch = (float)(canvasView.Height * density);

            // Get current view center in document space (before applying zoom)
            var currentViewMatrix = GetAdjustedMatrixForScreenCoordinates(vm.DrawMatrix);
            // Mapping the screen centre back through the inverse finds the document point now
            // under the middle of the view. That point must stay put while zooming.
            var inverseCurrentMatrix = currentViewMatrix.Invert();
            var documentCenter = inverseCurrentMatrix.MapPoint((float)(cw * 0.5), (float)(ch * 0.5));

            // Apply new zoom matrix
            var newZoomMatrix = vm.DrawMatrix.PostConcat(SKMatrix.CreateScale((float)zoomFactor, (float)zoomFactor));

            // Calculate where the document center would be at new zoom without translation
            var inverseNewMatrix = GetAdjustedMatrixForScreenCoordinates(newZoomMatrix);
            // The same document point is mapped forward through the new matrix to see where the
            // scale alone has moved it on screen.
            var newDocumentCenterScreen = inverseNewMatrix.MapPoint(documentCenter.X, documentCenter.Y);

            // Compensate for the drift caused by zoom
            var compensationTranslation = SKMatrix.CreateTranslation((float)(cw * 0.5 - newDocumentCenterScreen.X), (float)(ch * 0.5 - newDocumentCenterScreen.Y));
            // The translation is post-concatenated so it acts in screen pixels, moving the drifted
            // point back to (cw/2, ch/2). If the point landed at (440, 330), the shift is (-40,
            // -30).
            var finalMatrix = newZoomMatrix.PostConcat(compensationTranslation);

            // Assigning DrawMatrix is the only output; this method does not invalidate the canvas.
            vm.DrawMatrix = finalMatrix;
        }

        private Stream GetImageStream(string svgName)
        {
            // Imperial units pick a separate resource whose name ends in "_inch", so each mat
            // picture needs both variants embedded.
            if (_viewModel.MeasurementUnits == MeasurementUnitsEnum.Imperial)
            {
                svgName += "_inch";
            }

            var assembly = GetType().GetTypeInfo().Assembly;
            var path = "Cyvarix.Crafting.Resources.Crafting." + svgName + ".svg";
            // The result is null when no embedded resource has that exact name, so callers must
            // check for null.
            return assembly.GetManifestResourceStream(path);
        }

        private void LoadSvg(string svgName)
        {
            try
            {
                // A missing resource leaves svgCraftingMat as it was, so the previous mat picture
                // keeps being drawn.
                var toLoadImageStream = GetImageStream(svgName);
                if (toLoadImageStream is not null)
                {
                    svgCraftingMat = new SKSvg();
                    // The using block disposes the resource stream once SKSvg has parsed it.
                    using (toLoadImageStream)
                    {
                        svgCraftingMat.Load(toLoadImageStream);
                    }
                }
            }
            catch (Exception)
            {
                // A failed load clears the picture, and DrawCraftingMat then draws no mat at all.
                svgCraftingMat = null;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Android mainGrids change in their widht even if their width requests are specified

            if ((DeviceInfo.Platform != DevicePlatform.WinUI) && (DeviceInfo.Platform != DevicePlatform.Android))
            {
                // On platforms other than Windows and Android, the help overlay is sized to match
                // the main grid.
                helpView.HeightRequest = mainGrid.Height;
                helpView.WidthRequest = mainGrid.Width;
            }

            // Portrait puts the preview across all three columns of the top two rows and the
            // settings in row 2 below it. A square size counts as landscape, with the settings
            // moved to column 2 beside a one-column preview.
            if (width < height)
            {
                preview.SetValue(Grid.RowSpanProperty, 2);
                preview.SetValue(Grid.ColumnSpanProperty, 3);
                settings.SetValue(Grid.RowProperty, 2);
                settings.SetValue(Grid.RowSpanProperty, 1);
                settings.SetValue(Grid.ColumnProperty, 0);
                settings.SetValue(Grid.ColumnSpanProperty, 3);
            }
            else
            {
                preview.SetValue(Grid.RowSpanProperty, 3);
                preview.SetValue(Grid.ColumnSpanProperty, 1);
                settings.SetValue(Grid.RowProperty, 0);
                settings.SetValue(Grid.RowSpanProperty, 3);
                settings.SetValue(Grid.ColumnProperty, 2);
                settings.SetValue(Grid.ColumnSpanProperty, 1);
            }
            // Each size change bumps the counter and captures its value. Only the timer whose
            // captured value is still the latest refits the canvas, so a burst of resizes causes a
            // single ZoomToCanvas.
            var thisCounter = ++_zoomToCanvasInSizingCounter;
            Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), () =>
            {
                if (thisCounter == _zoomToCanvasInSizingCounter)
                {
                    ZoomToCanvas();
                }
                // Returning false makes the timer fire only once.
                return false;
            });
        }

        /// <summary>
        /// Moves the origin so a viewbox of the given size sits centred in the view. PreConcat
        /// applies the shift before drawMatrix, so x and y are in viewbox units. A 200 wide view
        /// and 100 wide viewbox give x = 50.
        /// </summary>
        /// <summary>
        /// Draws mat, material, border (not when printing), the document's elements and the selection. An empty
        /// DrawMatrix means no fit yet: the fit runs on a timer and this frame is skipped.
        /// </summary>
        void OnPaintSurfaceImpl(SKPaintSurfaceEventArgs args)
        {
            // Nothing can be drawn without a view model or a surface.
            if (_viewModel == null || args?.Surface == null)
                return;
            if (_viewModel.DrawMatrix == SKMatrix.Empty)
            {
                // The fit needs the view's laid-out size, so it is deferred. ZoomToCanvas
                // invalidates the surface, which brings a fresh paint with a real matrix.
                Dispatcher.StartTimer(TimeSpan.FromMilliseconds(5), () => { ZoomToCanvas(); return false; });
                return;
            }
            // Density is refreshed each frame because the element drawing parameters use it for
            // unit conversion.
            _displayDensity = (float)DeviceDisplay.MainDisplayInfo.Density;
            var canvas = args.Surface.Canvas;
            var mtx = CalculateMatrix(args.Info.Width, args.Info.Height, _viewModel.CraftingMatWidthInMm, _viewModel.CraftingMatHeightInMm, _viewModel.DrawMatrix);
            // The whole surface is cleared to grey first, and the later layers draw over it in
            // call order.
            canvas.Clear(SKColor.Parse("#9e9e9e"));
            DrawCraftingMat(canvas, mtx);
            DrawCraftingMaterial(canvas, _viewModel.SelectedMaterialColor, mtx);
            // CanPrint swaps the cutting border for the print boundary and markers that
            // DrawCraftingMaterial adds.
            if (!_viewModel.CanPrint)
                DrawDefaultCraftingBorder(canvas, mtx);
            var drawParams = new CanvasDrawParams { IsAntialiased = true, RemoveFillForCutPaths = true, MaterialSizeWidthInMm = _viewModel.MaterialSizeWidthInMm };
            // The conversion maps a screen point back into document millimetres through the
            // inverse of the full paint matrix.
            drawParams.SetupUnitConversion(pt => mtx.Invert().MapPoint(pt), _displayDensity);
            // The restore block drops the element matrix again, so DrawSelectionRectangle starts
            // from the untransformed canvas and gets mtx explicitly.
            using (new SKAutoCanvasRestore(canvas))
            {
                canvas.SetMatrix(mtx);
                _viewModel.CurrentCraftingDocument?.DrawElements(canvas, drawParams);
            }
            DrawSelectionRectangle(canvas, mtx);
        }

        /// <summary>
        /// Here the view size is in surface pixels, while the "viewbox" passed in is the mat size
        /// in millimetres. With an 800 pixel wide surface and a 300 mm mat, x = 400 - 150 = 250.
        /// When the mat is wider than the view, x goes negative.
        /// </summary>
        static SKMatrix CalculateMatrix(double viewWidth, double viewHeight, double svgViewBoxWidth, double svgViewBoxHeight, SKMatrix drawMatrix)
        {
            var x = viewWidth / 2 - svgViewBoxWidth / 2;
            var y = viewHeight / 2 - svgViewBoxHeight / 2;

            drawMatrix = drawMatrix.PreConcat(SKMatrix.CreateTranslation((float)x, (float)y));
            return drawMatrix;
        }

        private void SwitchFlipForReverseCuttingToggled(object sender, ToggledEventArgs e)
        {
            // The toggle reaches the view model only while IsCaptureMatGuideNotAvailable is true;
            // otherwise the event is ignored.
            if (!_viewModel.IsCaptureMatGuideNotAvailable)
            {
                return;
            }
            _viewModel?.OnFlipForReverseCuttingToggled();
        }

        private void DrawCraftingMat(SKCanvas canvas, SKMatrix mtx)
        {
            if (svgCraftingMat is not null)
            {
                using (var state = new SKAutoCanvasRestore(canvas, true))
                {
                    // The picture's cull rectangle, less 108 units in each direction, is stretched
                    // onto the mat size. With a 1000 unit wide cull rect and a 300 mm mat, scaleX
                    // is 300 / 892.
                    var scaleX = _viewModel.CraftingMatWidthInMm / (svgCraftingMat.Picture.CullRect.Width - 108);
                    var scaleY = _viewModel.CraftingMatHeightInMm / (svgCraftingMat.Picture.CullRect.Height - 108);
                    var scaleMatrix = SKMatrix.CreateScale(scaleX, scaleY);
                    var padding = 19.05f;
                    // The shift is post-concatenated, so the padding acts after scaling and is
                    // measured in mat millimetres, not picture units.
                    scaleMatrix = scaleMatrix.PostConcat(
                        SKMatrix.CreateTranslation(-padding, -padding)
                    );
                    // The picture matrix is applied on top of mtx, so the mat lands in document
                    // space like every other layer.
                    canvas.SetMatrix(mtx);
                    canvas.DrawPicture(svgCraftingMat.Picture, ref scaleMatrix);


                    if (_viewModel.HasCaptureMatGuide == true)
                    {
                        // When the capture guide is on, the captured raster is stretched over the
                        // whole mat rectangle on top of the mat picture. Nothing is drawn if it
                        // has no image.
                        var image = ((RasterImageElement)_viewModel.CapturedmatImage)?.Image;
                        
                        if (image is not null)
                        {
                            var rect = new SKRect(0, 0, _viewModel.CraftingMatWidthInMm, _viewModel.CraftingMatHeightInMm);
                            canvas.DrawImage(image, rect);
                        }
                    }
                }
            }
        }
        private void DrawCraftingMaterial(SKCanvas canvas, Microsoft.Maui.Graphics.Color craftingMaterialColor, SKMatrix mtx)
        {
            var paintColor = craftingMaterialColor.ToSKColor();
            // The material is drawn at three quarters of its colour's alpha, so the mat shows
            // through it. An opaque alpha of 255 becomes 191.
            paintColor = new SKColor(paintColor.Red, paintColor.Green, paintColor.Blue, (byte)(paintColor.Alpha * 0.75));
            using (var state = new SKAutoCanvasRestore(canvas, true))
            {
                // Render the Crafting Material
                canvas.SetMatrix(mtx);
                canvas.DrawRect(0, 0, _viewModel.MaterialSizeWidthInMm, _viewModel.MaterialSizeHeightInMm, new SKPaint { Color = paintColor });
                // The print boundary and markers are drawn inside this restore block and rely on
                // mtx already being set on the canvas.
                if (_viewModel.CanPrint == true)
                {
                    DrawPrintBoundary(canvas);
                    DrawPrintCornerMarkers(canvas);
                }
            }
        }

        void DrawCraftingBorder(SKCanvas canvas, SKMatrix mtx)
        {
            SKColor greenColor = new SKColor((byte)111, (byte)149, (byte)93);
            SKColor redColor = new SKColor((byte)195, (byte)41, (byte)28);
            // A stored preference picks the top margin, and this method writes it into the view
            // model as a side effect of painting.
            var CommandsRequired = _preferences.Get("CommandsRequired", false);
            if (CommandsRequired == true)
            {
                _viewModel.HalfInchMarginValue = 5f;
            }
            else
            {
                _viewModel.HalfInchMarginValue = 12f;
            }

            var outSideColor = _viewModel.CheckElementOutSide();
            using (var state = new SKAutoCanvasRestore(canvas, true))
            {
                float arrangePieceWidth = _viewModel.MaterialSizeWidthInMm;
                float arrangePieceHeight = _viewModel.MaterialSizeHeightInMm;

                // With ArrangeCutPieces at 0, the border is clamped to whichever is smaller, the
                // material or the mat.
                if (_viewModel.ArrangeCutPieces == 0)
                {
                    arrangePieceWidth = Math.Min(_viewModel.MaterialSizeWidthInMm, _viewModel.CraftingMatWidthInMm);
                    arrangePieceHeight = Math.Min(_viewModel.MaterialSizeHeightInMm, _viewModel.CraftingMatHeightInMm);
                }
                // Despite their names, newWidthToUse is derived from height and newHeightToUse
                // from width. For 300 by 300 with margin 12, the rectangle is (3, 15), 292 wide
                // and 280 high.
                var newWidthToUse = arrangePieceHeight - (_viewModel.HalfInchMarginValue + 3f);
                var newHeightToUse = arrangePieceWidth - 3f;
                canvas.SetMatrix(mtx);
                // The stroke turns red when CheckElementOutSide reports an element outside, and
                // green otherwise.
                canvas.DrawRect(3, _viewModel.HalfInchMarginValue + 3f, newHeightToUse - 5, newWidthToUse - 5, new SKPaint { Style = SKPaintStyle.Stroke, Color = outSideColor ? redColor : greenColor, StrokeWidth = 3f, IsAntialias = true });
            }
        }
        void DrawDefaultCraftingBorder(SKCanvas canvas, SKMatrix mtx)
        {
            SKColor greenColor = new SKColor((byte)111, (byte)149, (byte)93);
            SKColor redColor = new SKColor((byte)195, (byte)41, (byte)28);

            var outSideColor = _viewModel.CheckElementOutSide();

            // The matless margins depend on a stored preference and are written back into the view
            // model on every paint.
            var CommandsRequired = _preferences.Get("CommandsRequired", false);
            if (CommandsRequired == true)
            {
                _viewModel.MatlessMarginYValue = 18f;
                _viewModel.MatlessMarginXValue = 12f;
            }
            else
            {
                _viewModel.MatlessMarginYValue = 26f;
                _viewModel.MatlessMarginXValue = 15f;
            }

            float arrangePieceWidth = _viewModel.MaterialSizeWidthInMm;
            float arrangePieceHeight = _viewModel.MaterialSizeHeightInMm;

            // As in DrawCraftingBorder, ArrangeCutPieces 0 limits the frame to the mat size.
            if (_viewModel.ArrangeCutPieces == 0)
            {
                arrangePieceWidth = Math.Min(_viewModel.MaterialSizeWidthInMm, _viewModel.CraftingMatWidthInMm);
                arrangePieceHeight = Math.Min(_viewModel.MaterialSizeHeightInMm, _viewModel.CraftingMatHeightInMm);
            }
            using (var state = new SKAutoCanvasRestore(canvas, true))
            {
                float newHeightToUse = arrangePieceHeight - 3f;
                float newHeightTmUse = arrangePieceHeight - _viewModel.MatlessMarginYValue;
                float newWidthToUse = arrangePieceWidth - 3f;
                float newWidthTmUse = arrangePieceWidth - _viewModel.MatlessMarginXValue;
                // Matless material insets the frame by the margins; other material uses a fixed 3
                // mm inset. For 300 by 300 without the preference, matless gives (15, 26) at 270
                // by 271 and other material gives (3, 3) at 292 by 292.
                float marginStartY = (_viewModel.IsMatlessMaterial()) ? _viewModel.MatlessMarginYValue : 3f;
                float marginStartX = (_viewModel.IsMatlessMaterial()) ? _viewModel.MatlessMarginXValue : 3f;
                float DrawFrameHeight = (_viewModel.IsMatlessMaterial()) ? newHeightTmUse - 3f : newHeightToUse - 5f;
                float DrawFrameWidth = (_viewModel.IsMatlessMaterial()) ? newWidthTmUse - 15f : newWidthToUse - 5f;
                // Draw the crafting Material
                canvas.SetMatrix(mtx);
                canvas.DrawRect(marginStartX, marginStartY, DrawFrameWidth, DrawFrameHeight, new SKPaint { Style = SKPaintStyle.Stroke, Color = outSideColor ? redColor : greenColor, StrokeWidth = 3f, IsAntialias = true });
            }
        }

        void DrawPrintBoundary(SKCanvas canvas)
        {
            // Draw boundary rectangle inset by 20mm
            float boundaryLeft() => 20f;
            float boundaryTop() => 20f;
            var boundaryPaint = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColor.Parse("#808080"), StrokeWidth = 1f };
            // Orientation decides which side gets the wider inset: portrait takes 50 mm off the
            // height, landscape takes 50 mm off the width.
            var isPortraitNotLandscape = _viewModel.IsPortraitNotLandscape();
            var materialSizeWidth = _viewModel.MaterialSizeWidthInMm;
            var materialSizeHeight = _viewModel.MaterialSizeHeightInMm;

            float boundaryWidth() => isPortraitNotLandscape ? materialSizeWidth - 40f : materialSizeWidth - 50f;
            float boundaryHeight() => isPortraitNotLandscape ? materialSizeHeight - 50f : materialSizeHeight - 40f;
            // All four values are in document millimetres under the matrix set by the caller. A
            // portrait 210 by 297 sheet gives a rectangle from (20, 20), 170 wide and 247 high.
            canvas.DrawRect(boundaryLeft(), boundaryTop(), boundaryWidth(), boundaryHeight(), boundaryPaint);
        }
        
        void DrawPrintCornerMarkers(SKCanvas canvas)
        {
            // Draw L-shaped corner markers inset by 10mm
            var blackLinePaint = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColors.Black, StrokeWidth = 1f };
            var isPortraitNotLandscape = _viewModel.IsPortraitNotLandscape();
            // The left and top insets are 10 mm whatever the orientation. The right and bottom
            // insets switch between 10 and 20 mm in step with the print boundary's wider side.
            float markerLeft() => isPortraitNotLandscape ? 10 : 10;
            float markerTop() => isPortraitNotLandscape ? 10 : 10;

            float markerRight() => isPortraitNotLandscape ? _viewModel.MaterialSizeWidthInMm - 10f : _viewModel.MaterialSizeWidthInMm - 20f;
            float markerBottom() => isPortraitNotLandscape ? _viewModel.MaterialSizeHeightInMm - 20f : _viewModel.MaterialSizeHeightInMm - 10f;


            var size = 10f; // Size of the L marker

            // Top-left corner
            float x1 = markerLeft(), y1 = markerTop();
            // Each corner draws two 10 mm strokes that start at the corner and point into the
            // sheet.
            float x2 = markerLeft() + size, y2 = markerTop() + size;

            // Horizontal line
            canvas.DrawLine(x1, y1, x2, y1, blackLinePaint);
            // Vertical line
            canvas.DrawLine(x1, y1, x1, y2, blackLinePaint);
            // Arrow
            // Define the three points of the triangle
            SKPoint topLeft = new SKPoint(x1 + 13, y1);          // Top-left
            // The filled triangle is drawn only at the top-left corner. It sits just past the end
            // of the horizontal stroke, so with corner (10, 10) its points are (23, 10), (23, 13)
            // and (26, 10).
            SKPoint bottomRight = new SKPoint(x1 + 13, y1 + 3);          // Bottom-right
            SKPoint topRight = new SKPoint(x1 + 16, y1);         // Top-right

            // Create a path for the triangle
            SKPath trianglePath = new SKPath();
            trianglePath.MoveTo(topLeft);       // Move to the top-left vertex
            trianglePath.LineTo(bottomRight);   // Draw line to the bottom-right vertex
            trianglePath.LineTo(topRight);      // Draw line to the top-right vertex
            trianglePath.Close();               // Close the path (connects back to top-left)

            // Create a paint for fill
            var fillPaint = new SKPaint()
            {
                Style = SKPaintStyle.Fill,
                Color = SKColors.Black
            };

            canvas.DrawPath(trianglePath, fillPaint);

            // Top-right corner
            x1 = markerRight(); y1 = markerTop();
            // The top-right and later corners reuse x1, y1, x2 and y2, with the sign of each
            // offset flipped so the strokes still point inward.
            x2 = markerRight() - size; y2 = markerTop() + size;

            // Horizontal line
            canvas.DrawLine(x1, y1, x2, y1, blackLinePaint);
            // Vertical line
            canvas.DrawLine(x1, y1, x1, y2, blackLinePaint);

            // Bottom-left corner
            x1 = markerLeft(); y1 = markerBottom();
            x2 = markerLeft() + size; y2 = markerBottom() - size;

            // Horizontal line
            canvas.DrawLine(x1, y1, x2, y1, blackLinePaint);
            // Vertical line
            canvas.DrawLine(x1, y1, x1, y2, blackLinePaint);

            // Bottom-right corner
            x1 = markerRight(); y1 = markerBottom();
            x2 = markerRight() - size; y2 = markerBottom() - size;

            // Horizontal line
            canvas.DrawLine(x1, y1, x2, y1, blackLinePaint);
            // Vertical line
            canvas.DrawLine(x1, y1, x1, y2, blackLinePaint);
        }

        void UpdateZoom(SKRect? zoomSelectedRectangle, SKRect zoomCanvasRectangle, float zoomPaddingOnEachSideInMm, float docCoordinateCentreX, float docCoordinateCentreY)
        {
            // Super iOS quirk
            //
            // For the center point final positioning we are going to use Mapping to screen CS.
            // But there is a problem.
            //For iOS the canvasView dimension are in device independent dimensions, which is DIP
            //
            // But for Android and Windows, it is DPX
            //
            // What's the difference?
            //
            // DIP USES a 160 dpi 
            //
            // So to take care of this quirk, we need to device the rectangle dimensions into the normalizedRatio
            var displayInfo = DeviceDisplay.MainDisplayInfo;
            // Density converts view units to the pixel space the drawing matrix works in.
            var normalizedRatio = displayInfo.Density;
            var canvasWidthInPixels = (float)(canvasView.Width * normalizedRatio);
            var canvasHeightInPixels = (float)(canvasView.Height * normalizedRatio);

            // The padding is converted from mm to inches, then to 160-per-inch units, then to
            // pixels, and doubled for both sides. 5 mm at density 2 gives about 126 pixels.
            var zoomPaddingOnEachSideInPixels = zoomPaddingOnEachSideInMm * 2 / 25.4f * 160 * (float)normalizedRatio;
            // Give padding on each side
            var ratioHorizontal = (zoomCanvasRectangle.Width * (float)normalizedRatio - zoomPaddingOnEachSideInPixels) / zoomSelectedRectangle.Value.Width;
            var ratioVerical = (zoomCanvasRectangle.Height * (float)normalizedRatio - zoomPaddingOnEachSideInPixels) / zoomSelectedRectangle.Value.Height;
            // The smaller ratio makes the whole rectangle fit. A 400 by 300 view at density 2 with
            // a 300 mm square gives (800 - 126) / 300 ≈ 2.25 across and (600 - 126) / 300 ≈ 1.58
            // down, so 1.58 is used.
            var ratio = Math.Min(ratioHorizontal, ratioVerical);
            // The matrix is rebuilt from a pure scale, so any earlier pan or OnZoom change is
            // discarded.
            this._viewModel.DrawMatrix = SKMatrix.CreateScale(ratio, ratio);

            // Find the mapped position of docCoordinateCentre
            var matrix = GetAdjustedMatrixForScreenCoordinates(this._viewModel.DrawMatrix);
            var mappedCenter = matrix.MapPoint(docCoordinateCentreX, docCoordinateCentreY);

            // Adjust
            var docPointIntendedCenterX = zoomCanvasRectangle.MidX * (float)normalizedRatio;
            var docPointIntendedCenterY = zoomCanvasRectangle.MidY * (float)normalizedRatio;

            // The post-concatenated translation moves the mapped document centre onto the canvas
            // rectangle's centre in pixels.
            this._viewModel.DrawMatrix = this._viewModel.DrawMatrix
                .PostConcat(SKMatrix.CreateTranslation(docPointIntendedCenterX - mappedCenter.X, docPointIntendedCenterY - mappedCenter.Y));

            // Invalidation triggers a new paint with the updated matrix.
            this.canvasView.InvalidateSurface();
        }

        SKRect CalculateZoomCanvasRectangle()
        {
            // Zoom Canvas Rectangle is the SKRect that we are going to use to calculate the size of the rectangle to zoom into.
            // 
            // To start with, we need the canvasView's SKRect
            var (left, top, right, bottom) = GetViewBounds(canvasView);
            // The rectangle starts from the view bounds, whose units are the ones UpdateZoom
            // multiplies by density.
            var rect = new SKRect(left, top, right, bottom);

            // Adjust the rectangle if Ruler is shown
            if (_viewModel.IsRulerVisible)
            {
                // A ruler instance is created only to read its size. That size, plus 5 units, is
                // trimmed from the left and top so the fit avoids the rulers.
                var cruler = new CraftingCanvasRuler();
                rect.Left = left + 5f + cruler.RulerWidthHeightInDips.width;
                rect.Top = top + 5f + cruler.RulerWidthHeightInDips.height;
            }

            // We need to offset so that origin of the rectangle is zero
            rect.Offset(-left, -top);

            return rect;
        }
        // Zoom the canvas to fit the crafting mat
        public void ZoomToCanvas()
        {
            // Get the extents of the crafting mat

            if (_viewModel == null)
            {
                return;
            }
            // The fit targets the whole mat rather than the material, centred on the mat's
            // midpoint.
            var rect = new SKRect(0, 0, _viewModel.CraftingMatWidthInMm, _viewModel.CraftingMatHeightInMm);

            // Get the zoom canvas rectangle
            var zoomCanvasRectangle = CalculateZoomCanvasRectangle();
            var docCoordinateCentreX = _viewModel.CraftingMatWidthInMm * 0.5f;
            var docCoordinateCentreY = _viewModel.CraftingMatHeightInMm * 0.5f;
            // Mac Catalyst uses 7 mm of padding per side; every other platform uses 5 mm.
            UpdateZoom(rect, zoomCanvasRectangle, (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst)) ? 7 : 5, docCoordinateCentreX, docCoordinateCentreY);

        }

        private void ManualSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            // The toggle is forwarded to the view model, which holds the switch's logic.
            _viewModel.OnManualSwitchToggled();
        }

        private void MoveToTopSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            _viewModel.OnMoveToTopSwitchToggled();
        }

        /// <summary>
        /// Scroll-wheel events reach this handler but change neither zoom nor position.
        /// </summary>
        private void Frame_ScrollWheelChanged(object sender, MR.Gestures.ScrollWheelEventArgs e)
        {
        }

        /// <summary>
        /// Pointer entry and exit are received here and nothing happens in response.
        /// </summary>
        private void PointerGestureRecognizer_PointerEntered(object sender, PointerEventArgs e)
        {

        }

        private void PointerGestureRecognizer_PointerExited(object sender, PointerEventArgs e)
        {

        }
    }
