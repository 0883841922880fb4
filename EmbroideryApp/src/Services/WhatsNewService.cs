/*
 * Picks the what's-new entry for the running app. It turns the saved language preference into a
 * language code and loads the matching JSON file through the JSON service. It returns the file's
 * last entry with the full app version only when that entry's major.minor matches the app's,
 * otherwise an empty string and null.
 */
using EmbroideryApp.Models.WhatsNew;
using quasaBex.App.Shared.Extensions;
using quasaBex.App.Shared.Services;

namespace EmbroideryApp.Services;

public class WhatsNewService : IWhatsNewService
{
    private readonly IJsonService _jsonService;
    private readonly IAppInfoService _appInfoService;
    public WhatsNewService(IJsonService jsonService, IAppInfoService appInfoService)
    {
        _jsonService = jsonService;
        _appInfoService = appInfoService;
    }

    public async Task<(string, WhatsNewItem)> GetLatestWhatsNewItemAsync()
    {
        var supportedLanguage = Preferences.Get("languagePreference", "");
        // The stored value "SL" is replaced by the device UI language, so a German UI loads
        // WhatsNew/whatsnew_de.json.
        supportedLanguage = supportedLanguage == "SL" ? System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName : supportedLanguage;
        var jsonWhatsNewString = await _jsonService.ReadJsonString($"WhatsNew/whatsnew_{supportedLanguage}.json");
        var whatsNew = Newtonsoft.Json.JsonConvert.DeserializeObject<WhatsNewModel>(jsonWhatsNewString).WhatsNew?.LastOrDefault();

        // An entry marked "2.3" shows only while the app reports "2.3". After an upgrade to "2.4"
        // nothing is returned until a newer entry is added.
        if (whatsNew != null && whatsNew.AppVersionMajorMinor == _appInfoService.AppVersionMajorMinor)
        {
            return (_appInfoService.AppVersion, whatsNew);
        }

        return ("", null);
    }
}
