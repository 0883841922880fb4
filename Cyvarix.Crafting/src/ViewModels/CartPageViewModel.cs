/*
 * Shows a cart page in a web view. The URL starts as a built-in default, a string "CartUrl"
 * navigation parameter can replace it, and it is then wrapped in a new UrlWebViewSource.
 * CartSource has a private setter that raises no notification, so each place that rebuilds it
 * calls OnPropertyChanged itself. The view reports page loading and loaded through the two methods
 * that drive IsLoading, and the back command navigates "..".
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Services;
using Cyvarix.Crafting.Services;

namespace Cyvarix.Crafting.ViewModels
{
    public class CartPageViewModel : ObservableObject, INavigationParameterReceiver
    {
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Default address, used whenever no "CartUrl" parameter was supplied before the source is
        /// built.
        /// </summary>
        private string _cartUrl = "https://www.shop.example/cart";

        public WebViewSource CartSource { get; private set; }

        /// <summary>
        /// Starts true so the loading indicator shows until OnPageLoaded is called.
        /// </summary>
        private bool _isLoading = true;
        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        private string _pageTitle;

        public string PageTitle
        {
            get => _pageTitle;
            set => SetProperty(ref _pageTitle, value);
        }

        protected string ScreenName => "Cart";

        public CartPageViewModel( IAnalytics analytics, INavigationService navigation)
        {
            _navigationService = navigation;
        }
        public IAsyncRelayCommand GoBackCommand => new AsyncRelayCommand(OnGoBackCommand);

        /// <summary>
        /// Builds the source from the current URL. Called before any navigation parameters arrive,
        /// it uses the default.
        /// </summary>
        public void Initialize()
        {
            CartSource = new UrlWebViewSource { Url = _cartUrl };
            OnPropertyChanged(nameof(CartSource));
        }

        public async Task OnNavigatedTo(Dictionary<string, object> parameters)
        {
            // Only string values replace the URL. Values of any other type are ignored.
            if (parameters.TryGetValue("CartUrl", out var url) && url is string cartUrl)
            {
                _cartUrl = cartUrl;
            }

            if (parameters.TryGetValue(nameof(PageTitle), out string title))
            {
                PageTitle = title;
            }

            // Rebuilt on every navigation, even when the URL has not changed.
            CartSource = new UrlWebViewSource {Url = _cartUrl };
            OnPropertyChanged("CartSource");

            await Task.CompletedTask;
        }

        public void OnPageLoading()
        {
            IsLoading = true;
        }

        public void OnPageLoaded()
        {
            IsLoading = false;
        }

        /// <summary>
        /// Navigation failures are only logged, so the page stays where it is.
        /// </summary>
        private async Task OnGoBackCommand()
        {
            try
            {
                await _navigationService.NavigateAsync("..");
            }catch(Exception e)
            {
                Console.WriteLine("Exception in OnGoBackCommand: " + e.Message);
            }
        }
    }
}
