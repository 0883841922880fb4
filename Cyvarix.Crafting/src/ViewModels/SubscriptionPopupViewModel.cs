/*
 * Backs a popup that shows a message with a link the user can copy to the clipboard, open in the
 * browser or dismiss by navigating back. The constructor fills in a default link, a "Copy" button
 * label and color, and the subscription description. OnNavigatedTo can then replace the link and
 * switch the message. Copying changes the button label and color as feedback.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using quasaBex.App.Shared.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Services;


namespace Cyvarix.Crafting.ViewModels
{
    public partial class SubscriptionPopupViewModel : ViewModelBase, INavigationParameterReceiver
    {
        private readonly INavigationService _navigationService;
        private readonly II18n _i18N;

        /// <summary>
        /// Both copy and open use this link, so replacing it in OnNavigatedTo redirects both.
        /// </summary>
        [ObservableProperty] private string _link;
        [ObservableProperty] private string _buttonText;
        [ObservableProperty] private string _popMessage;
        [ObservableProperty] private string _buttonColor;


        public SubscriptionPopupViewModel(INavigationService navigationService, IAnalytics analytics,II18n i18N) : base(analytics,navigationService)
        {
            _navigationService = navigationService;
            _i18N = i18N;
            Link = "https://www.craftportal.example/en-us/products-and-plans/embroidery";
            ButtonText = "Copy";
            ButtonColor = "#753E7C";
            PopMessage = _i18N.GetString2(LanguageKeys.subscription_popup_descriptions);
        }


        /// <summary>
        /// Each read of these properties builds a new command object.
        /// </summary>
        public ICommand Close => new AsyncRelayCommand(ClosePopup);
        public ICommand Copy => new AsyncRelayCommand(CopyURL);
        public ICommand Openurl => new AsyncRelayCommand(OpenUrl);

        public async Task ClosePopup()
        {
            await _navigationService.GoBackAsync();
        }

        public async Task CopyURL()
        {
            await Clipboard.SetTextAsync(Link!);
            // Nothing in this class sets the label and color back, so they stay in the copied
            // state until a new view model is built.
            ButtonText = "Copied";
            ButtonColor = "#A15F9D";
        }

        public async Task OpenUrl()
        {
            await Launcher.OpenAsync(Link);
        }

        public async Task OnNavigatedTo(Dictionary<string, object> parameters)
        {
            // Both keys are optional; a missing key keeps the constructor's value.
            if (parameters.ContainsKey("redirectUrl"))
            {
                // The `as string` cast gives null when the value is not a string, and Link then
                // becomes null.
                Link = parameters["redirectUrl"] as string;
            }

            if (parameters.ContainsKey("IsSubscription"))
            {
                // The value must be a boxed bool, or the cast throws InvalidCastException. False
                // selects the library checkout text and true the subscription text.
                if (!((bool)parameters["IsSubscription"]))
                {
                    PopMessage = _i18N.GetString2(LanguageKeys.library_checkout_popup_descriptions);
                }
                else
                {
                    PopMessage = _i18N.GetString2(LanguageKeys.subscription_popup_descriptions);
                }
            }
        }
    }
}
