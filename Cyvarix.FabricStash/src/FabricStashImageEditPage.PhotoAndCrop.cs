using Cyvarix.FabricStash.Helpers;
using SkiaSharp;
using SkiaSharp.Views.Maui;

namespace Cyvarix.FabricStash.Views;

/// <summary>
/// The photo, its zoom display and the crop tool.
/// </summary>
public partial class FabricStashImageEditPage
{
    /// <summary>Shows the photo once the view model has it.</summary>
    void InitPage()
    {
        // Reloads on every Image change; the direct call below covers an image that was set before
        // this subscription.
        ViewModel.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(ViewModel.Image))
                LoadImage();
        };
        LoadImage();
    }

    void LoadImage()
    {
        _imageBitmap = ViewModel.Image;
        // A new photo resets the zoom and drops the old scale line and crop rectangle, so the next
        // crop paint falls back to the whole photo.
        _currentMatrix = SKMatrix.CreateIdentity();
        _isLineInitialized = false;
        _cropRect = SKRect.Empty;
        UpdateZoomLevelDisplay();
        FabricStashScaleCanvasView.InvalidateSurface();
    }

    /// <summary>Shows the zoom level (after a zoom in or out, or a reset).</summary>
    void UpdateZoomLevelDisplay(bool isZoomIn = false, bool isReset = false, bool isAnimated = false) => ZoomLevelLabel.Text = $"{Math.Round(_currentMatrix.ScaleX * 100)}%";

    void FabricStashScaleCanvasView_SizeChanged(object sender, EventArgs e) => FabricStashScaleCanvasView.InvalidateSurface();

    void CropScreen_SizeChanged(object sender, EventArgs e) => FabricStashCropCanvasView.InvalidateSurface();

    /// <summary>
    /// First call: from the scale to the crop tool (the scale line gives the photo's pixels per unit).
    /// Second call: cuts the photo to the crop rectangle.
    /// </summary>
    void CropImage()
    {
        // Nothing can be measured before the photo has a laid-out width, and a zero width would
        // divide by zero below.
        if (_imageBitmap is null || _imageDestRect.Width <= 0)
            return;
        if (!FabricStashCropCanvasView.IsVisible)
        {
            // Converts the line from screen units to photo pixels: a 200-unit line over a 400-wide
            // display of a 2000-pixel photo gives 1000.
            ViewModel.ScaleLinePixels = _scaleLineLength * _imageBitmap.Width / _imageDestRect.Width;
            FabricStashScaleCanvasView.IsVisible = false;
            FabricStashCropCanvasView.IsVisible = true;
            FabricStashCropCanvasView.InvalidateSurface();
            return;
        }
        // Maps the crop from canvas to photo pixels, relative to the unzoomed photo: a 1000-pixel
        // photo drawn 500 wide gives scale 2, so a crop edge 50 units in becomes pixel 100.
        float scale = _imageBitmap.Width / _baseImageDestRect.Width;
        var rect = SKRectI.Round(new SKRect((_cropRect.Left - _baseImageDestRect.Left) * scale, (_cropRect.Top - _baseImageDestRect.Top) * scale,
            (_cropRect.Right - _baseImageDestRect.Left) * scale, (_cropRect.Bottom - _baseImageDestRect.Top) * scale));
        ViewModel.Crop(rect);
    }

    void OnFabricStashCropCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs e)
    {
        var canvas = e.Surface.Canvas;
        canvas.Clear();
        if (_imageBitmap is null)
            return;
        _canvasBoundRect = new SKRect(0, 0, e.Info.Width, e.Info.Height);
        // Fits the photo inside the margins without distortion, then centres it: a 1000x500 photo
        // on a 600x600 canvas with margin 50 gets scale 0.5 and is drawn 500x250 at (50,175).
        float scale = Math.Min((e.Info.Width - 2 * _imageMargin) / _imageBitmap.Width, (e.Info.Height - 2 * _imageMargin) / _imageBitmap.Height);
        float left = (e.Info.Width - scale * _imageBitmap.Width) / 2, top = (e.Info.Height - scale * _imageBitmap.Height) / 2;
        _baseImageDestRect = new SKRect(left, top, left + scale * _imageBitmap.Width, top + scale * _imageBitmap.Height);
        if (_cropRect.IsEmpty)
            _cropRect = _baseImageDestRect;
        canvas.DrawBitmap(_imageBitmap, _baseImageDestRect);
        using var shade = new SKPaint { Color = new SKColor(0, 0, 0, 120) };
        // Even-odd fill shades the photo only outside the crop rectangle.
        using var path = new SKPath { FillType = SKPathFillType.EvenOdd };
        path.AddRect(_baseImageDestRect);
        path.AddRect(_cropRect);
        canvas.DrawPath(path, shade);
        using var stroke = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColors.White, StrokeWidth = _strokeThickness };
        canvas.DrawRect(_cropRect, stroke);
    }

    /// <summary>Drags a corner of the crop rectangle, or moves it; it stays on the photo.</summary>
    void OnFabricStashCropCanvasViewTouch(object sender, SKTouchEventArgs e)
    {
        var p = e.Location;
        switch (e.ActionType)
        {
            case SKTouchAction.Pressed:
                bool Near(float x, float y) => Math.Abs(p.X - x) <= _cropHandleSize && Math.Abs(p.Y - y) <= _cropHandleSize;
                // Corners are tested before the interior, so a press near a corner resizes rather
                // than moves.
                _dragMode = Near(_cropRect.Left, _cropRect.Top) ? DragMode.TopLeft : Near(_cropRect.Right, _cropRect.Top) ? DragMode.TopRight
                    : Near(_cropRect.Left, _cropRect.Bottom) ? DragMode.BottomLeft : Near(_cropRect.Right, _cropRect.Bottom) ? DragMode.BottomRight
                    : _cropRect.Contains(p) ? DragMode.Move : DragMode.None;
                _isDragging = _dragMode != DragMode.None;
                _dragStartPoint = p;
                break;
            case SKTouchAction.Moved when _isDragging:
                float dx = p.X - _dragStartPoint.X, dy = p.Y - _dragStartPoint.Y;
                var r = _cropRect;
                switch (_dragMode)
                {
                    case DragMode.Move: r.Offset(dx, dy); break;
                    case DragMode.TopLeft: r.Left += dx; r.Top += dy; break;
                    case DragMode.TopRight: r.Right += dx; r.Top += dy; break;
                    case DragMode.BottomLeft: r.Left += dx; r.Bottom += dy; break;
                    case DragMode.BottomRight: r.Right += dx; r.Bottom += dy; break;
                }
                // A step that would leave the photo or make a side no larger than the handle is
                // dropped whole, which also keeps corners from crossing over.
                if (r.Width > _cropHandleSize && r.Height > _cropHandleSize && _baseImageDestRect.Contains(r))
                    _cropRect = r;
                // dx and dy are measured from the previous move, not from the press.
                _dragStartPoint = p;
                FabricStashCropCanvasView.InvalidateSurface();
                break;
            case SKTouchAction.Released or SKTouchAction.Cancelled:
                _isDragging = false;
                _dragMode = DragMode.None;
                break;
        }
        e.Handled = true;
    }
}
