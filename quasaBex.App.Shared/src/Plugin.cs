using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.ViewModels.ColorPicker;

namespace quasaBex.App.Shared
{
    /// <summary>
    /// Registers the App.Shared services that other parts resolve and the app itself does not
    /// register (PluginConsumer.SetupServices calls this last).
    /// </summary>
    public static class Plugin
    {
        public static void SetupServices(MauiAppBuilder builder)
        {
            builder.Services.AddSingleton<IPlatformService, PlatformService>();
            builder.Services.AddSingleton<IMainThreadInvoker, MauiMainThreadInvoker>();
            builder.Services.AddSingleton<ApiConfig>();
            builder.Services.AddSingleton<IFabricStashApiService, FabricStashApiService>();
            builder.Services.AddSingleton<IColorPickerService, ColorPickerService>();
            builder.Services.AddTransient<ColorPickerViewModel>();
#if IOS || MACCATALYST
            builder.Services.AddSingleton<IKeyboardHelper, KeyboardHelper>();
            builder.Services.AddSingleton<IClipboardDataService, ClipboardDataService>();
#endif
#if WINDOWS
            builder.Services.AddSingleton<IEmbroideryDesktopLauncher, Platforms.Windows.EmbroideryDesktopLauncherWin>();
#elif MACCATALYST
            builder.Services.AddSingleton<IEmbroideryDesktopLauncher, Platforms.MacCatalyst.EmbroideryDesktopLauncherMac>();
#else
            builder.Services.AddSingleton<IEmbroideryDesktopLauncher, EmbroideryDesktopLauncherNull>();
#endif
        }
    }
}
