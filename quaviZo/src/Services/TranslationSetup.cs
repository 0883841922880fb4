/*
 * Registers a singleton localization service whose factory loads JSON translation resources from
 * the assembly that defines MeasurementUnitsEnum. English gets two tables, while nb and eleven
 * other languages get one each. StringLocalization only forwards loading and lookup to a
 * Translations instance.
 */
using System.Reflection;
using CommunityToolkit.Maui;
using Cyvarix.Crafting;
using DryIoc;
using Microsoft.Extensions.DependencyInjection;
using quasaBex.ProjectReader.Interfaces;

namespace quaviZo.Services;

static class TranslationSetup
{
    internal static void SetupTranslations(MauiAppBuilder builder)
    {
        // The factory runs when the service is first resolved, not during this call.
        builder.Services.AddSingleton<IStringLocalization>(_ =>
        {
            // crafting is the most "native" dll to us - so we'll load translation-files from there
            Assembly craftingAssembly = MeasurementUnitsEnum.Metric.GetType().GetAssembly(); 
                
            IStringLocalization localization = new StringLocalization();

            localization.AddJsonStringsToTranslationDatabase("en", craftingAssembly, "language_default.json" ,prepend: true);
            // Both English files are prepended, so the dev file ends up first and its entries win
            // over the default file for any shared key.
            localization.AddJsonStringsToTranslationDatabase("en", craftingAssembly, "language_dev_default.json" ,prepend: true);
            localization.AddJsonStringsToTranslationDatabase("nb", craftingAssembly, "language_nb.json" ,prepend: false);

            foreach (var twoCharLanguage in new[]{"da","de","es","fi","fr","it","nl","ru","sv","tr", "zh"})
            {
                localization.AddJsonStringsToTranslationDatabase(twoCharLanguage, craftingAssembly,$"language_{twoCharLanguage}.json" ,prepend: false);
            }

            return localization;
        });
    }

    class StringLocalization:IStringLocalization
    {
        private Translations _translations = new Translations();
        void IStringLocalization.AddJsonStringsToTranslationDatabase(string twoCharLanguageCode, Assembly assembly, string resourceName, bool prepend)
        {
            _translations.AddJsonStringsToTranslationDatabase(twoCharLanguageCode, assembly, resourceName, prepend);
        }

        /// <summary>
        /// The hint is ignored, and a key with no translation comes back unchanged.
        /// </summary>
        string IStringLocalization.GetTranslatedStringFromKey(string key, string hint)
        {
            return _translations.GetTranslatedStringFromKey(key);
        }
    }
}
