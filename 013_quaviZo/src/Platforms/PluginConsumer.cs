/*
 * Wires the feature plugins into the MAUI app builder for Mac Catalyst. The startup code must call
 * SetupPages before SetupServices, because some services need the page types to be registered
 * already. SetupPages also registers the translation service. The quasaBex.App.Shared plugin is
 * called only in SetupServices.
 */
using quasaBex.App.Shared;
using quasaBex.Crafting;
using quasaBex.DesignPlacement;
using quasaBex.Monitor;
using quasaBex.PhotoStitch;
using quasaBex.ProjectReader;
using quasaBex.QR;
using quasaBex.SewingAssistant;
using quaviZo.Services;
using EmbroideryApp;

namespace quaviZo.Platforms
{
    class PluginConsumer
    {
        /// <summary>
        /// Gives the platform name as a fixed string.
        /// </summary>
        public static string Kind => "MacCatalyst";

        public static void SetupPages(Microsoft.Maui.Hosting.MauiAppBuilder builder)
        {
            //All pages must be Setup before services because some services need the recipient types for Messages to be assigned automatically 

            quasaBex.DesignPlacement.Plugin.SetupPages(builder);
            // Pages are registered plugin by plugin in this order. After the last plugin,
            // translations are added.
            quasaBex.Monitor.Plugin.SetupPages(builder);
            quasaBex.PhotoStitch.Plugin.SetupPages(builder);
            quasaBex.QR.Plugin.SetupPages(builder);
            quasaBex.SewingAssistant.Plugin.SetupPages(builder);
            quasaBex.ProjectReader.Plugin.SetupPages(builder);
            quasaBex.Crafting.Plugin.SetupPages(builder);
            EmbroideryApp.Plugin.SetupPages(builder);

            // IStringLocalization TranslationSetup:
            quaviZo.Services.TranslationSetup.SetupTranslations(builder);

        }

        public static void SetupServices(Microsoft.Maui.Hosting.MauiAppBuilder builder)
        {
            // Services are registered in the same plugin order as the pages, and the shared
            // plugin's services come last.
            quasaBex.DesignPlacement.Plugin.SetupServices(builder);
            quasaBex.Monitor.Plugin.SetupServices(builder);
            quasaBex.PhotoStitch.Plugin.SetupServices(builder);
            quasaBex.QR.Plugin.SetupServices(builder);
            quasaBex.SewingAssistant.Plugin.SetupServices(builder);
            quasaBex.ProjectReader.Plugin.SetupServices(builder);
            quasaBex.Crafting.Plugin.SetupServices(builder);
            EmbroideryApp.Plugin.SetupServices(builder);
            quasaBex.App.Shared.Plugin.SetupServices(builder);
        }
    }
}
