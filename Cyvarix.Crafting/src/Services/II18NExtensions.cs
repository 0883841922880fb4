/*
 * Adds convenience overloads to II18n. Enum-keyed lookups use the enum member's name as the key.
 * GetStringFormat inserts arguments into a translated string only when its placeholders match the
 * argument count. The hint argument is ignored by lookups and serves only as a formatting
 * fallback.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Cyvarix.Crafting.Services
{
    public static class II18nExtensions
    {
        /// <summary>
        /// hint is accepted but unused here; the call is a plain GetString.
        /// </summary>
        public static string GetString2(this II18n i18n, string keyName, string hint = null, CultureInfo? culture = null)
        {
            return i18n.GetString(keyName, culture);
        }

        public static string GetString2(this II18n i18n, LanguageKeys keyName, string hint = null, CultureInfo? culture = null)
        {
            return i18n.GetString(keyName.ToString(), culture);
        }

        public static string GetString(this II18n i18n, LanguageKeys keyName, CultureInfo? culture = null)
        {
            return i18n.GetString(keyName.ToString(), culture);
        }

        internal static string GetStringFormat(this II18n i18n,
            LanguageKeys keyName, string hint, params object[] formatArgs)
        {
            return GetStringFormat(i18n, keyName, hint, culture: null, formatArgs);
        }

        internal static string GetStringFormat(this II18n i18n,
            LanguageKeys keyName, string hint, CultureInfo? culture, params object[] formatArgs)
        {
            // It will throw if how many args in format string don't match args.Length
            string ValidatingFormat(string format, object[] args)
            {
                // Counts how many indices from 0 to args.Length-1 appear literally as {i}. For
                // example, "Hi {0}" passes with one argument and throws with two. A placeholder
                // written with a format, such as {0:N2}, does not count as a match.
                int argsLn = 0;
                if (args != null)
                {
                    argsLn = args.Length;
                }

                var countMatching = Enumerable.Range(0, argsLn)
                    .Where((i) => format.Contains("{" + i + "}"))
                    .Count();

                if (countMatching != argsLn)
                {
                    throw new FormatException("format doesn't match args.Length");
                }

                // inject args into format string...
                return string.Format(format, args);
            };

            // Tries the translated text first, then the hint wrapped in !!! markers, then returns
            // the translated text unformatted, so callers always receive a string.
            var currentLanguage = GetString2(i18n, keyName, hint, culture);
            try
            {
                return ValidatingFormat(currentLanguage, formatArgs);
            }
            catch { }

            if (!string.IsNullOrEmpty(hint))
            {
                try
                {
                    return ValidatingFormat("!!! " + hint + " !!!", formatArgs);
                }
                catch { }
            }

            return currentLanguage;
        }
    }
}
