using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views.Modals;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CraftingDocumentNS;
using CraftingDocumentNS.ImageAlgorithms;
using SkiaSharp;
using SkiaSharp.Extended;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using Microsoft.Maui.Graphics;
#if WINDOWS
using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml.Input;
using Windows.ApplicationModel;
using Windows.Storage;
using SkiaSharp.Views.Windows;
using Windows.UI.Popups;
using Windows.Graphics.Imaging;
#endif

using System.Linq;

using System.Reflection.Metadata;
using System.Runtime;

using Microsoft.Maui.Devices;

using System.IO.Compression;

using System.Text;

namespace Cyvarix.Crafting.Views.InsertImageWizard;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class InsertImageWizardPage
{
    private readonly float _zoomStepLevel = 0.1f;
    private readonly float _maxZoomLevel = 3.0f;
    private readonly float _minZoomLevel = 0.1f;
    private readonly int _sidePadding = 5;
    private int SquareSizeInDips => 10;
    private float _currentScaleLevel = 1.0f;
    private Color _lastSelectedXamarinColor = Colors.White;
    private PanGestureRecognizer _panGestureRecognizer = new PanGestureRecognizer();
    private PinchGestureRecognizer _pinchGestureRecognizer = new PinchGestureRecognizer();
    private TapGestureRecognizer _tapGestureRecognizer = new TapGestureRecognizer();
    private float panStartX;
    private float panStartY;

    private InsertImagePageViewModel _insertImagePageViewModel
        => (InsertImagePageViewModel)BindingContext;
    private bool _isPanStart = true;
    private bool _hasInitializedImage = false;
    SKMatrix _canvasTranslateMatrix;
    private float _x = 0;
    private float _y = 0;
    private float _xGestureStart = 0;
    private float _yGestureStart = 0;
    private EmbeddedSvgElement _embeddedSvgElement;

    public SKImage _skImage = null;
    private SKImageInfo _currentImageInfo;

    private float _sidesWidth;
    private float _sidesHeight;
    private SKPoint _translation = new SKPoint(0f, 0f);
    private bool _isPanning;
    private bool _redrawBorder = true;
    private SKPoint _panStart = new SKPoint(0f, 0f);
    private SKRect _verticalScrollBarRect;
    private SKRect _horizontalScrollBarRect;
    private const float scrollBarBufferRange = 10F;

    private const int BorderChangedDelayInMilliseconds = 500;
    private System.Timers.Timer _delayBorderChangedTimer;

    public InsertImageWizardPage(InsertImagePageViewModel insertImagePageViewModel)
    {
        InitializeComponent();
        AddGestures();

        BindingContext = insertImagePageViewModel;
        SizeChanged += OnInsertImagePageSizeChanged;
        ClearNavigationStack("appearing");
    }

    private void AddGestures()
    {
        SetGestureUpdate();
        var view = DeviceInfo.Platform.Equals(DevicePlatform.Android)
            ? (View)gridForCanvasHelp
            : (View)canvasViewImage;
        if (view is not null)
        {
            view.GestureRecognizers.Add(_panGestureRecognizer);
            view.GestureRecognizers.Add(_pinchGestureRecognizer);
            view.GestureRecognizers.Add(_tapGestureRecognizer);
            _tapGestureRecognizer.Tapped += SelectColorOnTap;
        }
    }
    private void SelectColorOnTap(object sender, EventArgs e)
    {
        if (!_insertImagePageViewModel.ColorPickerSelected)
        {
            return;
        }

        _insertImagePageViewModel.PickedColor = _lastSelectedXamarinColor;
    }

    private void SetGestureUpdate()
    {
        _pinchGestureRecognizer.PinchUpdated += OnPinchUpdated;
        _panGestureRecognizer.PanUpdated += OnPanUpdated;
    }

    private void RemoveGestureUpdate()
    {
        if (!DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
        {
            _pinchGestureRecognizer.PinchUpdated -= OnPinchUpdated;
            _panGestureRecognizer.PanUpdated -= OnPanUpdated;
        }
    }

    private void MovePicture(object sender, PanUpdatedEventArgs panUpdatedEventArgs)
    {
        switch (panUpdatedEventArgs.StatusType)
        {
            case GestureStatus.Started:
                _xGestureStart = _x;
                _yGestureStart = _y;
                break;

            case GestureStatus.Running:
                UpdateImageProperties((float)panUpdatedEventArgs.TotalX + _xGestureStart, (float)panUpdatedEventArgs.TotalY + _yGestureStart);
                break;

            default:
                break;
        }
    }

    private void UpdateImageProperties(float x, float y, float? newScale = null)
    {
        _x = x;
        _y = y;
        _currentScaleLevel = newScale ?? _currentScaleLevel;
        canvasViewImage.InvalidateSurface();
    }

    private void ZoomPicture(object sender, PinchGestureUpdatedEventArgs e)
    {
        if (e.Status == GestureStatus.Running)
        {
            var focalX = (float)(e.ScaleOrigin.X * Width);
            var focalY = (float)(e.ScaleOrigin.Y * Height);

            var newScale = (float)(_currentScaleLevel * (float)e.Scale);
            var scaleRatio = newScale / _currentScaleLevel;

            var tempTransformedX = focalX - _canvasTranslateMatrix.TransX;
            var tempTransformedY = focalY - _canvasTranslateMatrix.TransY;

            var newX = tempTransformedX - (scaleRatio * (tempTransformedX - _x));
            var newY = tempTransformedY - (scaleRatio * (tempTransformedY - _y));

            UpdateImageProperties(newX, newY, newScale);
        }
    }

    public void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
    {
        if (e.Status == GestureStatus.Running)
        {
            if (e.Scale > 1)
            {
                OnZoomIn();
            }
            else
            {
                OnZoomOut();
            }
        }
    }

    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();
#if WINDOWS
        if (canvasViewImage.Handler.PlatformView is SKXamlCanvas canvas)
        {
            canvas.PointerWheelChanged += (s, e) =>
            {
                int delta = e.GetCurrentPoint(canvas).Properties.MouseWheelDelta;
                var point = e.GetCurrentPoint(canvas).Position;

                if (delta != 0)
                {
                    e.Handled = true;
                    if (delta > 0)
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
#endif
    }

    public void OnPanUpdated(object sender, PanUpdatedEventArgs e)
    {
        if (_insertImagePageViewModel.ColorPickerSelected)
        {
            return;
        }

        switch (e.StatusType)
        {
            case GestureStatus.Started:
                _isPanStart = true;
                _isPanning = true;
                _panStart = new SKPoint((float)e.TotalX, (float)e.TotalY);
                _xGestureStart = _x;
                _yGestureStart = _y;
                break;
            case GestureStatus.Running:
                if (_isPanning)
                {
                    var deltaX = (float)e.TotalX - _panStart.X;
                    var deltaY = (float)e.TotalY - _panStart.Y;

                    var isPanningVerticalScroll =
                        (_verticalScrollBarRect.Left - scrollBarBufferRange) <= panStartX &&
                        panStartX <= (_verticalScrollBarRect.Right + scrollBarBufferRange) &&
                        (_verticalScrollBarRect.Top <= panStartY && panStartY <= _verticalScrollBarRect.Bottom);
                    var isPanningHorizontalScroll =
                        (_horizontalScrollBarRect.Left <= panStartX && panStartX <= _horizontalScrollBarRect.Right)
                        && ((_horizontalScrollBarRect.Top - scrollBarBufferRange) <= panStartY &&
                            panStartY <= (_horizontalScrollBarRect.Bottom + scrollBarBufferRange));

                    if (isPanningVerticalScroll)
                    {
                        if (deltaY > 1.5 || deltaY < -1.5)
                        {
                            _isPanStart = false;
                        }

                        _translation.Y -= deltaY;

                        UpdateImageProperties(x: _xGestureStart, y: _yGestureStart - (float)e.TotalY);
                    }
                    else if (isPanningHorizontalScroll)
                    {
                        if (deltaX > 1.5 || deltaX < -1.5)
                        {
                            _isPanStart = false;
                        }

                        _translation.X -= deltaX;

                        UpdateImageProperties(x: _xGestureStart - (float)e.TotalX, y: _yGestureStart);
                    }
                    else
                    {
                        _translation.X += deltaX;
                        _translation.Y += deltaY;

                        UpdateImageProperties((float)e.TotalX + _xGestureStart, (float)e.TotalY + _yGestureStart);
                    }

                    _panStart = new SKPoint((float)e.TotalX, (float)e.TotalY);
                    canvasViewImage.InvalidateSurface();
                }

                break;
            case GestureStatus.Completed:
            case GestureStatus.Canceled:
                _isPanning = false;
                _isPanStart = true;
                break;
        }
    }

    private void Current_Navigating(object sender, ShellNavigatingEventArgs e)
    {
        try
        {
            // Get the target page or URI
            var targetUri = e.Target?.Location?.ToString();

            // Check if the navigation trigger is via the back button
            if (e.Source == ShellNavigationSource.Pop)
            {
                // Check if the target page is the one to prevent
                if (!string.IsNullOrEmpty(targetUri)
                    && targetUri.ToLower().EndsWith("craftingmachinecanvaspage"))
                {
                    // Cancel the navigation
                    e.Cancel();
                }
            }
            else
            {
                // Stop intercepting navigation
                Shell.Current.Navigating -= Current_Navigating;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception in Current_Navigating Method " + ex.Message);
        }
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        if (_insertImagePageViewModel == null)
        {
            return;
        }
        _insertImagePageViewModel.PropertyChanged += OnViewModelPropertyChanged;

        var pageWeakRef = new WeakReference<InsertImageWizardPage>(this);

        _insertImagePageViewModel.RedrawImage = (skImage) =>
        {
            if (pageWeakRef.TryGetTarget(out var page))
            {
                page._skImage = skImage;
                page.canvasViewImage.InvalidateSurface();
            }
        };
        _insertImagePageViewModel.PreviewImageRedraw = () =>
        {
            if (pageWeakRef.TryGetTarget(out var page))
            {
                page.canvasViewImage.InvalidateSurface();
            }
        };
    }

    private void OnInsertImagePageSizeChanged(object sender, EventArgs e)
    {
        canvasViewImage.InvalidateSurface();
    }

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
        if (Microsoft.Maui.Devices.DeviceInfo.Platform != Microsoft.Maui.Devices.DevicePlatform.WinUI
            && Microsoft.Maui.Devices.DeviceInfo.Platform != Microsoft.Maui.Devices.DevicePlatform.Android)
        {
            helpView.HeightRequest = mainFrame.Height;
            helpView.WidthRequest = mainFrame.Width;
        }
    }

    private CraftingMatrix lastMatrix;
    private (string d, (int x, int y, int z)[][] points, BorderTracerFillRule fillRule)[] lastBorderResults;


    private void OnUpdateBorder()
    {
        if (canvasViewImage == null || !_hasInitializedImage)
        {
            return;
        }
        StopBorderChangedTimer();
        StartBorderChangedTimer();
    }

    private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {

        if (e.PropertyName == nameof(_insertImagePageViewModel.ZoomAndPanEnabled))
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

        if (e.PropertyName == nameof(_insertImagePageViewModel.ZoomOutCounter))
        {
            OnZoomOut();
        }
        else if (e.PropertyName == nameof(_insertImagePageViewModel.ZoomInCounter))
        {
            OnZoomIn();
        }
        else if (e.PropertyName == nameof(_insertImagePageViewModel.ResetPanAndZoomCounter))
        {
            OnResetPanAndZoom();
        }
        else if (e.PropertyName == nameof(_insertImagePageViewModel.FileName) ||
                 e.PropertyName == nameof(_insertImagePageViewModel.Type) ||
                 e.PropertyName == nameof(_insertImagePageViewModel.FileBytes) ||
                 e.PropertyName == nameof(_insertImagePageViewModel.ImageResult) ||
                 e.PropertyName == nameof(_insertImagePageViewModel.SvgResult))
        {
            switch (_insertImagePageViewModel.Type)
            {
                case InsertImageFileType.RASTERIMAGE:
                    if (_insertImagePageViewModel.ImageResult == null || _hasInitializedImage)
                    {
                        break;
                    }
                    InitializeImage();
                    break;
                case InsertImageFileType.EMBEDDEDSVG:
                    if (_insertImagePageViewModel.SvgResult == null || _hasInitializedImage)
                    {
                        break;
                    }
                    InitializeImage();
                    break;
                case InsertImageFileType.SVG:
                case InsertImageFileType.PNG:
                case InsertImageFileType.JPG:
                    if (string.IsNullOrEmpty(_insertImagePageViewModel.FileName)
                        || _insertImagePageViewModel.FileBytes == null
                        || _hasInitializedImage)
                    {
                        break;
                    }

                    InitializeImage();
                    break;
                default:
                    break;
            }
        }
        else if (e.PropertyName == nameof(_insertImagePageViewModel.MarginInMm))
        {
            OnUpdateBorder();
        }
        else if (e.PropertyName == nameof(_insertImagePageViewModel.ExcludeHolesSwitch))
        {
            OnUpdateBorder();
        }
        else if (e.PropertyName == nameof(_insertImagePageViewModel.IsRoundCornerSelected))
        {
            OnUpdateBorder();
        }
        else if (e.PropertyName == nameof(_insertImagePageViewModel.InsertImageWizardPageStep))
        {
            OnUpdateBorder();
        }
    }

    private void DrawScrollBars(SKCanvas canvas, int width, int height)
    {
        if (_currentScaleLevel <= 1.15f)
        {
            return;
        }

        var scrollBarWidth = Microsoft.Maui.Devices.DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) ? 20 : 10;
        var scrollBarRightOffset = Microsoft.Maui.Devices.DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) ? 10 : 5;
        var backgroundPaint = new SKPaint
        {
            Color = SKColors.LightGray,
            Style = SKPaintStyle.Fill
        };
        var borderPaint = new SKPaint
        {
            Color = SKColors.LightGray,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = scrollBarWidth
        };

        var visibleHeight = height / _currentScaleLevel;
        var scrollBarHeight = visibleHeight;
        var translationYScaled = -_translation.Y / _currentScaleLevel;
        var scrollBarYPosition = translationYScaled;

        var visibleWidth = width / _currentScaleLevel;
        var scrollBarWidthScaled = visibleWidth;
        var translationXScaled = -_translation.X / _currentScaleLevel;
        var scrollBarXPosition = translationXScaled;

        scrollBarYPosition = Math.Max(0, Math.Min(height - scrollBarHeight, scrollBarYPosition));
        scrollBarXPosition = Math.Max(0, Math.Min(width - scrollBarWidthScaled, scrollBarXPosition));

        _verticalScrollBarRect = new SKRect(
            width - scrollBarWidth, scrollBarYPosition,
            width - scrollBarRightOffset, scrollBarYPosition + scrollBarHeight);
        canvas.DrawRoundRect(_verticalScrollBarRect, 5, 5, backgroundPaint);
        canvas.DrawRoundRect(_verticalScrollBarRect, 5, 5, borderPaint);

        _horizontalScrollBarRect = new SKRect(
            scrollBarXPosition, height - scrollBarWidth,
            scrollBarXPosition + scrollBarWidthScaled, height - scrollBarRightOffset);
        canvas.DrawRoundRect(_horizontalScrollBarRect, 5, 5, backgroundPaint);
        canvas.DrawRoundRect(_horizontalScrollBarRect, 5, 5, borderPaint);
    }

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
        _currentScaleLevel = Math.Min(_currentScaleLevel, _maxZoomLevel);
        canvasViewImage.InvalidateSurface();
    }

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
        _currentScaleLevel = Math.Max(_currentScaleLevel, _minZoomLevel);
        canvasViewImage.InvalidateSurface();
    }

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

    private void InitializeImage()
    {
        try
        {
            var fileBytes = _insertImagePageViewModel.FileBytes;
            var type = _insertImagePageViewModel.Type;
            switch (type)
            {
                case InsertImageFileType.SVG:
                    using (var stream = new MemoryStream(fileBytes))
                    {
                        LoadSvg(stream);
                    }

                    break;
                case InsertImageFileType.PNG:
                case InsertImageFileType.JPG:
                    using (var stream = new MemoryStream(fileBytes))
                    {
                        LoadBitmap(stream);
                    }

                    break;

                case InsertImageFileType.RASTERIMAGE:
                    LoadImage(_insertImagePageViewModel.ImageResult);
                    break;
                case InsertImageFileType.EMBEDDEDSVG:
                    LoadSvgImage(_insertImagePageViewModel.SvgResult);
                    break;
            }
            _hasInitializedImage = true;
        }
        catch (Exception)
        {
        }
    }

    private void LoadSvg(System.IO.Stream stream)
    {
        using (MemoryStream memStream = new MemoryStream())
        {
            stream.CopyTo(memStream);
            memStream.Seek(0, SeekOrigin.Begin);
            var svgString = System.Text.Encoding.UTF8.GetString(memStream.ToArray());
            int DPI = _insertImagePageViewModel.IsSelectedDefaultDpi ? 96 : 72;
            _embeddedSvgElement = EmbeddedSvgElement.Create(svgString, DPI);
            _embeddedSvgElement.UseOriginalWidthAndSizeInsteadConverted = true;

            _insertImagePageViewModel.ShowDPIRadio = EmbeddedSvgElement.HasSizeDefined(svgString);
        }
    }

    private void LoadBitmap(System.IO.Stream stream)
    {
        using (var bitMapStream = new SKManagedStream(stream))
        using (var bitmap = SKBitmap.Decode(bitMapStream))
        {
            _skImage = SKImage.FromBitmap(bitmap);
            _insertImagePageViewModel.Image = _skImage;
            _insertImagePageViewModel.TransformedImage = _skImage;
        }
    }

    private void LoadImage(RasterImageElement imageResult)
    {
        _skImage = imageResult.Image;
        _insertImagePageViewModel.Image = _skImage;
        _insertImagePageViewModel.TransformedImage = _skImage;
    }

    private void LoadSvgImage(EmbeddedSvgElement svgResult)
    {
        _embeddedSvgElement = svgResult;
        _embeddedSvgElement.UseOriginalWidthAndSizeInsteadConverted = true;
    }


    private void StartBorderChangedTimer()

    {
        if (_delayBorderChangedTimer is not null)
        {
            return;
        }

        _delayBorderChangedTimer = new System.Timers.Timer(BorderChangedDelayInMilliseconds);
        _delayBorderChangedTimer.Elapsed += OnBorderChangedTimerElapsed;
        _delayBorderChangedTimer.Start();
    }

    private void StopBorderChangedTimer()
    {
        if (_delayBorderChangedTimer is not null)
        {
            _delayBorderChangedTimer.Elapsed -= OnBorderChangedTimerElapsed;
            _delayBorderChangedTimer.Stop();
            _delayBorderChangedTimer.Dispose();
            _delayBorderChangedTimer = null;
        }
    }

    private void OnBorderChangedTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        StopBorderChangedTimer();

        _redrawBorder = true;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            canvasViewImage.InvalidateSurface();
        });
    }

    private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
    {
        #region Helper

        int CalculateSquareSize()
        {
            double scaleFactor = DeviceDisplay.MainDisplayInfo.Density;

            return (int)Math.Round(SquareSizeInDips * scaleFactor);
        }

        InsertImageWizardPageStep? Step()
        {
            return _insertImagePageViewModel?.InsertImageWizardPageStep;
        }

        #endregion Helper
        if (_insertImagePageViewModel == null || !_hasInitializedImage)
        {
            return;
        }
        SKCanvas canvas = args.Surface.Canvas;
        canvas.Clear(Microsoft.Maui.Controls.Application.Current.RequestedTheme == AppTheme.Light
            ? SKColor.Parse("#BCBCBC")
            : SKColor.Parse("#606060"));

        canvas.Save();

        var targetWidth = canvas.LocalClipBounds.Width;
        var targetHeight = canvas.LocalClipBounds.Height;

        _sidesWidth = targetWidth - (2 * _sidePadding);
        _sidesHeight = targetHeight - (2 * _sidePadding);

        var squareSize = CalculateSquareSize();

        DrawCheckeredBackground(canvas, (int)targetWidth, (int)targetHeight, squareSize);

        _ = _insertImagePageViewModel?.InsertImageWizardPageStep;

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
                    DrawBitmapImage(args.Info, canvas, _sidesWidth, _sidesHeight);
                    _currentImageInfo = args.Info;
                }
                else
                {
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

        canvas.Restore();
        DrawScrollBars(canvas, (int)targetWidth, (int)targetHeight);
    }

    public void SetCanvasSettingsSVG(SKImageInfo info, SKCanvas canvas, float width, float height)
    {
        var picture = _embeddedSvgElement.GetPicture();
        canvas.Translate(info.Width / 2f, info.Height / 2f);

        var bounds = picture.CullRect;
        // calculate a scale that fits within the screen while maintaining the aspect ratio
        var scale = Math.Min(width / bounds.Width, height / bounds.Height);
        canvas.Scale(scale);

        var scaledWidth = bounds.Width * _currentScaleLevel;
        var scaledHeight = bounds.Height * _currentScaleLevel;

        canvas.Translate(-scaledWidth / 2, -scaledHeight / 2);
        _canvasTranslateMatrix = canvas.TotalMatrix;
        canvas.Scale(_currentScaleLevel);
    }

    public void SetCanvasSettings(SKImageInfo info, SKCanvas canvas, float width, float height)
    {
        canvas.Translate(info.Width / 2f, info.Height / 2f);

        var bitmapWidth = _skImage.Width;
        var bitmapHeight = _skImage.Height;

        // calculate a scale that fits within the screen while maintaining the aspect ratio
        var scale = Math.Min(width / bitmapWidth, height / bitmapHeight);

        canvas.Scale(scale);

        var scaledWidth = bitmapWidth * _currentScaleLevel;
        var scaledHeight = bitmapHeight * _currentScaleLevel;

        canvas.Translate(-scaledWidth / 2, -scaledHeight / 2);
        _canvasTranslateMatrix = canvas.TotalMatrix;
        canvas.Scale(_currentScaleLevel);
    }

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

        var result = new CraftingBorderAlgorithm().CreateBitmapForBorderSVG(
            _embeddedSvgElement,
            _insertImagePageViewModel.MarginInMm,
            _insertImagePageViewModel.ExcludeHolesSwitch,
            _insertImagePageViewModel.IsRoundCornerSelected
            );

        var borderTracer = new BorderTracerAlgorithm();
        var maxDepth = _insertImagePageViewModel.ExcludeHolesSwitch ? 1 : int.MaxValue;

        var bytes = result.Value.bytes;
        var finalHeight = result.Value.finalHeight;
        var finalWidth = result.Value.finalWidth;
        var matrix = result.Value.matrix;

        var borderResults = borderTracer.Convert01BitmapToPathEdges(
            bytes,
            finalWidth,
            finalHeight,
            maxDepth);
        using var paint = new SKPaint
        {
            IsAntialias = true,
            Color = Colors.White.ToSKColor()
        };

        foreach (var borderResult in borderResults)
        {
            using var path = SKPath.ParseSvgPathData(borderResult.d);
            path.FillType = borderResult.fillRule == BorderTracerFillRule.NonZero ? SKPathFillType.Winding : SKPathFillType.EvenOdd;
            path.Transform(matrix.ToSKMatrix());
            canvas.DrawPath(path, paint);
        }
    }
    public void CreateLastBorderResult(bool isSvg, SKCanvas canvas)
    {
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

            var result = new CraftingBorderAlgorithm().CreateBitmapForBorderSVG(
            _embeddedSvgElement,
            _insertImagePageViewModel.MarginInMm,
            _insertImagePageViewModel.ExcludeHolesSwitch,
            _insertImagePageViewModel.IsRoundCornerSelected
            );

            var borderTracer = new BorderTracerAlgorithm();
            var maxDepth = _insertImagePageViewModel.ExcludeHolesSwitch ? 1 : int.MaxValue;

            var bytes = result.Value.bytes;
            var finalHeight = result.Value.finalHeight;
            var finalWidth = result.Value.finalWidth;
            var matrix = result.Value.matrix;

            var borderResults = borderTracer.Convert01BitmapToPathEdges(
                bytes,
                finalWidth,
                finalHeight,
                maxDepth);
            lastBorderResults = borderResults;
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

            var result = new CraftingBorderAlgorithm().CreateBitmapForBorderImage(
            _skImage,
            _insertImagePageViewModel.MarginInMm,
            _insertImagePageViewModel.ExcludeHolesSwitch,
            _insertImagePageViewModel.IsRoundCornerSelected
            );

            if (result == null)
            {
                return;
            }

            var borderTracer = new BorderTracerAlgorithm();
            var maxDepth = _insertImagePageViewModel.ExcludeHolesSwitch ? 1 : int.MaxValue;

            var bytes = result.Value.bytes;
            var finalHeight = result.Value.finalHeight;
            var finalWidth = result.Value.finalWidth;
            var matrix = result.Value.matrix;

            var borderResults = borderTracer.Convert01BitmapToPathEdges(
                bytes,
                finalWidth,
                finalHeight,
                maxDepth);

            lastBorderResults = borderResults;
            lastMatrix = matrix;
        }
    }

    private void DrawLastBorderResult(SKCanvas canvas)
    {
        if (lastBorderResults == null)
        {
            return;
        }

        using var paint = new SKPaint
        {
            IsAntialias = true,
            Color = Colors.White.ToSKColor()
        };

        foreach (var borderResult in lastBorderResults)
        {

            using var path = SKPath.ParseSvgPathData(borderResult.d);
            path.FillType = borderResult.fillRule == BorderTracerFillRule.NonZero ? SKPathFillType.Winding : SKPathFillType.EvenOdd;

            var translateX = _x / canvas.TotalMatrix.ScaleX;
            var translateY = _y / canvas.TotalMatrix.ScaleY;
            SKMatrix translationMatrix = SKMatrix.CreateTranslation(translateX, translateY);

            // Transform the path using the translation matrix
            path.Transform(lastMatrix.ToSKMatrix());
            path.Transform(translationMatrix);

            canvas.DrawPath(path, paint);
        }
    }

    private void DrawCheckeredBackground(SKCanvas canvas, float targetWidth, float targetHeight, int squareSize)
    {
        using (var grayPaint = new SKPaint())
        using (var lighterGrayPaint = new SKPaint())
        {
            grayPaint.Color = new SKColor(247, 216, 231);
            grayPaint.IsAntialias = false;

            lighterGrayPaint.Color = new SKColor(253, 241, 246);
            lighterGrayPaint.IsAntialias = false;

            for (float x = 0; x < targetWidth; x += squareSize)
            {
                for (float y = 0; y < targetHeight; y += squareSize)
                {
                    SKRect squareRect = SKRect.Create(x, y, squareSize, squareSize);
                    bool isGraySquare = ((int)(x / squareSize) + (int)(y / squareSize)) % 2 == 0;
                    canvas.DrawRect(squareRect, isGraySquare ? grayPaint : lighterGrayPaint);
                }
            }
        }
    }

    private void DrawSvgImage(SKImageInfo info, SKCanvas canvas, float width, float height)
    {
        SKPicture picture = _embeddedSvgElement.GetPicture();

        var translateX = _x / canvas.TotalMatrix.ScaleX;
        var translateY = _y / canvas.TotalMatrix.ScaleY;

        SKMatrix translationMatrix = SKMatrix.CreateTranslation(translateX, translateY);

        // Apply the translation matrix when drawing the picture
        canvas.DrawPicture(picture, ref translationMatrix, null);

    }
    private void DrawBitmapImage(SKImageInfo info, SKCanvas canvas, float width, float height)
    {
        // Adjust the translation to account for the zoom level.
        var translateX = _x / canvas.TotalMatrix.ScaleX;
        var translateY = _y / canvas.TotalMatrix.ScaleY;

        var targetPoint = new SKPoint(translateX, translateY);

        canvas.DrawImage(_skImage, targetPoint);
    }

    private void DrawBitmapImage(SKBitmap bmp, SKCanvas canvas)
    {
        // Adjust the translation to account for the zoom level.
        var translateX = _x / canvas.TotalMatrix.ScaleX;
        var translateY = _y / canvas.TotalMatrix.ScaleY;

        var targetPoint = new SKPoint(translateX, translateY);

        canvas.DrawBitmap(bmp, targetPoint);
    }

    private void canvasViewImage_Touch(object sender, SKTouchEventArgs e)
    {
        if (_isPanStart)
        {
            panStartX = e.Location.X;
            panStartY = e.Location.Y;
        }

        if (_insertImagePageViewModel.ColorPickerSelected)
        {
            // Adjust point based on current scale and translation to map back to the original bitmap space
            SKMatrix inverseMatrix;
            _canvasTranslateMatrix.TryInvert(out inverseMatrix);

            SKPoint adjustedPoint = new SKPoint(e.Location.X - _x, e.Location.Y - _y);
            SKPoint invertedPoint = inverseMatrix.MapPoint(adjustedPoint);

            // Adjust point based on scale to find pixel in the original image space
            float imgX = invertedPoint.X / _currentScaleLevel;
            float imgY = invertedPoint.Y / _currentScaleLevel;

            if (imgX >= 0 && imgX < _skImage.Width && imgY >= 0 && imgY < _skImage.Height)
            {
                using (var bitmap = SKBitmap.FromImage(_skImage))
                {
                    SKColor color = bitmap.GetPixel((int)imgX, (int)imgY);

                    // If the pixel is mostly transparent, do not update the color
                    if (color.Alpha < 128)
                    {
                        return;
                    }

                    // Convert the picked color to a Xamarin color
                    Color selectedColor = ConvertSkColorToXamarinColor(color);
                    _lastSelectedXamarinColor = selectedColor;


                    if (DeviceInfo.Platform.Equals(DevicePlatform.Android))
                    {
                        _insertImagePageViewModel.PickedColor = _lastSelectedXamarinColor;
                    }
                }
            }
        }

        if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
        {
            e.Handled = true;
        }
        else // iOS or Android
        {
            e.Handled = false;
        }
    }

    // Helper method to convert SKColor to Xamarin Forms Color
    public Color ConvertSkColorToXamarinColor(SKColor skColor)
    {
        float r = skColor.Red / 255f;
        float g = skColor.Green / 255f;
        float b = skColor.Blue / 255f;
        return new Color(r, g, b);
    }

    #region ClearNavigationStack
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
        if (_insertImagePageViewModel != null && _insertImagePageViewModel.IsClosingWizard)
        {
            ClearNavigationStack("disappearing");
        }
    }
    #endregion
}
