/*
 * Backs a quick-help popup that shows HTML help in a web view. GeneratePopup copies values from a
 * string-keyed dictionary into the bindable properties and starts loading help for the given id.
 * It then pushes the popup through the shared pre-baked Mopups service and awaits its result. The
 * content comes from IQuickHelpContentService, which is given the help id, the fallback content
 * and the current module.
 */
using Microsoft.Extensions.DependencyInjection;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.HelpView.Views.Modals;
using quasaBex.App.Shared.Services;
using Mopups.PreBaked.Interfaces;
using Mopups.PreBaked.Services;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

using static Mopups.PreBaked.Services.PreBakedMopupService;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace quasaBex.App.Shared.HelpView.ViewModels;

public class QuickHelpPopupViewModel : ViewModelPopupBase
{
    /// <summary>
    /// Callers use these keys in the dictionary they pass to GeneratePopup. ButtonTextKey equals
    /// the property name "ButtonText".
    /// </summary>
    public static readonly string ButtonTextKey = nameof(ButtonText);
    public static readonly string HelpIdKey = $"HelpButtonDialogId";
    public static readonly string FallbackWebViewContentKey = $"EmptyHelpContent";
    public static readonly string ModuleTypeKey = $"CurrentModule";

    private readonly IQuickHelpContentService _quickHelpContentService;
    private string _webViewSource;
    public string WebViewSource
    {
        get => _webViewSource;
        set => SetProperty(ref _webViewSource, value);
    }

    private string _buttonText;
    public string ButtonText
    {
        get => _buttonText;
         set => SetProperty(ref _buttonText, value);
    }

    private string _fallbackWebViewContent;
    public string FallbackWebViewContent
    {
        get => _fallbackWebViewContent;
        set => SetProperty(ref _fallbackWebViewContent, value);
    }

    private ModuleTypes _currentModule;
    public ModuleTypes CurrentModule
    {
        get => _currentModule;
        set => SetProperty(ref _currentModule, value);
    }

    /// <summary>
    /// Builds a new Command on every read of this property.
    /// </summary>
    public ICommand CloseHelpButtonDialog => new Command(OnCloseHelpButtonDialog);

    private readonly IPreferences _preferences;

    public QuickHelpPopupViewModel(IPreBakedMopupService popupService, IPreferences preferences) : base(popupService)
    {
        _preferences = preferences;
        // Resolved from the running application's MAUI service provider, so construction needs
        // Application.Current and its handler to exist.
        _quickHelpContentService =  Application.Current.Handler.MauiContext.Services.GetService<IQuickHelpContentService>();
    }

    public async Task<Dictionary<string, object>> GeneratePopup(Dictionary<string, object> propertyDictionary)
    {
        return await GeneratePopup<QuickHelpPopup>(propertyDictionary);
    }

    public static QuickHelpPopupViewModel GenerateVM(IPreferences preferences)
    {
        return new QuickHelpPopupViewModel(PreBakedMopupService.GetInstance(), preferences);
    }

    /// <summary>
    /// Hides the base method. Initialize runs before the push, so properties are set and help
    /// loading has started before the page appears; the awaited value is the dictionary the popup
    /// returns.
    /// </summary>
    public async new Task<Dictionary<string, object>> GeneratePopup<TPopupPage>(Dictionary<string, object> optionalProperties) where TPopupPage : Mopups.Pages.PopupPage, IGenericViewModel<QuickHelpPopupViewModel>, new()
    {
        this.Initialize(optionalProperties);

        return await GetInstance().PushAsync<QuickHelpPopupViewModel, TPopupPage, Dictionary<string, object>>(this);
    }

    /// <summary>
    /// Runs as async void, so callers don't wait for it, and WebViewSource may change after the
    /// popup is already shown.
    /// </summary>
    public async void LoadHelpHtmlContent(string helpId)
    {
        if (helpId != null)
        {
           var helpContent = await _quickHelpContentService.GetHelpIdContent(helpId, FallbackWebViewContent, CurrentModule);

            // Null or empty content leaves the previous WebViewSource in place.
            if (!string.IsNullOrEmpty(helpContent))
            {
                WebViewSource = helpContent;
            }

        }
    }

    /// <summary>
    /// Order matters: the module and fallback are stored before LoadHelpHtmlContent reads them. A
    /// key that is missing leaves its property unchanged.
    /// </summary>
    private void Initialize(Dictionary<string, object> parameters)
    {
        if (parameters.TryGetValue(ModuleTypeKey, out ModuleTypes currentModule))
        {
            CurrentModule = currentModule;
        }

        // A null button text or fallback content is ignored rather than clearing the current
        // value.
        if (parameters.TryGetValue(ButtonTextKey, out string buttonText) && buttonText != null)
        {
            ButtonText = buttonText;
        }

        if (parameters.TryGetValue(FallbackWebViewContentKey, out string fallbackWebViewContent) && fallbackWebViewContent != null)
        {
            FallbackWebViewContent = fallbackWebViewContent;
        }

        // There is no null check here because LoadHelpHtmlContent skips a null id itself.
        if (parameters.TryGetValue(HelpIdKey, out string helpId))
        {
            LoadHelpHtmlContent(helpId);
        }
    }

    private void OnCloseHelpButtonDialog()
    {
        SafeCloseModal<QuickHelpPopup>();
    }
}
