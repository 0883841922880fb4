using System.Globalization;
using System.Runtime.CompilerServices;
using CommunityToolkit.Maui.Converters;

namespace quasaBex.SewingAssistant.Services;

public static class SAII18nExtensions
{
    /// <summary>
    /// Returns the translated string based on the 'keyName'.
    /// </summary>
    /// <param name="i18n">The I18 interface</param>
    /// <param name="keyName">The name of the keys in the language files e.g. 'Walkthrough_1_Description' (you can/should extend and use the LanguageKeys constants)</param>
    /// <param name="hint">Additional description of the text e.g. 'Dialog text 1'</param>
    /// <param name="culture">Optional, use the System.Globalization.CultureInfo of the preferred language. If not set, the current UI language will be used.</param>
    /// <returns>
    /// Either a string in the language the user set on the device e.g. 'Wie ist Ihr Name?' (EN: 'What's your name?') or, in
    /// case the key wasn't found, the key name itself.
    /// </returns>
    public static string GetString2(this SAII18n i18n, string keyName, string hint = null, CultureInfo? culture = null)
    {
        return i18n.GetString(keyName, culture);
    }    

    /// <summary>
    /// Returns the translated string based on the 'keyName'.
    /// </summary>
    /// <param name="i18n">The I18 interface</param>
    /// <param name="keyName">The LanguageKeys constant (string) e.g. Language.Walkthrough_1_Description.</param>
    /// <param name="hint">Additional description of the text e.g. 'Dialog text 1'</param>
    /// <param name="culture">Optional, use the System.Globalization.CultureInfo of the preferred language. If not set, the current UI language will be used.</param>
    /// <returns>
    /// Either a string in the language the user set on the device e.g. 'Wie ist Ihr Name?' (EN: 'What's your name?') or, in
    /// case the key wasn't found, the name of the key.
    /// </returns>
    public static string GetString2(this SAII18n i18n, LanguageKeys keyName, string hint = null, CultureInfo? culture = null)
    {
        return i18n.GetString(keyName.ToString(), culture);
    }


	/// <summary>
	/// Same as GetString, except that it calls 'string.format()' with the specified args.
	///   
	/// Note that we do a bit of checking here. If the string from the language files 
	/// is not a valid format string with respect to string.format, we'll throw it away 
	/// and return the hint (formatted) instead, if one was given. If that fails as well,
	/// the unformatted string is returned.
	/// </summary>
	internal static string GetStringFormat(this SAII18n i18n, LanguageKeys keyName, string hint, params object[] formatArgs) => i18n.GetStringFormat(keyName, hint, null, formatArgs);

	internal static string GetStringFormat(this SAII18n i18n, LanguageKeys keyName, string hint, CultureInfo culture, params object[] formatArgs)
	{
		string ValidatingFormat(string format, object[] args)
		{
			int numberArgs = 0;
			if (args != null)
			{
				numberArgs = args.Length;
			}
			// Counts how many of the placeholders {0}..{n-1} appear; any missing index rejects the
			// format so string.Format never silently drops an argument.
			int foundArgs = Enumerable.Range(0, numberArgs).Where(x => format.Contains("{" + x.ToString() + "}")).Count();
			if(foundArgs != numberArgs)
			{
				// Thrown only to reach the fallback below; the caller never sees it.
				throw new FormatException("format doesn't match args.Length");
			}
			return string.Format(format, args);
		}
		var result = i18n.GetString2(keyName, hint, culture);

		try
		{
			return ValidatingFormat(result, formatArgs);
		}
		catch { }

		if (!string.IsNullOrEmpty(hint))
		{
			try
			{
				// Marks the hint with "!!!" so a missing or bad translation is visible on screen.
				return ValidatingFormat("!!! " + hint + " !!!", formatArgs);
			}
			catch { }
		}

		// Last resort: the unformatted translation, which may still contain placeholders.
		return result;
	}

    /// <summary>
    /// Returns the translated string of a LanguageKeys constant, or its name when there is none.
    /// </summary>
    public static string GetString(this SAII18n i18n, LanguageKeys keyName, CultureInfo? culture = null)
    {
        return i18n.GetString(keyName.ToString(), culture);
    }
}
