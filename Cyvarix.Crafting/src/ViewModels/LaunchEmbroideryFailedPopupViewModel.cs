/*
 * Backs a popup that is shown when launching embroidery fails. OK closes the modal. VisitURL opens
 * URL in the external browser and then closes the modal. URL is the observable property generated
 * from _URL and is set in the constructor. LabelText returns fixed markup that does not depend on
 * URL.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using quasaBex.App.Shared.Services;
using System;
using System.Threading.Tasks;

namespace Cyvarix.Crafting.ViewModels
{
    public partial class LaunchEmbroideryFailedPopupViewModel : ObservableObject
    {
        [ObservableProperty] public string _URL;
        public IAsyncRelayCommand OK { get; private set; }
        public IAsyncRelayCommand VisitURL { get; private set; }
        private readonly INavigationService _navigation;
        private readonly IBrowser _browser;

        public LaunchEmbroideryFailedPopupViewModel(INavigationService navigation, IBrowser browser)
        {
            _navigation = navigation;
            _browser = browser;
            URL = "https://download.vendor.example";
            OK = new AsyncRelayCommand(OnOK);
            VisitURL = new AsyncRelayCommand(OnVisitURL);
        }

        private async Task OnOK()
        {
            await _navigation.PopModalAsync();
        }

        private async Task OnVisitURL()
        {
            // The modal is popped only after OpenAsync completes, so an exception while opening
            // the browser leaves the popup on screen.
            await _browser.OpenAsync(URL, BrowserLaunchMode.External);
            await _navigation.PopModalAsync();
        }

        public string LabelText
        {
            get
            {
                return "<b>Hey</b><a href=\"https://download.vendor.example\"></a>";
            }
        }
    }
}
