using System.Threading.Tasks;
using Microsoft.Maui.Storage;

namespace Cyvarix.Crafting.Services;

/// <summary>
/// Which preference a key names (stored under the member's name).
/// </summary>
public enum EPreferenceKey
{
    UseStagingEnvironment,
    Units,
}

public static class StorageExtensions
{
    /// <summary>
    /// Removes every secure entry; a store that cannot be read (e.g. after a key change) is not an
    /// error here.
    /// </summary>
    public static Task RemoveAllSafe(this ISecureStorage secureStorage)
    {
        try
        {
            secureStorage.RemoveAll();
        }
        catch
        {
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// The cached user record (JSON), or null when there is none or it cannot be read.
    /// </summary>
    public static async Task<string> GetUserAsync(this ISecureStorage secureStorage)
    {
        try
        {
            return await secureStorage.GetAsync("User");
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Clears the preferences of the signed-in user but keeps those of the installation: the
    /// server choice and the chosen language.
    /// </summary>
    public static void ClearMostKeys(this IPreferences preferences)
    {
        var staging = preferences.Get(EPreferenceKey.UseStagingEnvironment.ToString(), false);
        var language = preferences.Get<string>("languagePreference", null);
        preferences.Clear();
        preferences.Set(EPreferenceKey.UseStagingEnvironment.ToString(), staging);
        if (language != null)
            preferences.Set("languagePreference", language);
    }

    /// <summary>
    /// Whether the QA server toggle is shown on the login page.
    /// </summary>
    public static bool GetIsQAToggleVisible(this IPreferences preferences) => preferences.Get("IsQAToggleVisible", false);
}
