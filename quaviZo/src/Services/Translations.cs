using System.Globalization;
using System.Reflection;
using System.Text;
using quasaBex.ProjectReader.Interfaces;
using Newtonsoft.Json;

namespace quaviZo.Services;

/// <summary>
/// Per language, lookup order is list order, so the first dictionary that holds a key wins.
/// </summary>
public class Translations
{
    /// <summary>
    /// Dictionary: key is 2 character Language code like "en",... value is a list of dictionary like <key, translation>
    /// Ordered by importance descending. Eg for "nb" fist the official norwegian translations - then the dev norwegian 
    /// </summary>
    private Dictionary<string, List<Dictionary<string, string>>> _translationTables = new();

    public Translations()
    {
    }

    /// <summary>
    /// Adds a json string to a new dictionary. Note: if twoCharLanguageCode exists, new dictionary is added to the end of existing list,
    /// or to the start when prepend is set
    /// </summary>
    public void AddJsonStringsToTranslationDatabase(string twoCharLanguageCode, string json, bool prepend)
    {
        // The empty dictionary is placed in the list before parsing, so if the JSON throws it
        // stays there empty.
        var newDict = new Dictionary<string, string>();

        if (!_translationTables.ContainsKey(twoCharLanguageCode))
        {
            _translationTables[twoCharLanguageCode] = new List<Dictionary<string, string>>();
        }

        if (prepend)
        {
            _translationTables[twoCharLanguageCode].Insert(0,newDict);
        }
        else
        {
            _translationTables[twoCharLanguageCode].Add(newDict);
        }

        // Deserializing "null" yields null and the loop then throws; a key repeated within one
        // file is collapsed by the parser.
        var languageStrings = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
        foreach (var translationKeyValue in languageStrings)
        {
            // Add throws only on duplicates within this one dictionary; keys shared with other
            // dictionaries of the language are allowed.
            newDict.Add(translationKeyValue.Key, translationKeyValue.Value);  
        }
    }

    /// <summary>
    /// First look language specific translation - we'll look english translation if no "back level" translation - and
    /// return the key itself if no translation found for the key.
    /// </summary>
    public string GetTranslatedStringFromKey(string key)
    {
        var currentCulture = CultureInfo.CurrentUICulture;
        
        // Only the two-letter part of the UI culture is used, so "nb-NO" and "nb" share one table.
        if(_translationTables.TryGetValue(currentCulture.TwoLetterISOLanguageName, out var languageDicts))
        {
            foreach (var languageDict in languageDicts)
            {
                if (languageDict.TryGetValue(key, out var value))
                {
                    return value;
                }
            }
        }

        // English is searched again even when the current language is English; that only costs a
        // second miss.
        IEnumerable<Dictionary<string, string>> englishDicts = Enumerable.Empty<Dictionary<string, string>>();
        if(_translationTables.TryGetValue("en", out var enDicts))
        {
            englishDicts = enDicts;
        }
        foreach (var englishDict in englishDicts)
        {
            if (englishDict.TryGetValue(key, out var value))
            {
                return value;
            }
        }

        // A key found nowhere comes back unchanged, so a missing translation shows the key instead
        // of failing.
        return key;
    }
}

public static class TranslationsExtensions
{
    /// <summary>
    /// Search for resourceName (case insensitive) in assembly and adds the json string to the proper two char language dictionary
    /// </summary>
    public static void AddJsonStringsToTranslationDatabase(this Translations translations, string twoCharLanguageCode
        ,Assembly assembly, string resourceName, bool prepend)
    {
        // This is a substring match, and the first resource name that contains it is taken; a
        // missing resource is skipped silently.
        var fullResourceFileName = assembly
            .GetManifestResourceNames()
            .Where(x => x.Contains(resourceName, StringComparison.InvariantCultureIgnoreCase))
            .FirstOrDefault();
        
        if (fullResourceFileName != null)
        {
            var languageTranslationFileStream = assembly.GetManifestResourceStream(fullResourceFileName);
            if (languageTranslationFileStream != null)
            {
                // The reader and stream are never disposed here.
                var json = new StreamReader(languageTranslationFileStream, Encoding.UTF8).ReadToEnd();
                    
                translations.AddJsonStringsToTranslationDatabase(twoCharLanguageCode, json, prepend);
            }
        }
    }
}
