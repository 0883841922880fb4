/*
 * Handles user lookup and logout for IAuth. GetUserAsync fetches the user from the offline service
 * and then initializes subscriptions. Logout runs in a fixed order: it snapshots a set of
 * device-level preferences, wipes secure storage and preferences, writes the snapshot back,
 * deselects every stored machine, and only then logs out of the API and stops the subscription
 * task.
 */
using Cyvarix.Crafting.Services;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using Newtonsoft.Json;

namespace Cyvarix.Crafting.Services;

public class Auth : IAuth
{
    private readonly ISubscriptionService _subscriptionService;
    private readonly ISecureStorage _secureStorage;
    private readonly IPreferences _preferences;
    private readonly IApi _api;
    private readonly IOfflineService _offlineService;

    /// <summary>
    /// Per-mode unit keys. On logout, an empty value under one of them is replaced by the shared
    /// EPreferenceKey.Units value.
    /// </summary>
    private const string CraftingUnitsKey = "unit_Crafting";
    private const string QuiltingUnitsKey = "unit_Quilting";
    private const string EmbroideryUnitsKey = "unit_Embroidery";


    /// <summary>
    /// Expression-bodied properties returning fixed strings; they serve as preference keys that are
    /// carried across logout.
    /// </summary>
    private static string keyForFontVersion => "crafting-font-version";
    private static string keyForShapeVersion => "crafting-samples-shapes-version";

    private static string keyForOnboardVisited => "onboarding_visted";
    private static string keyForWalkthroughVisited => "walkthrough_visted";
    private static string keyForBetaInfoDisplayed => "beta_info_displayed";

    public Auth(IApi api, ISecureStorage secureStorage, IPreferences preferences, ISubscriptionService subscriptionService, IOfflineService offlineService)
    {
        _api = api;
        _secureStorage = secureStorage;
        _preferences = preferences;
        _subscriptionService = subscriptionService;
        _offlineService = offlineService;
    }

    /// <summary>
    /// Initialize runs after the offline service has returned the user, on every call.
    /// </summary>
    public async Task<User> GetUserAsync(bool forceRefresh = false)
    {
        var user = await _offlineService.GetUserSubscriptionsAsync();

        _subscriptionService.Initialize();

        return user;
    }

    public async Task Logout()
    {
        //save  some value torestored back
        string Fontversion = "";
        // Values are read before the clearing calls below and written back after them. Because of
        // the ContainsKey guards, a key that was never set is still written back as "" or false,
        // so after logout it exists; for example, a missing font version becomes "".
        if (_preferences.ContainsKey(keyForFontVersion))
        {
            Fontversion = _preferences.Get<string>(keyForFontVersion, null);
        }
        string Shapeversion = "";
        if (_preferences.ContainsKey(keyForShapeVersion))
        {
            Shapeversion = _preferences.Get<string>(keyForShapeVersion, null);
        }

        bool isOnboardVisited = false;
        if (_preferences.ContainsKey(keyForOnboardVisited))
        {
            isOnboardVisited = _preferences.Get<bool>(keyForOnboardVisited, false);
        }

        bool isWalkthroughVisited = false;
        if (_preferences.ContainsKey(keyForWalkthroughVisited))
        {
            isWalkthroughVisited = _preferences.Get<bool>(keyForWalkthroughVisited, false);
        }

        bool isBetaInfoDisplayed = false;
        if (_preferences.ContainsKey(keyForBetaInfoDisplayed))
        {
            isBetaInfoDisplayed = _preferences.Get<bool>(keyForBetaInfoDisplayed, false);
        }

        string SelectedLanguage = "";
        if (_preferences.ContainsKey("languagePreference"))
        {
            SelectedLanguage = _preferences.Get<string>("languagePreference", null);
        }

        string lastWhatsNewVersion = "";
        if (_preferences.ContainsKey("last_whats_new_version"))
        {
            lastWhatsNewVersion = _preferences.Get<string>("last_whats_new_version", "");
        }

        string craftingUnits = "";
        string quiltingUnits = "";
        string embroideryUnits = "";
        // The shared Units value is used only when the per-mode key exists but is null or empty.
        // If unit_Crafting is "" and Units is "cm", "cm" is restored; if unit_Crafting is absent,
        // "" is restored even when Units is set.
        if (_preferences.ContainsKey(CraftingUnitsKey))
        {
            craftingUnits = _preferences.Get<string>(CraftingUnitsKey, null);
            craftingUnits = string.IsNullOrEmpty(craftingUnits) ? _preferences.Get<string>(EPreferenceKey.Units.ToString(), null) : craftingUnits;
        }
        if (_preferences.ContainsKey(QuiltingUnitsKey))
        {
            quiltingUnits = _preferences.Get<string>(QuiltingUnitsKey, null);
            quiltingUnits = string.IsNullOrEmpty(quiltingUnits) ? _preferences.Get<string>(EPreferenceKey.Units.ToString(), null) : quiltingUnits;
        }
        if (_preferences.ContainsKey(EmbroideryUnitsKey))
        {
            embroideryUnits = _preferences.Get<string>(EmbroideryUnitsKey, null);
            embroideryUnits = string.IsNullOrEmpty(embroideryUnits) ? _preferences.Get<string>(EPreferenceKey.Units.ToString(), null) : embroideryUnits;
        }
        // Call extension method here
        await _secureStorage.RemoveAllSafe();

        // Call extension method here
        _preferences.ClearMostKeys();

        //set value back
        _preferences.Set(keyForFontVersion, Fontversion);
        _preferences.Set(keyForShapeVersion, Shapeversion);
        _preferences.Set(keyForOnboardVisited, isOnboardVisited);
        _preferences.Set(keyForWalkthroughVisited, isWalkthroughVisited);
        _preferences.Set(keyForBetaInfoDisplayed, isBetaInfoDisplayed);
        _preferences.Set("languagePreference", SelectedLanguage);
        _preferences.Set("last_whats_new_version", lastWhatsNewVersion);
        _preferences.Set(CraftingUnitsKey, craftingUnits);
        _preferences.Set(QuiltingUnitsKey, quiltingUnits);
        _preferences.Set(EmbroideryUnitsKey, embroideryUnits);

        _preferences.Set("LoggedIn",true);

        // Resolved through the MainPage handler's service provider, so MainPage and its handler
        // must already exist. Each selected machine is set to Selected = 0 and saved one at a
        // time, in list order.
        var machineRepo = Application.Current.MainPage.Handler.MauiContext.Services.GetService<quasaBex.SewingAssistant.Interfaces.IMachineRepository>();
        var sewingMachineList = await machineRepo.GetSelectedMachines();
        for (int i = 0; i < sewingMachineList.Count; i++)
        {
            var machine = sewingMachineList[i];
            machine.Selected = 0;
            await machineRepo.UpdateMachineSelectedStatus(machine);
        }

        // Runs last, after local state has been reset.
        _api.Logout();
        _subscriptionService.StopTask();
    }
}
