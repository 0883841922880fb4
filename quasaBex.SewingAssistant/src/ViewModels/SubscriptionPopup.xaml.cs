/*
 * Drives a popup that shows a fixed subscription link with a localized message, lets the user copy
 * the link to the clipboard or open it with the system launcher, and closes by navigating back.
 */
using quasaBex.SewingAssistant.Services;
using System.Windows.Input;
using CommunityToolkit.Maui.Views;
using The49.Maui.BottomSheet;

namespace quasaBex.SewingAssistant.ViewModels;

public partial class SubscriptionPopupViewModel : ViewModelBase
{
    private readonly INavigationService _navigationService;
    private readonly SAII18n _i18N;
    /// <summary>
    /// Each read of these properties builds a new AsyncRelayCommand, so bindings receive fresh
    /// instances.
    /// </summary>
    public ICommand Close => new AsyncRelayCommand(ClosePopup);
    public ICommand Copy => new AsyncRelayCommand(CopyURL);
    public ICommand Openurl => new AsyncRelayCommand(OpenUrl);

    [ObservableProperty]
    string _link;

    [ObservableProperty]
    string _buttonText;

    [ObservableProperty]
    string _popMessage;

    [ObservableProperty]
    string _buttonColor;

    public SubscriptionPopupViewModel(INavigationService navigationService, IAnalytics analytics, SAII18n i18N) : base(analytics, navigationService)
    {
        _navigationService = navigationService;
        _i18N = i18N;
        Link = "https://www.stitchplans.example/en-us/products-and-plans/embroidery";
        ButtonText = "Copy";
        ButtonColor = "#753E7C";
        PopMessage = _i18N.GetString2(LanguageKeys.subscription_popup_descriptions_v2);
    }

    public async Task ClosePopup()
    {
        await _navigationService.GoBackAsync();
    }

    /// <summary>
    /// After the clipboard write the button switches to its copied text and color; nothing here
    /// sets it back to Copy.
    /// </summary>
    public async Task CopyURL()
    {
        await Clipboard.SetTextAsync(Link);
        ButtonText = "Copied";
        ButtonColor = "#A15F9D";
    }

    public async Task OpenUrl()
    {
        await Launcher.OpenAsync(Link);
    }
}
