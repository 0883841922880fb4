using Cyvarix.FabricStash.ViewModels;
using Cyvarix.FabricStash.Views;
using MauiHost;
using Microsoft.Extensions.DependencyInjection;
using quasaBex.App.Shared.Services;
using SkiaSharp;
using SkiaSharp.Views.Maui.Controls;

namespace quaviZo.Tests.FabricStash;

[CollectionDefinition(nameof(FabricStashTests), DisableParallelization = true)]
public class FabricStashCollection { }

/// <summary>Starts its own headless app, so it does not run beside the other app-starting tests.</summary>
[Collection(nameof(FabricStashTests))]
public class FabricStashTests
{
    static Task<HeadlessApp> _app;
    static Task<HeadlessApp> App => _app ??= HeadlessApp.StartAsync(() =>
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<TestApp>();
        builder.Services.AddSingleton<NavigationService>();
        builder.Services.AddSingleton<INavigationService>(c => c.GetRequiredService<NavigationService>());
        builder.Services.AddSingleton(Preferences.Default);
        builder.Services.AddSingleton(SecureStorage.Default);
        builder.Services.AddSingleton<IEncryptionService, AesEncryptionService>();
        builder.Services.AddSingleton<IDataStorageService, DataStorageService>();
        quasaBex.App.Shared.Plugin.SetupServices(builder);
        builder.Services.AddSingleton<IFabricStashService, FabricStashService>();
        builder.Services.AddTransient<FabricStashImageEditPageViewModel>();
        builder.Services.AddTransient<FabricStashImageEditPage>();
        return builder.Build();
    }, Directory.CreateTempSubdirectory("fabricstash").FullName);

    class TestApp : Application
    {
        public TestApp()
        {
            // What the app's resources give the editor's dimension card.
            Resources["EntryNormalStyle"] = new Style(typeof(Entry));
            Resources["FontIcons"] = "FontIcons";
            Resources["Base"] = Resources["S"] = Resources["SM"] = 14d;
            foreach (var key in new[] { "BackgroundGrayColor", "Black", "QuiltDarkPageSecondaryBackground", "QuiltDarkPrimary", "QuiltDarkResource", "ThemeColor", "White",
                "DropDownButtonIconDark", "DropDownButtonIconLight", "InputFieldBorderLight", "InputFieldDark", "TextDescriptionColorLight" })
                Resources[key] = Colors.Gray;
            Resources["RoundedBorderStyle"] = new Style(typeof(Border));
            Resources["IconDefault"] = Resources["LabelXSRegularStyle"] = new Style(typeof(Label));
            Resources["IsNullOrEmpty"] = new Cyvarix.FabricStash.Converters.GenericPropertyConverter();
        }

        protected override Window CreateWindow(IActivationState activationState) => new(new ContentPage());
    }

    [Fact]
    public async Task A_photo_is_scaled_to_its_real_size_and_cropped()
    {
        var app = await App;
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
            scaleView.WidthRequest = 800;
            scaleView.HeightRequest = 400;
            scaleView.InvalidateSurface();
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
            Assert.Equal(SKColors.Red, cropped.GetPixel(199, 100));
            Assert.Equal((100, 100), (Math.Round(vm.Dimensions.WidthInMm), Math.Round(vm.Dimensions.HeightInMm)));
        });
    }
}

public class FabricStashRuleTests
{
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
