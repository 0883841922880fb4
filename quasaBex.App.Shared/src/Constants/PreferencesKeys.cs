/*
 * Holds the preference key string used for the language choice.
 */
namespace quasaBex.App.Shared.Constants
{
    public static class PreferencesKeys
    {
      public const string LanguagePreference = "languagePreference";
    }
}
