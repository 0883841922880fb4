/*
 * Registers a singleton IStringLocalization in the app's service collection. The factory runs when
 * the service is first resolved, and it loads the embedded JSON language packs from the assembly
 * of MeasurementUnitsEnum into a Translations instance.
 */
using EmbroideryApp;
using DryIoc;
using Microsoft.Extensions.DependencyInjection;
using quasaBex.ProjectReader.Interfaces;

namespace quaviZo.Services
{
    static class TranslationSetup
    {
        internal static void SetupTranslations(Microsoft.Maui.Hosting.MauiAppBuilder builder)
        {
            // Translation
            builder.Services.AddSingleton<IStringLocalization>((_) =>
            {
                // All language packs are read as embedded resources from this single assembly.
                var assemblies = typeof(MeasurementUnitsEnum).GetAssembly();
                IStringLocalization translations = new StringLocalization();

                // Default language pack (English)
                translations.AddJsonStringsToTranslationDatabase("en", assemblies, "language_default.json", true);
                // Development-only language pack (English)
                translations.AddJsonStringsToTranslationDatabase("en", assemblies, "language_dev_default.json", true);

                // Each code is loaded from language_{code}.json and added behind any table already
                // held for that code. A missing resource adds nothing.
                string[] validTwoCharacterCodes = ["nb" /* Norwegian Bokmål */, "da", "de", "es", "fi", "fr", "it", "nl", "ru", "sv", "tr", "zh"];
                foreach (string name in validTwoCharacterCodes)
                {
                    translations.AddJsonStringsToTranslationDatabase(name, assemblies, $"language_{name}.json", false);
                }

                return translations;
            });
        }
        /// <summary>
        /// Passes IStringLocalization calls through to a private Translations instance.
        /// </summary>
        class StringLocalization : IStringLocalization
        {
            void IStringLocalization.AddJsonStringsToTranslationDatabase(string twoCharLanguageCode, System.Reflection.Assembly assembly, string resourceName, bool prepend)
            {
                _translations.AddJsonStringsToTranslationDatabase(twoCharLanguageCode, assembly, resourceName, prepend);
            }

            /// <summary>
            /// The hint argument is ignored, and lookup uses only the key and the current UI
            /// culture.
            /// </summary>
            string IStringLocalization.GetTranslatedStringFromKey(string key, string? hint)
            {
                return _translations.GetTranslatedStringFromKey(key);
            }
            
            private Translations _translations = new Translations();
        }
    }
}
