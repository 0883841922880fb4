/*
 * Drives a help popup that shows a web page. GeneratePopup first calls Initialize, which builds
 * WebViewSource from an id or page name in the parameters, then pushes the popup through the
 * shared PreBaked popup service. The close command removes that popup again. A preference flag
 * decides whether debug help details are shown.
 */
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Views.Modals;
using MetadataExtractor;
using quasaBex.App.Shared.Services;
using Mopups.Interfaces;
using Mopups.Pages;
using Mopups.PreBaked.Interfaces;
using Mopups.PreBaked.Services;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;

namespace Cyvarix.Crafting.ViewModels.Modals;

public class HelpButtonPopupViewModel : ViewModelPopupBase, INotifyPropertyChanged
{
    /// <summary>
    /// Keys callers put in the parameter dictionary. One selects a help topic by id, the other
    /// names an HTML page.
    /// </summary>
    public static readonly string IdUrlKey = "HelpButtonDialogIdUrlKey";
    public static readonly string HtmlUrlKey = "HelpButtonDialogHtmlUrlKey";
    
    private string _webViewSource;
    private readonly IPreferences _preferences;

    #region Properties & Commands

    public string WebViewSource
    {
        get => _webViewSource;
        set => SetProperty(ref _webViewSource, value);
    }

    public HelpButtonPopupViewModel(IPreBakedMopupService popupService, IPreferences preferences) : base(popupService)
    {
        _preferences = preferences;
    }

    /// <summary>
    /// Each read creates a new Command, so bindings get a fresh instance every time they evaluate
    /// it.
    /// </summary>
    public ICommand CloseHelpButtonDialog =>
        new Command(() => { OnCloseHelpButtonDialog(); });

    /// <summary>
    /// Two-letter lowercase UI language, for example culture "fr-CA" gives "fr".
    /// </summary>
    public string LangCode => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant();

    #endregion

    public void Initialize(Dictionary<string, object> parameters)
    {
        string RootUrl()
        {
            // The root is picked from the DownloadQA flag at the moment Initialize runs.
            return DownloadQAService.DownloadQA ? "https://softwarehelp.vendor.example/qa/App" : "https://softwarehelp.vendor.example/App";
        }

        // For example, id "42" with language "en" gives root + "/?id=42&lang=en".
        if (parameters.TryGetValue<string>(IdUrlKey, out var id) && id != null)
            WebViewSource = RootUrl() + $"/?id={id}&lang={LangCode}";

        // Runs after the id check, so when both keys are present the HTML page wins. With neither
        // key, WebViewSource keeps its previous value.
        if (parameters.TryGetValue<string>(HtmlUrlKey, out var html) && html != null)
            WebViewSource = RootUrl() + $"/{html}.html";
    }

    private void OnCloseHelpButtonDialog()
    {
        SafeCloseModal<HelpButtonPopup>();
    }

    #region Debug Mode Support Rules

    private bool _isDebugTextVisible;
    private string _debugText;

    // Used to display the code for debugging purpose
    public bool IsDebugTextVisible
    {
        get => _isDebugTextVisible;
        set => SetProperty(ref _isDebugTextVisible, value);
    }

    public string DebugText
    {
        get => _debugText;
        set => SetProperty(ref _debugText, value);
    }

    /// <summary>
    /// True only when the stored preference is true. A null preferences object gives false.
    /// </summary>
    public bool ShowDebugHelpUrl => _preferences?.Get("language_dev_default_display", false) == true;

    #endregion


    /// <summary>
    /// We are using the factory pattern here to create our ViewModel, so we can better control the lifecycle of the object
    /// </summary>
    /// <returns></returns>
    public static HelpButtonPopupViewModel GenerateVM(IPreferences preferences)
    {
        // Uses the shared PreBaked popup service instance, not one supplied by a container.
        return new HelpButtonPopupViewModel(PreBakedMopupService.GetInstance(), preferences);
    }

    public async Task<Dictionary<string, object>> GeneratePopup(Dictionary<string, object> propertyDictionary)
    {
        return await GeneratePopup<HelpButtonPopup>(propertyDictionary);
    }

    public async Task<Dictionary<string, object>> GeneratePopup<TPopupPage>(Dictionary<string, object> optionalProperties) where TPopupPage : PopupPage, IGenericViewModel<HelpButtonPopupViewModel>, new()
    {
        // WebViewSource is set before the push, so the page opens on the final address.
        Initialize(optionalProperties);
        // Pushes this view model with the page type and returns the dictionary the push completes
        // with.
        return await PreBakedMopupService.GetInstance().PushAsync<HelpButtonPopupViewModel, TPopupPage, Dictionary<string, object>>(this);
    }

}
