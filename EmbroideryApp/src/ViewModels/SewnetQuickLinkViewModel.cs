/*
 * Shows a web page for the quick link it receives as a navigation parameter. LoadWebView picks one
 * of three fixed web addresses by comparing the link's icon. UpdateQuickLink takes an address the
 * page reaches and matches it back to an entry in QuickLinks by host text. This updates the
 * selected link and the displayed link. Setting QuickLink marks the entry with the same name as
 * selected. Both commands go back one page.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EmbroideryApp.Models;
using EmbroideryApp.Services;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;

namespace EmbroideryApp.ViewModels;

public partial class SewnetQuickLinkViewModel : ViewModelBase, INavigationParameterReceiver
{
    private readonly INavigationService _navigationService;
    private readonly II18n _i18n;

    [ObservableProperty] 
    private QuickLinkModel quickLink;

    [ObservableProperty]
    private QuickLinkModel quickLinkDisplay;

    /// <summary>
    /// Backing field for WebViewSource; its setter raises the change notification by hand.
    /// </summary>
    private string webViewSource;

    public ObservableRangeCollection<QuickLinkModel> QuickLinks { get; set; } = [];

    public event EventHandler NavigatedToBrowser;

    public string WebViewSource
    {
        get 
        { 
            return webViewSource; 
        }
        set 
        { 
            webViewSource = value; 
            OnPropertyChanged(nameof(WebViewSource)); 
        } 
    }

    /// <summary>
    /// Each read of the property builds a new command instance.
    /// </summary>
    public ICommand GoToHome => new AsyncRelayCommand(PerformHomeNavigation);

    public ICommand OnBackButtonTapped => new AsyncRelayCommand(PerformBackNavigation);
    

    public SewnetQuickLinkViewModel(IAnalytics analytics, INavigationService navigationService, II18n i18N) : base(analytics, navigationService)
    {
        _navigationService = navigationService;
        _i18n = i18N;
        // UpdateQuickLink picks entries by index and by count. With these two entries, library
        // addresses map to index 0 and vault addresses to index 1.
        QuickLinks = new()
        {
            new()
            {
                Name = _i18n.GetString(LanguageKeys.common_btn_open_from_library),
                Image = FontIcons.Design_catalog_24
            },
            new()
            {
                Name = _i18n.GetString(LanguageKeys.cyvarix_home_vault_tile),
                Image = FontIcons.Vault_24
            }
        };
    }

    Task INavigationParameterReceiver.OnNavigatedTo(Dictionary<string, object> parameters)
    {
        // If the key is absent, nothing is set and WebViewSource stays null.
        if (parameters.ContainsKey("quickLink"))
        {
            QuickLink = parameters["quickLink"] as QuickLinkModel;
            QuickLinkDisplay = parameters["quickLink"] as QuickLinkModel;
            LoadWebView();
        }

        return Task.CompletedTask;
    }

    public void LoadWebView()
    {
        // Any icon other than the three checked here falls back to the same address as the Studio
        // icon.
        if (QuickLink.Image == FontIcons.Studio_24)
        {
            WebViewSource = "https://www.quasabex.com/en-us/studio/";
        }
        else if(QuickLink.Image == FontIcons.Design_catalog_24)
        {
            WebViewSource = "https://library.quasabex.com/auth/login";
        }
        else if(QuickLink.Image == FontIcons.Vault_24)
        {
            WebViewSource = "https://vault.quasabex.com/authentication/login";
        }
        else
        {
            WebViewSource = "https://www.quasabex.com/en-us/studio/";
        }
    }

    /// <summary>
    /// An address that matches no host text leaves both properties unchanged. In the two-entry
    /// branch only QuickLinkDisplay changes, so QuickLink and the IsSelected flags stay as they
    /// were.
    /// </summary>
    public void UpdateQuickLink (string url)
    {
        if (QuickLinks != null && QuickLinks.Count == 3)
        {
            if (url.Contains("library.quasabex.com"))
            {
                QuickLink = QuickLinks[1];
                QuickLinkDisplay = QuickLinks[1];
            }
            else if (url.Contains("vault.quasabex.com"))
            {
                QuickLink = QuickLinks[2];
                QuickLinkDisplay = QuickLinks[2];
            }
            else if (url.Contains("www.quasabex.com"))
            {
                QuickLink = QuickLinks[0];
                QuickLinkDisplay = QuickLinks[0];
            }
        }
        else if (QuickLinks.Count == 2)
        {
            if (url.Contains("library.quasabex.com"))
            {
                QuickLinkDisplay = QuickLinks[0];
            }
            else if (url.Contains("vault.quasabex.com"))
            {
                QuickLinkDisplay = QuickLinks[1];
            }
        }
    }

    async Task PerformHomeNavigation()
    {
        await _navigationService.GoBackAsync();
    }

    async Task PerformBackNavigation()
    {
        await _navigationService.GoBackAsync();
    }

    /// <summary>
    /// Matches by Name, so entries with equal localized names would all be marked selected.
    /// Assigning the same object again does not run this handler.
    /// </summary>
    partial void OnQuickLinkChanged(QuickLinkModel oldValue, QuickLinkModel newValue)
    {
        foreach (var link in QuickLinks)
        {
            link.IsSelected = link.Name == newValue.Name;
        }
    }
}
