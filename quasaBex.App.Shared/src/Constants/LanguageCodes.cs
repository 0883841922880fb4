/*
 * Holds shared language-selection string constants.
 */
namespace quasaBex.App.Shared.Constants
{
    public static class LanguageCodes
    {
        // System language
        public const string SystemLanguage = "SL";
    }
}
