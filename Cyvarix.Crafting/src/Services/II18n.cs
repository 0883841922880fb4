using System.Globalization;

namespace Cyvarix.Crafting.Services;

/// <summary>
/// Internationalization interface to isolate the platform specific implementation of how to get the localized strings.
/// </summary>
public interface II18n
{
    /// <summary>
    /// Gets the translated string for the given key, and the current culture, and replaces placeholders with the given values.
    /// </summary>
    /// <param name="keyName">
    /// Identifier for the localized string. This is usually a high level, unique name for the string, and may change over time. 
    /// For example "login", or "submit".
    /// </param>
    /// <param name="culture">CultureInfo (aka. Language). If not provided or is null, then the current system culture is used.</param>
    /// <returns>
    /// The localized string if success, or the keyName if the string is not found.
    /// If any error, then null is returned.
    /// </returns>
    string GetString(string keyName, CultureInfo culture = null);

    /// <summary>
    /// Takes the same optional culture as GetString, with null as its default.
    /// </summary>
    public string GetTwoCharLanguageCode(CultureInfo culture = null);

}
