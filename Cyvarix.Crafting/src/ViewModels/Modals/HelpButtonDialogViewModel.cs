/*
 * Builds the web address for help pages that are reached by navigation and shown in a web view. A
 * navigation parameter names either a help topic id or an HTML page. OnNavigatedTo combines that
 * parameter with a root address, which changes when the DownloadQA flag is set, and puts the
 * result in WebViewSource for the view to bind. A close command navigates back. HelpModalViewModel
 * repeats this logic without the language parameter or the debug preference.
 */
using System.Collections.Generic;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Services;
using Cyvarix.Crafting.Services;
using System.Threading.Tasks;
using System.Globalization;
using System;

namespace Cyvarix.Crafting.ViewModels.Modals;

public class HelpButtonDialogViewModel : ObservableObject, INavigationParameterReceiver
{
    private string _webViewSource;
    public string WebViewSource
    {
        get => _webViewSource;
        set => SetProperty(ref _webViewSource, value);
    }

    /// <summary>
    /// The type name is prefixed to the keys so that they do not clash with other entries in a
    /// shared navigation dictionary.
    /// </summary>
    public static readonly string IdUrlKey = "HelpButtonDialog" + nameof(IdUrlKey);
    public static readonly string HtmlUrlKey = "HelpButtonDialog" + nameof(HtmlUrlKey);

    private readonly IPreferences _preferences;
    private readonly INavigationService _navigation;

    /// <summary>
    /// The root is read on each call, so a change to DownloadQA affects the next address built.
    /// </summary>
    internal static string HelpRootUrl() => DownloadQAService.DownloadQA ?
       "https://softwarehelp.example/qa/App" : "https://softwarehelp.example/App";

    public HelpButtonDialogViewModel(INavigationService navigation, IPreferences preferences)
    {
        _navigation = navigation;
        _preferences = preferences;
    }

    public ICommand CloseHelpButtonDialog => new Microsoft.Maui.Controls.Command(() => OnCloseHelpButtonDialog());

    public void OnNavigatedFrom(Dictionary<string, object> parameters)
    {
    }

    /// <summary>
    /// Lowercased two-letter language of the UI culture; for example, an en-US culture gives "en".
    /// </summary>
    public string LangCode => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant();

    /// <summary>
    /// Both keys are checked in order. When both are present, the HTML form wins because it is
    /// assigned last. Entries that are missing or null leave WebViewSource unchanged.
    /// </summary>
    public async Task OnNavigatedTo(Dictionary<string,object> parameters)
    {
        if (parameters.TryGetValue<string>(IdUrlKey, out var idUrl) && idUrl != null)
        {
            WebViewSource = $"{HelpRootUrl()}/?id={idUrl}&lang={LangCode}";
        }
        if (parameters.TryGetValue<string>(HtmlUrlKey, out var htmlUrl) && htmlUrl != null)
        {
            WebViewSource = $"{HelpRootUrl()}/{htmlUrl}.html";
        }

    }
    /// <summary>
    /// Its value is its own name, which is sent back as a marker that the dialog has finished.
    /// </summary>
    static private string HelpButtonDialogViewModelIsFinished => nameof(HelpButtonDialogViewModelIsFinished);
    private void OnCloseHelpButtonDialog()
    {
        // The back-navigation task is not awaited, so the command returns before navigation
        // completes. The returned dictionary maps the type name to the finished marker.
        _navigation.NavigateBackAsync(new Dictionary<string, object>() { { nameof(HelpButtonDialogViewModel), HelpButtonDialogViewModelIsFinished } });
    }

    private bool _isDebugTextVisible;
    public bool IsDebugTextVisible
    {
        get => _isDebugTextVisible;
        set => SetProperty(ref _isDebugTextVisible, value);
    }

    private string _debugText;
    public string DebugText
    {
        get => _debugText;
        set => SetProperty(ref _debugText, value);
    }

    /// <summary>
    /// If there are no preferences or the key is not stored, the result is false.
    /// </summary>
    public bool ShowDebugHelpUrl => _preferences?.Get("language_dev_default_display", false) ?? false;
}

/// <summary>
/// Uses the same key strings as HelpButtonDialogViewModel, so either view model reads the same
/// parameter dictionary.
/// </summary>
internal class HelpModalViewModel : ObservableObject
{
    private string _webViewSource;
    public string WebViewSource
    {
        get => _webViewSource;
        set => SetProperty(ref _webViewSource, value);
    }

    private readonly INavigationService _navigation;
    public static readonly string IdUrlKey = "HelpButtonDialog" + nameof(IdUrlKey);
    public static readonly string HtmlUrlKey = "HelpButtonDialog" + nameof(HtmlUrlKey);

    public HelpModalViewModel(INavigationService navigation)
    {
        _navigation = navigation;
    }

    public ICommand CloseHelpButtonDialog => new Microsoft.Maui.Controls.Command(OnCloseHelpButtonDialog);

    public void OnNavigatedFrom(Dictionary<string, object> parameters)
    {
    }

    public void OnNavigatedTo(Dictionary<string, object> parameters)
    {
        // Same root choice as HelpRootUrl, re-evaluated on each call.
        string RootUrl() => DownloadQAService.DownloadQA ?
            "https://softwarehelp.example/qa/App" : "https://softwarehelp.example/App";
        if (parameters.TryGetValue<string>(IdUrlKey, out var idUrl) && idUrl != null)
        {
            // Unlike HelpButtonDialogViewModel, no lang parameter is added to the id form.
            WebViewSource = $"{RootUrl()}/?id={idUrl}";
        }
        if (parameters.TryGetValue<string>(HtmlUrlKey, out var htmlUrl) && htmlUrl != null)
        {
            WebViewSource = $"{RootUrl()}/{htmlUrl}.html";
        }

    }
    private void OnCloseHelpButtonDialog()
    {
        // The task is discarded, so the command returns immediately and passes no result back.
        _ = _navigation.GoBackAsync();
    }

    private bool _isDebugTextVisible;
    public bool IsDebugTextVisible
    {   
        get => _isDebugTextVisible;
        set => SetProperty(ref _isDebugTextVisible, value);
    }

    private string _debugText;
    public string DebugText
    {
        get => _debugText;
        set => SetProperty(ref _debugText, value);
    }
}
