/*
 * Wires the feature plugins into the MAUI app builder in two passes. One pass registers pages and
 * the other registers services, and each pass calls every plugin's matching static method in a
 * fixed order.
 */
using Cyvarix.Crafting;
using Microsoft.Maui.Hosting;
using quasaBex.App.Shared;
using quasaBex.DesignPlacement;
using quasaBex.Monitor;
using quasaBex.PhotoStitch;
using quasaBex.ProjectReader;
using quasaBex.QR;
using quasaBex.SewingAssistant;
using quaviZo.Services;

namespace quaviZo.Platforms;

class PluginConsumer
{
    /// <summary>
    /// Reports the platform name as a fixed string.
    /// </summary>
    public static string Kind => "Windows";

    /// <summary>
    /// After all plugin pages are set up, this also registers the string localization service.
    /// </summary>
    public static void SetupPages(MauiAppBuilder builder)
    {
        quasaBex.DesignPlacement.Plugin.SetupPages(builder);
        quasaBex.Monitor.Plugin.SetupPages(builder);
        quasaBex.PhotoStitch.Plugin.SetupPages(builder);
        quasaBex.QR.Plugin.SetupPages(builder);
        quasaBex.SewingAssistant.Plugin.SetupPages(builder);
        quasaBex.ProjectReader.Plugin.SetupPages(builder);
        Cyvarix.Crafting.Plugin.SetupPages(builder);
        TranslationSetup.SetupTranslations(builder);
    }

    public static void SetupServices(MauiAppBuilder builder)
    {
        quasaBex.DesignPlacement.Plugin.SetupServices(builder);
        quasaBex.Monitor.Plugin.SetupServices(builder);
        quasaBex.PhotoStitch.Plugin.SetupServices(builder);
        quasaBex.QR.Plugin.SetupServices(builder);
        quasaBex.SewingAssistant.Plugin.SetupServices(builder);
        quasaBex.ProjectReader.Plugin.SetupServices(builder);
        Cyvarix.Crafting.Plugin.SetupServices(builder);
        // The shared app plugin contributes services only; SetupPages has no call for it.
        quasaBex.App.Shared.Plugin.SetupServices(builder);
    }
}
