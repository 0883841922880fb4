/*
 * Caches the preference flag that switches on SAI18n's decorated tester text, re-reading
 * preferences at most once every two seconds of tick-count time. A null preferences object reads
 * as disabled.
 */
using Microsoft.Maui.Storage;

namespace quasaBex.SewingAssistant.Services;

internal static class LanguageEasterEgg
{
	static (bool, double)? _state;

	static double TickCountInSeconds => Environment.TickCount / 1000.0;

	static double UpdateFrequencyInSeconds => 2;

	internal static bool IsLanguageEasterEggEnabled(IPreferences preferences)
	{
		if (_state == null)
		{
			UpdateState(preferences);
		}
		else if (_state.Value.Item2 + UpdateFrequencyInSeconds < TickCountInSeconds)
		{
			UpdateState(preferences);
		}

		return _state.Value.Item1;
	}

	static void UpdateState(IPreferences prefs)
	{
		bool enabled = prefs?.Get<bool>(PreferencesKeys.language_dev_default_display, false) ?? false;
		_state = (enabled, TickCountInSeconds);
	}
}
