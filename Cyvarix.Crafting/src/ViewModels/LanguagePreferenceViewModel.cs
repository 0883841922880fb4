/*
 * Drives the language-preference screen. It builds a fixed list of fifteen languages with
 * localized display names and selects the one matching the stored preference. A pick goes through
 * OnLanguageSelect, which moves the selection at once and shows a confirmation popup. On Continue
 * it stores the code under "languagePreference" and restarts the app on platforms other than iOS
 * and Mac Catalyst. On Cancel it puts the earlier selection back. Every change to SelectedLanguage
 * runs the generated hook, which moves the IsSelected flag from the old item to the new one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Microsoft.Maui;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Views.Controls;

namespace Cyvarix.Crafting.ViewModels;

public partial class LanguagePreferenceViewModel : ViewModelBase
{
    private readonly IPageDialogService _dialog;
    private readonly IPreferences _preferences;
    private readonly INavigationService _navigationService;
    private readonly II18n _i18n;
    /// <summary>
    /// Backs the generated SelectedLanguage property; setting that property runs
    /// OnSelectedLanguageChanged.
    /// </summary>
    [ObservableProperty] private PreferredLanguageList selectedLanguage;
    /// <summary>
    /// Popup body text, chosen per platform on each pick, before the popup is built.
    /// </summary>
    private string languageChangeDesc;

    /// <summary>
    /// Selection in effect before the latest pick, kept so a cancel can restore it.
    /// </summary>
    private PreferredLanguageList currentLanguage;

    public System.Collections.ObjectModel.ObservableCollection<PreferredLanguageList> LanguageList { get; set; }

    /// <summary>
    /// Commits the current SelectedLanguage through OnLanguageSelected with no popup; each read of
    /// the property builds a new command object.
    /// </summary>
    public ICommand LangugaeSelected => new AsyncRelayCommand(OnLanguageSelected);

    public ICommand LanguageSelectionCancel => new AsyncRelayCommand(OnLanguageSelectionCancelled);

    public LanguagePreferenceViewModel(IPageDialogService dialog,
        IAnalytics analytics,
        IPreferences preferences,
        INavigationService navigationService,
        II18n i18n)
        : base(analytics, navigationService)
    {
        _dialog = dialog;
        _preferences = preferences;
        _navigationService = navigationService;
        _i18n = i18n;
        // English is held in a variable so it serves both as a list entry and as the fallback when
        // the preferred code matches nothing.
        var defaultLanguage = new PreferredLanguageList(_i18n.GetString(LanguageKeys.settings_language_english), "en");
        LanguageList =
            new System.Collections.ObjectModel.ObservableCollection<PreferredLanguageList>
            {
                new(_i18n.GetString(LanguageKeys.settings_language_chinese), "zh"),
                new(_i18n.GetString(LanguageKeys.settings_language_danish), "da"),
                new(_i18n.GetString(LanguageKeys.settings_language_dutch), "nl"),
                defaultLanguage,
                new(_i18n.GetString(LanguageKeys.settings_language_finnish), "fi"),
                new(_i18n.GetString(LanguageKeys.settings_language_french), "fr"),
                new(_i18n.GetString(LanguageKeys.settings_language_german), "de"),
                new(_i18n.GetString(LanguageKeys.settings_language_italian), "it"),
                new(_i18n.GetString(LanguageKeys.settings_language_norwegian), "nb"),
                new(_i18n.GetString(LanguageKeys.settings_language_polish), "pl"),
                new(_i18n.GetString(LanguageKeys.settings_language_portuguese), "pt"),
                new(_i18n.GetString(LanguageKeys.settings_language_russian), "ru"),
                new(_i18n.GetString(LanguageKeys.settings_language_spanish), "es"),
                new(_i18n.GetString(LanguageKeys.settings_language_swedish), "sv"),
                new(_i18n.GetString(LanguageKeys.settings_language_turkish), "tr")
            };

        // A stored "SL" is replaced by the device UI culture's two-letter code; any other stored
        // value is used as is.
        var requestedLanguage = languagePreference == "SL"
            ? CultureInfo.CurrentUICulture.TwoLetterISOLanguageName
            : languagePreference;

        // Matching is by exact code, so a code outside the list such as "ja" falls back to
        // English; Norwegian is listed as "nb", so a code of "no" also falls back.
        SelectedLanguage = LanguageList.FirstOrDefault(
            lang => lang.Code == requestedLanguage,
            defaultLanguage);
    }

    public IAsyncRelayCommand GoBackCommand => new AsyncRelayCommand(OnGoBackCommand);

    public IAsyncRelayCommand SelectLanguageCommand
        => new AsyncRelayCommand<PreferredLanguageList>(language => OnLanguageSelect(language));

    private async Task OnLanguageSelect(PreferredLanguageList newLanguage)
    {
        // The snapshot is taken before any change, so both the popup's Cancel handler and
        // OnLanguageSelectionCancelled can revert to it.
        currentLanguage = SelectedLanguage;

        // This code does not restart the app on iOS and Mac Catalyst, so those platforms get the
        // description that asks for a restart.
        if (DeviceInfo.Platform == DevicePlatform.iOS || DeviceInfo.Platform == DevicePlatform.MacCatalyst)
        {
            languageChangeDesc = _i18n.GetString(LanguageKeys.settings_language_change_alert_desc_restart);
        }
        else
        {
            languageChangeDesc = _i18n.GetString(LanguageKeys.settings_language_change_alert_desc);
        }

        // If the pick equals the current selection, the method returns without showing a popup.
        if (SelectedLanguage == newLanguage)
        {
            return;
        }

        // The selection moves before the user confirms, so the list shows the new pick while the
        // popup is open.
        SelectedLanguage = newLanguage;
        var popup = new CustomPopup(_i18n.GetString(LanguageKeys.settings_language_change_alert_title),
            languageChangeDesc,
            _i18n.GetString(LanguageKeys.cyvarix_onboarding_continue));

        popup.ContinueTapped += async (sender, e) =>
        {
            try
            {
                TriggerLanguageChangedEvent(newLanguage.Name);
                // Writing the property saves the code through IPreferences; the half-second delay
                // follows, and the restart comes after it.
                languagePreference = newLanguage.Code;
                await Task.Delay(500);

                if (DeviceInfo.Platform != DevicePlatform.MacCatalyst &&
                    DeviceInfo.Platform != DevicePlatform.iOS)
                {
                    TriggerRestart();
                }
            }
            catch (Exception ex)
            {
            }
        };

        // Cancel restores the snapshot; the stored preference is untouched because only Continue
        // writes it.
        popup.CancelTapped += (sender, e) => { SelectedLanguage = currentLanguage; };


        await _navigationService.PushModalAsync(popup);
    }


    private void TriggerRestart()
    {
        // The null-conditional call makes this a no-op when DependencyService has no
        // IAppRestartService registered.
        Microsoft.Maui.Controls.DependencyService.Get<IAppRestartService>()?.RestartApp();
    }

    private async Task OnGoBackCommand()
    {
        try
        {
            await _navigationService.NavigateAsync("..");
        }
        catch (Exception e)
        {
            Console.WriteLine("Exception in OnNavigatedTo " + e.Message);
        }
    }

    /// <summary>
    /// Unlike OnLanguageSelect, this path stores the code and calls TriggerRestart with no
    /// confirmation and no platform check.
    /// </summary>
    private async Task OnLanguageSelected()
    {
        languagePreference = SelectedLanguage.Code;

        await Task.Delay(500); // give time for the language to change.

        TriggerRestart();
    }

    private async Task OnLanguageSelectionCancelled()
    {
        // The snapshot exists only after OnLanguageSelect has run at least once; until then
        // nothing is restored.
        if (currentLanguage != null)
        {
            SelectedLanguage = currentLanguage;
        }
    }

    public String languagePreference
    {
        // With nothing stored, the getter returns the current culture's two-letter code rather
        // than "SL", and the constructor matches that code directly.
        get => _preferences.Get("languagePreference", CultureInfo.CurrentCulture.TwoLetterISOLanguageName, null);
        set => _preferences.Set("languagePreference", value, null);
    }

    public void TriggerLanguageChangedEvent(string languageName)
    {
        Analytics.TrackEvent("settings_lang_preference_lang_selected", new Dictionary<string, object>()
        {
            { "language_name", languageName }
        });
    }

    public void TriggerLanguagePreferenceViewEvent()
    {
        Analytics.TrackEvent("page_view", new Dictionary<string, object>()
        {
            { "page_name", "settings_language_preference" }
        });
    }

    /// <summary>
    /// Clears the flag on the old item and sets it on the new one; newValue is dereferenced without
    /// a null check, so SelectedLanguage must not be set to null.
    /// </summary>
    partial void OnSelectedLanguageChanged(PreferredLanguageList oldValue, PreferredLanguageList newValue)
    {
        if (oldValue != null)
        {
            oldValue.IsSelected = false;
        }

        newValue.IsSelected = true;
    }
}
