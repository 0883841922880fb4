using CraftingDocumentNS;
using quasaBex.Quilting.Models.SendToCrafting;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace quasaBex.Quilting.Views.Controls;

/// <summary>A cut document drawn on its mat: the mat outline and the outline of each piece.</summary>
public class CutPreviewCanvas : SKCanvasView
{
	public static readonly BindableProperty CraftingDocumentProperty = Bp.Create<CutPreviewCanvas, ICraftingDocument>(nameof(CraftingDocument), null, Redraw);
	public static readonly BindableProperty SelectedMatProperty = Bp.Create<CutPreviewCanvas, CuttingMat>(nameof(SelectedMat), null, Redraw);
	public static readonly BindableProperty CurrentUnitProperty = Bp.Create<CutPreviewCanvas, string>(nameof(CurrentUnit), null, Redraw);
	public static readonly BindableProperty StrokeProperty = Bp.Create<CutPreviewCanvas, Color>(nameof(Stroke), Colors.Black, Redraw);
	/// <summary>
	/// Width and height both follow the dimension, so the view stays square.
	/// </summary>
	public static readonly BindableProperty CanvasDimensionProperty = Bp.Create<CutPreviewCanvas, double>(nameof(CanvasDimension), 0d,
		(b, o, n) => { ((View)b).WidthRequest = ((View)b).HeightRequest = (double)n; Redraw(b, o, n); });

	static void Redraw(BindableObject bindable, object oldValue, object newValue) => ((CutPreviewCanvas)bindable).InvalidateSurface();

	public ICraftingDocument CraftingDocument { get => (ICraftingDocument)GetValue(CraftingDocumentProperty); set => SetValue(CraftingDocumentProperty, value); }
	public CuttingMat SelectedMat { get => (CuttingMat)GetValue(SelectedMatProperty); set => SetValue(SelectedMatProperty, value); }
	public string CurrentUnit { get => (string)GetValue(CurrentUnitProperty); set => SetValue(CurrentUnitProperty, value); }
	public Color Stroke { get => (Color)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
	public double CanvasDimension { get => (double)GetValue(CanvasDimensionProperty); set => SetValue(CanvasDimensionProperty, value); }

	protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
	{
		var canvas = e.Surface.Canvas;
		// Cleared before the null check, so with no document the canvas is left blank.
		canvas.Clear();
		if (CraftingDocument is null)
			return;
		// The mat's size takes precedence over the document's, so the mat outline fills the view.
		float width = SelectedMat?.WidthInMm ?? CraftingDocument.WidthInMm, height = SelectedMat?.HeightInMm ?? CraftingDocument.HeightInMm;
		// One scale for both axes keeps the proportions. Example: a 600 × 400 pixel view with a
		// 304.8 × 609.6 mm mat takes min(1.97, 0.66) ≈ 0.66.
		canvas.Scale(Math.Min(e.Info.Width / width, e.Info.Height / height));
		using var paint = new SKPaint { Style = SKPaintStyle.Stroke, Color = (Stroke ?? Colors.Black).ToSKColor(), IsAntialias = true };
		canvas.DrawRect(0, 0, width, height, paint);
		// Each piece is shown as its bounding rectangle. Elements without bounds are skipped.
		foreach (var element in CraftingDocument.Elements)
			if (element.getElementBounds() is { } bounds)
				canvas.DrawRect(bounds, paint);
	}
}
