/*
 * Shows either a live camera preview or a captured or picked photo on a SkiaSharp canvas as a
 * black-and-white image, lets the user erase parts with finger strokes and pan or zoom with two
 * fingers, and hands a snapshot of the rendered canvas to the view model for stitch generation. In
 * Photo mode, frames arrive through Process. A captured or picked photo switches the view model to
 * Stitch mode. Each of these paths sets ViewModel.Photo and invalidates the canvas. OnPaintSurface
 * redraws from shared state (_activeMatrix, _completedPaths, _inProgressPath, _useMin). When
 * _generateStitches is set outside Photo mode, it snapshots the surface into
 * GenerateStitchesAsync. View model property changes and gestures routed through
 * TouchEventsSanitizer drive the redraws.
 */
using System.ComponentModel;
using Camera.MAUI;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Views;
using quasaBex.App.Shared.Canvas;
using quasaBex.App.Shared.Utility;
using quasaBex.PhotoStitch.ViewModels;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using quasaBex.PhotoStitch.Models;
using ImageFormat = quasaBex.PhotoStitch.Models.ImageFormat;

namespace quasaBex.PhotoStitch.Views;

public partial class PhotoDesignerPreviewPage : ContentPage, ICameraPreviewProcessor
{
     /// <summary>
     /// Checks for detected cameras up to two times, the second time after a 500 ms delay. On the
     /// first success it selects the first camera as index 0, starts it on the main thread, and
     /// sets the capture and switch flags from the start result. If no camera is found on either
     /// check, no flag is touched.
     /// </summary>
     private async void CameraView_CamerasLoaded(object? sender, EventArgs e)
    {
        const int attempts = 2;
        for (int i = 1; i <= attempts; i++)
        {
            if (i == 2)
                await Task.Delay(500);
            if (cameraView.NumCamerasDetected > 0)
            {
                cameraView.Camera = cameraView.Cameras.First();
                ViewModel.WhichCamera = 0;
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    var result = await CameraViewHelper.StartCameraViewForPhotostitchAsync(cameraView);
                    if (result == CameraResult.Success)
                    {
                        cameraView.IsVisible = true;
                        ViewModel.IsTakePhotoAvailable = true;
                        ViewModel.IsCameraViewStarted = true;
                        ViewModel.CanSwitchCamera = HasMultipleCameras();
                    }
                    else
                    {
                        ViewModel.IsTakePhotoAvailable = false;
                        ViewModel.IsCameraViewStarted = false;
                        ViewModel.CanSwitchCamera = false;
                    }
                });
                // Returns after the first detection whatever the start result was, so a failed
                // start is not retried.
                return;
            }
        }
    }

    private bool HasMultipleCameras() => cameraView != null && cameraView.Cameras != null && cameraView.Cameras.Count > 1;

    /// <summary>
    /// Moves to the next camera in the list, wrapping round. For example, with 3 cameras and the
    /// current one at index 2, next is (2+1)%3 = 0.
    /// </summary>
    private void OnSwitchCameraClicked(object sender, EventArgs e)
    {
        if (ViewModel == null || cameraView == null || cameraView.Camera == null) return;
        if (!ViewModel.CanSwitchCamera) return;

        ViewModel.CanSwitchCamera = false; // prevent spam-click

        var cams = cameraView.Cameras;
        var current = cameraView.Camera;
        // With fewer than two cameras, or a current camera missing from the list, the switch flag
        // is restored and nothing else changes.
        if (cams.Count < 2 || !cams.Contains(current))
        {
            ViewModel.CanSwitchCamera = true;
            return;
        }

        int i = cams.IndexOf(current);
        if (i >= 0)
        {
            int next = (i + 1) % cams.Count;

            // Posted to the main thread, so the handler returns before the old camera is stopped,
            // the new one assigned and restarted. CanSwitchCamera stays false until that restart
            // finishes.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await cameraView.StopCameraAsync();
                cameraView.Camera = cams[next];
                ViewModel.WhichCamera = next;

                var result = await CameraViewHelper.StartCameraViewForPhotostitchAsync(cameraView);
                if (result != CameraResult.Success)
                {
                    ViewModel.IsTakePhotoAvailable = false;
                    ViewModel.IsCameraViewStarted = false;
                    ViewModel.CanSwitchCamera = false;
                }
                else
                {
                    ViewModel.IsTakePhotoAvailable = true;
                    ViewModel.IsCameraViewStarted = true;
                    ViewModel.CanSwitchCamera = HasMultipleCameras();
                }
            });
        }

        // Runs right away, before the posted restart. It clears eraser strokes, hides the stitch
        // view and resets inversion.
        InitCamera();
    }

    private async void OnTakePhotoClicked(object sender, EventArgs e)
    {
        // Hard gate for photo capture availability
        if (!ViewModel.IsTakePhotoAvailable || !ViewModel.IsCameraViewStarted) return;

        try
        {
            // Capture is disabled while this runs. The finally block re-enables it on the early
            // returns and when an exception is swallowed.
            SetTakePhotoAvailable(false);

            var photo = cameraView.GetSnapShot(Camera.MAUI.ImageFormat.PNG) as IStreamImageSource;
            if (photo == null) return;

            using var stream = await photo.GetStreamAsync();
            if (stream == null) return;

            var result = SKBitmap.Decode(stream);

            ViewModel.PhotoEditingMode = PhotoEditingModeEnum.Stitch;
            // A failed decode falls back to a white bitmap the size of the page.
            var start = result ?? blank();
            if (start.Width != start.Height)
            {
                // The non-square original is disposed when this block ends, after MakeSquare has
                // produced the replacement.
                using var old = start;
                start = MakeSquare(old);
            }
            ViewModel.Photo = SKImage.FromBitmap(start);
            // _useMin makes the paint fit the whole photo inside the canvas instead of filling it.
            // _generateStitches asks the next paint to snapshot for stitches.
            _useMin = _generateStitches = true;
            canvasView.InvalidateSurface();
        }
        catch
        {
        }
        finally
        {
            SetTakePhotoAvailable(true);
        }
    }

    /// <summary>
    /// NaN compares unequal to every width, so the first OnSizeAllocated call always proceeds.
    /// </summary>
    private double _widthForOnSizeAllocated = double.NaN;

    public PhotoDesignerPreviewPage(PhotoDesignerPreviewPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
        // Gestures and brightness changes call the debounced delegate with 300 ms. The wrapped
        // work sets _generateStitches and repaints, marshalled to the main thread because the
        // canvas is a UI element.
        _debouncedRegenerateStitches = ActionExtensions.Debounce(() =>
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _generateStitches = true;
                canvasView.InvalidateSurface();
            });
        }, 300);
        InitTouchEvents();
        cameraView.CamerasLoaded += CameraView_CamerasLoaded;
    }

    ~PhotoDesignerPreviewPage()
    {
        cameraView.CamerasLoaded -= CameraView_CamerasLoaded;
    }

    private PhotoDesignerPreviewPageViewModel? ViewModel => BindingContext as PhotoDesignerPreviewPageViewModel;

    /// <summary>
    /// Frame handler for the camera preview. A frame is used only in Photo mode and only when no
    /// earlier frame is waiting to be painted. Every other frame is disposed and dropped.
    /// _isDrawing is set here and cleared in OnPaintSurface's finally, so at most one frame waits
    /// for a paint.
    /// </summary>
    public void Process(SKImage bitmap, int rotation)
    {
        if (ViewModel == null || ViewModel.PhotoEditingMode != PhotoEditingModeEnum.Photo || bitmap == null || _isDrawing)
        {
            bitmap?.Dispose();
            return;
        }

        _isDrawing = true;
        // Rotate returns a new image, which is why the incoming frame can be disposed right after.
        ViewModel.Photo = Rotate(bitmap, -rotation);
        bitmap.Dispose();
        canvasView.InvalidateSurface();
    }

    /// <summary>
    /// Rotates into a bitmap sized to the rotated bounding box. For a 100x50 image at 90 degrees,
    /// sine is 1 and cosine is about 0, giving 50 by 100. An angle of 0 returns a clone, so the
    /// caller always owns a separate image.
    /// </summary>
    private static SKImage Rotate(SKImage bitmap, double angle)
    {
        if (angle == 0)
            return SKImageExtensions.Clone(bitmap);

        var radians = Math.PI * angle / 180;
        var sine = (float)Math.Abs(Math.Sin(radians));
        var cosine = (float)Math.Abs(Math.Cos(radians));
        var originalWidth = bitmap.Width;
        var originalHeight = bitmap.Height;
        var rotatedWidth = (int)(cosine * originalWidth + sine * originalHeight);
        var rotatedHeight = (int)(cosine * originalHeight + sine * originalWidth);

        using var rotated = new SKBitmap(rotatedWidth, rotatedHeight, isOpaque: false);
        using var canvas = new SKCanvas(rotated);
        // Moves the origin to the new box's centre, rotates there, then shifts back by half the
        // original size, so the image stays centred. The halves use integer division.
        canvas.Translate(rotatedWidth / 2, rotatedHeight / 2);
        canvas.RotateDegrees((float)angle);
        canvas.Translate(-originalWidth / 2, -originalHeight / 2);
        canvas.DrawImage(bitmap, SKPoint.Empty);
        return SKImage.FromBitmap(rotated);
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        if (ViewModel == null) return;

        // The view model is initialised on the thread pool and not awaited.
        ViewModel.PropertyChanged += OnViewModelPropertyChanged;
        Task.Run(ViewModel.InitializeAsync);
    }

    /// <summary>
    /// Only a width change does anything. The image container becomes a square of min(height - 192
    /// - 48, width). For example, width 400 and height 800 give min(560, 400) = 400.
    /// </summary>
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        if (_widthForOnSizeAllocated == width) return;
        imageContainer.HeightRequest = imageContainer.WidthRequest
            = Math.Min(height - 192 - 48, width);

        if (_widthForOnSizeAllocated != width)
        {
            _widthForOnSizeAllocated = width;
            _generateStitches = true;

            if (ViewModel.PhotoEditingMode == PhotoEditingModeEnum.Photo)
            {
                // In Photo mode the stored canvas size is cleared, so the next paint captures the
                // new size.
                _canvasRect = SKRectI.Empty;
                InitCamera();
            }
            else
            {
                canvasView.InvalidateSurface();    
            }
        }

    }

    // for photo editing
    private SKColorFilter Monochrome(bool invert = false)
    {
        // The threshold is 255 * Brightness. For example, Brightness 0.5 gives 127.5: channel
        // values up to 127 become 0 and values from 128 become 255. With invert the mapping is
        // reversed.
        var thresholdValue = 255 * ViewModel.Brightness;
        byte[] tableValue = new byte[256];
        for (int i = 0; i < 256; i++)
        {
            if (invert)
                tableValue[i] = i > thresholdValue ? (byte)0 : (byte)255;
            else
                tableValue[i] = i < thresholdValue ? (byte)0 : (byte)255;
        }

        // An identity alpha table leaves alpha unchanged (SkiaSharp 3 takes no null table), and the
        // same table is used for each colour channel.
        return SKColorFilter.CreateTable(Enumerable.Range(0, 256).Select(i => (byte)i).ToArray(), tableValue, tableValue, tableValue);
    }

    /// <summary>
    /// Fills PhotoForPreviewPage from the first Monochrome preprocessing step of the selected
    /// filter. When that step or a parameter is absent, the defaults apply: Halftone, 128, 90, 48
    /// and B1. Millimetre sizes come from the view model photo's pixel size divided by
    /// EmbConstant.MillimeterToEmbroideryUnit, not from the snapshot's size. The snapshot itself is
    /// stored as BMP bytes; if Encode returns null, ImageBytes becomes null.
    /// </summary>
    private async Task GenerateStitchesAsync(SKImage snapshot)
    {
        if (ViewModel.Photo == null) return;

        var widthIntToMM = (ViewModel.Photo.Width) / EmbConstant.MillimeterToEmbroideryUnit;
        var heightIntToMM = (ViewModel.Photo.Height) / EmbConstant.MillimeterToEmbroideryUnit;

        var preselectedImageFormat = ViewModel.SelectedFilter?.Preprocessing?.Where(x => x.Function == @Function.Monochrome).FirstOrDefault()?.Parameters?.ImageFormat;
        var colorThreshold = ViewModel.SelectedFilter?.Preprocessing?.Where(x => x.Function == @Function.Monochrome).FirstOrDefault()?.Parameters?.ColorThreshold;
        var threshold = ViewModel.SelectedFilter?.Preprocessing?.Where(x => x.Function == @Function.Monochrome).FirstOrDefault()?.Parameters?.Threshold;
        var gradient = ViewModel.SelectedFilter?.Preprocessing?.Where(x => x.Function == @Function.Monochrome).FirstOrDefault()?.Parameters?.Gradient;
        var edgeDetector = ViewModel.SelectedFilter?.Preprocessing?.Where(x => x.Function == @Function.Monochrome).FirstOrDefault()?.Parameters?.EdgeDetector;
        ViewModel.PhotoForPreviewPage.ImageFormat = preselectedImageFormat.GetValueOrDefault(ImageFormat.Halftone);
        ViewModel.PhotoForPreviewPage.ImageBytes = snapshot.Encode(SKEncodedImageFormat.Bmp, 100)?.ToArray();
        ViewModel.PhotoForPreviewPage.ImageWidthMm = widthIntToMM;
        ViewModel.PhotoForPreviewPage.ImageHeightMm = heightIntToMM;
        ViewModel.PhotoForPreviewPage.ColorThreshold = colorThreshold.GetValueOrDefault(128);
        ViewModel.PhotoForPreviewPage.Threshold = threshold.GetValueOrDefault(90);
        ViewModel.PhotoForPreviewPage.Gradient = gradient.GetValueOrDefault(48);
        ViewModel.PhotoForPreviewPage.EdgeDetector = edgeDetector.GetValueOrDefault(EdgeDetectEnum.B1);
        await ProcessPreviewFrameInternal(snapshot);
    }

    #region Touch effects (editor)

    /// <summary>
    /// Each entry is either an SKPath (a stroke) or an SKPoint (a tap), in document coordinates,
    /// with its width. OnPaintSurface draws both kinds, and undo removes the last entry.
    /// </summary>
    private readonly List<(object, float)> _completedPaths = new();
    private readonly TouchEventsSanitizer _touchEventsSanitizer = new();

    #endregion
    #region Touch event handling, mostly coming in to the canvas view

    /// <summary>
    /// Empty until the first paint takes the surface size. After that it keeps that size until
    /// OnSizeAllocated resets it in Photo mode.
    /// </summary>
    private SKRectI _canvasRect = SKRectI.Empty;
    /// <summary>
    /// Maps document coordinates to the view. Touch handlers invert it to place strokes in document
    /// space.
    /// </summary>
    private SKMatrix _activeMatrix = SKMatrix.Identity;

    /// <summary>
    /// Resets eraser state and fit mode, hides the stitch view and clears inversion. Setting
    /// Inverted raises a property change, which requests regeneration.
    /// </summary>
    private void InitCamera()
    {
        if (cameraView == null) return;

        _useMin = false;
        stitchView.Opacity = 0;
        _inProgressPath = null;
        undoButton.IsEnabled = false;
        _completedPaths.Clear();
        if (ViewModel != null)
            ViewModel.Inverted = false;
    }

    private void InitTouchEvents()
    {
        // Touch points pass through unchanged; the handlers apply the inverse of _activeMatrix
        // themselves.
        _touchEventsSanitizer.CanvasViewDrawCoordToDocument = pt => pt;
        _touchEventsSanitizer.OnOneFingerEnd = OnOnFingerEnd;
        _touchEventsSanitizer.OnOneFingerDelta = OnOneFingerDelta;
        _touchEventsSanitizer.OnOneFingerTap = OnFingerTap;
        _touchEventsSanitizer.OnTwoFingerPan = OnTwoFingerPan;
        _touchEventsSanitizer.OnTwoFingerPinch = OnTwoFingerPinch;
    }

    /// <summary>
    /// Limits translation so the scaled content always covers the canvas. For a 400x400 canvas at
    /// scale 2, the mapped point is (800, 800), so TransX and TransY are each clamped to [-400, 0].
    /// At scale 1 the translation is forced to 0.
    /// </summary>
    private SKMatrix ClampToBounds(SKMatrix matrix)
    {
        // get the maximum possible pan translates
        var pt = SKMatrix.CreateScale(matrix.ScaleX, matrix.ScaleY).MapPoint(new SKPoint(_canvasRect.Width, _canvasRect.Height));
        var maxPanX = pt.X - _canvasRect.Width;
        var maxPanY = pt.Y - _canvasRect.Height;
        matrix.TransX = Math.Min(Math.Max(matrix.TransX, -maxPanX), 0);
        matrix.TransY = Math.Min(Math.Max(matrix.TransY, -maxPanY), 0);
        return matrix;
    }

    /// <summary>
    /// Draws the image through Grayscale composed with the threshold filter into a new bitmap of
    /// the surface size. The caller owns that bitmap. An empty rect draws over the whole surface.
    /// </summary>
    private SKBitmap MakeMonochrome(SKImage image, SKImageInfo info, SKRect rect, bool invert = false)
    {
        var bitmap = new SKBitmap(info);
        using var canvas = new SKCanvas(bitmap);
        using var paint = new SKPaint
        {
            ColorFilter = SKColorFilter.CreateCompose(Grayscale, Monochrome(invert))
        };
        canvas.DrawImage(image, rect.IsEmpty ? info.Rect : rect, paint);
        return bitmap;
    }

    private void OnOnFingerEnd(TouchEventsSanitizer tes)
    {
        if (ViewModel.PhotoEditingMode != PhotoEditingModeEnum.Eraser || _inProgressPath == null) return;
        // The width is divided by the current scale, so the stroke is 40 px on screen when
        // committed. At scale 2 it is stored as 20 document units.
        _completedPaths.Add((_inProgressPath, EraserBrushSize / _activeMatrix.ScaleX));
        undoButton.IsEnabled = true;
        _inProgressPath = null;
    }

    private void OnFingerTap(TouchEventsSanitizer tes, TouchEventsSanitizer.TouchPointsVector position)
    {
        if (ViewModel.PhotoEditingMode != PhotoEditingModeEnum.Eraser) return;
        if (canvasView.Opacity != 1)
            canvasView.FadeTo(1, 100, Easing.CubicInOut);
        // Stores a radius: 40 / scale / 2. At scale 1 that is 20, so the oval drawn in
        // OnPaintSurface is 40 across, matching the stroke width.
        _completedPaths.Add((_activeMatrix.Invert().MapPoint(position.ptView), EraserBrushSize / _activeMatrix.ScaleX / 2f));
        undoButton.IsEnabled = true;
        canvasView.InvalidateSurface();
    }

    private void OnTwoFingerPinch(TouchEventsSanitizer tes, float scale, SKPoint center)
    {
        // Any stroke in progress is committed before the view moves.
        OnOnFingerEnd(tes);
        canvasView.FadeTo(1, 100, Easing.CubicInOut);
        var potentialMatrix = _activeMatrix.PostConcat(SKMatrix.CreateScale(scale, scale, center.X, center.Y));
        // A step that would leave [1, 10] is dropped whole, not clamped. For example, scale 9
        // times a pinch of 1.2 gives 10.8, which is ignored.
        if (potentialMatrix.ScaleX is < MinScale or > MaxScale) return;
        _activeMatrix = ClampToBounds(potentialMatrix);
        canvasView.InvalidateSurface();
        _debouncedRegenerateStitches();
    }

    private void OnTwoFingerPan(TouchEventsSanitizer tes, TouchEventsSanitizer.XY position)
    {
        OnOnFingerEnd(tes);
        canvasView.FadeTo(1, 100, Easing.CubicInOut);
        // The pan offset is added in view space, after the existing transform.
        var potentialMatrix = _activeMatrix.PostConcat(SKMatrix.CreateTranslation(position.X, position.Y));
        _activeMatrix = ClampToBounds(potentialMatrix);
        canvasView.InvalidateSurface();
        _debouncedRegenerateStitches();
    }

    /// <summary>
    /// Builds the eraser stroke in document coordinates. The first delta starts the path, and later
    /// deltas extend it.
    /// </summary>
    private void OnOneFingerDelta(TouchEventsSanitizer tes, float x, float y, SKPoint point)
    {
        if (ViewModel.PhotoEditingMode != PhotoEditingModeEnum.Eraser) return;
        if (_inProgressPath == null)
        {
            _inProgressPath = new SKPath();
            _inProgressPath.MoveTo(_activeMatrix.Invert().MapPoint(point));
        }
        else
        {
            _inProgressPath.LineTo(_activeMatrix.Invert().MapPoint(point));
        }

        canvasView.InvalidateSurface();
    }

    #endregion
    #region View Model

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ViewModel.Brightness))
        {
            // In Stitch mode, brightness changes hide the stitch view and show the canvas.
            // Regeneration is debounced, while the threshold preview repaints right away.
            if (ViewModel.PhotoEditingMode == PhotoEditingModeEnum.Stitch)
            {
                stitchView.Opacity = 0;
                canvasView.Opacity = 1;
                _debouncedRegenerateStitches();
            }

            canvasView.InvalidateSurface();
            return;
        }

        if (e.PropertyName == nameof(ViewModel.Inverted))
        {
            // Inversion changes regenerate on the next paint, with no debounce.
            _generateStitches = true;
            canvasView.InvalidateSurface();
            return;
        }

        if (e.PropertyName == nameof(ViewModel.PhotoEditingMode))
        {
            // The camera is visible only in Photo mode. Leaving Stitch mode hides the stitch
            // overlay, and entering Photo mode also resets erasing and zoom.
            cameraView.IsVisible = ViewModel.PhotoEditingMode == PhotoEditingModeEnum.Photo;
            if (ViewModel.PhotoEditingMode != PhotoEditingModeEnum.Stitch)
            {
                stitchView.Opacity = 0;
                canvasView.FadeTo(1, 100, Easing.CubicInOut);
            }

            if (ViewModel.PhotoEditingMode == PhotoEditingModeEnum.Photo)
            {
                InitCamera();
                _activeMatrix = SKMatrix.Identity;
            }
        }
        else if (e.PropertyName == nameof(ViewModel.SelectedFilter))
        {
            _generateStitches = true;
            canvasView.InvalidateSurface();
        }
    }

    #endregion
    #region Canvas

    private void OnCanvasViewTouch(object? sender, SKTouchEventArgs e)
    {
        // Touches are handled only in Eraser or Stitch mode. In Stitch mode the one-finger
        // callbacks return early, so only pan and pinch have an effect.
        if (ViewModel.PhotoEditingMode != PhotoEditingModeEnum.Eraser && ViewModel.PhotoEditingMode != PhotoEditingModeEnum.Stitch) return;
        _touchEventsSanitizer.OnTouch(e);
        e.Handled = true; // otherwise it will set to true on return and the multi-touch info will be lost to subsequent users
    }

    private void OnPaintSurface(object? sender, SKPaintSurfaceEventArgs e)
    {
        try
        {
            var canvas = e.Surface.Canvas;
            var info = e.Info;
            // Captured from the first paint only. Later paints keep the stored size.
            _canvasRect = _canvasRect == SKRectI.Empty ? e.Info.Rect : _canvasRect;

            // Clear canvas
            canvas.Clear(ViewModel.Inverted ? SKColors.Black : SKColors.White);

            // With no photo only the background is drawn; the finally block still releases
            // _isDrawing.
            if (ViewModel.Photo == null) return;

            // Apply transform matrix
            canvas.SetMatrix(_activeMatrix);

            {
                using var paint = new SKPaint();

                // Fit versus fill. For a 400x400 canvas and an 800x400 photo, the min scale 0.5
                // gives 400x200 at photoY 100, and the max scale 1 gives 800x400 at photoX -200,
                // which crops the sides.
                var photoScale = _useMin
                    ? Math.Min(e.Info.Height / (float)ViewModel.Photo.Height, e.Info.Width / (float)ViewModel.Photo.Width)
                    : Math.Max(e.Info.Height / (float)ViewModel.Photo.Height, e.Info.Width / (float)ViewModel.Photo.Width);
                var photoX = (e.Info.Width - ViewModel.Photo.Width * photoScale) / 2;
                var photoY = (e.Info.Height - ViewModel.Photo.Height * photoScale) / 2;

                using var bm = MakeMonochrome(ViewModel.Photo, info,
                    new SKRect(photoX, photoY, ViewModel.Photo.Width * photoScale + photoX, ViewModel.Photo.Height * photoScale + photoY),
                    ViewModel.Inverted);

                // Converstion from preprocessing to postprocessing
                SKImageFilter? filters = null;
                // Blur and erode steps are chained only outside Photo mode. Each new filter wraps
                // the earlier chain, so steps apply in list order. Size and Thickness are required
                // here; a missing one throws into the outer catch.
                if (ViewModel.PhotoEditingMode != PhotoEditingModeEnum.Photo && ViewModel?.SelectedFilter != null)
                {
                    foreach (var item in ViewModel.SelectedFilter.Preprocessing)
                    {
                        if (item.Function == Function.Blur)
                        {
                            var filter = SKImageFilter.CreateBlur(item.Parameters.Size!.Value, item.Parameters.Size!.Value);
                            filters = filters != null ? SKImageFilter.CreateCompose(filter, filters) : filter;
                        }
                        else if (item.Function == Function.Erode)
                        {
                            var filter = SKImageFilter.CreateErode(item.Parameters.Thickness!.Value, item.Parameters.Thickness!.Value);
                            filters = filters != null ? SKImageFilter.CreateCompose(filter, filters) : filter;
                        }
                    }
                }

                using var colorFilterBitmap = new SKBitmap(info);
                using var clrFilterCanvas = new SKCanvas(colorFilterBitmap);
                using var clrFilterPaint = new SKPaint
                {
                    ImageFilter = filters
                };
                clrFilterCanvas.DrawBitmap(bm, SKPoint.Empty, clrFilterPaint);
                // The threshold is applied again after blur and erode, which turns softened edges
                // back into pure black or white.
                canvas.DrawBitmap(colorFilterBitmap, SKPoint.Empty, new() { ColorFilter = Monochrome(false)});

            }

            // Eraser marks are drawn in white under the active matrix, so they follow pan and
            // zoom.
            foreach (var (p, width) in _completedPaths)
            {
                if (p is SKPath path)
                {
                    using var strokePaint = new SKPaint
                    {
                        Color = SKColors.White,
                        IsAntialias = true,
                        Style = SKPaintStyle.Stroke,
                        StrokeCap = SKStrokeCap.Round,
                        StrokeJoin = SKStrokeJoin.Round,
                        StrokeWidth = width,
                    };
                    canvas.DrawPath(path, strokePaint);
                }
                else if (p is SKPoint point)
                {
                    using var strokePaint = new SKPaint
                    {
                        Color = SKColors.White,
                        IsAntialias = true,
                        Style = SKPaintStyle.StrokeAndFill,
                        StrokeCap = SKStrokeCap.Round,
                        StrokeJoin = SKStrokeJoin.Round,
                        StrokeWidth = 1,
                    };
                    canvas.DrawOval(point, new SKSize(width, width), strokePaint);
                }
            }
            using var paintFill = new SKPaint
            {
                Color = SKColors.White,
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round,
                StrokeWidth = EraserBrushSize / _activeMatrix.ScaleX,
            };
            if (_inProgressPath != null)
                canvas.DrawPath(_inProgressPath, paintFill);

            // Photo mode never generates stitches. A pending _generateStitches stays set until a
            // paint in another mode.
            if (ViewModel.PhotoEditingMode == PhotoEditingModeEnum.Photo)
                return;

            if (_generateStitches)
            {
                // The flag is cleared before the snapshot, so later repaints start no new
                // generation unless something sets it again. The task is not awaited.
                _generateStitches = false;
                _ = GenerateStitchesAsync(e.Surface.Snapshot());
            }
        }
        catch (Exception)
        {
        }
        finally
        {
            // Releases the frame gate so Process accepts the next camera frame.
            _isDrawing = false;
        }
    }
    /// <summary>
    /// Removes the most recent stroke or tap and disables undo when none are left. It only
    /// repaints; _generateStitches is not set.
    /// </summary>
    private void OnUndoClicked(object? sender, EventArgs e)
    {
        if (!_completedPaths.Any()) return;
        _completedPaths.RemoveAt(_completedPaths.Count - 1);
        undoButton.IsEnabled = _completedPaths.Any();
        canvasView.InvalidateSurface();
    }
    #endregion

    private const float MinScale = 1f;
    private const float MaxScale = 10f;
    /// <summary>
    /// Screen-pixel width of the eraser. Stored widths divide it by the zoom scale.
    /// </summary>
    private const float EraserBrushSize = 40f;
    private readonly Action _debouncedRegenerateStitches;
    private SKPath? _inProgressPath;
    private bool _generateStitches;
    private bool _isGenerating;
    private bool _isDrawing;

    private bool _useMin;
    /// <summary>
    /// Returns null when the picker yields no result. Otherwise it returns an open stream of the
    /// chosen file.
    /// </summary>
    private async Task<Stream?> PickPhotoAsync()
    {
        var result = await MediaPicker.PickPhotoAsync();

        if (result == null)
        {
            return null;
        }

        return await result.OpenReadAsync();
    }
    /// <summary>
    /// A white bitmap sized to the page, with the width and height truncated to whole pixels.
    /// </summary>
    private SKBitmap blank()
    {
        var result = new SKBitmap((int)Width, (int)Height, isOpaque: false);
        using var canvas = new SKCanvas(result);
        canvas.Clear(SKColors.White);
        return result;
    }
    private async void OnSelectFileClicked(object? sender, EventArgs e)
    {
        var stream = await PickPhotoAsync();
        if (stream == null) return;

        try
        {

            using var manStream = new SKManagedStream(stream);
            using var codec = SKCodec.Create(manStream);
            var bitmapOrig = SKBitmap.Decode(codec);
            // Turns the image by its encoded origin. A null result means the decoded bitmap is
            // kept; otherwise the original is disposed and replaced. Unlike a captured photo, it
            // is not made square.
            var bitmap = SKBitmapHelpers.RotateForOrientation(bitmapOrig, codec.EncodedOrigin);

            if (bitmap is not null)
            {
                bitmapOrig.Dispose();
                bitmapOrig = bitmap;
            }
            ViewModel.PhotoEditingMode = PhotoEditingModeEnum.Stitch;
            ViewModel.Photo = SKImage.FromBitmap(bitmapOrig);
            _useMin = _generateStitches = true;
            canvasView.InvalidateSurface();
        }
        catch { /* noop */ }
    }
    /// <summary>
    /// Returning to Stitch mode regenerates, so the erasures are included in the next snapshot.
    /// </summary>
    private void OnQuitEraserClicked(object? sender, EventArgs e)
    {
        ViewModel.PhotoEditingMode = PhotoEditingModeEnum.Stitch;
        _generateStitches = true;
        canvasView.InvalidateSurface();
    }

    /// <summary>
    /// Copies the canvas size to the camera view. A zero size, before layout, is skipped.
    /// </summary>
    private void BumpCameraViewSize()
    {
        if (canvasView.Width > 0)
            cameraView.WidthRequest = canvasView.Width;

        if (canvasView.Height > 0)
            cameraView.HeightRequest = canvasView.Height;
    }

    private void canvasView_SizeChanged(object sender, EventArgs e)
    {
        // Resizing the camera view here is done only on iOS.
        if (DeviceInfo.Platform == DevicePlatform.iOS)
            BumpCameraViewSize();
    }

    private void ContentPage_Unloaded(object sender, EventArgs e)
    {
        // Disconnects the camera view's handler when the page unloads.
        this.cameraView?.Handler?.DisconnectHandler();
    }
}
