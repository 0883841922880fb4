using MauiHost;
using quasaBex.EmbSupport.Interfaces.Interfaces;
using quasaBex.PhotoStitch.Models;
using quasaBex.PhotoStitch.Services;
using quasaBex.PhotoStitch.ViewModels;
using quasaBex.PhotoStitch.Views;
using SkiaSharp;
using SkiaSharp.Views.Maui.Controls;

namespace quaviZo.Tests.Plugins;

public class PhotoStitchTests
{
    /// <summary>
    /// A photo in the designer is drawn black-and-white on the canvas, that picture becomes the dot
    /// matrix and PhotostitchDummy turns it into VP4/VP3 files and a stitch preview.
    /// </summary>
    [Fact]
    public async Task PhotoBecomesStitchedDesignWithPreview()
    {
        await TestHost.App;
        var vm = new PhotoDesignerPreviewPageViewModel(new PhotostitchDummy(), new FilterService(), NavigationRecorder.Create().Service, null, null);
        await vm.InitializeAsync();
        var page = await UiThread.Current.InvokeAsync(() =>
        {
            var p = new PhotoDesignerPreviewPage(vm);
            var canvas = p.FindByName<SKCanvasView>("canvasView");
            canvas.WidthRequest = canvas.HeightRequest = 200;
            using var bmp = new SKBitmap(300, 300);
            using (var c = new SKCanvas(bmp)) { c.Clear(SKColors.White); c.DrawCircle(150, 150, 80, new SKPaint { Color = SKColors.Black }); }
            vm.Photo = SKImage.FromBitmap(bmp);
            vm.PhotoEditingMode = PhotoEditingModeEnum.Stitch;
            vm.Inverted = true; // asks for new stitches and repaints
            return p;
        });
        await TestHost.Until(() => vm.Vp3BytesInBase64 != null);

        Assert.NotEmpty(Convert.FromBase64String(vm.Vp4BytesInBase64));
        Assert.NotEmpty(Convert.FromBase64String(vm.Vp3BytesInBase64));
        Assert.NotNull(page.FindByName<Image>("stitchView").Source);
        // The black-and-white canvas handed on, sized one pixel to one embroidery unit.
        Assert.Equal((30.0, 90, EdgeDetectEnum.B1), (vm.PhotoForPreviewPage.ImageWidthMm, vm.PhotoForPreviewPage.Threshold, vm.PhotoForPreviewPage.EdgeDetector));
    }
}
