/*
 * Draws a quilt layout on a SkiaSharp canvas and handles tap selection, drag-rectangle selection
 * or zoom, panning and pinch zoom. Each paint calls DrawQuiltLayout, which recomputes the scale
 * and the translation (_paddingX, _paddingY) from the quilt size, canvas size, zoom state and pan
 * offsets, then draws. Touch input goes through TouchEventsSanitizer, whose callbacks are wired in
 * InitiallizeCanvasParameters. These callbacks change fields and view model flags and then
 * invalidate the surface, so the next paint applies the change. WinUI and MacCatalyst treat
 * ZoomPercentage as a percentage of the fit scale, while other platforms store the absolute scale
 * in it.
 */
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Canvas;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Extensions;
using quasaBex.Quilting.Helpers;
using quasaBex.Quilting.Models;
using quasaBex.Quilting.Models.Quilt;
using quasaBex.Quilting.ViewModels;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace quasaBex.Quilting.Views;

public partial class QuiltingCanvasPage : ContentPage
{
    #region Private properties
    /// <summary>
    /// Display density rounded down to a whole number, used to scale the stroke and selection tool
    /// sizes to pixels.
    /// </summary>
    private float _density = default!;
    private float _strokeThickness = default!;
    /// <summary>
    /// Pixel margin kept around the quilt when fitting it. DrawQuiltLayout overwrites it on every
    /// paint.
    /// </summary>
    private float _paddingDefault = default!;
    /// <summary>
    /// View translation applied before scaling, so a quilt point (qx, qy) is drawn at (_paddingX +
    /// qx * _scale, _paddingY + qy * _scale).
    /// </summary>
    private float _paddingX = default!;
    private float _paddingY = default!;
    /// <summary>
    /// Current quilt-to-pixel scale, recomputed on each paint.
    /// </summary>
    private float _scale = default!;
    private float _selectionToolSize = default;
    private float _quiltWidth = default!;
    private float _quiltHeight = default!;
    /// <summary>
    /// Texture shader, created lazily on the first paint and reused while it stays non-null.
    /// </summary>
    private SKShader? _textureShader = default!;
    private SKEncodedImageFormat _snapshotFormat = default!;
    /// <summary>
    /// View position of the last pinch. On mobile it is the anchor that stays fixed while zooming.
    /// </summary>
    private float _zoomCenterX = default!;
    private float _zoomCenterY = default!;
    /// <summary>
    /// Value shown as the zoom percentage. On desktop it is ZoomPercentage; on mobile it is derived
    /// from _scale and _startScale.
    /// </summary>
    private float _baseScale = default!;
    /// <summary>
    /// Fit scale that mobile zoom is measured against.
    /// </summary>
    private float _startScale = default!;
    /// <summary>
    /// Available size from the first paint. The width is compared on later paints to detect an
    /// orientation change on mobile.
    /// </summary>
    private float _availableWidthBackup = default!;
    private float _availableHeightBackup = default!;
    /// <summary>
    /// Pan offsets added to the centered padding on desktop.
    /// </summary>
    private float _panCenterX = default!;
    private float _panCenterY = default!;
    private float _panCenterXBackUp = default!;
    private float _panCenterYBackUp = default!;
    /// <summary>
    /// Quilt size from the previous paint, used to detect a change in quilt dimensions.
    /// </summary>
    private float _quiltHeightBackup = default!;
    private float _quiltWidthBackup = default!;
    private readonly Color _strokeColor;
    private float _maxZoomLevelDesktop;
    /// <summary>
    /// True while a drag-pan is under way. Touch events are kept on after the pointer leaves until
    /// this is cleared.
    /// </summary>
    private bool _isPanning;
    private bool _isCanvasPointed;
    private float _scaleDefault;
    private float _paddingXDefault;
    private float _paddingYDefault;
    /// <summary>
    /// Box-selection corners in view coordinates. They are set by the first drag delta and by later
    /// moves, and reset to zero on release.
    /// </summary>
    private float _boxSelectStartPointX;
    private float _boxSelectStartPointY;
    private float _boxSelectEndPointX;
    private float _boxSelectEndPonitY;
    private bool _isBoxSelectionStarted;
    /// <summary>
    /// Selection center in quilt units. When it is nonzero, desktop paints place this point at the
    /// middle of the canvas.
    /// </summary>
    private float _centerXSelection;
    private float _centerYSelection;
    /// <summary>
    /// Quilt areas hit by the last zoom rectangle.
    /// </summary>
    private List<QuiltAreaItem>? _zoomedRectQuiltAreas;

    // define minimum and maximum resolution 
    // 10% for min resolution
    // 100% for max resolution
    private float minResolution = 0.1f;
    /// <summary>
    /// Texture resolution is interpolated linearly between these two bounds across the zoom range
    /// during a pinch.
    /// </summary>
    private float maxResolution = 1.0f;

    private readonly CanvasPageViewModel ViewModel;
    #endregion

    /// <summary>
    /// Converts raw touch events into tap, drag, pan and pinch callbacks, which are assigned in
    /// InitiallizeCanvasParameters.
    /// </summary>
    public TouchEventsSanitizer TouchEventsSanitizer { get; }

    #region Public Methods
    /// <summary>
    /// Render the whole quilt, fitted to the canvas, into an offscreen surface and store it as snapshot
    /// </summary>
    /// <param name="canvasWidth"></param>
    /// <param name="canvasHeight"></param>
    public void TakeQuiltScreenshot(int canvasWidth, int canvasHeight)
    {
        // The offscreen surface below is what gets drawn and handed on as the snapshot.
        using var bitmap = new SKBitmap(canvasWidth, canvasHeight, false);
        using SKSurface surface = SKSurface.Create(new SKImageInfo(canvasWidth, canvasHeight));

        SKCanvas snapshotCanvas = surface.Canvas;
        snapshotCanvas.Clear(SKColors.White);

        // Fits the whole quilt regardless of the current zoom. For example, a 1000×800 canvas with
        // padding 50 gives 900×700 available space. A 60×40 quilt then gets scaleX 15 and scaleY
        // 17.5, so scale is 15, paddingX is (1000-900)/2 = 50 and paddingY is (800-600)/2 = 100.
        float availableWidth = canvasWidth - 2 * _paddingDefault;
        float availableHeight = canvasHeight - 2 * _paddingDefault;
        float scaleX = availableWidth / _quiltWidth;
        float scaleY = availableHeight / _quiltHeight;
        float scale = Math.Min(scaleX, scaleY);
        float paddingX = (canvasWidth - scale * _quiltWidth) / 2;
        float paddingY = (canvasHeight - scale * _quiltHeight) / 2;

        // Keeps the fit scale and offsets in fields so other code can map to the unzoomed layout.
        _scaleDefault = scale;
        _paddingXDefault = paddingX;
        _paddingYDefault = paddingY;

        // Translation comes before scaling, so the padding stays in pixels while later drawing
        // uses quilt units.
        snapshotCanvas.Translate(paddingX, paddingY);
        snapshotCanvas.Scale(scale);

        using SKPaint strokePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = _strokeColor.ToSKColor(),
            StrokeWidth = _strokeThickness / scale,
            IsAntialias = true
        };

        // The stroke width is divided by scale, so after the canvas scale it is drawn at
        // _strokeThickness pixels.
        DrawQuiltArea(snapshotCanvas, scale, paddingX, paddingY, strokePaint, surface);
        // The surface is passed on only after all quilt areas have been drawn into it.
        QuiltCanvasSnapshot(surface);
        snapshotCanvas.Flush();
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Event trigger when canvas is painted
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
    {
        // The shader is created once and then reused on later paints.
        if (_textureShader == null)
        {
            CreateShaderWithTexture();
        }

        SKCanvas canvasSurface = e.Surface.Canvas;
        SKImageInfo info = e.Info;

        DrawQuiltLayout(canvasSurface, info, e);
    }

    /// <summary>
    /// Event trigger when the user touch the canvas
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CanvasView_Touch(object? sender, SKTouchEventArgs e)
    {
        TouchEventsSanitizer.OnTouch(e);
        // Marking the event handled lets SkiaSharp keep delivering the moved and released events
        // of the same gesture.
        e.Handled = true;
    }

    /// <summary>
    /// Event trigger when the mouse is over canvas view (macOS or Window only)
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CanvasView_PointerEntered(object sender, PointerEventArgs e)
    {
        // Allows the canvas to perform pan options
        _isCanvasPointed = true;
        // Touch events are switched on only while the pointer is over the canvas.
        CanvasView.EnableTouchEvents = true;
    }

    /// <summary>
    /// Event trigger when the user moves the mouse out of the canvas view area (macOS or Window only)
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CanvasView_PointerExited(object sender, PointerEventArgs e)
    {
        _isCanvasPointed = false;
        // If a pan is still running, touch events stay on so the drag is not cut off when the
        // pointer leaves the canvas.
        if (!_isPanning)
        {
            CanvasView.EnableTouchEvents = false;
        }
    }

    /// <summary>
    /// Initialize all necessary canvas parameter
    /// </summary>
    private void InitiallizeCanvasParameters()
    {
        // Set current device display density
        _density = (float)Math.Floor(DeviceDisplay.Current.MainDisplayInfo.Density);

        // Define the stroke thickness to render on canvase
        _strokeThickness *= _density;

        // Define the default size of selection tool
        _selectionToolSize *= _density;

        // Define the default padding canvas edge
        _paddingDefault = _selectionToolSize * 10;

        // On Apple platforms snapshots are encoded as PNG. On other platforms the format keeps its
        // default enum value.
        if (DeviceInfo.Platform == DevicePlatform.MacCatalyst || DeviceInfo.Platform == DevicePlatform.iOS)
            _snapshotFormat = SKEncodedImageFormat.Png;

        // Attach events to handle touch events
        TouchEventsSanitizer.CanvasViewDrawCoordToDocument = ptView => ptView;

        // Assign events
        TouchEventsSanitizer.OnOneFingerTap = (touchEventsSanitizer, touchPointVector) => OnOneFingerTap(touchPointVector);

        TouchEventsSanitizer.OnReleasedOrCancel = releaseInfo =>
        {
            // A box or zoom rectangle is finished only when the sanitizer reports a release
            // (Item3 is true for Released, false for Cancelled).
            if (ViewModel.IsBoxSelectEnabled || ViewModel.IsZoomToRectEnabled)
            {
                if (releaseInfo.Item3)
                {
                    OnTouchReleasedOrCancelled();
                }
            }
        };

        // The first drag delta in box or zoom-rectangle mode records the start corner, and later
        // deltas move the end corner. WinUI and MacCatalyst pan only when pan mode is on, while
        // other platforms pan on a one-finger drag.
        TouchEventsSanitizer.OnOneFingerDelta = (touchEventsSanitizer, x, y, skPoint) =>
        {
            if (ViewModel.IsBoxSelectEnabled || ViewModel.IsZoomToRectEnabled)
            {
                if (!_isBoxSelectionStarted)
                {
                    OnTouchDown(skPoint.X, skPoint.Y);
                }
                else
                {
                    OnTouchMove(skPoint.X, skPoint.Y);
                }
            }
            else if ((DeviceInfo.Platform == DevicePlatform.WinUI || DeviceInfo.Platform == DevicePlatform.MacCatalyst) && ViewModel.IsPanEnabled)
            {
                EnablePanning(x, y);
            }
            else if (DeviceInfo.Platform != DevicePlatform.WinUI && DeviceInfo.Platform != DevicePlatform.MacCatalyst)
            {
                if (!ViewModel.IsBoxSelectEnabled)
                {
                    EnablePanning(x, y);
                }
            }
        };

        // Two-finger pan always pans on mobile, but on desktop it pans only when pan mode is on.
        TouchEventsSanitizer.OnTwoFingerPan = (touchEventsSanitizer, pt) =>
        {
            if ((DeviceInfo.Platform == DevicePlatform.WinUI || DeviceInfo.Platform == DevicePlatform.MacCatalyst) && ViewModel.IsPanEnabled)
            {
                EnablePanning(pt.X, pt.Y);
            }
            else if (DeviceInfo.Platform != DevicePlatform.WinUI && DeviceInfo.Platform != DevicePlatform.MacCatalyst)
            {
                EnablePanning(pt.X, pt.Y);
            }
        };

        // Pinch factors within 0.009 of 1 are ignored, so a factor of 1.005 causes no zoom change.
        TouchEventsSanitizer.OnTwoFingerPinch = (touchEventsSanitizer, scale, pt) =>
        {
            if (scale != 1 && Math.Abs(scale - 1) > 0.009)
            {
                // A pinch cancels any box-selection or zoom-rectangle mode before zooming.
                ViewModel.RevertBoxSelectOption(ViewModel.IsBoxSelectEnabled ? MenuButtons.ZoomRect : MenuButtons.SelectRect);
                ViewModel.IsBoxSelectEnabled = false;
                ViewModel.IsZoomToRectEnabled = false;
                ShowZoomPercentage();
                ViewModel.IsZoomEnabled = true;

                // Calculate new zoom level
                float previousScale = _scale;
                // The new zoom is the current scale times the pinch factor, clamped to the allowed
                // range. For example, a scale of 2 pinched by 1.5 gives 3.
                ViewModel.ZoomPercentage = previousScale * scale;
                ViewModel.ZoomPercentage = Math.Min(ViewModel.MaxZoomLevel, Math.Max(ViewModel.MinZoomLevel, ViewModel.ZoomPercentage));

                // Calculate the texture resolution based on the current zoom level
                if (ViewModel.ZoomPercentage < ViewModel.MaxZoomLevel && ViewModel.ZoomPercentage > ViewModel.MinZoomLevel)
                {
                    // Linear mapping: with MinZoomLevel 1, MaxZoomLevel 21 and zoom 11, resolution
                    // is 0.1 + (10 / 20) × 0.9 = 0.55. At exactly the min or max zoom this block
                    // is skipped, so resolution, pinch center and redraw are not updated.
                    ViewModel.TextureResolution = minResolution + ((ViewModel.ZoomPercentage - ViewModel.MinZoomLevel) / (ViewModel.MaxZoomLevel - ViewModel.MinZoomLevel)) * (maxResolution - minResolution);

                    // Clamp the texture resolution between min and max values
                    ViewModel.TextureResolution = Math.Min(maxResolution, Math.Max(minResolution, ViewModel.TextureResolution));

                    // Set the zoom center based on the pinch gesture's position
                    _zoomCenterX = pt.X;
                    _zoomCenterY = pt.Y;

                    // Invalidate to redraw the canvas with the new zoom level
                    ViewModel.IsPanEnabled = false;
                    // The redraw is posted to the dispatcher with a 1 ms delay instead of being
                    // invalidated directly inside the touch callback.
                    Dispatcher.Dispatch(async () =>
                    {
                        await Task.Delay(1);
                        CanvasView.InvalidateSurface();
                    });
                }
            }
        };

        // Only MacCatalyst clears the pan flag here, and it turns touch events off if the pointer
        // has already left the canvas.
        TouchEventsSanitizer.OnOneFingerEnd = (touchEventsSanitizer) =>
        {
            if (DeviceInfo.Platform == DevicePlatform.MacCatalyst)
            {
                // Reset the panning flag after the touch interaction ends
                _isPanning = false;

                // Check if the user is pointing the canvas or still on it
                if (!_isCanvasPointed)
                {
                    CanvasView.EnableTouchEvents = false;
                }
            }
        };
    }

    /// <summary>
    /// Event trigger when tapping on blocks
    /// </summary>
    /// <param name="touchPointVector"></param>
    private void OnOneFingerTap(TouchEventsSanitizer.TouchPointsVector touchPointVector)
    {
        // Check if the help button is clicked on to activate the help  menu
        if (ViewModel.IsHelpButtonClicked)
        {
            ViewModel.CanvasHelpTapped();
        }
        else
        {
            // The tapped view point is converted with GetQuiltCoordinates, because touch areas are
            // compared in quilt units.
            var coordinates = GetQuiltCoordinates(touchPointVector.ptView.X, touchPointVector.ptView.Y);
            CheckForTouchableQuiltArea(coordinates.X, coordinates.Y);
        }
    }

    /// <summary>
    /// Check for all possible touchable blocks in the given area
    /// </summary>
    /// <param name="touchX"></param>
    /// <param name="touchY"></param>
    private void CheckForTouchableQuiltArea(float touchX, float touchY)
    {
        // Check for the first matching area
        var item = ViewModel.TouchableItems.FirstOrDefault(x => x.TouchArea.Start.X <= touchX &&
                                                                x.TouchArea.Start.Y <= touchY &&
                                                                x.TouchArea.End.X >= touchX &&
                                                                x.TouchArea.End.Y >= touchY);

        // Bounds are inclusive and the first match in TouchableItems wins. When nothing matches,
        // null is passed as the selection.
        ViewModel.SetSelectedQuiltArea(item);
    }

    /// <summary>
    /// Draw the quilt layout, its textures and selections on the canvas
    /// </summary>
    /// <param name="canvas"></param>
    /// <param name="info"></param>
    /// <param name="e"></param>
    private void DrawQuiltLayout(SKCanvas canvas, SKImageInfo info, SKPaintSurfaceEventArgs e)
    {
        // Project data is loaded lazily on the first paint that finds it missing.
        if (ViewModel.QuiltProjectData == null)
        {
            ViewModel.GetData();
        }

        // For an invalid file the method returns before Clear, so nothing is drawn.
        if (ViewModel.IsInvalidFile)
        {
            return;
        }

        try
        {
            // An empty layout is raised as an exception so that the catch below reports it through
            // HandleCanvasError.
            if (ViewModel.QuiltProjectData.QuiltAreas.Count < 1)
            {
                throw new ArgumentNullException(nameof(ViewModel.QuiltProjectData), "No quilt area found.");
            }

            // Padding is recomputed on every paint as twice the menu button height in pixels. For
            // example, a height of 40 at density 2 gives 160.
            _paddingDefault = (float)(ViewModel.MenuButtonHeight * DeviceDisplay.Current.MainDisplayInfo.Density * 2);
            canvas.Clear();

            _quiltWidth = (float)ViewModel.QuiltProjectData.ProjectLayout.Dimensions.Width;
            _quiltHeight = (float)ViewModel.QuiltProjectData.ProjectLayout.Dimensions.Height;

            int canvasWidth = info.Width;
            int canvasHeight = info.Height;
            float availableWidth = canvasWidth - 2 * _paddingDefault;
            float availableHeight = canvasHeight - 2 * _paddingDefault;

            // Backups are taken only on the first paint, while they are still zero.
            if (_availableWidthBackup == 0 || _availableHeightBackup == 0)
            {
                _availableWidthBackup = availableWidth;
                _availableHeightBackup = availableHeight;
            }

            float scaleX = availableWidth / _quiltWidth;
            float scaleY = availableHeight / _quiltHeight;

            // A pending zoom-to-selection or zoom-to-rectangle is applied before the scale is
            // computed.
            if (ViewModel.ZoomToSelectionStatus == ZoomSelectionStatus.Selected)
            {
                ZoomtoSelectionOnBlocks(canvasHeight, canvasWidth);
            }

            if (ViewModel.ZoomToRectangleStatus == ZoomSelectionStatus.Selected && ViewModel.IsZoomToRectEnabled)
            {
                ZoomtoSelectionOnBlocks(canvasHeight, canvasWidth);
            }

            if (DeviceInfo.Platform == DevicePlatform.WinUI || DeviceInfo.Platform == DevicePlatform.MacCatalyst)
            {
                if (ViewModel.IsZoomEnabled)
                {
                    // Desktop zoom is a percentage of the fit scale. For example, a fit of 15 at
                    // 200% gives a scale of 30.
                    _scale = Math.Min(scaleX, scaleY) * ViewModel.ZoomPercentage / 100;
                }
                else
                {
                    // On the first desktop paint the quilt is fitted and the zoom bounds are set.
                    // The minimum is at least 25, so a fit of 15 gives max(6, 25) = 25.
                    _scale = Math.Min(scaleX, scaleY);
                    _startScale = _scale;

                    float minZoomLevel = Math.Max(0.4f * _scale, 25f);
                    ViewModel.MinZoomLevel = (int)Math.Round(minZoomLevel);

                    if (_quiltHeight > _quiltWidth)
                    {
                        ViewModel.MaxZoomLevel = _maxZoomLevelDesktop;
                    }

                    // Setting zoom as enabled sends later desktop paints through the percentage
                    // branch above, and pan and selection offsets are reset once here.
                    ViewModel.IsZoomEnabled = true;
                    _panCenterX = 0;
                    _panCenterY = 0;
                    _centerXSelection = 0;
                    _centerYSelection = 0;
                }

                if (_centerXSelection != 0 || _centerYSelection != 0)
                {
                    // Keep the selection centered when the quilt size changes
                    if (_quiltHeight != _quiltHeightBackup)
                    {
                        // When the quilt height changes, the selection center is scaled by the
                        // same ratio. For example, a height going from 40 to 60 multiplies the
                        // center by 1.5.
                        float ratio = _quiltHeight / _quiltHeightBackup;
                        _centerXSelection *= ratio;
                        _centerYSelection *= ratio;
                        _quiltHeightBackup = _quiltHeight;
                        _quiltWidthBackup = _quiltWidth;
                    }

                    // canvasWidth / 2 is integer division. With a canvas width of 1000, centerX 20
                    // and scale 30, paddingX is 500 - 600 = -100, so quilt x 20 lands at view x
                    // 500.
                    _paddingX = canvasWidth / 2 - _centerXSelection * _scale;
                    _paddingY = canvasHeight / 2 - _centerYSelection * _scale;
                }
                else
                {
                    _paddingX = (canvasWidth - _scale * _quiltWidth) / 2;
                    _paddingY = (canvasHeight - _scale * _quiltHeight) / 2;
                }

                // Pan offsets are applied on top of whichever centering was chosen.
                _paddingX += _panCenterX;
                _paddingY += _panCenterY;
                _baseScale = ViewModel.ZoomPercentage;

                // The quilt size is recorded so the next paint can detect a change.
                if (_quiltHeightBackup == 0 || _quiltWidthBackup == 0 || _quiltHeight != _quiltHeightBackup || _quiltWidth != _quiltWidthBackup)
                {
                    _quiltHeightBackup = _quiltHeight;
                    _quiltWidthBackup = _quiltWidth;
                }
            }
            else
            {
                if (ViewModel.IsZoomEnabled)
                {
                    // On mobile, when the quilt dimensions change, the zoom factor relative to the
                    // fit is kept. For example, with a start of 10 and a zoom of 20 the factor is
                    // 2, so a new fit of 8 gives a scale of 16. The zoom bounds are also rebuilt
                    // from the new fit.
                    if (_quiltHeight != _quiltHeightBackup || _quiltWidth != _quiltWidthBackup)
                    {
                        _quiltHeightBackup = _quiltHeight;
                        _quiltWidthBackup = _quiltWidth;

                        // Keep the current zoom factor relative to the new fitting scale
                        float fitScale = Math.Min(scaleX, scaleY);
                        float zoomFactor = ViewModel.ZoomPercentage / _startScale;
                        _startScale = fitScale;
                        _scale = fitScale * zoomFactor;

                        if (_quiltHeight > _quiltWidth)
                        {
                            ViewModel.MinZoomLevel = 0.5f * fitScale;
                            ViewModel.MaxZoomLevel = 24f * fitScale;
                        }
                        else
                        {
                            ViewModel.MinZoomLevel = 0.4f * fitScale;
                            ViewModel.MaxZoomLevel = 20f * fitScale;
                        }

                        // On mobile ZoomPercentage holds the absolute scale, clamped to the new
                        // bounds.
                        ViewModel.ZoomPercentage = _scale;
                        ViewModel.ZoomPercentage = Math.Min(ViewModel.MaxZoomLevel, Math.Max(ViewModel.MinZoomLevel, ViewModel.ZoomPercentage));
                    }
                    else
                    {
                        // The available width changed (orientation), so swap the zoom center
                        if (_availableWidthBackup != availableWidth)
                        {
                            _availableWidthBackup = availableWidth;
                            float zoomCenterY = _zoomCenterY;
                            float zoomCenterX = _zoomCenterX;
                            _zoomCenterX = zoomCenterY;
                            _zoomCenterY = zoomCenterX;
                        }

                        // The ratio of the new zoom to the previous scale drives the anchor math
                        // below.
                        float zoomFactor = ViewModel.ZoomPercentage / _scale;
                        _startScale = Math.Min(scaleX, scaleY);
                        _scale = ViewModel.ZoomPercentage;

                        // Zoom around the pinch center
                        _paddingX -= (_zoomCenterX - _paddingX) * (zoomFactor - 1);
                        // Keeps the pinch point fixed on screen. For example, with padding 100,
                        // center 300 and factor 1.5, padding becomes 100 - 200 × 0.5 = 0. The
                        // quilt point that was at 300 stays at 300.
                        _paddingY -= (_zoomCenterY - _paddingY) * (zoomFactor - 1);
                    }
                }
                else if (!ViewModel.IsPanEnabled)
                {
                    // With neither zoom nor pan active, the quilt is fitted and centered. Portrait
                    // quilts get wider zoom bounds (0.5× to 24× the fit) than landscape ones (0.4×
                    // to 20×).
                    _scale = Math.Min(scaleX, scaleY);
                    _startScale = _scale;

                    if (_quiltHeight > _quiltWidth)
                    {
                        ViewModel.MinZoomLevel = 0.5f * _scale;
                        ViewModel.MaxZoomLevel = 24f * _scale;
                    }
                    else
                    {
                        ViewModel.MinZoomLevel = 0.4f * _scale;
                        ViewModel.MaxZoomLevel = 20f * _scale;
                    }

                    _paddingX = (canvasWidth - _scale * _quiltWidth) / 2;
                    _paddingY = (canvasHeight - _scale * _quiltHeight) / 2;

                    // Backups are taken only once, while they are still zero.
                    if (_quiltHeightBackup == 0 || _quiltWidthBackup == 0)
                    {
                        _quiltHeightBackup = _quiltHeight;
                        _quiltWidthBackup = _quiltWidth;
                    }
                }

                if (ViewModel.IsPanEnabled)
                {
                    // While panning without zoom, a change in quilt size re-fits the quilt before
                    // the pan padding is updated.
                    if (!ViewModel.IsZoomEnabled && (_quiltHeight != _quiltHeightBackup || _quiltWidth != _quiltWidthBackup))
                    {
                        _scale = Math.Min(scaleX, scaleY);
                        _startScale = _scale;

                        if (_quiltHeight > _quiltWidth)
                        {
                            ViewModel.MinZoomLevel = 0.5f * _scale;
                            ViewModel.MaxZoomLevel = 24f * _scale;
                        }
                        else
                        {
                            ViewModel.MinZoomLevel = 0.4f * _scale;
                            ViewModel.MaxZoomLevel = 20f * _scale;
                        }

                        ViewModel.ZoomPercentage = _scale;
                        ViewModel.ZoomPercentage = Math.Min(ViewModel.MaxZoomLevel, Math.Max(ViewModel.MinZoomLevel, ViewModel.ZoomPercentage));
                    }

                    UpdatePaddingOnPan();
                }
            }

            // Translation comes before scaling, so padding stays in pixels and all later drawing
            // uses quilt units.
            canvas.Translate(_paddingX, _paddingY);
            canvas.Scale(_scale);

            // Map the mobile scale to a displayed percentage
            if (DeviceInfo.Platform == DevicePlatform.Android || DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // Mobile display: below the fit, the value is proportional, so 5 / 10 gives 50%.
                // Above the fit, it is spread from 100 to 1025 across the range up to
                // MaxZoomLevel. For example, with start 10, max 200 and scale 48, it is 100 + 925
                // × 0.2 = 285.
                if (_scale < _startScale)
                {
                    _baseScale = 100 * (_scale / _startScale);
                }
                else
                {
                    _baseScale = 100 + 925 * ((_scale - _startScale) / (ViewModel.MaxZoomLevel - _startScale));
                }
            }

            // The displayed percentage is rounded to a whole number.
            ViewModel.ZoomDisplayPercentage = (int)Math.Round(_baseScale);
            ViewModel.ZoomPercentageDisplay = Math.Round(_baseScale).ToString() + "%";

            using SKPaint strokePaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = _strokeColor.ToSKColor(),
                StrokeWidth = _strokeThickness / _scale,
                IsAntialias = true
            };

            // The stroke width is divided by the scale, so lines keep a constant pixel width at
            // any zoom.
            DrawQuiltArea(canvas, _scale, _paddingX, _paddingY, strokePaint, null);

            // The texture is drawn only when the selected view mode is the default one, at the
            // available size times TextureResolution. For example, 900 × 0.55 = 495 pixels wide.
            if (ViewModel.ViewModeItems.FirstOrDefault(x => x.IsSelected).Mode == default)
            {
                DrawTextureOnCanvas(canvas, availableWidth * ViewModel.TextureResolution, availableHeight * ViewModel.TextureResolution, _paddingX, _paddingY, _quiltWidth, _quiltHeight, _scale);
            }

            DrawSelectedArea(canvas);

            // The drag rectangle is drawn only while a box-selection or zoom-rectangle mode is
            // active.
            if (ViewModel.IsBoxSelectEnabled || ViewModel.IsZoomToRectEnabled)
            {
                DrawBoxSelect(canvas);
            }

            if (ViewModel.IsQuiltContentModified)
            {
                // A modified quilt triggers a new fitted snapshot at the current canvas size.
                TakeQuiltScreenshot(canvasWidth, canvasHeight);
            }

            // The modified flag is cleared only when painting reached this point without an
            // exception.
            ViewModel.IsQuiltContentModified = false;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Canvas painting error occured: " + ex.Message + ".");
            // Painting errors are logged and handed to the view model instead of being raised out
            // of the paint handler.
            ViewModel.HandleCanvasError("", "", "");
        }
    }

    /// <summary>
    /// Starts the box selection at the given point
    /// </summary>
    private void OnTouchDown(float x, float y)
    {
        // Marks the box as started, so later drag deltas go to OnTouchMove.
        _isBoxSelectionStarted = true;
        _boxSelectStartPointX = x;
        _boxSelectStartPointY = y;
    }

    /// <summary>
    /// Event trigger when the user move his finger
    /// </summary>
    private void OnTouchMove(float x, float y)
    {
        _boxSelectEndPointX = x;
        _boxSelectEndPonitY = y;
        // Each move redraws, so the rubber-band rectangle follows the finger.
        CanvasView.InvalidateSurface();
    }

    /// <summary>
    /// Event trigger when the user release or cancel the touch event
    /// </summary>
    private void OnTouchReleasedOrCancelled()
    {
        // Set canvas cursor based on selected mode
        if (ViewModel.CanvasCursor == CustomCursorIcon.ZoomToRectangle || ViewModel.CanvasCursor == CustomCursorIcon.BoxSelect)
        {
            if (ViewModel.IsPanEnabled)
            {
                ViewModel.CanvasCursor = CustomCursorIcon.Pan;
                CursorBehavior.ForceSetCursor(target: CanvasView, platformCursor: CustomCursorIcon.Pan);
            }
            else if (ViewModel.IsMultiSelectEnabled)
            {
                ViewModel.CanvasCursor = CustomCursorIcon.MultiSelect;
                CursorBehavior.ForceSetCursor(target: CanvasView, platformCursor: CustomCursorIcon.MultiSelect);
            }
            else
            {
                ViewModel.CanvasCursor = CustomCursorIcon.Default;
                CursorBehavior.ForceSetCursor(target: CanvasView, platformCursor: CustomCursorIcon.Default);
            }
        }

        // In help mode the drag is discarded and all box state is reset.
        if (ViewModel.IsHelpButtonClicked)
        {
            _boxSelectEndPointX = 0;
            _boxSelectEndPonitY = 0;
            _boxSelectStartPointX = 0;
            _boxSelectStartPointY = 0;
            _isBoxSelectionStarted = false;
            return;
        }

        // A box counts only if both X and Y changed. A tap, or a purely horizontal or vertical
        // drag, goes to the else branch.
        if (_boxSelectStartPointX != _boxSelectEndPointX && _boxSelectStartPointY != _boxSelectEndPonitY)
        {
            var selectionEnd = GetQuiltCoordinates(_boxSelectEndPointX, _boxSelectEndPonitY);
            var selectionStart = GetQuiltCoordinates(_boxSelectStartPointX, _boxSelectStartPointY);

            _zoomedRectQuiltAreas = new List<QuiltAreaItem>();

            // The corners are normalized with Min and Max so that a drag in any direction gives a
            // valid rectangle.
            SKRect boxRect = new SKRect(
             Math.Min(selectionStart.X, selectionEnd.X),
             Math.Min(selectionStart.Y, selectionEnd.Y),
             Math.Max(selectionStart.X, selectionEnd.X),
             Math.Max(selectionStart.Y, selectionEnd.Y)
            );

            // A single-select box replaces the current selection, while multi-select adds to it.
            if (ViewModel.IsBoxSelectEnabled && !ViewModel.IsMultiSelectEnabled)
            {
                ViewModel.SelectedQuiltAreas.Clear();
            }

            foreach (var item in ViewModel.TouchableItems)
            {
                SKRect quiltAreaRect = new SKRect(
                    (float)item.TouchArea.Start.X,
                    (float)item.TouchArea.Start.Y,
                    (float)item.TouchArea.End.X,
                    (float)item.TouchArea.End.Y
                );

                if (boxRect.IntersectsWith(quiltAreaRect))
                {
                    if (ViewModel.IsBoxSelectEnabled)
                    {
                        // Areas are deduplicated by QuiltArea.ID, so an area already selected is
                        // not added twice.
                        if (!ViewModel.SelectedQuiltAreas.Any(existingItem => existingItem.QuiltArea.ID == item.QuiltArea.ID))
                        {
                            ViewModel.SelectedQuiltAreas.Add(item);
                        }
                    }
                    else
                    {
                        // In zoom-rectangle mode, hit areas are collected instead of selected.
                        _zoomedRectQuiltAreas.Add(item);
                    }
                }
            }

            if (ViewModel.IsBoxSelectEnabled)
            {
                ViewModel.SelectItemOnBoxSelectOption(MenuButtons.SelectRect);
            }
            else
            {
                // Setting the status to Selected makes the next paint run ZoomtoSelectionOnBlocks
                // while zoom-rectangle mode is enabled.
                ViewModel.ZoomToRectangleStatus = ZoomSelectionStatus.Selected;
                ViewModel.RevertBoxSelectOption(MenuButtons.ZoomRect);
            }

            CanvasView.InvalidateSurface();
        }
        else
        {
            MenuButtons MenuButton = ViewModel.IsBoxSelectEnabled ? MenuButtons.ZoomRect : MenuButtons.SelectRect;
            // With no real box drawn, the mode is reverted and zoom-rectangle mode is turned off.
            ViewModel.RevertBoxSelectOption(MenuButton);
            ViewModel.IsZoomToRectEnabled = false;
        }

        // Box mode and all drag corners are reset on every release, so the next drag starts fresh.
        ViewModel.IsBoxSelectEnabled = false;
        _isBoxSelectionStarted = false;
        _boxSelectEndPointX = 0;
        _boxSelectEndPonitY = 0;
        _boxSelectStartPointX = 0;
        _boxSelectStartPointY = 0;
    }
    #endregion
}
