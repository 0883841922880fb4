using System.Globalization;

namespace Cyvarix.Crafting.Services;

/// <summary>
/// The device's current locale as a lowercase culture code (e.g. "en-us").
/// </summary>
public static class LocaleService
{
    public static Task<string> GetCurrentLocaleAsync() => Task.FromResult(CultureInfo.CurrentCulture.Name.ToLowerInvariant());
}
