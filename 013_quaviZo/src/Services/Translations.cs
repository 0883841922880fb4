using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace quaviZo.Services
{
    public class Translations
    {
        /// <summary>
        /// Maps a two-letter language code to a list of key/value tables. Lookup searches the list
        /// in order and the first table holding the key wins.
        /// </summary>
        Dictionary<string, List<Dictionary<string, string>>> _translationTables = new Dictionary<string, List<Dictionary<string, string>>>();

        public Translations()
        {

        }

        /// <summary>
        /// Adds one table for the language. With prepend it goes to the front of the list,
        /// otherwise to the back.
        /// </summary>
        public void AddJsonStringsToTranslationDatabase(string twoCharLanguageCode, string json, bool prepend)
        {
            // The empty table goes into the list before the JSON is parsed. If parsing throws, the
            // empty table stays and adds no entries.
            Dictionary<string, string> newTranslation = new Dictionary<string, string>();
            if (!_translationTables.ContainsKey(twoCharLanguageCode))
            {
                _translationTables[twoCharLanguageCode] = new List<Dictionary<string, string>>();
            }
            if (prepend)
            {
                _translationTables[twoCharLanguageCode].Insert(0, newTranslation);
            }
            else
            {
                _translationTables[twoCharLanguageCode].Add(newTranslation);
            }
            Dictionary<string, string> jsonStringDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);

            foreach (var kvp in jsonStringDictionary)
            {
                // Dictionary.Add throws on a duplicate key. JSON objects that repeat a key
                // therefore fail here.
                newTranslation.Add(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Looks up the current UI culture's two-letter code first, then English, then falls back
        /// to the key itself. For example, with de-DE the code is "de". If no de table has "Save",
        /// the en tables are searched, and if none has it, "Save" itself is returned.
        /// </summary>
        public string GetTranslatedStringFromKey(string key)
        {
            var culture = System.Globalization.CultureInfo.CurrentUICulture;

            if (_translationTables.TryGetValue(culture.TwoLetterISOLanguageName, out var dicts))
            {
                foreach (var dict in dicts)
                {
                    if (dict.TryGetValue(key, out var value))
                    {
                        return value;
                    }
                }
            }

            var empty = Enumerable.Empty<Dictionary<string, string>>();
            if (_translationTables.TryGetValue("en", out var dictsEn))
            {
                foreach (var dict in (dictsEn ?? empty))
                {
                    if (dict.TryGetValue(key, out var value))
                    {
                        return value;
                    }
                }
                return key;
            }

            return key;
        }
    }

    public static class TranslationsExtensions
    {
        public static void AddJsonStringsToTranslationDatabase(this Translations translations, string twoCharLanguageCode, Assembly assembly, string resourceName, bool prepend)
        {
            // Takes the first manifest resource whose name contains resourceName, ignoring case.
            // If none matches, or no stream comes back, the call adds nothing and reports nothing.
            string? embeddedResourceName = assembly.GetManifestResourceNames().Where(x => x.Contains(resourceName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
            if (embeddedResourceName != null)
            {
                Stream? translationStream = assembly.GetManifestResourceStream(embeddedResourceName);
                if (translationStream != null)
                {
                    // The resource is read as UTF-8 text and passed whole to the JSON overload.
                    string jsonString = new StreamReader(translationStream, Encoding.UTF8).ReadToEnd();
                    translations.AddJsonStringsToTranslationDatabase(twoCharLanguageCode, jsonString, prepend);
                }
            }
        }
    }
}
