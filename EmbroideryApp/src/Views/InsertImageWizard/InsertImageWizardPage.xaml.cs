/*
 * Shows an inserted image on a SkiaSharp canvas, lets the user zoom, pan and sample pixel colors,
 * and in the print-and-cut step draws a white border traced around the image. The input is an SVG
 * file, a PNG/JPG file, a ready raster image element or an embedded SVG element. View model
 * property changes drive the page: file properties trigger a single InitializeImage load, zoom and
 * reset counters call the zoom handlers, and border settings restart a 500 ms debounce timer that
 * flags the border for recomputation. Gestures, the Windows mouse wheel and touches update the
 * shared offset _x/_y and _currentScaleLevel and invalidate the canvas. Each paint fits and
 * centers the image, records _canvasTranslateMatrix for hit testing, rebuilds or reuses the cached
 * border, then draws the image and the scroll bars.
 */
using Windows.System;
using EmbroideryApp.ViewModels;
using SkiaSharp;
using SkiaSharp.Extended;
using Svg.Skia;
using CraftingDocumentNS;
using CraftingDocumentNS.ImageAlgorithms;
using Microsoft.Maui.Controls.PlatformConfiguration;
using System.Timers;
using SkiaSharp.Views.Maui;
using System;

namespace EmbroideryApp.Views.InsertImageWizard;
public partial class InsertImageWizardPage : Microsoft.Maui.Controls.ContentPage
{
    /// <summary>
    /// Canvas location of the touch that starts a pan, recorded by canvasViewImage_Touch while
    /// _isPanStart is true; OnPanUpdated tests it against the scroll bar rectangles to decide
    /// whether the drag moves a scroll bar or the image.
    /// </summary>
    private float panStartX;
    private float panStartY;
    /// <summary>
    /// Set only after InitializeImage finishes without throwing. Painting, zooming, reset and
    /// border updates all return early until then, and nothing in this page sets it back to false,
    /// so later file property changes do not reload the image.
    /// </summary>
    private bool _hasInitializedImage = false;

    /// <summary>
    /// Total canvas matrix after centering, fit scaling and the back-translation, but before the
    /// zoom scale. ZoomPicture subtracts its translation from the pinch origin, and the touch
    /// handler inverts it to map a touch to an image pixel.
    /// </summary>
    private SKMatrix _canvasTranslateMatrix;

    /// <summary>
    /// Checker square edge in device-independent units; the paint handler multiplies it by display
    /// density, e.g. 10 at density 2.5 gives 25-pixel squares.
    /// </summary>
    private int SquareSizeInDips => 10;

    /// <summary>
    /// Yields null while no binding context is set, which the null checks in the lifecycle and
    /// paint methods rely on.
    /// </summary>
    private InsertImagePageViewModel _insertImagePageViewModel => (InsertImagePageViewModel)BindingContext;

    /// <summary>
    /// Zoom buttons, the wheel and pinch steps add or subtract 0.1 per call, and the result is
    /// clamped to the 0.1 to 3.0 range.
    /// </summary>
    private readonly float _zoomStepLevel = 0.1f;
    private readonly float _maxZoomLevel = 3.0f;
    private readonly float _minZoomLevel = 0.1f;
    /// <summary>
    /// Subtracted from each side before fitting, so the image is fitted into the canvas width and
    /// height minus 10.
    /// </summary>
    private readonly int _sidePadding = 5;

    /// <summary>
    /// Zoom applied after the fit scale; 1.0 shows the whole image fitted inside the padded canvas.
    /// </summary>
    private float _currentScaleLevel = 1.0f;
    /// <summary>
    /// Pan offset in canvas pixels. The draw methods divide it by the current total scale, so the
    /// image moves by this many pixels at any zoom.
    /// </summary>
    private float _x;
    private float _y;
    /// <summary>
    /// Offset captured when a gesture starts; running updates set the offset to this value plus the
    /// gesture's total displacement, so deltas are not accumulated.
    /// </summary>
    private float _xGestureStart;
    private float _yGestureStart;
    /// <summary>
    /// Color sampled by the most recent touch in picker mode. Outside Android a tap copies it into
    /// PickedColor, so the committed color is the one sampled by the preceding touch.
    /// </summary>
    private Color _lastSelectedXamarinColor = Colors.White;

    /// <summary>
    /// Picture source for the SVG and embedded-SVG paths, set by LoadSvg or LoadSvgImage.
    /// </summary>
    private EmbeddedSvgElement _embeddedSvgElement;

    /// <summary>
    /// Raster image drawn for PNG, JPG and raster-image inputs. The view model's RedrawImage
    /// callback also replaces it, and the color picker and raster border creation read it.
    /// </summary>
    public SKImage _skImage;
    /// <summary>
    /// Surface info of the latest paint, rewritten on every paint.
    /// </summary>
    private SKImageInfo _currentImageInfo;
    /// <summary>
    /// Drawing area inside the padding, recomputed on every paint and passed to the fit
    /// calculations.
    /// </summary>
    private float _sidesWidth;
    private float _sidesHeight;

    /// <summary>
    /// Created once. AddGestures attaches them to a view, while the pan and pinch handlers are
    /// attached and detached separately as ZoomAndPanEnabled changes.
    /// </summary>
    PanGestureRecognizer _panGestureRecognizer = new PanGestureRecognizer();
    PinchGestureRecognizer _pinchGestureRecognizer = new PinchGestureRecognizer();
    TapGestureRecognizer _tapGestureRecognizer = new TapGestureRecognizer();

    /// <summary>
    /// Attaches the three recognizers to the help grid on Android and to the canvas on other
    /// platforms. The pinch and pan handlers are subscribed first, even when the target view is
    /// null. The constructor calls this after InitializeComponent because the named views exist
    /// only from then on.
    /// </summary>
    private void AddGestures()
    {
        SetGestureUpdate();

        View CanvasOrGrid = DeviceInfo.Platform.Equals(DevicePlatform.Android) ? this.gridForCanvasHelp : canvasViewImage;

        if (CanvasOrGrid != null)
           {
                CanvasOrGrid.GestureRecognizers.Add(_panGestureRecognizer);
                CanvasOrGrid.GestureRecognizers.Add(_pinchGestureRecognizer);
                CanvasOrGrid.GestureRecognizers.Add(_tapGestureRecognizer);
                // The tap subscription is made only here, so unlike pan and pinch it remains
                // active while ZoomAndPanEnabled is false.
                _tapGestureRecognizer.Tapped += SelectColorOnTap;
            }
    }

    /// <summary>
    /// Commits the last sampled color only in picker mode. Other taps are ignored.
    /// </summary>
    private void SelectColorOnTap(object? sender, EventArgs e)
    {
        if (!_insertImagePageViewModel.ColorPickerSelected)
        {
            return;
        }

        _insertImagePageViewModel.PickedColor = _lastSelectedXamarinColor;
    }

    /// <summary>
    /// Subscribes the pinch and pan handlers. RemoveGestureUpdate is its counterpart, and the view
    /// model's ZoomAndPanEnabled switches between the two.
    /// </summary>
    private void SetGestureUpdate()
    {
        _pinchGestureRecognizer.PinchUpdated += OnPinchUpdated;
        _panGestureRecognizer.PanUpdated += OnPanUpdated;
    }

    private void RemoveGestureUpdate()
    {
        // On Mac Catalyst the handlers stay subscribed, so turning zoom and pan off there does not
        // detach them.
        if (!DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
        {
            _pinchGestureRecognizer.PinchUpdated -= OnPinchUpdated;
            _panGestureRecognizer.PanUpdated -= OnPanUpdated;
        }
    }

    /// <summary>
    /// When the pan starts, the current offset is recorded. While it runs, the offset becomes start
    /// plus total displacement, e.g. start (40, 10) and total (15, -5) give (55, 5). Other statuses
    /// change nothing.
    /// </summary>
    private void MovePicture(object? sender, PanUpdatedEventArgs e)
    {
        switch (e.StatusType)
        {
            // Save the original image position
            case Microsoft.Maui.GestureStatus.Started:
                this._xGestureStart = this._x;
                this._yGestureStart = this._y;
                break;
            case Microsoft.Maui.GestureStatus.Running:
                // Calculate the XY coordinates of the picture's top left corner.
                this.UpdateImageProperties((float)e.TotalX + this._xGestureStart, (float)e.TotalY + this._yGestureStart);
                break;
        }
    }

    /// <summary>
    /// Single setter for the pan offset and, optionally, the zoom, followed by a redraw request. A
    /// null newScale keeps the current zoom, and the scale passed in is not clamped to the zoom
    /// limits.
    /// </summary>
    private void UpdateImageProperties(float x, float y, float? newScale = null)
    {
        _x = x;
        _y = y;
        _currentScaleLevel = newScale != null ? (float)newScale : _currentScaleLevel;
        canvasViewImage.InvalidateSurface();
    }

    /// <summary>
    /// Zooms about the pinch point. The normalized ScaleOrigin becomes page coordinates, the fit
    /// translation is removed, and the offset is moved so the point under the fingers stays in
    /// place. Example: adjusted origin 200, _x 50, scale 1.2 gives newX = 200 - 1.2 * 150 = 20. The
    /// new scale is not clamped.
    /// </summary>
    private void ZoomPicture(object? sender, PinchGestureUpdatedEventArgs e)
    {

        if (e.Status != Microsoft.Maui.GestureStatus.Running)
        {
            return;
        }

        float originX = (float)(e.ScaleOrigin.X * this.Width);
        float originY = (float)(e.ScaleOrigin.Y * this.Height);
        float newScale = this._currentScaleLevel * (float)e.Scale;

        // Equal to e.Scale apart from float rounding, because newScale was formed by multiplying
        // the current scale by it.
        float scaleRatio = newScale / this._currentScaleLevel;

        float adjustedOriginX = originX - _canvasTranslateMatrix.TransX;
        float adjustedOriginY = originY - _canvasTranslateMatrix.TransY;

        float newX = adjustedOriginX - scaleRatio * (adjustedOriginX - _x);
        float newY = adjustedOriginY - scaleRatio * (adjustedOriginY - _y);

        UpdateImageProperties(newX, newY, newScale);

    }

    /// <summary>
    /// Each running pinch update counts as one fixed step. A scale above 1 zooms in and anything
    /// else, including exactly 1, zooms out. Zoom speed therefore depends on how many updates
    /// arrive, not on how far the fingers move.
    /// </summary>
    public void OnPinchUpdated(object? sender, PinchGestureUpdatedEventArgs e)
    {
        if (e.Status != Microsoft.Maui.GestureStatus.Running)
        {
            return;
        }

        if (e.Scale > 1)
        {
            OnZoomIn();
        }
        else
        {
            OnZoomOut();
        }
    }
    /// <summary>
    /// Adds mouse-wheel zoom when the canvas handler is the Windows SkiaSharp canvas. Each wheel
    /// event zooms one step in or out whatever the size of the delta, around the same center as the
    /// zoom buttons.
    /// </summary>
    protected override void OnHandlerChanged()
    {

        base.OnHandlerChanged();

        // This cast targets the Windows SkiaSharp canvas. On any other platform the result is
        // null, and no wheel handler is attached.
        var skXamlCanvas = canvasViewImage.Handler?.PlatformView as SkiaSharp.Views.Windows.SKXamlCanvas;
        if (skXamlCanvas == null)
        {
            return;
        }
        skXamlCanvas.PointerWheelChanged += (s, e) =>
        {

            var mouseWheelDelta = e.GetCurrentPoint(skXamlCanvas).Properties.MouseWheelDelta;
            var mousePosition = e.GetCurrentPoint(skXamlCanvas).Position;

            if (mouseWheelDelta != 0)
            {
                // Marking the event handled keeps the platform from also processing this wheel
                // input.
                e.Handled = true;
                if (mouseWheelDelta > 0)
                {
                    OnZoomIn();
                }
                else
                {
                    OnZoomOut();
                }
            }
        };
    }

    /// <summary>
    /// True between pans, so each touch can overwrite the pan anchor. A scroll bar drag clears it
    /// once one update moves more than 1.5 units, which freezes the anchor for the rest of that
    /// drag.
    /// </summary>
    bool _isPanStart = true;
    /// <summary>
    /// Ignored in picker mode, so touches sample colors instead of moving the image. During a
    /// running pan, the anchor recorded by the touch handler selects one of three branches:
    /// vertical bar, horizontal bar or image body. Dragging a bar moves the image against the
    /// finger, like scrolling, while dragging the body moves it with the finger. Completed and
    /// Canceled end the pan.
    /// </summary>
    public void OnPanUpdated(object? sender, PanUpdatedEventArgs e)
    {
        if (this._insertImagePageViewModel.ColorPickerSelected)
            {
                return;
            }

        switch (e.StatusType)
        {
            case Microsoft.Maui.GestureStatus.Started:
                _isPanStart = true;
                isPanning = true;
                _panStart = new SKPoint((float)e.TotalX, (float)e.TotalY);
                _xGestureStart = this._x;
                _yGestureStart = this._y;
                break;
            case Microsoft.Maui.GestureStatus.Running:

                if (isPanning)
                {

                    // Displacement since the previous update, because _panStart advances to the
                    // current total at the end of each update; totals of 10 and then 25 give 15.
                    float newX = (float)e.TotalX - _panStart.X;
                    float newY = (float)e.TotalY - _panStart.Y;

                    // The 10-unit tolerance widens only each bar's thin side; along its length the
                    // touch must fall within the thumb itself.
                    bool inVertical = _verticalScrollBarRect.Left - scrollBarBufferRange <= panStartX && panStartX <= _verticalScrollBarRect.Right + scrollBarBufferRange
                        && (_verticalScrollBarRect.Top <= panStartY && panStartY <= _verticalScrollBarRect.Bottom);

                    bool inHorizontal = (_horizontalScrollBarRect.Left <= panStartX && panStartX <= _horizontalScrollBarRect.Right)
                       && (_horizontalScrollBarRect.Top - scrollBarBufferRange <= panStartY && panStartY <= _horizontalScrollBarRect.Bottom + scrollBarBufferRange);

                    if (inVertical)
                    {
                        // Movements of 1.5 units or less keep _isPanStart true, so small jitter
                        // does not yet lock the anchor.
                        if (newY > 1.5 || newY < -1.5)
                        {
                            _isPanStart = false;
                        }
                        // Subtracting here moves the thumb with the finger, because DrawScrollBars
                        // places it at -_translation / scale; the image offset moves the opposite
                        // way.
                        _translation.Y -= (float)newY;
                        this.UpdateImageProperties(this._xGestureStart, this._yGestureStart - (float)e.TotalY);

                    } else if (inHorizontal)
                    {
                        if (newX > 1.5 || newX < -1.5)
                        {
                            _isPanStart = false;
                        }
                        _translation.X -= (float)newX;
                        this.UpdateImageProperties(this._xGestureStart - (float)e.TotalX, this._yGestureStart);

                    }
                    else 
                    {
                        // For a body drag, _translation grows with the finger, so the thumbs move
                        // against the drag while the image follows it.
                        _translation.X += (float)newX;
                        _translation.Y += (float)newY;


                        this.UpdateImageProperties((float)e.TotalX + this._xGestureStart, (float)e.TotalY + this._yGestureStart);

                    }

                    _panStart = new SKPoint((float)e.TotalX, (float)e.TotalY);

                    canvasViewImage.InvalidateSurface();
                }
                break;
            case Microsoft.Maui.GestureStatus.Completed:
            case Microsoft.Maui.GestureStatus.Canceled:

                // Resetting both flags lets the next touch record a fresh anchor.
                isPanning = false;
                _isPanStart = true;
                break;

        }
    }

    /// <summary>
    /// Accumulated drag distance that only positions the scroll bar thumbs. It is kept apart from
    /// _x/_y, and OnResetPanAndZoom does not reset it.
    /// </summary>
    private SKPoint _translation;
    private bool isPanning;
    private SKPoint _panStart;

    /// <summary>
    /// Thumb rectangles from the latest paint that drew scroll bars, in untransformed canvas
    /// coordinates, for the pan hit test.
    /// </summary>
    private SKRect _verticalScrollBarRect;
    private SKRect _horizontalScrollBarRect ;
    /// <summary>
    /// Extra distance across a bar's thin side that still counts as touching it.
    /// </summary>
    private const float scrollBarBufferRange = 10;
    private const int BorderChangedDelayInMilliseconds = 500;
    private System.Timers.Timer _delayBorderChangedTimer;
    /// <summary>
    /// Starts true so the first paint in the print-and-cut step builds the border. Only the timer
    /// sets it again, and the paint handler clears it after rebuilding.
    /// </summary>
    private bool _redrawBorder = true;
    /// <summary>
    /// Matrix from the traced border bitmap's coordinates to image coordinates, stored together
    /// with lastBorderResults.
    /// </summary>
    private CraftingMatrix lastMatrix;
    /// <summary>
    /// Cached trace output: Item1 is SVG path data and Item3 the fill rule, one entry per outline.
    /// Item2 is not read here. Null means no border is drawn.
    /// </summary>
    private (string, (int, int, int)[][], BorderTracerFillRule)[] lastBorderResults;
    /// <summary>
    /// InitializeComponent must run before AddGestures, which uses the named views. Assigning
    /// BindingContext then runs OnBindingContextChanged, which subscribes to the view model.
    /// </summary>
    public InsertImageWizardPage(InsertImagePageViewModel insertImagePageViewModel)
    {
        InitializeComponent();
        AddGestures();
        BindingContext = insertImagePageViewModel;
        SizeChanged += OnInsertImagePageSizeChanged;
        ClearNavigationStack("appearing");

    }

    /// <summary>
    /// Cancels a pop whose target route ends with craftingmachinecanvaspage, compared in lowercase.
    /// Any non-pop navigation unsubscribes this handler. Exceptions are written to the console and
    /// not rethrown.
    /// </summary>
    private void Current_Navigating(object? sender, ShellNavigatingEventArgs e)
    {
        try
        {
            var location = e.Target?.Location?.ToString();

            if (e.Source == ShellNavigationSource.Pop)
            {
                if (!string.IsNullOrEmpty(location) && location.ToLower().EndsWith("craftingmachinecanvaspage"))
                {
                    // Suppress the navigation
                    e.Cancel();
                }
            }
            else
            {
                Shell.Current.Navigating -= Current_Navigating;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception in Current_Navigating Method " + ex.Message);
        }
    }

    /// <summary>
    /// Subscribes to the view model's property changes and installs two redraw callbacks. The
    /// callbacks capture the page through a weak reference, so the view model holding them does not
    /// keep the page alive.
    /// </summary>
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        if (_insertImagePageViewModel == null)
        {
            return;

        }

        _insertImagePageViewModel.PropertyChanged += OnViewModelPropertyChanged;

        var weakRef = new WeakReference<InsertImageWizardPage>(this);
        // Replaces the drawn raster image without changing the view model's Image or
        // TransformedImage.
        _insertImagePageViewModel.RedrawImage = (skImage) =>
        {
            if (weakRef.TryGetTarget(out var target))
                {
                    target._skImage = skImage;
                    target.canvasViewImage.InvalidateSurface();
                }
            
        };

        _insertImagePageViewModel.PreviewImageRedraw = () =>
        {
            
            if (weakRef.TryGetTarget(out var target))
                {
                    target.canvasViewImage.InvalidateSurface();
                }
            
        };
    }
    /// <summary>
    /// Asks the view model to initialize its properties every time the page appears, not only the
    /// first time.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        if (_insertImagePageViewModel == null)
        {
            return;
        }

        _insertImagePageViewModel.InitializeProperties();
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // On platforms other than Windows and Android, the help overlay is sized to the main
        // frame's current size.
        if (DeviceInfo.Platform != DevicePlatform.WinUI && DeviceInfo.Platform != DevicePlatform.Android)
        {
            helpView.HeightRequest = mainFrame.Height;
            helpView.WidthRequest = mainFrame.Width;
        }
    }

    /// <summary>
    /// Debounces border recomputation: stopping and then starting the timer restarts the 500 ms
    /// window, so a burst of changes leads to one rebuild 500 ms after the last one. Nothing is
    /// scheduled before the image has loaded.
    /// </summary>
    private void OnUpdateBorder()
    {
        if (canvasViewImage == null || !_hasInitializedImage)
        {
            return;
        }

        StopBorderChangedTimer();
        StartBorderChangedTimer();
    }

    /// <summary>
    /// Handles ZoomAndPanEnabled on its own, then dispatches the rest through one else-if chain.
    /// The counter properties act as commands: only the change notification matters, not the value.
    /// </summary>
    private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {

        if (e.PropertyName == "ZoomAndPanEnabled")
        {
            if (_insertImagePageViewModel?.ZoomAndPanEnabled == true)
            {
                SetGestureUpdate();
            }
            else if (_insertImagePageViewModel?.ZoomAndPanEnabled == false)
            {
                RemoveGestureUpdate();
            }
        }

        if (e.PropertyName == "ZoomOutCounter")
        {
            this.OnZoomOut();
        }
        else if (e.PropertyName == "ZoomInCounter")
        {
            this.OnZoomIn();
        }
        else if (e.PropertyName == "ResetPanAndZoomCounter")
        {
            this.OnResetPanAndZoom();
        }
        else if(e.PropertyName == "FileName"
                    || e.PropertyName == "Type"
                    || e.PropertyName == "FileBytes"
                    || e.PropertyName == "ImageResult"
                    || e.PropertyName == "SvgResult"){

            // Each input type loads once the data it needs is present; _hasInitializedImage
            // ensures only the first complete set is loaded.
            switch (_insertImagePageViewModel.Type)
            {
                case InsertImageFileType.RASTERIMAGE:
                    if(_insertImagePageViewModel.ImageResult != null && !_hasInitializedImage)
                    {
                        this.InitializeImage();
                    }
                    break;
                case InsertImageFileType.EMBEDDEDSVG:
                    if (_insertImagePageViewModel.SvgResult != null && !_hasInitializedImage)
                    {
                        this.InitializeImage();
                    }
                    break;
                case InsertImageFileType.SVG:
                case InsertImageFileType.PNG:
                case InsertImageFileType.JPG:
                    if(!string.IsNullOrEmpty(_insertImagePageViewModel.FileName) && _insertImagePageViewModel.FileBytes != null && !_hasInitializedImage)
                    {
                        this.InitializeImage();
                    }
                    break;
            
            }

            
        }
        else if (e.PropertyName == "MarginInMm")
        {
            OnUpdateBorder();
        }
        else if (e.PropertyName == "ExcludeHolesSwitch")
        {
            OnUpdateBorder();
        }
        else if (e.PropertyName == "IsRoundCornerSelected")
        {
            OnUpdateBorder();

        }
        else if (e.PropertyName == "InsertImageWizardPageStep")
        {
            OnUpdateBorder();
        }
    }

    /// <summary>
    /// Drawn after canvas.Restore, in untransformed coordinates, and hidden at zoom 1.15 or less.
    /// The thumb length is the viewport divided by the zoom, e.g. height 800 at zoom 2 gives 400.
    /// Its position is -_translation / zoom clamped to [0, height - length], so _translation.Y of
    /// -300 places it at 150.
    /// </summary>
    private void DrawScrollBars(SKCanvas canvas, int width, int height)
    {
        if(_currentScaleLevel <= 1.15)
        {
            return;
        }
        // Mac Catalyst gets a thicker, further-inset bar: the rectangle spans width-20 to width-10
        // instead of width-10 to width-5. The stroke width equals bufferWidth, so the drawn bar is
        // wider than its rectangle.
        int bufferWidth = DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) ? 20 : 10;
        int bufferHeight = DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) ? 10 : 5;

        SKPaint _scrollBarPaint = new()
        {
            Color = SKColors.LightGray,
            Style = SKPaintStyle.Fill

        };

        SKPaint _scrollBarBorderPaint = new()
        {
            Color = SKColors.LightGray,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = bufferWidth

        }; 

        float effectiveHeight = height / _currentScaleLevel;
        float translatedY = -_translation.Y / _currentScaleLevel;

        float effectiveWidth = width / _currentScaleLevel;
        float translatedX = -_translation.X / _currentScaleLevel;

        // Clamping keeps each thumb inside the canvas even when the accumulated translation runs
        // past either end.
        translatedY = Math.Max(0, Math.Min(height - effectiveHeight, translatedY));
        translatedX = Math.Max(0, Math.Min(width - effectiveWidth, translatedX));

        //Right vertical scroll bar
        _verticalScrollBarRect = new SKRect(width - bufferWidth, translatedY, width - bufferHeight, translatedY + effectiveHeight);
        canvas.DrawRoundRect(_verticalScrollBarRect, 5, 5, _scrollBarPaint);
        canvas.DrawRoundRect(_verticalScrollBarRect, 5, 5, _scrollBarBorderPaint);
       

        //bottom horizontal scroll bar
        _horizontalScrollBarRect = new SKRect(translatedX, height - bufferWidth, translatedX + effectiveWidth, height - bufferHeight);
        canvas.DrawRoundRect(_horizontalScrollBarRect, 5, 5, _scrollBarPaint);
        canvas.DrawRoundRect(_horizontalScrollBarRect, 5, 5, _scrollBarBorderPaint);
 

    }

    /// <summary>
    /// One step in, clamped to 3.0. The offset is unchanged, and the fit setup back-translates by
    /// half the zoomed size, so the image grows about its center.
    /// </summary>
    private void OnZoomIn()
    {
        if (canvasViewImage == null || !_hasInitializedImage)
        {
            return;
        }

        if (_currentScaleLevel >= _maxZoomLevel)
        {
            return;
        }

        _currentScaleLevel += _zoomStepLevel;
        // clamp the scale factor
        _currentScaleLevel = Math.Min(_currentScaleLevel, _maxZoomLevel);
        canvasViewImage.InvalidateSurface();
    }

    /// <summary>
    /// One step out, clamped to 0.1, e.g. 0.15 becomes 0.05 and is clamped to 0.1.
    /// </summary>
    private void OnZoomOut()
    {
        if (canvasViewImage == null || !_hasInitializedImage)
        {
            return;
        }

        if (_currentScaleLevel <= _minZoomLevel)
        {
            return;
        }

        _currentScaleLevel -= _zoomStepLevel;
        // clamp the scale factor
        _currentScaleLevel = Math.Max(_currentScaleLevel, _minZoomLevel);
        canvasViewImage.InvalidateSurface();
    }

    /// <summary>
    /// Zero offset and zoom 1 re-fit and re-center the image.
    /// </summary>
    private void OnResetPanAndZoom()
    {
        if (canvasViewImage == null || !_hasInitializedImage)
        {
            return;
        }
        UpdateImageProperties(0, 0, 1);

    }

    protected override bool OnBackButtonPressed()
    {
       
        return base.OnBackButtonPressed();
    }

    /// <summary>
    /// Loads according to Type. SVG, PNG and JPG are decoded from FileBytes, while the raster and
    /// embedded-SVG types take ready objects. Any exception is swallowed and leaves
    /// _hasInitializedImage false, so a later file property change tries again.
    /// </summary>
    void InitializeImage()
    {
        try
        {
            byte[] fileBytes = _insertImagePageViewModel.FileBytes;
            InsertImageFileType inputType = _insertImagePageViewModel.Type;

            switch (inputType)
            {
                case InsertImageFileType.SVG:
                    using (MemoryStream svgStream = new MemoryStream(fileBytes))
                    {
                        this.LoadSvg(svgStream);
                    }
                    break;
                case InsertImageFileType.PNG:
                case InsertImageFileType.JPG:
                    using (MemoryStream bitmapStream = new MemoryStream(fileBytes))
                    {
                        this.LoadBitmap(bitmapStream);
                    }
                    break;
                case InsertImageFileType.RASTERIMAGE:
                    this.LoadImage(_insertImagePageViewModel.ImageResult);
                    break;
                case InsertImageFileType.EMBEDDEDSVG:
                    this.LoadSvgImage(_insertImagePageViewModel.SvgResult);
                    break;
            }




            _hasInitializedImage = true;
        }
        catch (Exception)
        {
        }

    }

    /// <summary>
    /// Reads the whole stream, decodes it as UTF-8 text and builds the SVG element at 96 dpi when
    /// the default option is selected, otherwise at 72. The DPI radio is shown only when the SVG
    /// defines its own size.
    /// </summary>
    private void LoadSvg(System.IO.Stream stream)
    {
        // 32768 is only the initial capacity; the stream grows to fit larger files.
        using (var copyStream = new MemoryStream(32768))
        {
            stream.CopyTo(copyStream);
            copyStream.Seek(0, SeekOrigin.Begin);
            string svgAsString = System.Text.Encoding.UTF8.GetString(copyStream.ToArray());

            int dpi = _insertImagePageViewModel.IsSelectedDefaultDpi ? 96 : 72;

            _embeddedSvgElement = CraftingDocumentNS.EmbeddedSvgElement.Create(svgAsString, dpi);
            _embeddedSvgElement.UseOriginalWidthAndSizeInsteadConverted = true;
            _insertImagePageViewModel.ShowDPIRadio = CraftingDocumentNS.EmbeddedSvgElement.HasSizeDefined(svgAsString);

        }
    }

    /// <summary>
    /// Decodes with SkiaSharp and stores one image in the field and in both view model image
    /// properties.
    /// </summary>
    private void LoadBitmap(System.IO.Stream stream)
    {
        using (SKManagedStream skStream = new SKManagedStream(stream))
        {
            using (SKBitmap bitmap = SKBitmap.Decode((SKStream)skStream))
            {
                _skImage = SKImage.FromBitmap(bitmap);
                _insertImagePageViewModel.Image = _skImage;
                _insertImagePageViewModel.TransformedImage = _skImage;
            }
        }
    }

    /// <summary>
    /// Uses the element's existing image for the field and both view model properties, as
    /// LoadBitmap does.
    /// </summary>
    private void LoadImage(RasterImageElement imageResult)
    {
        _skImage = imageResult.Image;
        _insertImagePageViewModel.Image = _skImage;
        _insertImagePageViewModel.TransformedImage = _skImage;
    }

    /// <summary>
    /// Sets the same size flag as LoadSvg, so both SVG inputs are measured alike.
    /// </summary>
    private void LoadSvgImage(EmbeddedSvgElement svgResult)
    {
        _embeddedSvgElement = svgResult;
        _embeddedSvgElement.UseOriginalWidthAndSizeInsteadConverted = true;
    }

    /// <summary>
    /// Does nothing while a timer exists. OnUpdateBorder always stops the timer first, so in
    /// practice each call creates a fresh 500 ms timer.
    /// </summary>
    private void StartBorderChangedTimer()
    {
        if (_delayBorderChangedTimer != null)
        {
            return;
        }

        _delayBorderChangedTimer = new System.Timers.Timer(BorderChangedDelayInMilliseconds);
        _delayBorderChangedTimer.Elapsed += OnBorderChangedTimerElapsed;

        _delayBorderChangedTimer.Start();
    }

    /// <summary>
    /// Unsubscribes before disposing and clears the field, so StartBorderChangedTimer can create a
    /// new timer.
    /// </summary>
    private void StopBorderChangedTimer()
    {
        if (_delayBorderChangedTimer != null)
        {
            _delayBorderChangedTimer.Elapsed -= OnBorderChangedTimerElapsed;
            _delayBorderChangedTimer.Stop();
            _delayBorderChangedTimer.Dispose();

            _delayBorderChangedTimer = null;
        }
    }

    /// <summary>
    /// Runs on a timer thread. The timer is stopped at once so it fires only once, and the
    /// invalidation is sent to the main thread because the canvas must be touched there.
    /// </summary>
    private void OnBorderChangedTimerElapsed(object? sender, ElapsedEventArgs e)
    {
        StopBorderChangedTimer();

        _redrawBorder = true;
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
        {
            canvasViewImage.InvalidateSurface();
        });
    }
    /// <summary>
    /// Clears to a theme-dependent gray and draws the checkerboard in raw coordinates. Inside
    /// Save/Restore it applies the fit transform and draws the image; the scroll bars follow in raw
    /// coordinates. In the print-and-cut step, SVG, PNG and JPG draw the border before the image so
    /// it lies beneath it. The border is rebuilt only when _redrawBorder is set; otherwise the
    /// cache is drawn. Raster and embedded-SVG inputs never get a border.
    /// </summary>
    private void OnCanvasViewPaintSurface(object? sender, SkiaSharp.Views.Maui.SKPaintSurfaceEventArgs args)
    {
        if (_insertImagePageViewModel == null || !_hasInitializedImage)
        {
            return;
        }

        SKCanvas canvas = args.Surface.Canvas;

        canvas.Clear(Application.Current.RequestedTheme == AppTheme.Light ? SKColor.Parse("#BCBCBC") : SKColor.Parse("#606060"));
        canvas.Save();


        // Clip bounds give the drawable size in canvas pixels, from which the padded fit area is
        // derived.
        float width = canvas.LocalClipBounds.Width;
        float height = canvas.LocalClipBounds.Height;


        _sidesWidth = width - (2 * _sidePadding);
        _sidesHeight = height - (2 * _sidePadding);


        int CalculateSquareSize() => (int)Math.Round(SquareSizeInDips * DeviceDisplay.MainDisplayInfo.Density);

        int squareSize = CalculateSquareSize();
        DrawCheckeredBackground(canvas, width, height, squareSize);


        InsertImageWizardPageStep? Step() => _insertImagePageViewModel?.InsertImageWizardPageStep;

        switch (_insertImagePageViewModel.Type)
        {
            case InsertImageFileType.SVG:
                SetCanvasSettingsSVG(args.Info, canvas, _sidesWidth, _sidesHeight);

                if (Step() == InsertImageWizardPageStep.InsertImagePrintAndCut)
                {
                    if (_redrawBorder)
                    {
                        CreateLastBorderResult(true, canvas);
                        _redrawBorder = false;
                        DrawLastBorderResult(canvas);
                    }
                    else
                    {
                        DrawLastBorderResult(canvas);
                    }

                }

                DrawSvgImage(args.Info, canvas, _sidesWidth, _sidesHeight);
                _currentImageInfo = args.Info;
                break;
            case InsertImageFileType.PNG:
            case InsertImageFileType.JPG:
                SetCanvasSettings(args.Info, canvas, _sidesWidth, _sidesHeight);

                if (Step() == InsertImageWizardPageStep.InsertImagePrintAndCut)
                {
                    if (_redrawBorder)
                    {
                        CreateLastBorderResult(false, canvas);
                        _redrawBorder = false;
                        DrawLastBorderResult(canvas);
                    }
                    else
                    {
                        DrawLastBorderResult(canvas);
                    }
                    // PNG and JPG draw the image in both branches; the print-and-cut branch
                    // differs only in the border drawn first.
                    DrawBitmapImage(args.Info, canvas, _sidesWidth, _sidesHeight);
                    _currentImageInfo = args.Info;
                }else{
                // Draw the created image on skcanvasview
                     DrawBitmapImage(args.Info, canvas, _sidesWidth, _sidesHeight);
                    _currentImageInfo = args.Info;
                }

                break;
            case InsertImageFileType.RASTERIMAGE:
                SetCanvasSettings(args.Info, canvas, _sidesWidth, _sidesHeight);
                DrawBitmapImage(args.Info, canvas, _sidesWidth, _sidesHeight);
                _currentImageInfo = args.Info;

                break;
            case InsertImageFileType.EMBEDDEDSVG:
                SetCanvasSettingsSVG(args.Info, canvas, _sidesWidth, _sidesHeight);
                DrawSvgImage(args.Info, canvas, _sidesWidth, _sidesHeight);
                _currentImageInfo = args.Info;

                break;
        }

        // Restoring drops the image transform, so the scroll bars use the same raw coordinates as
        // the hit rectangles in OnPanUpdated.
        canvas.Restore();
        DrawScrollBars(canvas, (int)width, (int)height);

    }


    /// <summary>
    /// Translate to the center, scale so the picture's CullRect fits the padded area, move back by
    /// half the zoomed size, record the matrix, then apply the zoom. Example: 1000x800 surface,
    /// 990x790 area, 500x250 picture: fit = min(1.98, 3.16) = 1.98. At zoom 1 the back-translation
    /// of (-250, -125) places the picture from x = 5 to 995.
    /// </summary>
    public void SetCanvasSettingsSVG(SKImageInfo info, SKCanvas canvas, float width, float height)
    {

        var picture = _embeddedSvgElement.GetPicture();

        // Translate the canvas to the center
        canvas.Translate(info.Width / 2.0f, info.Height / 2.0f);

        // Calculate uniform scale factor
        SKRect bounds = picture.CullRect;

        float uniformScaleRatio = Math.Min(width / bounds.Width, height / bounds.Height);

        // Apply scaling
        canvas.Scale(uniformScaleRatio);

        // Calculate the final width and height after scaling
        float finalWidth = bounds.Width * _currentScaleLevel;
        float finalHeight = bounds.Height * _currentScaleLevel;

        // Translate back to make the picture center at the origin
        canvas.Translate(-finalWidth / 2, -finalHeight / 2);

        _canvasTranslateMatrix = canvas.TotalMatrix;

        // Scale the picture further from its center point
        canvas.Scale(_currentScaleLevel);
    }

    /// <summary>
    /// Same chain for raster input, using _skImage's pixel size, so _skImage must be set. Example:
    /// a 2000x1000 image in a 990x790 area gives scaleX 0.495 and scaleY 0.79, so 0.495 is used and
    /// the image fills the width.
    /// </summary>
    public void SetCanvasSettings(SKImageInfo info, SKCanvas canvas, float width, float height)
    {
       

        // Translate the canvas to the center
        canvas.Translate(info.Width / 2.0f, info.Height / 2.0f);

        // Make sure scaled image is always inside the canvas
        float scaledImageWidth = _skImage.Width;
        float scaledImageHeight = _skImage.Height;

        //take image size, compare with canvas width and height
        //scale it to canvas size
        float scaleX = width / scaledImageWidth;
        float scaleY = height/ scaledImageHeight;

        float smallerScale = Math.Min(scaleX, scaleY);
        canvas.Scale(smallerScale);

        // Calculate the final width and height after scaling
        float finalWidth = scaledImageWidth * _currentScaleLevel;
        float finalHeight = scaledImageHeight * _currentScaleLevel;

        // Translate back to make the picture center at the origin
        // Otherwise it would be at bottom right corner.
        canvas.Translate(-finalWidth / 2, -finalHeight / 2);

        _canvasTranslateMatrix = canvas.TotalMatrix;


        // Scale the picture from its center point
        canvas.Scale(_currentScaleLevel);

    }

    /// <summary>
    /// Computes and draws an SVG border in one pass without using the cache. Unlike
    /// DrawLastBorderResult, it applies no pan offset. A zero margin or missing element draws
    /// nothing.
    /// </summary>
    public void DrawBorderForSVG(SKCanvas canvas)
    {
        if (_embeddedSvgElement == null)
        {
            return;
        }

        if (_insertImagePageViewModel.MarginInMm == 0)
        {
            return;
        }

        var borderAlgorithm = new CraftingBorderAlgorithm();
        var bitmapResult = borderAlgorithm.CreateBitmapForBorderSVG(_embeddedSvgElement, _insertImagePageViewModel.MarginInMm, _insertImagePageViewModel.ExcludeHolesSwitch, _insertImagePageViewModel.IsRoundCornerSelected);

        var convert = new BorderTracerAlgorithm();
        // ExcludeHolesSwitch chooses the value passed to the tracer: 1 when on, int.MaxValue when
        // off.
        int maxHoleArea = _insertImagePageViewModel.ExcludeHolesSwitch ? 1 : int.MaxValue;

        byte[] bytes = bitmapResult.Value.bytes;
        int finalHeight = bitmapResult.Value.finalHeight;
        int finalWidth = bitmapResult.Value.finalWidth;
        CraftingMatrix matrix = bitmapResult.Value.matrix;
        var convertResult = convert.Convert01BitmapToPathEdges(bytes, finalWidth, finalHeight, maxHoleArea);

        SKPaint paint = new()
        {
            IsAntialias = true,
            Color = Colors.White.ToSKColor(),
        };

        foreach (var item in convertResult)
        {
            var path = SKPath.ParseSvgPathData(item.Item1);
            path.FillType = item.Item3 == BorderTracerFillRule.EvenOdd ? SKPathFillType.EvenOdd : SKPathFillType.Winding;
            

            path.Transform(matrix.ToSKMatrix());
            canvas.DrawPath(path, paint);

        }
    }

    /// <summary>
    /// Clears the cache first, so any early return leaves no border: no source, zero margin, or a
    /// raster result without a value. Otherwise it renders the source into a border bitmap, traces
    /// it into path edges and stores the paths with their matrix.
    /// </summary>
    public void CreateLastBorderResult(bool isSvg, SKCanvas canvas)
    {
        lastBorderResults = null;

        if (isSvg)
        {
            if (_embeddedSvgElement == null)
            {
                return;
            }

            if (_insertImagePageViewModel.MarginInMm == 0)
            {
                return;
            }

            var borderAlgorithm = new CraftingBorderAlgorithm();
            var bitmapResult = borderAlgorithm.CreateBitmapForBorderSVG(_embeddedSvgElement, _insertImagePageViewModel.MarginInMm, _insertImagePageViewModel.ExcludeHolesSwitch, _insertImagePageViewModel.IsRoundCornerSelected);

            var convert = new BorderTracerAlgorithm();
            int maxHoleArea = _insertImagePageViewModel.ExcludeHolesSwitch ? 1 : int.MaxValue;

            byte[] bytes = bitmapResult.Value.bytes;
            int finalHeight = bitmapResult.Value.finalHeight;
            int finalWidth = bitmapResult.Value.finalWidth;
            CraftingMatrix matrix = bitmapResult.Value.matrix;
            var convertResult = convert.Convert01BitmapToPathEdges(bytes, finalWidth, finalHeight, maxHoleArea);

            lastBorderResults = convertResult;
            lastMatrix = matrix;

        }
        else
        {
            if (_skImage == null)
            {
                return;
            }

            if (_insertImagePageViewModel.MarginInMm == 0)
            {
                return;
            }

            var borderAlgorithm = new CraftingBorderAlgorithm();
            var bitmapResult = borderAlgorithm.CreateBitmapForBorderImage(_skImage, _insertImagePageViewModel.MarginInMm, _insertImagePageViewModel.ExcludeHolesSwitch, _insertImagePageViewModel.IsRoundCornerSelected);

            if (!bitmapResult.HasValue)
            {
                return;
            }

            var convert = new BorderTracerAlgorithm();
            int maxHoleArea = _insertImagePageViewModel.ExcludeHolesSwitch ? 1 : int.MaxValue;

            byte[] bytes = bitmapResult.Value.bytes;
            int finalHeight = bitmapResult.Value.finalHeight;
            int finalWidth = bitmapResult.Value.finalWidth;
            CraftingMatrix matrix = bitmapResult.Value.matrix;

           var convertResult = convert.Convert01BitmapToPathEdges(bytes, finalWidth, finalHeight, maxHoleArea);
            lastBorderResults = convertResult;
            lastMatrix = matrix;

        }

    }


    /// <summary>
    /// Draws the cached outlines with antialiased white fill. Each path string is parsed again on
    /// every paint, mapped from bitmap to image coordinates by lastMatrix, then shifted by the pan
    /// offset like the image, so the border moves with it.
    /// </summary>
    private void DrawLastBorderResult(SKCanvas canvas)
    {
            if (lastBorderResults == null)
            {
                return;
            }

            SKPaint paint = new()
            {
                IsAntialias = true,
                Color = Colors.White.ToSKColor(),
            };

            foreach (var item in lastBorderResults)
            {

                var path = SKPath.ParseSvgPathData(item.Item1);
                path.FillType = item.Item3 == BorderTracerFillRule.EvenOdd ? SKPathFillType.EvenOdd : SKPathFillType.Winding;



                // TotalMatrix already includes the zoom, so dividing the pixel offset by it gives
                // local units, e.g. 60 pixels at total scale 1.5 gives 40, which the canvas scales
                // back to 60 pixels.
                float adjustedTranslateX = _x / canvas.TotalMatrix.ScaleX;
                float adjustedTranslateY = _y / canvas.TotalMatrix.ScaleY;
                SKMatrix translationMatrix = SKMatrix.CreateTranslation(adjustedTranslateX, adjustedTranslateY);

                path.Transform(lastMatrix.ToSKMatrix());
                path.Transform(translationMatrix);
                canvas.DrawPath(path, paint);


            }
    }

    /// <summary>
    /// Fills the area with two alternating pinks chosen by the parity of column plus row index,
    /// e.g. indices (2, 3) sum to 5 and use darkPaint. As SKRect.Create(y, x, ...) shows, the outer
    /// variable is the horizontal position bounded by targetWidth and the inner one the vertical
    /// position.
    /// </summary>
    private void DrawCheckeredBackground(SKCanvas canvas, float targetWidth, float targetHeight, int squareSize)
    {
        using (SKPaint lightPaint = new SKPaint { Color = new SKColor(247, 216, 231), IsAntialias = false })
        using (SKPaint darkPaint = new SKPaint { Color = new SKColor(253, 241, 246), IsAntialias = false })
        {
            for (float y = 0; y < targetWidth; y += squareSize)
            {
                for (float x = 0; x < targetHeight; x += squareSize)
                {
                    SKRect rect = SKRect.Create(y, x, squareSize, squareSize);
                    bool isLightSquare = ((int)(y / squareSize) + (int)(x / squareSize)) % 2 == 0;

                    canvas.DrawRect(rect, isLightSquare ? lightPaint : darkPaint);
                }
            }
        }
    }
    /// <summary>
    /// Draws the picture at the local origin set by the fit transform, shifted by the pan offset
    /// converted to local units.
    /// </summary>
    private void DrawSvgImage(SKImageInfo info, SKCanvas canvas, float width, float height)
    {
        var picture = _embeddedSvgElement.GetPicture();

        float adjustedTranslateX = _x / canvas.TotalMatrix.ScaleX;
        float adjustedTranslateY = _y / canvas.TotalMatrix.ScaleY;
        SKMatrix transformationMatrix = SKMatrix.MakeTranslation(adjustedTranslateX, adjustedTranslateY);

        canvas.DrawPicture(picture, ref transformationMatrix);
    }

    /// <summary>
    /// The image's top-left corner sits at the origin left by the back-translation, plus the pan
    /// offset in local units, which keeps it centered at zero offset.
    /// </summary>
    private void DrawBitmapImage(SKImageInfo info, SKCanvas canvas, float width, float height)
    {

        float adjustedTranslateX = _x / canvas.TotalMatrix.ScaleX;
        float adjustedTranslateY = _y / canvas.TotalMatrix.ScaleY;
        SKPoint transformationPoint = new SKPoint(adjustedTranslateX, adjustedTranslateY);

        canvas.DrawImage(_skImage, transformationPoint);
    }

    /// <summary>
    /// Same placement as the image overload, for a bitmap.
    /// </summary>
    private void DrawBitmapImage(SKBitmap bmp, SKCanvas canvas)
    {
        float adjustedTranslateX = _x / canvas.TotalMatrix.ScaleX;
        float adjustedTranslateY = _y / canvas.TotalMatrix.ScaleY;
        SKPoint transformationPoint = new SKPoint(adjustedTranslateX, adjustedTranslateY);

        canvas.DrawBitmap(bmp, transformationPoint);
    }

    /// <summary>
    /// Records the pan anchor while no scroll bar drag is locked. In picker mode it maps the touch
    /// to an image pixel: subtract the pan offset, invert the fit matrix, then divide by the zoom.
    /// Example: fit scale 0.5 and translation (5, 150), touch (105, 200), zero offset give (200,
    /// 100); at zoom 2 that is pixel (100, 50).
    /// </summary>
    private void canvasViewImage_Touch(object sender, SKTouchEventArgs e)
    {
        if (_isPanStart)
        {
            panStartX = e.Location.X;
            panStartY = e.Location.Y;
        }
        if (_insertImagePageViewModel.ColorPickerSelected)
        {
            SKMatrix inverseMatrix;
            _canvasTranslateMatrix.TryInvert(out inverseMatrix);
            SKPoint touchPoint = new SKPoint(e.Location.X - _x, e.Location.Y - _y);
            SKPoint untransformedPoint = inverseMatrix.MapPoint(touchPoint);

            // adjust the point for zoom and pan
            float adjustedX = untransformedPoint.X / _currentScaleLevel ;
            float adjustedY = untransformedPoint.Y / _currentScaleLevel;
            // Touches outside the image bounds sample nothing. The image is converted to a bitmap
            // on each touch to read the pixel.
            if (adjustedX >= 0 && adjustedX < _skImage.Width && adjustedY >= 0 && adjustedY < _skImage.Height)
            {
                using(SKBitmap imageBmp = SKBitmap.FromImage(_skImage))
                {
                    var color = imageBmp.GetPixel((int)adjustedX, (int)adjustedY);
                    if (color.Alpha < 128)
                    {
                        // do not pixel color if it is not visible
                        return;
                    }

                    var xamarinColor = ConvertSkColorToXamarinColor(color);
                    _lastSelectedXamarinColor = xamarinColor;

                    // Android commits the sample immediately; other platforms wait for the tap
                    // handler.
                    if (DeviceInfo.Platform.Equals(DevicePlatform.Android))
                    {
                        _insertImagePageViewModel.PickedColor = _lastSelectedXamarinColor;
                    }
                }

            }
        }
        // Handled is true only on Windows. Elsewhere it is false, and SkiaSharp then does not
        // deliver later events of the same touch to this handler.
        if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
        {
            e.Handled = true;
        }
        else{
            e.Handled = false;
        }

    }

    /// <summary>
    /// Alpha is dropped and the result is opaque; each channel is divided by 255, e.g. 128 becomes
    /// about 0.502.
    /// </summary>
    public Color ConvertSkColorToXamarinColor(SKColor skColor)
    {
        float r = skColor.Red / 255f;
        float g = skColor.Green / 255f;
        float b = skColor.Blue / 255f;

        return new Color(r, g, b);
    }

    /// <summary>
    /// The paint handler recomputes the fit from the new clip bounds, so redrawing is enough after
    /// a resize.
    /// </summary>
    private void OnInsertImagePageSizeChanged(object sender, EventArgs e)
    {

        canvasViewImage.InvalidateSurface();
    }

    private void Grid_ScrollWheelChanged(object sender, MR.Gestures.ScrollWheelEventArgs e)
    {

    }

    private void ClearNavigationStack(string param)
    {
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // ClearNavigationStack runs on disappearing only when the view model reports that the
        // wizard is closing.
        if (_insertImagePageViewModel != null && _insertImagePageViewModel.IsClosingWizard)
        {
            ClearNavigationStack("disappearing");
        }
    }
}
