using System.Reflection;
using SkiaSharp;
using Svg.Skia;
using SkiaSharp.Views.Maui;
using SkiaSharp.Extended.UI.Controls;
using Cyvarix.Crafting.ViewModels;
#if ANDROID
using Android.OS;
using Android.Views;
using Android.Widget;
#endif
using CommunityToolkit.Maui.Core.Extensions;
using Microsoft.Maui.Controls.Shapes;
#if WINDOWS
using Microsoft.UI.Input;
#endif
using System.Runtime.CompilerServices;
#if WINDOWS
using Windows.System;
#endif
using Cyvarix.Crafting.ViewModels.Modals;
using Microsoft.Maui.Platform;
using SkiaSharp.Views.Maui.Controls;

namespace Cyvarix.Crafting.Views;

public partial class CraftingProjectForQuilt : ContentPage, ITouchCanvasViewHandlerDelegate
{
    /// <summary>
    /// The view matrix for a draw matrix: the draw matrix followed by the mapping of the mat onto the canvas view.
    /// </summary>
    SKMatrix MapMatrix(SKMatrix drawMatrix)
    {
        double density = DeviceDisplay.MainDisplayInfo.Density;
        return drawMatrix.PostConcat(CalculateMatrix(canvasView.Width * density, canvasView.Height * density,
            _viewModel.CraftingMatWidthInMm, _viewModel.CraftingMatHeightInMm, drawMatrix));
    }

    #region ZoomMaterial
    void OnZoom(double percentage)
    {
        CraftingProjectForQuiltViewModel vm = this._viewModel;
        SKCanvasView cv = this.canvasView;

        if (vm == null || cv == null)
            return;

        double newZoom = percentage / 100.0;

        double currentDisplayScale = DeviceDisplay.MainDisplayInfo.Density;

        float cw = (float)(cv.Width * currentDisplayScale);
        float ch = (float)(cv.Height * currentDisplayScale);

        SKMatrix invertedMatrix = MapMatrix(this._viewModel.DrawMatrix).Invert();
        var pivot = invertedMatrix.MapPoint(cw * 0.5f, ch * 0.5f);
        var scaleMatrix = this._viewModel.DrawMatrix.PostConcat(SKMatrix.CreateScale((float)newZoom, (float)newZoom));

        var pivot2 = MapMatrix(scaleMatrix).MapPoint(pivot);

        var mtx2 = scaleMatrix.PostConcat(SKMatrix.CreateTranslation(cw * 0.5f - pivot2.X, ch * 0.5f - pivot2.Y));

        this._viewModel.DrawMatrix = mtx2;
    }
    #endregion

    private Stream GetImageStream(String svgName)
    {
        if (this._viewModel.MeasurementUnits == MeasurementUnitsEnum.Imperial)
        {
            svgName += "_inch";
        }
        var assembly = GetType().GetTypeInfo().Assembly;
        var resourceID = $"Cyvarix.Crafting.Resources.Crafting.{svgName}.svg";

        // Retrieve the stream from the embedded resource.
        var stream = assembly.GetManifestResourceStream(resourceID);
        return stream;
    }
    private void LoadSvg(String svgName)
    {
        try
        {
            var stream = GetImageStream(svgName);
            if (stream != null)
            {
                this.svgCraftingMat = new SKSvg();
                using (stream)
                {
                    this.svgCraftingMat.Load(stream);
                }
            }
        }
        catch (Exception)
        {
            this.svgCraftingMat = null;
        }
    }

    [Obsolete]
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        if (DeviceInfo.Platform != DevicePlatform.WinUI && DeviceInfo.Platform != DevicePlatform.Android)
        {
            helpView.HeightRequest = mainGrid.Height;
            helpView.WidthRequest = mainGrid.Width;
        }

        if (width < height)
        {
            this.preview.SetValue(Grid.RowSpanProperty, 2);
            this.preview.SetValue(Grid.ColumnSpanProperty, 3);

            this.settings.SetValue(Grid.RowProperty, 2);
            this.settings.SetValue(Grid.RowSpanProperty, 1);

            this.settings.SetValue(Grid.ColumnProperty, 0);
            this.settings.SetValue(Grid.ColumnSpanProperty, 3);
        }
        else
        {
            this.preview.SetValue(Grid.RowSpanProperty, 3);
            this.preview.SetValue(Grid.ColumnSpanProperty, 1);

            this.settings.SetValue(Grid.RowProperty, 0);
            this.settings.SetValue(Grid.RowSpanProperty, 3);

            this.settings.SetValue(Grid.ColumnProperty, 2);
            this.settings.SetValue(Grid.ColumnSpanProperty, 1);
        }

        int counter = ++_zoomToCanvasInSizingCounter;
        Device.StartTimer(TimeSpan.FromMilliseconds(5), () =>
        {
            if (counter == _zoomToCanvasInSizingCounter)
            {
                ZoomToCanvas();
            }
            return false;
        });
    }

    static SKMatrix CalculateMatrix(double viewWidth, double viewHeight, double svgViewBoxWidth, double svgViewBoxHeight, SKMatrix drawMatrix)
    {
        // Calculate translation to position view in centre
        var xTranslate = viewWidth / 2 - svgViewBoxWidth / 2;
        var yTranslate = viewHeight / 2 - svgViewBoxHeight / 2;
        return drawMatrix.PreConcat(SKMatrix.CreateTranslation((float)xTranslate, (float)yTranslate));

    }

    private void SwitchFlipForReverseCuttingToggled(object sender, ToggledEventArgs e)
    {
        if (this._viewModel != null)
        {
            this._viewModel.OnFlipForReverseCuttingToggled();
        }
    }
    private void DrawCraftingMat(SKCanvas canvas, SKMatrix mtx)
    {
        if (this.svgCraftingMat != null)
        {
            using (new SKAutoCanvasRestore(canvas, true))
            {
                var xScale = this._viewModel.CraftingMatWidthInMm / (this.svgCraftingMat.Picture.CullRect.Width - 108);
                var yScale = this._viewModel.CraftingMatHeightInMm / (this.svgCraftingMat.Picture.CullRect.Height - 108);
                var scaleMatrix = SKMatrix.CreateScale(xScale, yScale);

                var trans = 19.05f;

                scaleMatrix = scaleMatrix.PostConcat(SKMatrix.CreateTranslation(-trans, -trans));
                canvas.SetMatrix(mtx);
                canvas.DrawPicture(this.svgCraftingMat.Picture, ref scaleMatrix);
            }
        }
    }
    private void DrawCraftingMaterial(SKCanvas canvas, Color craftingMaterialColor, SKMatrix mtx)
    {
        var fillColor = craftingMaterialColor.ToSKColor();
        fillColor = new SKColor(fillColor.Red, fillColor.Green, fillColor.Blue, (byte)(fillColor.Alpha * 0.75));

        using (new SKAutoCanvasRestore(canvas, true))
        {
            canvas.SetMatrix(mtx);
            canvas.DrawRect(0, 0, _viewModel.MaterialSizeWidthInMm, _viewModel.MaterialSizeHeightInMm, new SKPaint() { Color = fillColor });

        }
    }


    private void DrawCraftingBorder(SKCanvas canvas, SKMatrix mtx)
    {
        var borderColor = new SKColor(111, 149, 93);
        var highlightBorderColor = new SKColor(195, 41, 28);

        bool CommandsRequired = _preferences.Get("CommandsRequired", false);
        HalfInchMarginValue = CommandsRequired ? 5 : 12;

        bool IsWithinViewBorder = _viewModel.CheckElementOutSide();

        using (new SKAutoCanvasRestore(canvas, true))
        {
            var borderHeight = _viewModel.MaterialSizeHeightInMm - (HalfInchMarginValue + 3);
            var borderWidth = _viewModel.MaterialSizeWidthInMm - 3;
            canvas.SetMatrix(mtx);
            canvas.DrawRect(3, HalfInchMarginValue + 3, borderWidth - 5, borderHeight - 5,
            new SKPaint()
            {
                Style = SKPaintStyle.Stroke,
                Color = IsWithinViewBorder ? highlightBorderColor : borderColor,
                StrokeWidth = 3,
                IsAntialias = true
            });
        }
    }


    private void DrawDefaultCraftingBorder(SKCanvas canvas, SKMatrix mtx)
    {
        var borderColor = new SKColor(111, 149, 93);
        var highlightBorderColor = new SKColor(195, 41, 28);
        bool IsWithinViewBorder = _viewModel.CheckElementOutSide();

        bool CommandsRequired = _preferences.Get("CommandsRequired", false);
        MatlessMarginYValue = CommandsRequired ? 18 : 26;
        MatlessMarginXValue = CommandsRequired ? 12 : 15;

        using (new SKAutoCanvasRestore(canvas, true))
        {
            var borderHeight = _viewModel.MaterialSizeHeightInMm - 3;
            var borderWidth = _viewModel.MaterialSizeWidthInMm - 3;
            var top = 3;
            var left = 3;
            var bottomHeight = borderHeight - 5;
            var rightWidth = borderWidth - 5;

            canvas.SetMatrix(mtx);
            canvas.DrawRect(left, top, rightWidth, bottomHeight,
            new SKPaint()
            {
                Style = SKPaintStyle.Stroke,
                Color = IsWithinViewBorder ? highlightBorderColor : borderColor,
                StrokeWidth = 3,
                IsAntialias = true,

            });
        }
    }

    private void UpdateZoom(SKRect? zoomSelectedRectangle, SKRect zoomCanvasRectangle, float zoomPaddingOnEachSideInMm, float docCoordinateCentreX, float docCoordinateCentreY)
    {
        double currentDisplayScale = DeviceDisplay.MainDisplayInfo.Density;
        float canvasWidthInPixels = (float)(this.canvasView.Width * currentDisplayScale);
        float canvasHeightInPixels = (float)(this.canvasView.Height * currentDisplayScale);

        float zoomPaddingTotalInMm = zoomPaddingOnEachSideInMm * 2;
        float zoomPaddingTotalInDips = zoomPaddingTotalInMm / 25.4f * 160f;
        float zoomPaddingTotalInDipsInPixels = zoomPaddingTotalInDips * (float)currentDisplayScale;
        float x = (zoomCanvasRectangle.Width * (float)currentDisplayScale - zoomPaddingTotalInDipsInPixels) / zoomSelectedRectangle.Value.Width;
        float y = (zoomCanvasRectangle.Height * (float)currentDisplayScale - zoomPaddingTotalInDipsInPixels) / zoomSelectedRectangle.Value.Height;
        float zoomScale = Math.Min(x, y);
        this._viewModel.DrawMatrix = SKMatrix.CreateScale(zoomScale, zoomScale);
        SKMatrix mappedMatrix = MapMatrix(this._viewModel.DrawMatrix);
        SKPoint skPoint = mappedMatrix.MapPoint(docCoordinateCentreX, docCoordinateCentreY);
        float centreXInPixels = zoomCanvasRectangle.MidX * (float)currentDisplayScale;
        float centreYInPixels = zoomCanvasRectangle.MidY * (float)currentDisplayScale;
        this._viewModel.DrawMatrix = this._viewModel.DrawMatrix.PostConcat(SKMatrix.CreateTranslation(centreXInPixels - skPoint.X, centreYInPixels - skPoint.Y));
        this.canvasView.InvalidateSurface();
    }

    private SKRect CalculateZoomCanvasRectangle()
    {
        var m = this.canvasView.GetAbsoluteBounds();
        var zoomCanvasRectangle = new SKRect((float)m.Left, (float)m.Top, (float)m.Right, (float)m.Bottom);

        if (this._viewModel.IsRulerVisible)
        {
            var ruler = new CraftingCanvasRuler();
            zoomCanvasRectangle.Left = (float)m.Left + 5 + ruler.RulerWidthHeightInDips.Item1;
            zoomCanvasRectangle.Top = (float)m.Top + 5 + ruler.RulerWidthHeightInDips.Item2;

        }
        zoomCanvasRectangle.Offset(-(float)m.Left, -(float)m.Top);
        return zoomCanvasRectangle;
    }

    public void ZoomToCanvas()
    {
        if (this._viewModel == null) return;

        var zoomSelectedRectangle = new SKRect(0, 0, this._viewModel.CraftingMatWidthInMm, _viewModel.CraftingMatHeightInMm);
        var zoomCanvasRectangle = this.CalculateZoomCanvasRectangle();

        var docCoordinateCenterX = this._viewModel.CraftingMatWidthInMm * 0.5f;
        var docCoordinateCenterY = this._viewModel.CraftingMatHeightInMm * 0.5f;

        this.UpdateZoom(zoomSelectedRectangle, zoomCanvasRectangle, DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) ? 7 : 5, docCoordinateCenterX, docCoordinateCenterY);
    }

    void Frame_ScrollWheelChanged(System.Object sender, MR.Gestures.ScrollWheelEventArgs e)
    {
    }

    void PointerGestureRecognizer_PointerEntered(System.Object sender, Microsoft.Maui.Controls.PointerEventArgs e)
    {

    }

    void PointerGestureRecognizer_PointerExited(System.Object sender, Microsoft.Maui.Controls.PointerEventArgs e)
    {

    }

}
