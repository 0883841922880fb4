/*
 * A bindable view model for a page that offers a website link. One command opens the URL through
 * the MAUI Launcher, and the other navigates back with "..". Both commands are created once in the
 * constructor and keep the same instance for the life of the view model.
 */
using quasaBex.App.Shared.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Services;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Threading.Tasks;

namespace Cyvarix.Crafting.ViewModels
{
    public class ServiceAvailabilityViewModel : ObservableObject
    {
        private readonly INavigationService _navigation;
        private readonly IApi _api;
        private readonly IAuth _auth;
        
        public IAsyncRelayCommand OpenUrlCommand { get; }
        public IAsyncRelayCommand CloseCommand { get; }

        private string _websiteUrl;
        /// <summary>
        /// SetProperty raises PropertyChanged only when the new value differs from the stored one.
        /// </summary>
        public string WebsiteUrl { get => _websiteUrl; set => SetProperty(ref _websiteUrl, value); }

        public ServiceAvailabilityViewModel(IAuth auth, IApi api, INavigationService navigation, string websiteUrl)
        {
            _auth = auth;
            _api = api;
            _navigation = navigation;
            WebsiteUrl = websiteUrl;

            OpenUrlCommand = new AsyncRelayCommand(OpenUrlAsync);
            CloseCommand = new AsyncRelayCommand(OnClose);
        }

        private async Task OpenUrlAsync()
        {
            // A null, empty or whitespace URL skips the launch, so the command completes without
            // doing anything.
            if (!string.IsNullOrWhiteSpace(WebsiteUrl))
            {
                try
                {
                    // Any exception from the launch is caught and discarded, so the command
                    // finishes normally even when the URL cannot be opened.
                    await Launcher.OpenAsync(WebsiteUrl);
                }
                catch (Exception)
                {
                }
            }
        }


        private async Task OnClose()
        {
            await _navigation.NavigateAsync("..");
        }
    }
}
