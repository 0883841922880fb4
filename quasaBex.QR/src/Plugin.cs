using QRStitchNative;
using quasaBex.EmbSupport.Interfaces;
using quasaBex.QR.Services;
using quasaBex.QR.ViewModels;
using quasaBex.QR.Views;

namespace quasaBex.QR;

/// <summary>
/// Registers the QR pages under their type names and the QR stitch generator, bound to the
/// stand-in of the native stitch library.
/// </summary>
public static class Plugin
{
    public static void SetupPages(MauiAppBuilder builder)
    {
        Routing.RegisterRoute(nameof(QRPage), typeof(QRPage));
        builder.Services.AddTransient<QRPage>();
        builder.Services.AddTransient<QRPageViewModel>();

        Routing.RegisterRoute(nameof(QRGenerateEmbroideryPage), typeof(QRGenerateEmbroideryPage));
        builder.Services.AddTransient<QRGenerateEmbroideryPage>();
        builder.Services.AddTransient<QRGenerateEmbroideryPageViewModel>();
    }

    public static void SetupServices(MauiAppBuilder builder)
    {
        builder.Services.AddSingleton<IQRStitch>(new QRStitch
        {
            PSCC_MakeQRCodeStitchC = PSCC.MakeQRCodeStitchC,
            PSCC_ConvertVp4BytesToVp3BytesC = PSCC.ConvertVp4BytesToVp3BytesC,
            PSCC_FreeResult = PSCC.FreeResult,
        });
    }
}
