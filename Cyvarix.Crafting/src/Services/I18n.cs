/*
 * Looks up translated UI strings that remote config holds as JSON dictionaries, caching one table
 * per two-letter language code. The constructor seeds two fallback tables, and GetString fetches a
 * culture's table the first time that culture is used. A lookup then falls back from the culture
 * table to the default table, then the developer default table, and finally the key itself.
 * English results and results from either default table pass through
 * MaybeApplyEasterEggTesterText, which marks text visibly when a preference flag is on.
 */
using quasaBex.SewingAssistant.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace Cyvarix.Crafting.Services
{
    public class I18n : II18n
    {
        /// <summary>
        /// Remote config key, and cache key, of the primary fallback table.
        /// </summary>
        const string Default = "language_default";
        /// <summary>
        /// Remote config key, and cache key, of the last table tried before the lookup key itself
        /// is returned.
        /// </summary>
        const string DefaultDev = "language_dev_default";
        readonly IRemoteConfig _remoteConfig;
        readonly IPreferences _preferences;
        /// <summary>
        /// Maps a two-letter language code, or one of the two constant keys, to its key-to-text
        /// table. Entries are only ever added, never refreshed.
        /// </summary>
        readonly IDictionary<string, IDictionary<string, string>> _resources = new Dictionary<string, IDictionary<string, string>>();

        public I18n(IRemoteConfig remoteConfig, IPreferences preferences)
        {
            _remoteConfig = remoteConfig;
            _preferences = preferences;

            // init it with the default language codes
            var languageDefault = _remoteConfig.GetString(Default);
            if (!string.IsNullOrEmpty(languageDefault))
            {
                // Both defaults are read once at construction, so later remote config changes
                // don't reach these two cached copies.
                _resources.Add(Default, Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(languageDefault));
            }

            var languageDefaultDev = _remoteConfig.GetString(DefaultDev);
            if (!string.IsNullOrEmpty(languageDefaultDev))
            {
                _resources.Add(DefaultDev, Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(languageDefaultDev));
            }
        }

        public string GetString(string name, System.Globalization.CultureInfo? culture = null)
        {
            culture = culture ?? System.Globalization.CultureInfo.CurrentUICulture;

            IDictionary<string, string>? currentLanguage;
            if (!_resources.ContainsKey(culture.TwoLetterISOLanguageName))
            {
                // we haven't seen this language before, so try to fetch it...
                var languageCode = $"language_{culture.TwoLetterISOLanguageName}";

                // English never reads a language_en entry: it always takes the default table's
                // JSON, which is then cached under "en". Likewise, "fr" with no language_fr entry
                // caches the default table under "fr".
                var currentLanguageStr = languageCode == "language_en" ? null! : _remoteConfig.GetString(languageCode);
                if (string.IsNullOrEmpty(currentLanguageStr))
                {
                    currentLanguageStr = _remoteConfig.GetString(Default);
                }

                // When both lookups come back empty, nothing is cached, so the remote fetch
                // repeats on every call for that language.
                if (!string.IsNullOrEmpty(currentLanguageStr))
                {
                    _resources.Add(culture.TwoLetterISOLanguageName, Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(currentLanguageStr));
                }
            }

            if (_resources.TryGetValue(culture.TwoLetterISOLanguageName, out currentLanguage))
            {
                if (currentLanguage!.TryGetValue(name, out var result))
                {
                    if (!string.IsNullOrEmpty(result))
                    {
                        // Only English hits get the tester marking at this step; other languages
                        // return their text unchanged.
                        if (culture.TwoLetterISOLanguageName != null && culture.TwoLetterISOLanguageName.Equals("en"))
                        {
                            // we're running in english
                            return MaybeApplyEasterEggTesterText(result);
                        }

                        return result;
                    }
                }
            }

            IDictionary<string, string>? defaultLanguage;
            if (_resources.TryGetValue(Default, out defaultLanguage))
            {
                if (defaultLanguage!.TryGetValue(name, out var result))
                {
                    if (!string.IsNullOrEmpty(result))
                    {
                        return MaybeApplyEasterEggTesterText(result);
                    }
                }
            }

            IDictionary<string, string>? defaultDevLanguage;
            if (_resources.TryGetValue(DefaultDev, out defaultDevLanguage))
            {
                if (defaultDevLanguage!.TryGetValue(name, out var result))
                {
                    if (!string.IsNullOrEmpty(result))
                    {
                        return MaybeApplyEasterEggTesterText(result);
                    }
                }
            }
            // When no table has a non-empty value, the key itself is returned, so a missing
            // "save_button" shows as "save_button".
            return name;
        }

        private string MaybeApplyEasterEggTesterText(string textIn)
        {
            if (LanguageEasterEgg.IsLanguageEasterEggEnabled(_preferences))
            {
                var textOut = "!! " + textIn;

                var ln = textIn.Count();
                // Appends z, then max(1, length/2 - 2) x characters, then z. "Hello World" (11
                // chars) becomes "!! Hello World zxxxz", and a 4-character text still gets one x.
                int halfLn = Math.Max(1, ln / 2 - 2);
                textOut += " z" + new string('x', halfLn) + "z";
                return textOut;
            }

            return textIn;
        }

        /// <summary>
        /// Falls back to the current UI culture when culture is null.
        /// </summary>
        public string GetTwoCharLanguageCode(CultureInfo? culture = null)
        {
            if (culture == null)
            {
                culture = System.Globalization.CultureInfo.CurrentUICulture;
            }
            return culture.TwoLetterISOLanguageName;
        }
    }
}
