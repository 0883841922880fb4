// Stand-in for SkiaSharp.Views.Maui.Controls: SKCanvasView draws into a real raster SKSurface of its
// size when invalidated and raises PaintSurface; touches come in through ISKCanvasViewController.OnTouch.
using SkiaSharp.Views.Maui;

namespace SkiaSharp.Views.Maui.Controls
{
	public interface ISKCanvasViewController : IViewController
	{
		void OnTouch(SKTouchEventArgs e);
	}

	public class SKCanvasView : View, ISKCanvasViewController
	{
		SKImage? lastImage;

		public static readonly BindableProperty IgnorePixelScalingProperty = BindableProperty.Create(nameof(IgnorePixelScaling), typeof(bool), typeof(SKCanvasView), false);
		public static readonly BindableProperty EnableTouchEventsProperty = BindableProperty.Create(nameof(EnableTouchEvents), typeof(bool), typeof(SKCanvasView), false);

		public bool IgnorePixelScaling { get => (bool)GetValue(IgnorePixelScalingProperty); set => SetValue(IgnorePixelScalingProperty, value); }
		public bool EnableTouchEvents { get => (bool)GetValue(EnableTouchEventsProperty); set => SetValue(EnableTouchEventsProperty, value); }

		/// <summary>Pixel size of the last surface drawn.</summary>
		public SKSize CanvasSize { get; private set; }

		public event EventHandler<SKPaintSurfaceEventArgs>? PaintSurface;
		public event EventHandler<SKTouchEventArgs>? Touch;

		/// <summary>
		/// Draws now: a surface of the laid-out size (or the requested size before layout) is handed to
		/// <see cref="OnPaintSurface"/>. Nothing is drawn while that size is zero.
		/// </summary>
		public void InvalidateSurface()
		{
			var w = (int)Math.Ceiling(Width > 0 ? Width : Math.Max(WidthRequest, 0));
			var h = (int)Math.Ceiling(Height > 0 ? Height : Math.Max(HeightRequest, 0));
			if (w <= 0 || h <= 0) return;
			var info = new SKImageInfo(w, h, SKColorType.Rgba8888, SKAlphaType.Premul);
			using var surface = SKSurface.Create(info);
			if (surface is null) return;
			CanvasSize = new SKSize(w, h);
			OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
			surface.Canvas.Flush();
			var image = surface.Snapshot();
			Interlocked.Exchange(ref lastImage, image)?.Dispose();
		}

		/// <summary>A copy of the image last drawn, or null before the first draw.</summary>
		public SKBitmap? Snapshot() => lastImage is { } image ? SKBitmap.FromImage(image) : null;

		protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);

		protected virtual void OnTouch(SKTouchEventArgs e) => Touch?.Invoke(this, e);

		void ISKCanvasViewController.OnTouch(SKTouchEventArgs e)
		{
			if (EnableTouchEvents) OnTouch(e);
		}
	}
}

namespace SkiaSharp.Views.Maui.Controls.Hosting
{
	public static class AppHostBuilderExtensions
	{
		public static MauiAppBuilder UseSkiaSharp(this MauiAppBuilder builder) => builder;
	}
}
