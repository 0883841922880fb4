/*
 * Shows the fabric patches to be sent to the cutter, drawing each one on a SkiaSharp canvas whose
 * binding context is a QuiltPatches item. The constructor makes the injected view model the page's
 * binding context and hands it the theme color from the application resources. Each paint pass
 * scales the patch to fit its canvas, picks an outline for its shape type, then fills and strokes
 * it. Arriving at the page clears the view model's IsNavigated flag.
 */
namespace quasaBex.Quilting.Views;

using CommunityToolkit.Mvvm.ComponentModel;
using SkiaSharp;
using quasaBex.Quilting.ViewModels;
using quasaBex.Quilting.Views.Controls;
using quasaBex.Quilting.Models.SendToCrafting;
/// <summary>
/// A page for viewing the fabric cuts that will be sent to the cutter
/// </summary>
public partial class SendToCraftingOverview : ContentPage
{
    private readonly SendToCraftingOverviewViewModel ViewModel;

    public SendToCraftingOverview(SendToCraftingOverviewViewModel viewModel)
    {
        InitializeComponent();

        BindingContext = ViewModel = viewModel;
        // The as-cast leaves ThemeColor null when there is no current application or the resource
        // is not a Color.
        ViewModel.ThemeColor = Microsoft.Maui.Controls.Application.Current?.Resources["ThemeColor"] as Color;
    }

    private void SKCanvasView_PaintSurface(object sender, SkiaSharp.Views.Maui.SKPaintSurfaceEventArgs e)
    {
        SKCanvas canvas = e.Surface.Canvas;
        // Any other binding context leaves the surface unpainted.
        if ((sender as SkiaSharp.Views.Maui.Controls.SKCanvasView)?.BindingContext is QuiltPatches patch)
        {
            canvas.Clear();
            var canvasWidth = e.Info.Width;
            var canvasHeight = e.Info.Height;

            bool isBlock = patch.FabricYardage.Shape.QuiltAreaType == Models.Quilt.QuiltAreaItemType.Block;

            float shapeWidth = patch.FabricYardage.Shape.Width;
            // Non-block pieces are drawn as a strip five times as tall as wide, so width 2 gives
            // height 10.
            float shapeHeight = isBlock ? patch.FabricYardage.Shape.Height : shapeWidth * 5;

            if(patch.FabricYardage.Shape.QuiltAreaType == Models.Quilt.QuiltAreaItemType.Sashing)
            {
                // A square sashing piece is shown as a 5 by 5 square, overriding the strip height
                // set above.
                if(patch.FabricYardage.Shape.Width == patch.FabricYardage.Shape.Height)
                { 
                    shapeWidth = shapeHeight = 5;
                }
            }

            var shape = patch.FabricYardage;
            var scaleX = (float)canvasWidth / shapeWidth;
            var scaleY = (float)canvasHeight / shapeHeight;
            // The smaller factor keeps the aspect ratio: a 4 by 10 block on a 200 by 100 canvas
            // gets scale 10, draws 40 by 100 and shifts right by 80.
            var scale = Math.Min(scaleX, scaleY);
            var scaledShapeWidth = shapeWidth * scale;
            var scaledShapeHeight = shapeHeight * scale;

            // Calculate the translation to center the shape
            var translateX = isBlock ? (canvasWidth - scaledShapeWidth) / 2 : 0;
            var translateY = (canvasHeight - scaledShapeHeight) / 2;
            // Translating before scaling keeps the offset in pixels rather than shape units.
            canvas.Translate(translateX, translateY);
            canvas.Scale(scale);
            using var fillPaint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = GetSKColorFromString(patch.FabricYardage.Shape.Fabric.Color),
                IsAntialias = true
            };

            using var strokePaint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse("#636363"),
                IsAntialias = true
            };

            // The shape's own points are used unless a triangle, diamond or non-block type
            // replaces them below.
            SKPoint[] shapePoints = shape.Shape.Points.ToArray();
            if (shape.Shape.Type == Helpers.PatchShape.Triangle)
            {
                // These points use the shape's stored size, not the adjusted shapeWidth and
                // shapeHeight.
                shapePoints = [
                    new SKPoint(0, 0), 
                    new SKPoint(0, shape.Shape.Height), 
                    new SKPoint(shape.Shape.Width, shape.Shape.Height)];
            }
            else if (shape.Shape.Type == Helpers.PatchShape.Diamond)
            {
                float centerX = shape.Shape.Width / 2;
                float centerY = shape.Shape.Height / 2;
                shapePoints = [
                    new SKPoint (centerX, 0),
                    new SKPoint (shape.Shape.Width, centerY),
                    new SKPoint(centerX, shape.Shape.Height),
                    new SKPoint (0, centerY)];
            }
            else if (!isBlock)
            {
                shapePoints = [
                    new SKPoint (0, 0), 
                    new SKPoint (shapeWidth, 0), 
                    new SKPoint (shapeWidth, shapeHeight), 
                    new SKPoint(0, shapeHeight)];
            }             

            using var path = new SKPath();
            // Closing the polygon lets the stroke draw the last edge back to the first point.
            path.AddPoly(shapePoints, true);

            canvas.DrawPath(path, fillPaint);
                
            // Stroking after filling keeps the grey outline on top of the fabric color.
            canvas.DrawPath(path, strokePaint);

        }
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        // Logic to run when the Page is navigated to
        if (ViewModel != null)
        {
            ViewModel.IsNavigated = false;
        }
    }

    private static SKColor GetSKColorFromString(string colorValue)
    {
        // Unparseable color strings fall back to white.
        if (SKColor.TryParse(colorValue, out var color))
        {
            return color;
        }
        return SKColors.White;
    }

}
