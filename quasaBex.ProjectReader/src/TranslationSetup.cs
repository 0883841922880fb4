/*
 * Loads the project reader's JSON translation files for a fixed list of 13 cultures into the app's
 * string localization service.
 */
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using quasaBex.App.Shared;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.ProjectReader.Services;
using quasaBex.ProjectReader.ViewModels;
using quasaBex.ProjectReader.Views;
using Microsoft.Maui.Controls;

namespace quasaBex.ProjectReader
{
    internal class TranslationSetup
    {
        class Finder {}
        internal static void AddProjectReaderTranslations()
        {
            // The nested Finder type is there only to reach this assembly, where the
            // language_<culture>.json resources are looked up.
            var assembly = new Finder().GetType().Assembly;
            // Throws if Application.Current, its handler or its MauiContext is null.
            var loc = Microsoft.Maui.Controls.Application.Current!.Handler.MauiContext!.Services.GetService<IStringLocalization>()!;
            foreach (var cult in new string[] { "da", "de", "en", "es", "fi", "fr", "it", "nb", "nl", "ru", "sv", "tr", "zh" })
            {
                var res = $"language_{cult}.json";
                loc.AddJsonStringsToTranslationDatabase(cult, assembly, res, true);
            }
        }
    }
}
