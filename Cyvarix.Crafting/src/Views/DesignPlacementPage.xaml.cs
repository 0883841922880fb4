/*
 * Lets the user mark the four corners of a design in a photo and turns that region into a flat
 * image sized to the chosen hoop. After the view model initializes, the first paint loads the
 * photo with its EXIF orientation applied, fits it into the canvas and seeds four corner handles,
 * either from the view model's corners or as an inset rectangle. Touch events drag one handle at a
 * time, swap corners when opposite edges cross, and show a magnifying loupe; each change repaints.
 * The Next button builds a perspective matrix from the handles, redraws the photo through it into
 * a JPEG file and passes that path to the view model's preview command.
 */
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace Cyvarix.Crafting.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DesignPlacementPage
{
  /// <summary>
  /// Indices into _points. The order TopLeft, TopRight, BottomRight, BottomLeft runs round the
  /// quadrilateral, which is the order the default corners are added and the outline is drawn.
  /// </summary>
  private const int BottomLeft = 3;
  private const int BottomRight = 2;
  private const int TopLeft = 0;
  private const int TopRight = 1;
  /// <summary>
  /// Magnification of the loupe; it is also used, times imageScale, as the loupe's margin from the
  /// canvas edge.
  /// </summary>
  private const int ZoomLevel = 4;

  /// <summary>
  /// Corner handles in canvas pixels, filled once on the first completed paint and indexed by the
  /// constants above; OnTouch and OnNextClicked assume all four exist.
  /// </summary>
  private readonly IList<SKPoint> _points = new List<SKPoint>();

  /// <summary>
  /// The handle being dragged is drawn at alpha 153 and the others at 96, so the active one stands
  /// out.
  /// </summary>
  private static readonly SKPaint ActiveCirclePaint = new()
  {
    Color = SKColors.White.WithAlpha(153),
    Style = SKPaintStyle.Fill
  };

  private static readonly SKPaint CirclePaint = new()
  {
    Color = SKColors.White.WithAlpha(96),
    Style = SKPaintStyle.Fill
  };

  /// <summary>
  /// Shared and static; OnPaintSurface resets its StrokeWidth to one view unit in canvas pixels on
  /// every paint.
  /// </summary>
  private static readonly SKPaint LinePaint = new()
  {
    Color = SKColors.White.WithAlpha(153),
    Style = SKPaintStyle.Stroke
  };

  private static readonly SKPaint ShimPaint = new()
  {
    Color = SKColors.Black.WithAlpha(96),
    Style = SKPaintStyle.Fill
  };

  /// <summary>
  /// Index of the dragged handle, or -1 when no drag is in progress.
  /// </summary>
  private int _activePoint = -1;

  /// <summary>
  /// Finger that grabbed a handle; while set, events from other fingers are ignored.
  /// </summary>
  private long? _touchId;

  /// <summary>
  /// Upright photo, decoded lazily on the first paint; _imagew and _imageh hold its upright size.
  /// </summary>
  private SKBitmap? _image;

  private int _imageh;

  private int _imagew;

  private bool _initializeAsyncIsFinished;

  /// <summary>
  /// Previous touch position during a drag, used to move the handle by the delta; SKPoint.Empty
  /// means no drag and hides the loupe.
  /// </summary>
  private SKPoint _lastLocation = SKPoint.Empty;

  private DesignPlacementPageViewModel _viewModel = null!;

  public DesignPlacementPage(DesignPlacementPageViewModel vm)
  {
    this.InitializeComponent();
    // Setting BindingContext raises OnBindingContextChanged, which starts the view model's
    // initialization.
    this.BindingContext = vm;
  }

  protected override async void OnBindingContextChanged()
  {
    base.OnBindingContextChanged();
    this._viewModel = this.BindingContext as DesignPlacementPageViewModel;
    try
    {
      // OnPaintSurface returns early until the flag below is set, so nothing is drawn before this
      // finishes.
      await this._viewModel.InitializeAsync();
    }
    catch
    {
      // Without the view model's data there is nothing to paint, so the page is not marked ready.
      return;
    }

    this._initializeAsyncIsFinished = true;
    // Forces the first real paint, which loads the photo and seeds the handles.
    this.canvasView.InvalidateSurface();
  }

  protected override void OnAppearing()
  {
    base.OnAppearing();
  }

  private DesignPlacementPageViewModel ViewModel =>
    (DesignPlacementPageViewModel)this.BindingContext;

  /// <summary>
  /// Returns a matrix mapping the quadrilateral UL, UR, LR, LL onto the rectangle from (0,0) to
  /// size. It composes the map from size to the quad and inverts it: s shrinks size to the unit
  /// square, unit is a projective map that keeps (0,0), (1,0), (0,1) and sends (1,1) to (a,b), and
  /// cell is the affine map sending those three corners to UL, UR, LL. Example: for a
  /// parallelogram, LR lands on (1,1) in cell space, so a = b = 1, x = y = 1 and both perspective
  /// terms are 0, giving an affine result.
  /// </summary>
  private static SKMatrix ComputeMatrix
  (
    SKSize size,
    SKPoint ptUL,
    SKPoint ptUR,
    SKPoint ptLL,
    SKPoint ptLR
  )
  {
    var s = SKMatrix.CreateScale(1f / size.Width, 1f / size.Height);

    var cell = new SKMatrix
    {
      ScaleX = ptUR.X - ptUL.X,
      SkewY = ptUR.Y - ptUL.Y,
      SkewX = ptLL.X - ptUL.X,
      ScaleY = ptLL.Y - ptUL.Y,
      TransX = ptUL.X,
      TransY = ptUL.Y,
      Persp2 = 1f
    };
    cell.TryInvert(out var inv);

    // (a, b) is LR expressed in the cell's coordinates, where UL, UR and LL are (0,0), (1,0) and
    // (0,1).
    var dst = inv.MapPoint(ptLR);
    var a = dst.X;
    var b = dst.Y;
    // unit sends (1,1) to (x, y) / (x + y - 1); with these x and y that denominator equals 1 / (a
    // + b - 1), so the result is exactly (a, b).
    var x = a / (a + b - 1f);
    var y = b / (a + b - 1f);
    var unit = new SKMatrix
    {
      ScaleX = x,
      ScaleY = y,
      Persp0 = x - 1f,
      Persp1 = y - 1f,
      Persp2 = 1f
    };

    // PostConcat applies the added matrix after the current one, so points go through s, then
    // unit, then cell; the inverse then runs from the photo's quad to the output rectangle.
    var r = SKMatrix.Identity;
    r = r.PostConcat(s);
    r = r.PostConcat(unit);
    r = r.PostConcat(cell);
    r = r.Invert();

    return r;
  }

  /// <summary>
  /// Decodes the file and redraws it upright according to its EXIF origin. It returns a quality-100
  /// JPEG in a memory stream rewound to the start, together with the upright width and height.
  /// TopLeft, and any origin not listed, keeps the no-op action.
  /// </summary>
  private static Stream FixImageOrientation(string filePath, out int width, out int height)
  {
    using var codec = SKCodec.Create(filePath);
    using var original = SKBitmap.Decode(codec);

    var useWidth = original.Width;
    var    useHeight = original.Height;

    Action<SKCanvas> rotate = _ => { };
    switch (codec.EncodedOrigin)
    {
      case SKEncodedOrigin.TopRight:
        rotate = canvas => { canvas.Scale(-1, 1, useWidth / 2, useHeight / 2); };
        break;
      case SKEncodedOrigin.BottomRight:
        rotate = canvas => { canvas.RotateDegrees(180, useWidth / 2, useHeight / 2); };
        break;
      case SKEncodedOrigin.BottomLeft:
        rotate = canvas => { canvas.Scale(1, -1, useWidth / 2, useHeight / 2); };
        break;
      case SKEncodedOrigin.LeftTop:
      {
        // The four 90-degree origins swap width and height. The bitmap is drawn stretched into the
        // swapped rectangle; the scale about the centre by (H/W, W/H) restores its proportions,
        // and the rotation turns it to fill the surface. The scale signs add the mirroring that
        // separates the four cases. Example: a 4000x3000 source gives a 3000x4000 surface, and the
        // stretched draw is scaled to 4000x3000 and then rotated back to 3000x4000.
        useWidth = original.Height;
        useHeight = original.Width;
        rotate = canvas =>
        {
          canvas.RotateDegrees(90, useWidth / 2, useHeight / 2);
          canvas.Scale(useHeight * 1f / useWidth, -useWidth * 1f / useHeight, useWidth / 2, useHeight / 2);
        };
        break;
      }
      case SKEncodedOrigin.RightTop:
      {
        useWidth = original.Height;
        useHeight = original.Width;
        rotate = canvas =>
        {
          canvas.RotateDegrees(90, useWidth / 2, useHeight / 2);
          canvas.Scale(useHeight * 1f / useWidth, useWidth * 1f / useHeight, useWidth / 2, useHeight / 2);
        };
        break;
      }
      case SKEncodedOrigin.RightBottom:
      {
        useWidth = original.Height;
        useHeight = original.Width;
        rotate = canvas =>
        {
          canvas.RotateDegrees(90, useWidth / 2, useHeight / 2);
          canvas.Scale(-useHeight * 1f / useWidth, useWidth * 1f / useHeight, useWidth / 2, useHeight / 2);
        };
        break;
      }
      case SKEncodedOrigin.LeftBottom:
      {
        useWidth = original.Height;
        useHeight = original.Width;
        rotate = canvas =>
        {
          canvas.RotateDegrees(90, useWidth / 2, useHeight / 2);
          canvas.Scale(-useHeight * 1f / useWidth, -useWidth * 1f / useHeight, useWidth / 2, useHeight / 2);
        };
        break;
      }
    }

    var imageInfo = new SKImageInfo(useWidth, useHeight);
    using var surface = SKSurface.Create(imageInfo);
    using var paint = new SKPaint();
    paint.IsAntialias = true;
    paint.FilterQuality = SKFilterQuality.High;

    rotate(surface.Canvas);
    surface.Canvas.DrawBitmap(original, imageInfo.Rect, paint);

    surface.Canvas.Flush();
    using var snapShot = surface.Snapshot();
    var memoryStream = new MemoryStream();
    using var data = snapShot.Encode(SKEncodedImageFormat.Jpeg, 100);
    data.SaveTo(memoryStream);
    width = useWidth;
    height = useHeight;
    memoryStream.Position = 0;
    return memoryStream;
  }

  /// <summary>
  /// Tests whether segment AB meets segment CD. Through cross products, ua = a2/a3 is the position
  /// along AB and ub = a1/a3 the position along CD where the lines meet; both must lie in [0, 1].
  /// If C is on line AB (a1 is 0), the result is whether C's x or y falls between those of A and B.
  /// Example: A(0,0), B(2,2), C(0,2), D(2,0) give a1 = -4, a2 = -4, a3 = -8, so ua = ub = 0.5, a
  /// crossing at (1,1).
  /// </summary>
  private static bool LinesIntersect(SKPoint a, SKPoint b, SKPoint c, SKPoint d)
  {
    var line1 = new SKPoint(c.X - a.X, c.Y - a.Y);
    var line2 = new SKPoint(b.X - a.X, b.Y - a.Y);
    var line3 = new SKPoint(d.X - c.X, d.Y - c.Y);

    float a1 = line1.X * line2.Y - line1.Y * line2.X;
    float a2 = line1.X * line3.Y - line1.Y * line3.X;
    float a3 = line2.X * line3.Y - line2.Y * line3.X;

    if (a1 == 0f)
      return c.X - a.X < 0 != c.X - b.X < 0 || c.Y - a.Y < 0 != c.Y - b.Y < 0;

    // Parallel lines that are not collinear never meet.
    if (a3 == 0f)
      return false;

    var scalarDenominator = 1f / a3;
    var ua = a2 * scalarDenominator;
    var ub = a1 * scalarDenominator;

    return ua >= 0.0 && ua <= 1.0 && ub >= 0.0 && ub <= 1.0;
  }

  /// <summary>
  /// Needs a selected hoop and a completed first paint, because it reads _image, its size and all
  /// four handles. The output uses two pixels per millimetre, so a 100 x 130 mm hoop yields a 200 x
  /// 260 image.
  /// </summary>
  private void OnNextClicked(object sender, EventArgs e)
  {
    if (this.ViewModel.SelectedHoop == null)
    {
      var i18n = Application.Current?.Handler?.MauiContext?.Services.GetService<II18n>();
      // The alert is not awaited; the method returns at once.
      this.DisplayAlert
      (
        i18n.GetString2("SelectHoop", "Select Hoop", null),
        i18n.GetString2("SelectHoop_Hint", "No hoop selected.\nPlease choose a hoop before proceeding.", null),
        i18n.GetString2("OK", "OK", null)
      );

      return;
    }

    var size = new SKSize
      (this.ViewModel.SelectedHoop.WidthInMillimeter * 2, this.ViewModel.SelectedHoop.HeightInMillimeter * 2);
    var matrix = DesignPlacementPage.ComputeMatrix(size, this._points[TopLeft], this._points[TopRight], this._points[BottomLeft],
      this._points[BottomRight]);
    // The surface matches the on-screen canvas, and the photo is placed with the same fit and
    // offset as in OnPaintSurface. This keeps the handle coordinates aligned with the image when
    // the matrix maps the quad to the output rectangle.
    var info = new SKImageInfo
    {
      Height = (int)this.canvasView.CanvasSize.Height,
      Width = (int)this.canvasView.CanvasSize.Width,
      ColorType = SKImageInfo.PlatformColorType,
      AlphaType = SKAlphaType.Premul
    };
    using var surface = SKSurface.Create(info);
    var canvas = surface.Canvas;
    canvas.SetMatrix(matrix);
    var cw = this.canvasView.CanvasSize.Width;
    var ch = this.canvasView.CanvasSize.Height;
    var scale = Math.Min(cw / this._imagew,  ch / this._imageh);
    var newImgw = this._imagew * scale;
    var newImgh = this._imageh * scale;
    var iox = (cw - newImgw) / 2;
    var ioy = (ch - newImgh) / 2;
    canvas.DrawBitmap
      (_image, new SKRect( iox,  ioy, newImgw + iox, newImgh + ioy));
    // The matrix places the quad on (0,0) to size, so only that top-left rectangle is kept.
    using var image = surface.Snapshot(new SKRectI(0, 0, (int)size.Width, (int)size.Height));
    using var data = image.Encode(SKEncodedImageFormat.Jpeg, 75);
    var path = Path.Combine(FileSystem.CacheDirectory, Path.GetTempFileName());
    using (var fileStream = System.IO.File.OpenWrite(path))
    using (var dataStream = data.AsStream())
    {
      dataStream.CopyTo(fileStream);
      dataStream.Close();
      fileStream.Flush();
      fileStream.Close();
    }

    // The preview command receives the path of the written JPEG.
    this.ViewModel.Preview.Execute(path);
  }

  /// <summary>
  /// imageScale is canvas pixels per view unit, so sizes given in view units look the same at any
  /// pixel density.
  /// </summary>
  private void OnPaintSurface(object? sender, SKPaintSurfaceEventArgs e)
  {
    if (!this._initializeAsyncIsFinished)
      return;

    var info = e.Info;
    var imageScale = info.Width / (float)this.Width;

    LinePaint.StrokeWidth = 1f * imageScale;

    var surface = e.Surface;
    var canvas = surface.Canvas;

    // Loaded only once; later paints reuse the bitmap and its size.
    if (this._image == null)
    {
      using var memoryStream =
        DesignPlacementPage.FixImageOrientation(this.ViewModel.ImagePath, out this._imagew, out this._imageh);

      this._image = SKBitmap.Decode(memoryStream);
    }

    canvas.Clear();

    float sw = info.Width;
    float sh = info.Height;
    // Fits the photo inside the canvas, keeping its aspect ratio, and centres it. Example: a 1080
    // x 1920 canvas and a 4000 x 3000 photo give scale = min(0.27, 0.64) = 0.27, a 1080 x 810
    // image, iox = 0 and ioy = 555.
    var scale = Math.Min(sw / this._imagew,  sh / this._imageh);
    var newImgw = this._imagew * scale;
    var newImgh = this._imageh * scale;
    var iox = (sw - newImgw) / 2;
    var ioy = (sh - newImgh) / 2;
    canvas.DrawBitmap
      (_image, new SKRect( iox,  ioy, newImgw + iox, newImgh + ioy));

    {
      var orig = new SKPoint(iox, ioy);
      // mat applies the same scale and offset as the fitted image, so the view model's corners are
      // read as photo pixels.
      var mat = SKMatrix.CreateScale(scale, scale);
      mat.TransX = orig.X;
      mat.TransY = orig.Y;

      // Seeded only once; afterwards the handles keep their positions across repaints.
      if (!this._points.Any())
      {
        // Any stored corner means four are read by index, so Corners must then hold at least four
        // entries.
        if (this.ViewModel.Corners.Any())
        {
          this._points.Add(mat.MapPoint(new ((float)this.ViewModel.Corners[0].X,
            (float)this.ViewModel.Corners[0].Y)));
          this._points.Add(mat.MapPoint(new ((float)this.ViewModel.Corners[1].X,
            (float)this.ViewModel.Corners[1].Y)));
          this._points.Add(mat.MapPoint(new ((float)this.ViewModel.Corners[2].X,
            (float)this.ViewModel.Corners[2].Y)));
          this._points.Add(mat.MapPoint(new ((float)this.ViewModel.Corners[3].X,
            (float)this.ViewModel.Corners[3].Y)));
        }
        else
        {
          // Without stored corners, the handles start on a rectangle inset by a quarter of the
          // canvas. For 1080 x 1920 that is (270, 480), (810, 480), (810, 1440) and (270, 1440).
          this._points.Add(new ((float)(info.Width / 4), (float)(info.Height / 4)));
          this._points.Add(new ((float)(info.Width * 3 / 4), (float)(info.Height / 4)));
          this._points.Add(new ((float)(info.Width * 3 / 4), (float)(info.Height * 3 / 4)));
          this._points.Add(new ((float)(info.Width / 4), (float)(info.Height * 3 / 4)));
        }
      }
    }

    // Taken before any overlay, so the loupe magnifies the plain photo.
    using var image = surface.Snapshot();
    // An even-odd fill of the canvas rectangle plus the quad shades only the area outside the
    // quad.
    var path = new SKPath
    {
      FillType = SKPathFillType.EvenOdd
    };

    path.MoveTo(0, 0);
    path.LineTo(info.Width, 0);
    path.LineTo(info.Width, info.Height);
    path.LineTo(0, info.Height);
    path.Close();
    path.MoveTo(this._points[TopLeft]);
    path.LineTo(this._points[TopRight]);
    path.LineTo(this._points[BottomRight]);
    path.LineTo(this._points[BottomLeft]);
    path.Close();
    canvas.DrawPath(path, DesignPlacementPage.ShimPaint);

    path = new SKPath();
    path.MoveTo(this._points[TopLeft]);
    path.LineTo(this._points[TopRight]);
    path.LineTo(this._points[BottomRight]);
    path.LineTo(this._points[BottomLeft]);
    path.Close();
    canvas.DrawPath(path, DesignPlacementPage.LinePaint);

    canvas.DrawCircle
      (this._points[TopLeft], 24f * imageScale, this._activePoint == TopLeft ? DesignPlacementPage.ActiveCirclePaint : DesignPlacementPage.CirclePaint);
    canvas.DrawCircle
      (this._points[TopRight], 24f * imageScale, this._activePoint == TopRight ? DesignPlacementPage.ActiveCirclePaint : DesignPlacementPage.CirclePaint);
    canvas.DrawCircle
    (this._points[BottomRight], 24f * imageScale,
      this._activePoint == BottomRight ? DesignPlacementPage.ActiveCirclePaint : DesignPlacementPage.CirclePaint);
    canvas.DrawCircle
    (this._points[BottomLeft], 24f * imageScale,
      this._activePoint == BottomLeft ? DesignPlacementPage.ActiveCirclePaint : DesignPlacementPage.CirclePaint);

    if (this._lastLocation.IsEmpty)
      return;

    // Loupe diameter is a quarter of the canvas width, clamped between 72 and 96 view units.
    // Example: width 1080 at imageScale 3 gives max(216, 270) = 270, then min(270, 288) = 270.
    var canvasSize = Math.Min(Math.Max(72f * imageScale, info.Width / 4), 96f * imageScale);
    // Sits in the top corner on the side opposite the finger: the right side when the finger is in
    // the left half, the left side otherwise.
    var canvasLeft = this._lastLocation.X < info.Width / 2 ? info.Width - canvasSize - ZoomLevel * imageScale : ZoomLevel * imageScale;
    var canvasTop = ZoomLevel * imageScale;

    canvas.Save();
    canvas.ClipRoundRect
    (
      new(SKRect.Create(canvasLeft, canvasTop, canvasSize, canvasSize), canvasSize / 2,
        canvasSize / 2), SKClipOperation.Intersect, false);
    var center = new SKPoint(canvasLeft + canvasSize / 2, canvasTop + canvasSize / 2);
    canvas.DrawCircle(center, canvasSize / 2, new()
    {
      Color = SKColor.Parse("#333333"),
      Style = SKPaintStyle.Fill
    });
    // The snapshot is drawn ZoomLevel times larger and shifted so that the active handle lands at
    // the loupe centre: a point px maps to canvasLeft - px*4 + size/2 + px*4 = canvasLeft +
    // size/2.
    canvas.DrawImage
    (
      image,
      new SKRect
        (
          canvasLeft - this._points[this._activePoint].X * ZoomLevel + canvasSize / 2, canvasTop - this._points[this._activePoint].Y * ZoomLevel + canvasSize / 2,
          canvasLeft + (info.Width - this._points[this._activePoint].X) * ZoomLevel + canvasSize / 2,
          canvasTop + (info.Height - this._points[this._activePoint].Y) * ZoomLevel + canvasSize / 2
        )
    );
    canvas.Restore();

    // The ring and dot are drawn after Restore, so the circular clip does not cut the ring's
    // stroke.
    canvas.DrawCircle
    (
      center,
      canvasSize / 2,
      new()
      {
        Color = SKColors.White,
        StrokeWidth = 2 * imageScale,
        Style = SKPaintStyle.Stroke
      }
    );

    canvas.DrawCircle (center, 2 * imageScale, new()
    {
      Color = SKColors.White,
      Style = SKPaintStyle.Fill
    });
  }

  /// <summary>
  /// A press grabs the handle whose hit square contains it. Moves shift that handle by the finger's
  /// delta, clamped to the canvas. Release or cancel ends the drag. Events it does not use return
  /// without setting Handled or repainting.
  /// </summary>
  private void OnTouch(object? sender, SKTouchEventArgs e)
  {
    var view = sender as SKCanvasView;
    var scale = view!.CanvasSize.Width / (float)this.Width;
    if (this._touchId.HasValue && e.Id != this._touchId.Value)
      return;
    if (e.ActionType == SKTouchAction.Pressed)
    {
      // A press away from every handle is left unhandled and starts no drag.
      if (!this.SetActive(e.Location, 24 * scale))
        return;

      this._touchId = e.Id;
      this._lastLocation = e.Location;
      // The buttons stay hidden for the drag and reappear on release or cancel.
      this.next.IsVisible = this.selectHoop.IsVisible = this.back.IsVisible = this.home.IsVisible = false;
    }
    else if (e.ActionType == SKTouchAction.Released
             || e.ActionType == SKTouchAction.Cancelled)
    {
      this._lastLocation = SKPoint.Empty;
      this._activePoint = -1;
      this._touchId = null;
      this.next.IsVisible = this.selectHoop.IsVisible = this.back.IsVisible = this.home.IsVisible = true;
    }
    else if (e.ActionType == SKTouchAction.Moved && this._activePoint != -1)
    {
      var dx = e.Location.X - this._lastLocation.X;
      var dy = e.Location.Y - this._lastLocation.Y;
      // The handle moves by the finger's delta instead of jumping to the finger, which keeps the
      // grab offset inside the hit square.
      var touchPoint = new SKPoint(this._points[this._activePoint].X + dx, this._points[this._activePoint].Y + dy);
      touchPoint.X = Math.Max(touchPoint.X, 0);
      touchPoint.X = Math.Min(touchPoint.X, view.CanvasSize.Width);
      touchPoint.Y = Math.Max(touchPoint.Y, 0);
      touchPoint.Y = Math.Min(touchPoint.Y, view.CanvasSize.Height);
      this._points[this._activePoint] = touchPoint;

      // If the top edge TL-TR meets the bottom edge BL-BR, TopLeft and BottomLeft trade places.
      // SetActive then re-picks the handle under the finger, whose index may have changed, so the
      // drag continues on it.
      if (DesignPlacementPage.LinesIntersect(this._points[TopLeft], this._points[TopRight], this._points[BottomLeft], this._points[BottomRight]))
      {
        var point = new SKPoint(this._points[TopLeft].X, this._points[TopLeft].Y);
        this._points[TopLeft] = this._points[BottomLeft];
        this._points[BottomLeft] = point;
        this.SetActive(e.Location, 24 * scale);
      }

      // Same for the left edge TL-BL meeting the right edge TR-BR, this time swapping BottomRight
      // and BottomLeft.
      if (DesignPlacementPage.LinesIntersect(this._points[TopLeft], this._points[BottomLeft], this._points[TopRight], this._points[BottomRight]))
      {
        var point = new SKPoint(this._points[BottomRight].X, this._points[BottomRight].Y);
        this._points[BottomRight] = this._points[BottomLeft];
        this._points[BottomLeft] = point;
        this.SetActive(e.Location, 24 * scale);
      }

      this._lastLocation = e.Location;
    }
    else
    {
      return;
    }

    e.Handled = true;
    view.InvalidateSurface();
  }

  /// <summary>
  /// Selects the handle whose square of half-side radius contains the location and stores its index
  /// in _activePoint.
  /// </summary>
  private bool SetActive(SKPoint location, float radius)
  {
    var index = -1;
    // The loop stops at the first hit, so overlapping handles resolve to the lower index.
    for (var i = 0; i < this._points.Count && index == -1; i++)
    {
      var p = this._points[i];
      if (new SKRect(p.X - radius, p.Y - radius, p.X + radius, p.Y + radius).Contains(location))
        index = i;
    }

    this._activePoint = index;

    // A miss leaves the index at -1, so false is returned.
    return index != -1;
  }
}
