using Cyvarix.FabricStash.ViewModels;
using Cyvarix.FabricStash.Views;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using SkiaSharp.Views.Maui.Controls;

namespace quaviZo.Tests.FabricStash;

public class FabricStashTests
{
    [Fact]
    public async Task A_photo_is_scaled_to_its_real_size_and_cropped()
    {
        var app = await TestHost.App;
        // All page and view-model work runs through the app's InvokeAsync.
        await app.InvokeAsync(async () =>
        {
            // A 400 x 200 photo: red left half, blue right half.
            using var photo = new SKBitmap(400, 200);
            using (var canvas = new SKCanvas(photo))
            {
                canvas.Clear(SKColors.Blue);
                canvas.DrawRect(0, 0, 200, 200, new SKPaint { Color = SKColors.Red });
            }
            var page = app.Services.GetRequiredService<FabricStashImageEditPage>();
            var vm = (FabricStashImageEditPageViewModel)page.BindingContext;
            await vm.OnNavigatedTo(new() { [FabricStashImageEditPageViewModel.ImageParameter] = SKImage.FromBitmap(photo).Encode(SKEncodedImageFormat.Png, 100).ToArray() });

            // The scale line starts over half the photo's width (200 px); the user says it is 100 mm.
            var scaleView = page.FindByName<SKCanvasView>("FabricStashScaleCanvasView");
            // The view is twice the photo's size, yet the line is measured in photo pixels: 200,
            // not 400.
            scaleView.WidthRequest = 800;
            scaleView.HeightRequest = 400;
            scaleView.InvalidateSurface();
            // 100 mm over 200 px gives 0.5 mm per pixel, so the 400 x 200 px photo measures 200 x
            // 100 mm.
            vm.ScaleDimension = 100;
            vm.CropTappedCommand.Execute(null);
            Assert.Equal(200, vm.ScaleLinePixels, 1);

            // The crop tool starts on the whole photo: 200 x 100 mm.
            var cropView = page.FindByName<SKCanvasView>("FabricStashCropCanvasView");
            cropView.WidthRequest = 800;
            cropView.HeightRequest = 400;
            cropView.InvalidateSurface();
            vm.CropTappedCommand.Execute(null);
            Assert.Equal((200, 100), (Math.Round(vm.Dimensions.WidthInMm), Math.Round(vm.Dimensions.HeightInMm)));

            // Cropped to the left half only: 100 x 100 mm, all red.
            vm.Crop(new SKRectI(0, 0, 200, 200));
            using var cropped = SKBitmap.Decode(vm.CroppedImage);
            Assert.Equal((200, 200), (cropped.Width, cropped.Height));
            // Column 199 is the last column of the red half.
            Assert.Equal(SKColors.Red, cropped.GetPixel(199, 100));
            Assert.Equal((100, 100), (Math.Round(vm.Dimensions.WidthInMm), Math.Round(vm.Dimensions.HeightInMm)));
        });
    }
}

/// <summary>
/// Rule tests build the view model alone, with no services.
/// </summary>
public class FabricStashRuleTests
{
    /// <summary>
    /// One inch is 25.4 mm, so 25.4 / 254 = 0.1 mm per pixel. A zero-length line gives 0, not
    /// infinity.
    /// </summary>
    [Theory]
    [InlineData("Millimeter", 100, 200, 0.5)]
    [InlineData("Inch", 1, 254, 0.1)]
    [InlineData("Millimeter", 100, 0, 0)]
    public void The_scale_line_gives_millimetres_per_pixel(string unit, double length, double linePixels, double expected)
    {
        var vm = new FabricStashImageEditPageViewModel(null, null);
        vm.SelectedMeasurementUnit = vm.MeasurementUnits.Single(u => u.Id == unit);
        vm.ScaleDimension = length;
        vm.ScaleLinePixels = linePixels;
        Assert.Equal(expected, vm.MillimetersPerPixel, 6);
    }
}
