/*
 * Persists app settings through the injected IPreferences, each property reading a fixed default
 * when nothing is stored. The user model is stored separately as JSON under the "user" key,
 * through the static Preferences class instead of the injected instance.
 */
using Microsoft.Maui.Storage;
using quasaBex.SewingAssistant.Models;
using Newtonsoft.Json;

namespace quasaBex.SewingAssistant.Services;

public class SettingsService : ISettingsService
{
	private const string IdStartPage = "start_page";
    private const string IdStelectedMachineId = "selected_machine_id";
    private const string IdUserName = "user_name";
    /// <summary>
    /// Key strings are stored as written, spelling included; renaming one orphans values saved
    /// under the old key.
    /// </summary>
    private const string IdOnbaordingVisited = "onboarding_visted";
    private readonly bool OnboardingVisitedDefault = false;
    private const string IdWalkthroughVisited = "walkthrough_visted";
    private readonly bool WalkthroughVisitedDefault = false;
    private const string IdSewingAssistantImagesVersion = "SewingAssistantImagesVersion";
	private const int SewingAssistantImagesVersionDefault = 0;
    private const string UserModelKey = "user";

    private IPreferences _preferences;
	/// <summary>
	/// Until StartPage is set, it returns the onboarding page name.
	/// </summary>
	private readonly string UseStartPageDefault = "SewingAssistantOnboardingPage";
	private readonly string UseSelectedMachineIdDefault = "";
	private readonly string UserNameDefault = "";
	private readonly string IsSewingAssistantImageUpdateNeeded = "IsSewingAssistantImageUpdateNeeded";

	public SettingsService(IPreferences preferences)
	{
		_preferences = preferences;		
	}

	public string StartPage 
	{
		get => _preferences.Get(IdStartPage, UseStartPageDefault);
		set => _preferences.Set(IdStartPage, value);
	}
    public string SelectedMachineId
    {
        get => _preferences.Get(IdStelectedMachineId, UseSelectedMachineIdDefault);
        set => _preferences.Set(IdStelectedMachineId, value);
    }
    public string UserName
    {
        get => _preferences.Get(IdUserName, UserNameDefault);
        set => _preferences.Set(IdUserName, value);
    }

    /// <summary>
    /// Implemented explicitly, so this flag and the walkthrough flag are reachable only through an
    /// ISettingsService reference.
    /// </summary>
    bool ISettingsService.IsOnboardingVisited 
	{ 
		get => _preferences.Get(IdOnbaordingVisited, OnboardingVisitedDefault);
		set => _preferences.Set(IdOnbaordingVisited, value);		
	}

    bool ISettingsService.IsWalkthroughVisited
    {
        get => _preferences.Get(IdWalkthroughVisited, WalkthroughVisitedDefault);
        set => _preferences.Set(IdWalkthroughVisited, value);
    }

	public bool IsImageUpdateNeeded
	{
		// The key comes from a readonly field rather than a const; unset reads give false.
		get => _preferences.Get(IsSewingAssistantImageUpdateNeeded, false);
		set => _preferences.Set(IsSewingAssistantImageUpdateNeeded, value);
	}

    public int SewingAssistantImagesVersion
    {
        // Reads 0 until a version is saved.
        get => _preferences.Get(IdSewingAssistantImagesVersion, SewingAssistantImagesVersionDefault);
        set => _preferences.Set(IdSewingAssistantImagesVersion, value);
    }

    public  void SaveUserModel(UserData data)
    {
        var jsonData = JsonConvert.SerializeObject(data);
        // Overwrites any earlier saved user; null data serializes to the JSON text "null", which
        // GetUserModel reads back as null.
        Microsoft.Maui.Storage.Preferences.Set(UserModelKey, jsonData);
    }

    public UserData? GetUserModel()
    {
        // An absent key gives null; malformed JSON makes DeserializeObject throw, since nothing
        // here catches it.
        var jsonData = Microsoft.Maui.Storage.Preferences.Get(UserModelKey, null);
        if (jsonData != null)
        {
            return JsonConvert.DeserializeObject<UserData>(jsonData);
        }
        return null;
    }
}
