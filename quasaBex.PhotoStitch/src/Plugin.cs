using Camera.MAUI;
using quasaBex.EmbSupport.Interfaces;
using quasaBex.EmbSupport.Interfaces.Interfaces;
using quasaBex.PhotoStitch.Services;
using quasaBex.PhotoStitch.ViewModels;
using quasaBex.PhotoStitch.Views;

namespace quasaBex.PhotoStitch;

/// <summary>
/// Registers the photo designer page under its type name, the filters and the photo stitch
/// generator: PhotostitchDummy, the project's managed stand-in for the native stitch library.
/// </summary>
public static class Plugin
{
    public static void SetupPages(MauiAppBuilder builder)
    {
        Routing.RegisterRoute(nameof(PhotoDesignerPreviewPage), typeof(PhotoDesignerPreviewPage));
        builder.Services.AddTransient<PhotoDesignerPreviewPage>();
        builder.Services.AddTransient<PhotoDesignerPreviewPageViewModel>();
    }

    public static void SetupServices(MauiAppBuilder builder)
    {
        builder.UseMauiCameraView();
        builder.Services.AddSingleton<IPhotostitch, PhotostitchDummy>();
        builder.Services.AddSingleton<IFilterService, FilterService>();
    }
}
