using System.Globalization;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;

namespace quasaBex.SewingAssistant.Services;

/// <summary>
/// Translates UI strings from JSON dictionaries held in remote configuration, caching one parsed
/// dictionary per two-letter language code. The constructor preloads the default and developer
/// dictionaries. GetString loads a language on first use, then tries that language, then the
/// default, then the developer dictionary, and finally returns the key name. Results may be
/// decorated with tester text while LanguageEasterEgg's preference flag is on.
/// </summary>
public class SAI18n : SAII18n
{
	private const string Default = "language_default";
	private const string DefaultDev = "language_dev_default";

	private readonly IRemoteConfig _remoteConfig;
	private readonly IPreferences _preferences;
	/// <summary>
	/// Keyed by two-letter language code or by the Default and DefaultDev constants; entries are
	/// only ever added.
	/// </summary>
	private readonly IDictionary<string, IDictionary<string, string>> _resources = new Dictionary<string, IDictionary<string, string>>();

	public SAI18n(IRemoteConfig remoteConfig, IPreferences preferences)
	{
		_remoteConfig = remoteConfig;
		_preferences = preferences; 
		string cultureStr = _remoteConfig.GetString(Default);
		if (!string.IsNullOrEmpty(cultureStr))
		{
			_resources.Add(Default, JsonConvert.DeserializeObject<Dictionary<string, string>>(cultureStr));
		}

		// Keep a resource dictionary for the devs themselves... There are times
		// when the data could be changing from one tick to the next, the keys
		// will be correct but as the date changes it won't show up if we cache
		// it. So just keep the DefaultDev around and we'll look up from that
		// when appropriate.
		string cultureStrDev = _remoteConfig.GetString(DefaultDev);
		if (!string.IsNullOrEmpty(cultureStrDev))
		{
			_resources.Add(DefaultDev, JsonConvert.DeserializeObject<Dictionary<string, string>>(cultureStrDev));
		}		
	}



	public string GetString(string name, CultureInfo culture = null)
	{
		culture = culture ?? CultureInfo.CurrentUICulture;
		// A language whose config is empty on both lookups gets no entry, so the lookup repeats on
		// every call.
		if (!_resources.ContainsKey(culture.TwoLetterISOLanguageName))
		{
			var key = "language_" + culture.TwoLetterISOLanguageName;
			bool keyEndsWithEn = key.Equals("language_en");
			// English skips its own entry and caches the parsed default dictionary under "en".
			string cultureStr = keyEndsWithEn ? null : _remoteConfig.GetString(key);
			if(string.IsNullOrEmpty(cultureStr))
			{
				cultureStr = _remoteConfig.GetString(Default);			  
			}
			if (!string.IsNullOrEmpty(cultureStr))
			{
				_resources.Add(culture.TwoLetterISOLanguageName, JsonConvert.DeserializeObject<Dictionary<string, string>>(cultureStr));
			}
		}
		if(_resources.TryGetValue(culture.TwoLetterISOLanguageName, out var dictionary) && dictionary.TryGetValue(name, out var str) && !string.IsNullOrEmpty(str))
		{
			// Only English hits from the language dictionary get tester text; other languages
			// return the raw string.
			if (culture.TwoLetterISOLanguageName != null && culture.TwoLetterISOLanguageName.Equals("en"))
			{
				return MaybeApplyEasterEggTesterText(str);
			}
			else
			{
				return str;
			}
		}
		// Reached when the language lacks the key or maps it to an empty string.
		if(_resources.TryGetValue(Default, out var defaultDictionary) && defaultDictionary.TryGetValue(name, out var defaultStr) && !string.IsNullOrEmpty(defaultStr))
		{
			return MaybeApplyEasterEggTesterText(defaultStr);
		}
		if(_resources.TryGetValue(DefaultDev, out var defaultDevDictionary) && defaultDevDictionary.TryGetValue(name, out var defaultDevStr) && !string.IsNullOrEmpty(defaultDevStr))
		{
			return MaybeApplyEasterEggTesterText(defaultDevStr);
		}
		// The key is missing everywhere, so the name itself is returned, undecorated.
		return name;
	}

	private string MaybeApplyEasterEggTesterText(string textIn)
	{
		if (!LanguageEasterEgg.IsLanguageEasterEggEnabled(_preferences))
		{
			return textIn;
		}

		int length = textIn.Count();
		const string prefix = "!! ";
		const string innerToken = "x";
		const string suffix = "z";
		// Example: a 10-character text gives count max(1, 10/2 - 2) = 3, producing "!! " + text +
		// " zxxxz"; any text shorter than 8 gives count 1.
		int count = Math.Max(1, length / 2 - 2);

		return $"{prefix}{textIn} {suffix}{new string(innerToken[0], count)}{suffix}";
	}

	/// <summary>
	/// Falls back to the current UI culture, as GetString does.
	/// </summary>
	public string GetTwoCharLanguageCode(CultureInfo culture = null)
	{
		if(culture == null)
		{
			culture = CultureInfo.CurrentUICulture;
		}
		
		return culture.TwoLetterISOLanguageName;
	}
}
