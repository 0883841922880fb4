using System;
using Microsoft.Maui.Storage;


namespace Cyvarix.Crafting.Services;

/// <summary>
/// This service exposes a global variable that indicates whether the app
/// should show default language source (usually English) when the user has
/// a translation for the languages. It allows the translation team to compare
/// the translated strings to the "dictionary definition" for the strings.
/// </summary>
static class LanguageEasterEgg
{
    /// <summary>
    /// Environment.TickCount is a signed int of milliseconds, so this value jumps negative after
    /// about 24.9 days of uptime.
    /// </summary>
    private static double TickCountInSeconds => Environment.TickCount / 1000.0;
    private static double UpdateFrequencyInSeconds => 2.0;
    // What the state is and time when it was last updated
    private static (bool isEnabled, double lastUpdateTime)? _state;

    /// <summary>
    /// Indicates whether the language default should be shown
    /// (albeit this boolean is used for other things in the future).
    /// </summary>
    /// <remarks>
    /// This method uses a cached value for performance.
    /// </remarks>
    internal static bool IsLanguageEasterEggEnabled(IPreferences preferences)
    {
        // The preference is re-read at most every two seconds, so a change shows up with up to a
        // two-second delay.
        if (!_state.HasValue) UpdateState(preferences);
        else if (_state.Value.lastUpdateTime + UpdateFrequencyInSeconds < TickCountInSeconds) UpdateState(preferences);

        return _state.Value.isEnabled;
    }

    private static void UpdateState(IPreferences prefs)
    {
        // A null preferences object counts as disabled, and the read is still timestamped so it is
        // cached like any other value.
        _state = (prefs?.Get("language_dev_default_display", false) == true, TickCountInSeconds);
    }
}
