using SkiaSharp;
using Svg.Skia;
using SkiaSharp.Views.Maui;
using quasaBex.App.Shared.Models;
using Cyvarix.FabricStash.Helpers;
using Cyvarix.FabricStash.ViewModels;
using quasaBex.Quilting.Models;
using Microsoft.Maui.Graphics;

namespace Cyvarix.FabricStash.Views;


public partial class FabricStashImageEditPage : BasePage
{
    #region Shared Fields & Variables
    private readonly FabricStashImageEditPageViewModel ViewModel;
    private readonly quasaBex.App.Shared.Services.INavigationService _navigationService;

    /// <summary>
    /// Density is floored, e.g. 2.625 becomes 2, so all dp sizes below scale by a whole number.
    /// </summary>
    float _density = (float)Math.Floor(Microsoft.Maui.Devices.DeviceDisplay.Current.MainDisplayInfo.Density);
    float _strokeThickness = 3F;
    float _strokeBorder = 1F;

    SKBitmap? _imageBitmap;
    SKMatrix _currentMatrix = SKMatrix.CreateIdentity();
    #endregion

    #region Scale Tool Fields & Variables
    /// <summary>
    /// Replaced by a length derived from the image width on the first paint.
    /// </summary>
    float _scaleLineLength = 300F;
    SKMatrix _lineTransformationMatrix = SKMatrix.CreateIdentity();        // Used to position and rotate the line on the image
    LineHandle _activeHandle;                     // Active handle (None when not dragging)
    SKPoint _draggedPoint;               // The point currently being dragged
    SKPoint _panStartPoint;              // Starting point for drag offset
    SKPoint _fixedPivotPointCanvas;      // Fixed pivot (the opposite end) during a drag
    /// <summary>
    /// Half the side of the square hit area, in dp until multiplied by density.
    /// </summary>
    float _handleHotspotSize = 44F;        // Clickable size for handles
    bool _isLineInitialized;            // Flag for initializing the dimension line at first frame

    SKRect _imageDestRect;
    bool _isImagePanning;

    // Touch tracking:
    List<long> _touchIds = new();
    Dictionary<long, SKPoint> _touchPoints = new();

    // For pinch-to-zoom:
    SKPoint _lastMidPoint;
    float _lastDistance;
    bool _isPinching;

    SKTypeface? _typeFace;

    bool _isScaleCanvasDragging;
    SKPoint _scalCanvasDragLocation;


    // Scale-specific members

    SKPoint _lineCenterRelative; // Relative center of the line (e.g., 0.5,0.5 = image center)
    float _lineAngle; // Angle snapshot of the line (in degrees)
    float _lineLengthRelative = 0.5F; // Relative length of the line (fraction of image width)


    #endregion

    #region Crop Tool Fields & Variables
    float _imageMargin = 10F;                   // Additional margin for better visibility
    float _cropHandleSize = 30F;                   // Handle corner size

    bool _isDragging;
    SKPoint _dragStartPoint;
    DragMode _dragMode;
    SKMatrix _currentImageTransform = SKMatrix.CreateIdentity();
    SKRect _baseImageDestRect;
    SKRect _canvasBoundRect;
    SKRect _cropRect;

    // Add these new fields for multi-touch support
    SKPoint _lastPinchPoint1;
    SKPoint _lastPinchPoint2;
    Dictionary<long, SKPoint> _activeTouches = new();
    bool _animateScaleFabricCoachMark = true;
    SKRect _relativeCropRect = SKRect.Empty;
    #endregion

    public FabricStashImageEditPage(FabricStashImageEditPageViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = ViewModel = viewModel;
        // The view model calls back into the page through these delegates.
        ViewModel.SetZoomControlsButtonsState = UpdateZoomLevelDisplay;
        ViewModel.PerformCrop = CropImage;
        _strokeThickness *= _density;
        _scaleLineLength *= _density;
        // Derived after thickness is scaled, so it is in pixels too. Example: density 3 gives
        // thickness 9 and border 3.
        _strokeBorder = _strokeThickness / 3F;
        _handleHotspotSize *= _density;
        _cropHandleSize *= _density;
        _imageMargin *= _density;

        _navigationService = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetService<quasaBex.App.Shared.Services.INavigationService>(Application.Current.Handler.MauiContext.Services);

        InitPage();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        if (ViewModel.CoachMarkItems != null)
        {
            this.FabricStashScaleCanvasView.SizeChanged += FabricStashScaleCanvasView_SizeChanged;
            EditFabricCoachMark.Dismissed += EditFabricCoachMark_Dismissed;
        }
    }

    private void EditFabricCoachMark_Dismissed(object sender, EventArgs e)
    {
        this.FabricStashScaleCanvasView.SizeChanged -= FabricStashScaleCanvasView_SizeChanged;
        EditFabricCoachMark.Dismissed -= EditFabricCoachMark_Dismissed;
    }

    private void CropFabricCoachMark_Dismissed(object sender, EventArgs e)
    {
        this.ScaleAndCropBorder.SizeChanged -= CropScreen_SizeChanged;
        EditFabricCoachMark.Dismissed -= CropFabricCoachMark_Dismissed;
    }

    #region Scale Tool methods

    void OnFabricStashScaleCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs e)
    {
        // Get the drawing canvas and clear it.
        SKImageInfo info = e.Info;
        SKCanvas canvas = e.Surface.Canvas;
        canvas.Clear();

        // If the image has been loaded, draw it with the current transformation.
        if (_imageBitmap != null)
        {
            // Compute a destination rectangle that fits the image in the canvas.
            var scaleX = info.Width / (float)_imageBitmap.Width;
            var scaleY = info.Height / (float)_imageBitmap.Height;
            var base_scale = Math.Min(scaleX, scaleY);
            var destWidth = base_scale * _imageBitmap.Width;
            var destHeight = base_scale * _imageBitmap.Height;
            var destLeft = (info.Width - destWidth) / 2f;
            var destTop = (info.Height - destHeight) / 2f;
            // Recomputed on every paint in untransformed canvas space; the line is stored relative
            // to this rectangle, so a size change keeps it on the same spot of the image.
            _imageDestRect = new SKRect(destLeft, destTop, destLeft + destWidth, destTop + destHeight);

            // Draw the image under the current transformation matrix.
            canvas.Save();
            // Apply the current transformation matrix to the image
            canvas.SetMatrix(_currentMatrix);
            canvas.DrawBitmap(_imageBitmap, _imageDestRect);
            canvas.Restore();

            // -------------------------------
            // DRAW THE DIMENSION LINE (SCALE LINE)
            // -------------------------------
            var imageRect = _currentMatrix.MapRect(_imageDestRect);

            // Apply clipping to fit the image into the calculated rectangle.
            canvas.Save();
            // Keeps the line, handles and label from drawing outside the visible image.
            canvas.ClipRect(imageRect, SKClipOperation.Intersect);

            if (!_isLineInitialized)
            {
                // First-time initialization: position the scale line in the middle of the image.
                _scaleLineLength = _imageDestRect.Width * 0.25f;

                // Default values
                _lineCenterRelative = new SKPoint(0.5f, 0.5f); // Center of the image
                _lineAngle = 0; // Horizontal line
                // Sets length, centre and angle from the relative values, so the length becomes
                // _lineLengthRelative times the image width.
                RestoreLineFromRelativePosition();
                _isLineInitialized = true;
            }
            else
            {
                // Reposition the line from its stored position relative to the image.
                RestoreLineFromRelativePosition();
            }

            // Draw the line inside a saved state.
            canvas.Save();

            // Combine the line’s transformation with the global image transformation.
            SKMatrix overallMatrix = _lineTransformationMatrix.PostConcat(_currentMatrix);

            canvas.SetMatrix(overallMatrix);

            DrawScaleLineAndHandles(canvas);

            canvas.Restore();
        }
    }


    // Touch event handler
    void OnFabricStashScaleCanvasViewTouch(object? sender, SKTouchEventArgs e)
    {
        // Invert the main transformation (for panning/zooming the image)
        if (!_currentMatrix.TryInvert(out SKMatrix inverseMatrix))
        {
            return; // Can’t invert? Then exit.
        }

        // Convert the touch location from screen space to image space.
        SKPoint touchImagePoint = inverseMatrix.MapPoint(e.Location);

        // ---------------------------
        // 1. Compute dimension line endpoints in local coordinates
        // ---------------------------
        SKPoint localLeftEdge = new SKPoint(-_scaleLineLength / 2f, 0);
        SKPoint localRightEdge = new SKPoint(+_scaleLineLength / 2f, 0);

        // Map the local endpoints into image coordinates using the line transformation.

        SKPoint leftTunedEdge = _lineTransformationMatrix.MapPoint(localLeftEdge);
        SKPoint rightTunedEdge = _lineTransformationMatrix.MapPoint(localRightEdge); ;


        SKPoint lineMidWorld = GetMidPoint(leftTunedEdge, rightTunedEdge);
        switch (e.ActionType)
        {
            // --------------------------
            // TOUCH START (single touch )
            // --------------------------
            case SKTouchAction.Pressed:
                // Track the touch
                if (e.Id >= 0 && !_touchIds.Contains(e.Id))
                {
                    _touchIds.Add(e.Id);
                    _touchPoints[e.Id] = e.Location;
                }

                if (_touchIds.Count == 1)
                {
                    // Single touch - check for handle dragging or image panning
                    if (!_isPinching)
                    {
                        // Hit-test both handles in world coordinates
                        var handleHalfWorld = _handleHotspotSize / _currentMatrix.ScaleX;
                        // Left is tested before right and the centre last, so when a short line's
                        // handles overlap, the left handle wins.
                        if (IsPointNearHandle(touchImagePoint, leftTunedEdge, handleHalfWorld))
                        {
                            _activeHandle = LineHandle.Left;
                            // Fixed pivot is the right handle
                            _fixedPivotPointCanvas = rightTunedEdge;
                            _draggedPoint = touchImagePoint;
                        }
                        else if (IsPointNearHandle(touchImagePoint, rightTunedEdge, handleHalfWorld))
                        {
                            _activeHandle = LineHandle.Right;
                            //  fixed pivot is the left handle
                            _fixedPivotPointCanvas = leftTunedEdge;
                            _draggedPoint = touchImagePoint;
                        }
                        else if (IsPointNearHandle(touchImagePoint, lineMidWorld, handleHalfWorld * 2))
                        {
                            _activeHandle = LineHandle.Center;
                            _panStartPoint = touchImagePoint;
                        }
                        else
                        {
                            _isImagePanning = true;
                            _panStartPoint = e.Location;
                        }
                    }
                }
                else if (_touchIds.Count == 2)
                {
                    // Two touches - start pinch mode
                    _isPinching = true;
                    // disable handle drag mode since we're going to do zoom
                    _activeHandle = LineHandle.None;
                    _isImagePanning = false;

                    // Calculate initial center point and distance between two fingers
                    _lastMidPoint = GetMidPoint(_touchPoints[_touchIds[0]], _touchPoints[_touchIds[1]]);
                    _lastDistance = GetDistance(_touchPoints[_touchIds[0]], _touchPoints[_touchIds[1]]);
                }
                break;

            // --------------------------
            // TOUCH MOVE
            // --------------------------
            case SKTouchAction.Moved:
                // Remembers where the first move happened, used on release to tell a tap from a
                // drag.
                if (!_isScaleCanvasDragging)
                {
                    _isScaleCanvasDragging = true;
                    _scalCanvasDragLocation = e.Location;

                }

                // Update tracked touch point
                if (e.Id >= 0)
                {
                    _touchPoints[e.Id] = e.Location;
                }

                if (_isPinching && _touchIds.Count == 2)
                {
                    // ----- Pinch-to-zoom handling -----
                    var newMidPoint = GetMidPoint(_touchPoints[_touchIds[0]], _touchPoints[_touchIds[1]]);
                    var newDistance = GetDistance(_touchPoints[_touchIds[0]], _touchPoints[_touchIds[1]]);
                    var pinchScale = newDistance / _lastDistance;

                    // Clamp the scale factor to the allowed zoom range
                    float oldZoom = _currentMatrix.ScaleX;
                    var attemptedZoom = oldZoom * pinchScale;
                    // Clamp by changing the step factor, not the result. Example: zoom 2, max 4,
                    // pinch 3 gives 6, so pinchScale becomes 4 / 2 = 2 and the zoom lands exactly
                    // on the max.
                    if (attemptedZoom < ViewModel.MinZoomFactor)
                    {
                        pinchScale = ViewModel.MinZoomFactor / oldZoom;
                    }
                    else if (attemptedZoom > ViewModel.MaxZoomFactor)
                    {
                        pinchScale = ViewModel.MaxZoomFactor / oldZoom;
                    }

                    // Build a matrix that:
                    // 1. Translates to the last mid-point (origin for scaling),
                    // 2. Scales based on the new/old distance ratio,
                    // 3. Translates to the new mid-point.

                    var pinchMatrix = SKMatrix.CreateTranslation(-_lastMidPoint.X, -_lastMidPoint.Y);
                    pinchMatrix = pinchMatrix.PostConcat(SKMatrix.CreateScale(pinchScale, pinchScale));
                    pinchMatrix = pinchMatrix.PostConcat(SKMatrix.CreateTranslation(newMidPoint.X, newMidPoint.Y));

                    // Chain this matrix onto the current transformation.
                    _currentMatrix = _currentMatrix.PostConcat(pinchMatrix);

                    // Update for next step.
                    _lastMidPoint = newMidPoint;
                    _lastDistance = newDistance;
                    FabricStashScaleCanvasView.InvalidateSurface();
                    // Compare old vs new
                    if (oldZoom < _currentMatrix.ScaleX)
                    {
                        UpdateZoomLevelDisplay(true, false, true);
                    }
                    else if (oldZoom > _currentMatrix.ScaleX)
                    {
                        UpdateZoomLevelDisplay(false, false, true);
                    }

                }
                else if (_isImagePanning && _activeHandle == LineHandle.None)
                {
                    // ----- Single-finger image panning -----
                    var currentPoint = e.Location;
                    var delta = new SKPoint(currentPoint.X - _panStartPoint.X,
                                            currentPoint.Y - _panStartPoint.Y);
                    // Pan deltas are in screen pixels; PostConcat keeps them from being multiplied
                    // by the zoom.
                    _currentMatrix = _currentMatrix.PostConcat(SKMatrix.CreateTranslation(delta.X, delta.Y));
                    _panStartPoint = currentPoint;
                    FabricStashScaleCanvasView.InvalidateSurface();
                }
                else if (!_isPinching && !_isImagePanning)
                {
                    var currentPointCanvasSpace = inverseMatrix.MapPoint(e.Location);
                    // ----- Handle Dragging for Scale Line (One-Handle Dragging) -----
                    if (_activeHandle == LineHandle.Center)
                    {
                        // Center handle is movable.
                        var delta = new SKPoint(
                                        currentPointCanvasSpace.X - _panStartPoint.X,
                                        currentPointCanvasSpace.Y - _panStartPoint.Y);
                        // The centre-drag delta is in image space, so moving the line follows the
                        // finger at any zoom.
                        _lineTransformationMatrix = _lineTransformationMatrix.PostConcat(SKMatrix.CreateTranslation(delta.X, delta.Y));
                        _panStartPoint = currentPointCanvasSpace;

                        StoreLineRelativePosition();
                        FabricStashScaleCanvasView.InvalidateSurface();
                    }
                    else if (_activeHandle == LineHandle.Left || _activeHandle == LineHandle.Right)
                    {
                        _draggedPoint = currentPointCanvasSpace;
                        float newLineLength = GetDistance(_fixedPivotPointCanvas, _draggedPoint);
                        // Keeps the line at least 10 image units long.
                        if (newLineLength < 10)
                        {
                            newLineLength = 10;
                        }
                        _scaleLineLength = newLineLength;
                        // Determine new endpoints:
                        // if left handle is active, its endpoint = _draggedPoint and right endpoint = _fixedPivotPointCanvas.
                        // if right handle moved, left endpoint = fixedPivotPointCanvas and right = draggedPoint.
                        SKPoint newLeftEdge, newRightEdge;
                        if (_activeHandle == LineHandle.Left)
                        {
                            newLeftEdge = _draggedPoint;
                            newRightEdge = _fixedPivotPointCanvas;
                        }
                        else // LineHandle.Right
                        {
                            newLeftEdge = _fixedPivotPointCanvas;
                            newRightEdge = _draggedPoint;
                        }
                        // Calculate new center and angle:
                        var newCenter = GetMidPoint(newLeftEdge, newRightEdge);
                        // Radians here, matching CreateRotation; the stored _lineAngle is in
                        // degrees and is rebuilt with CreateRotationDegrees.
                        float angle = (float)Math.Atan2(newRightEdge.Y - newLeftEdge.Y, newRightEdge.X - newLeftEdge.X);
                        // Update transformation so that the local line (centered at origin) maps to the dragged endpoints:
                        _lineTransformationMatrix = SKMatrix.CreateRotation(angle).PostConcat(SKMatrix.CreateTranslation(newCenter.X, newCenter.Y));

                        // Store the line relative to the image position and redraw
                        StoreLineRelativePosition();
                        FabricStashScaleCanvasView.InvalidateSurface();
                    }
                }
                break;
            case SKTouchAction.Cancelled:
            case SKTouchAction.Released:
                if (_activeHandle == LineHandle.Center)
                {
                    // A release counts as a tap on the centre handle when no move was recorded, or
                    // the finger moved under 5 px on each axis since its first move; a tap focuses
                    // the dimension entry.
                    if (_isScaleCanvasDragging)
                    {
                        var deltaSaccardScreenSpace = e.Location - _scalCanvasDragLocation;
                        var savedDragLocation = _scalCanvasDragLocation;
                        if (savedDragLocation == SKPoint.Empty || (Math.Abs(deltaSaccardScreenSpace.X) < 5F && Math.Abs(deltaSaccardScreenSpace.Y) < 5F))
                        {
                            ScaleDimensionEntry.FocusEntry();
                        }
                    }
                    else
                    {
                        ScaleDimensionEntry.FocusEntry();
                    }
                }
                // Remove this touch from our tracking, if present
                if (e.Id >= 0)
                {
                    _touchIds.Remove(e.Id);
                    _touchPoints.Remove(e.Id);
                }
                // Reset pinch flag if fewer than two fingers remain.
                if (_touchIds.Count < 2)
                {
                    _isPinching = false;
                }
                // Stop dragging
                _activeHandle = LineHandle.None;
                _isImagePanning = false;
                _isScaleCanvasDragging = false;
                _scalCanvasDragLocation = SKPoint.Empty;
                FabricStashScaleCanvasView.InvalidateSurface();
                break;
        }

        // Marking the event handled keeps SKCanvasView sending the later Moved and Released events
        // for this touch.
        e.Handled = true;
    }

    private void ScaleDimension_DimensionsChanged(object sender, DimensionChangedArgument e)
    {
        var dimensionEntry = sender as quasaBex.Quilting.Views.Controls.DimensionsCard;
        if (dimensionEntry != null)
        {
            if (dimensionEntry is not null)
            {
                SetScaleDimensionButtonState(dimensionEntry.Dimension);
                FabricStashScaleCanvasView.InvalidateSurface();
            }
        }
    }

    private void MeasurementUnit_Selected(object sender, object e)
    {
        // Upper limit is 4000 mm, or the same length in inches; the current value is then clamped
        // into the min–max range.
        ViewModel.ScaleMaxSize = ViewModel.SelectedMeasurementUnit.Id == "Millimeter" ? 4000d : FabricUnitHelper.MilliMetersToInches(4000d);
        if (ViewModel.ScaleDimension > ViewModel.ScaleMaxSize)
        {
            ViewModel.ScaleDimension = ViewModel.ScaleMaxSize;
        }
        else if (ViewModel.ScaleDimension < ViewModel.ScaleMinSize)
        {
            ViewModel.ScaleDimension = ViewModel.ScaleMinSize;
        }
        SetScaleDimensionButtonState(ViewModel.ScaleDimension);
        FabricStashScaleCanvasView.InvalidateSurface();
    }

    private void Scale_Restore_Clicked(object sender, EventArgs e)
    {
        // Reset the image zoom/pan matrix to identity.
        _currentMatrix = SKMatrix.CreateIdentity();

        // Reset the line
        _isLineInitialized = false;

        _lineLengthRelative = 0.5F;

        _touchIds.Clear();
        _touchPoints.Clear();
        _isPinching = false;
        _isImagePanning = false;
        _activeHandle = LineHandle.None;

        ViewModel.ScaleRestore();
        FabricStashScaleCanvasView.InvalidateSurface();
        UpdateZoomLevelDisplay(false, true, true);
        SetScaleDimensionButtonState(ViewModel.ScaleDimension);
    }

    /// <summary>
    /// Draws the movable dimension line and its end handles.
    /// The line’s center and the endpoints are draggable.
    /// </summary>
    void DrawScaleLineAndHandles(SKCanvas canvas)
    {
        // World hotspot = fixed screen size / current zoom
        var handleHalfSize = _handleHotspotSize / _currentMatrix.ScaleX;
        // local endpoints.
        SKPoint localLeftEdge = new SKPoint(-_scaleLineLength / 2f, 0);
        SKPoint localRightEdge = new SKPoint(+_scaleLineLength / 2f, 0);
        // Apply offset for handle arrow radius counted from both ends
        SKPoint draggingLeftEdge = new SKPoint(localLeftEdge.X + handleHalfSize / 2, localLeftEdge.Y);
        SKPoint draggingRightEdge = new SKPoint(localRightEdge.X - handleHalfSize / 2, localRightEdge.Y);
        // ---- Actual line tool ----
        using (var borderPaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.Black,
            StrokeWidth = (_strokeThickness + 2F * _strokeBorder) / _currentMatrix.ScaleX, // border thickness
            IsAntialias = true
        })
        {
            canvas.DrawLine(draggingLeftEdge, draggingRightEdge, borderPaint);
        }

        using (var linePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.White,
            StrokeWidth = _strokeThickness / _currentMatrix.ScaleX, // Stroke width: visually scale‑compensated
            IsAntialias = true
        })
        {
            canvas.DrawLine(draggingLeftEdge, draggingRightEdge, linePaint);
        }
        // Draw the handles and their arrow heads
        DrawScaleToolHandles(canvas, localLeftEdge, localRightEdge, handleHalfSize);
        DrawScaleToolDimension(canvas, handleHalfSize);
    }

    void DrawScaleToolHandles(SKCanvas canvas, SKPoint startPoint, SKPoint endPoint, float toolHeadHandleSize)
    {
        // Parsed from this string on every paint; the graphic is 44 units square.
        var svgContent = "<svg width=\"44\" height=\"44\" viewBox=\"0 0 44 44\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\">\n<path d=\"M32.23 32H24.37C21.37 32 18.43 31.17 15.86 29.59L3.5 22L15.86 14.41C18.43 12.83 21.37 12 24.37 12H32.23C37.63 12 42 16.48 42 22C42 27.52 37.63 32 32.23 32Z\" fill=\"#C4C4C4\"/>\n<path d=\"M32.23 12C37.63 12 42 16.48 42 22C42 27.52 37.63 32 32.23 32H24.37C21.37 32 18.43 31.17 15.86 29.59L3.5 22L15.86 14.41C18.43 12.83 21.37 12 24.37 12H32.23ZM32.23 10.5H24.37C21.1 10.5 17.88 11.41 15.07 13.13L2.71 20.72C2.27 20.99 1 21.48 1 22C1 22.52 2.27 23.01 2.71 23.28L15.07 30.87C17.88 32.59 21.09 33.5 24.37 33.5H32.23C38.45 33.5 43.5 28.34 43.5 22C43.5 15.66 38.44 10.5 32.23 10.5Z\" fill=\"white\"/>\n<path d=\"M32 11C38.07 11 43 15.93 43 22C43 28.07 38.07 33 32 33H24.64C21.46 33 18.33 32.13 15.6 30.5L1.44001 22L15.6 13.5C18.33 11.86 21.45 11 24.64 11H32ZM32 10H24.64C21.28 10 17.97 10.91 15.09 12.65L0.260006 21.54C0.0896046 21.6452 -0.000401234 21.8233 1.34459e-06 22C0.000402025 22.1758 0.0904078 22.3502 0.260006 22.45L15.09 31.35C17.98 33.08 21.28 34 24.64 34H32C38.63 34 44 28.63 44 22C44 15.37 38.63 10 32 10Z\" fill=\"black\"/>\n<path d=\"M32 31H24.78C22.08 31 19.43 30.25 17.12 28.83L6 22L17.12 15.17C19.43 13.75 22.08 13 24.78 13H32C36.86 13 41 17.03 41 22C41 26.97 36.86 31 32 31Z\" fill=\"white\"/>\n<path d=\"M24 19C24 18.4477 23.5523 18 23 18C22.4477 18 22 18.4477 22 19V25C22 25.5523 22.4477 26 23 26C23.5523 26 24 25.5523 24 25V19Z\" fill=\"#C4C4C4\"/>\n<path d=\"M29 19C29 18.4477 28.5523 18 28 18C27.4477 18 27 18.4477 27 19V25C27 25.5523 27.4477 26 28 26C28.5523 26 29 25.5523 29 25V19Z\" fill=\"#C4C4C4\"/>\n<path d=\"M34 19C34 18.4477 33.5523 18 33 18C32.4477 18 32 18.4477 32 19V25C32 25.5523 32.4477 26 33 26C33.5523 26 34 25.5523 34 25V19Z\" fill=\"#C4C4C4\"/>\n</svg>";

        // Read SVG and convert to picture
        using (var ms = new MemoryStream())
        {
            using (var writer = new StreamWriter(ms))
            {
                writer.Write(svgContent);
                writer.Flush();
                ms.Seek(0, SeekOrigin.Begin);

                var svg = new SKSvg();
                svg.Load(ms);
                var cullRect = svg.Picture.CullRect;
                // Fits the picture into the requested size. Example: a 44-unit picture with size
                // 66 is scaled by 1.5.
                var w_scale = toolHeadHandleSize / cullRect.Width;
                var h_scale = toolHeadHandleSize / cullRect.Height;
                var scale = Math.Min(w_scale, h_scale);
                SKMatrix matrix = SKMatrix.CreateScale(scale, scale);
                // Scale first, then place the picture's top-left at the left endpoint, lifted by
                // half its size so it sits centred on the line.
                SKMatrix leftEndPosition = matrix.PostConcat(SKMatrix.CreateTranslation(startPoint.X, startPoint.Y - toolHeadHandleSize / 2));
                // Rotating 180° about the line's local origin maps (x, y) to (-x, -y), so the left
                // handle's picture, spanning -L/2 to -L/2 + size, becomes a mirrored copy ending
                // at +L/2. This only works because the line is centred on the local origin.
                SKMatrix rightEndPosition = leftEndPosition.PostConcat(SKMatrix.CreateRotationDegrees(180F));

                canvas.DrawPicture(svg.Picture, ref leftEndPosition);
                canvas.DrawPicture(svg.Picture, ref rightEndPosition);
            }
        }
    }


    void DrawScaleToolDimension(SKCanvas canvas, float toolHeadHandleSize)
    {
        // Loaded once from the embedded font and kept for the page's lifetime.
        if (_typeFace is null)
        {
            using Stream fontStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Cyvarix.FabricStash.Resources.Fonts.PoppinsLatinSemibold.ttf");
            // The font file is not among the sources; without it the default typeface is used.
            _typeFace = fontStream is null ? SKTypeface.Default : SKTypeface.FromStream(fontStream, 0);
        }

        SKPaint _textPaint = new SKPaint
        {
            Color = SKColors.Black,
            TextAlign = SKTextAlign.Center,
            Typeface = _typeFace,
            TextSize = 14f * _density / _currentMatrix.ScaleX, // Original density
            IsAntialias = true
        };
        using (var paint = _textPaint)
        {
            // Generate the dimension text.
            var dimensionUnit = ViewModel.SelectedMeasurementUnit;
            // Millimetres are rounded up to a whole number, e.g. 152.3 shows as 153; inches show
            // two decimals with an inch mark, e.g. 6.00".
            var dimensionText = dimensionUnit.Id == "Millimeter"
               ? $"{(int)Math.Ceiling(ViewModel.ScaleDimension)} {dimensionUnit.Title}"
               : $"{ViewModel.ScaleDimension:F2}\"";

            // Measure the text size.
            SKRect textBounds;
            textBounds = default;
            paint.MeasureText(dimensionText, ref textBounds);
            // The label is drawn only when the text fits between the two handles; the bubble
            // itself has a fixed size, twice the handle size wide and half of it tall.
            if (textBounds.Width < (_scaleLineLength - (toolHeadHandleSize * 2)))
            {
                SKPoint origin = new SKPoint(0, 0);
                // Centred on the line's local origin, which is the line's midpoint.
                var rrect = new SKRoundRect(
                    new SKRect(origin.X - toolHeadHandleSize, origin.Y - toolHeadHandleSize / 4, origin.X + toolHeadHandleSize, origin.Y + toolHeadHandleSize / 4),
                    toolHeadHandleSize / 4
                );

                // Create your bubble paint once...
                var bubblePaint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = SKColors.Black,
                    StrokeWidth = 2f * _density / _currentMatrix.ScaleX,   // Your chosen border thickness
                    IsAntialias = true
                };

                // Draw border
                using (var paintToBeRendered = bubblePaint)
                {
                    canvas.DrawRoundRect(rrect, paintToBeRendered);
                }

                // The fill is drawn over the border, hiding the inner half of the stroke.
                var bubbleFillPaint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = SKColors.White,
                    IsAntialias = true
                };

                // Draw fill on top
                using (var paintToBeRendered = bubbleFillPaint)
                {
                    canvas.DrawRoundRect(rrect, paintToBeRendered);
                }


                // Adjust for proper vertical alignment:
                // --- 3. Measure text bounds & center inside bubble ---
                // Moves the baseline so the text's visual centre sits on y = 0. Example: top -10,
                // bottom 2, height 12 gives offset 4, so the text spans -6 to 6.
                var yOffset = textBounds.Height / 2f - textBounds.Bottom;

                // Draw the text on the canvas at the computed origin.
                canvas.DrawText(dimensionText, origin.X, origin.Y + yOffset, paint);
            }
        }
    }

    bool IsPointNearHandle(SKPoint touchPoint, SKPoint handlePoint, float tolerance)
    {
        // A square, not a circle: tolerance is half its side.
        var hitRect = new SKRect(handlePoint.X - tolerance, handlePoint.Y - tolerance, handlePoint.X + tolerance, handlePoint.Y + tolerance);
        return hitRect.Contains(touchPoint.X, touchPoint.Y);
    }

    SKPoint GetMidPoint(SKPoint p1, SKPoint p2)
    {
        return new SKPoint((p1.X + p2.X) / 2f, (p1.Y + p2.Y) / 2f);
    }

    float GetDistance(SKPoint p1, SKPoint p2)
    {
        float dx = p2.X - p1.X;
        float dy = p2.Y - p1.Y;
        return (float)Math.Sqrt(dx * dx + dy * dy);
    }

    void SetScaleDimensionButtonState(double dimension)
    {
        // Exact comparisons work because clamping assigns the limit values themselves.
        ViewModel.IsScaleDimensionPlusIconEnabled = dimension != ViewModel.ScaleMaxSize;
        ViewModel.IsScaleDimensionMinusIconEnabled = dimension != ViewModel.ScaleMinSize;
    }

    // Stores the line position, angle and length relative to the image rectangle.
    void StoreLineRelativePosition()
    {
        // Before the first paint the image rectangle is empty; storing then would divide by zero.
        if (_imageDestRect.Width <= 0 || _imageDestRect.Height <= 0)
        {
            return;
        }

        var lineCenter = _lineTransformationMatrix.MapPoint(new SKPoint(0, 0));
        // Fractions of the image rectangle. Example: centre (540,960) in rectangle
        // (0,555)-(1080,1365) stores (0.5,0.5).
        _lineCenterRelative = new SKPoint(
            (lineCenter.X - _imageDestRect.Left) / _imageDestRect.Width,
            (lineCenter.Y - _imageDestRect.Top) / _imageDestRect.Height);

        var leftEdge = _lineTransformationMatrix.MapPoint(new SKPoint(-_scaleLineLength / 2f, 0));
        var rightEdge = _lineTransformationMatrix.MapPoint(new SKPoint(_scaleLineLength / 2f, 0));
        _lineAngle = (float)(Math.Atan2(rightEdge.Y - leftEdge.Y, rightEdge.X - leftEdge.X) * 180d / Math.PI);
        // Length as a fraction of image width, so it scales with the fitted image.
        _lineLengthRelative = _scaleLineLength / _imageDestRect.Width;
    }

    // Rebuilds the line transformation from its stored relative position.
    void RestoreLineFromRelativePosition()
    {
        if (_imageDestRect.Width <= 0 || _imageDestRect.Height <= 0)
        {
            return;
        }

        // The inverse of StoreLineRelativePosition, using the current image rectangle, so the line
        // keeps its place when the canvas size changes.
        _scaleLineLength = _lineLengthRelative * _imageDestRect.Width;
        var lineCenter = new SKPoint(
            _imageDestRect.Left + _lineCenterRelative.X * _imageDestRect.Width,
            _imageDestRect.Top + _lineCenterRelative.Y * _imageDestRect.Height);
        _lineTransformationMatrix = SKMatrix.CreateRotationDegrees(_lineAngle).PostConcat(SKMatrix.CreateTranslation(lineCenter.X, lineCenter.Y));
    }
    #endregion
}
