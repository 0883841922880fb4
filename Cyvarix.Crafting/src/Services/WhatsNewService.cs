/*
 * Finds the release notes to show for the running app version. It picks a language from the stored
 * preference, reads the matching bundled JSON file, and returns the last entry only when its
 * AppVersionMajorMinor equals the app's. Otherwise it returns an empty string and null.
 */
using System.Globalization;
using Cyvarix.Crafting.Models.WhatsNew;
using quasaBex.App.Shared.Services;
using Newtonsoft.Json;

namespace Cyvarix.Crafting.Services;

public class WhatsNewService : IWhatsNewService
{
    private readonly IJsonService _jsonService;
    private readonly IAppInfoService _appInfoService;

    public WhatsNewService(IJsonService jsonService, IAppInfoService appInfoService)
    {
        _jsonService = jsonService;
        _appInfoService = appInfoService;
    }

    public async Task<(string VersionString, WhatsNewItem whatsNewItem)> GetLatestWhatsNewItemAsync()
    {
        var fileLanguageSelector = Preferences.Get("languagePreference", "");
        // "SL" defers to the UI culture: with fr-FR it becomes "fr", so whatsnew_fr.json is read.
        fileLanguageSelector = fileLanguageSelector == "SL" ? CultureInfo.CurrentUICulture.TwoLetterISOLanguageName : fileLanguageSelector;
        var whatsNewModel = JsonConvert.DeserializeObject<WhatsNewModel>(await _jsonService.ReadJsonString($"WhatsNew/whatsnew_{fileLanguageSelector}.json"));
        var latestWhatsNewModel = whatsNewModel.WhatsNew?.LastOrDefault();
        if (latestWhatsNewModel is not null && latestWhatsNewModel.AppVersionMajorMinor == _appInfoService.AppVersionMajorMinor)
        {
            return (VersionString: _appInfoService.AppVersion, whatsNewItem: latestWhatsNewModel);
        }
        return (VersionString: "", whatsNewItem: null);
    }
}
