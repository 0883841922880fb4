/*
 * Shows a web page for a chosen quick link and keeps the link selection in step with it. A
 * quickLink navigation parameter sets both QuickLink and QuickLinkDisplay, and the page address is
 * then picked from the link's icon. UpdateQuickLink maps a loaded address back to an entry of
 * QuickLinks. Each change of QuickLink marks the matching entry as selected by name, and both back
 * commands simply go back.
 */
using quasaBex.App.Shared.Helpers;
using System.Collections.Generic;  
using System.Runtime.CompilerServices;  
using System.Threading.Tasks;  
using System.Windows.Input;  
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.ViewModels;
using quasaBex.SewingAssistant.Services;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;

namespace Cyvarix.Crafting.ViewModels  
{  
   public partial class SewnetQuickLinkViewModel : ViewModelBase, INavigationParameterReceiver 
   {
        #region Private members
        private readonly INavigationService _navigationService;
        private readonly II18n _i18n;
        string webViewSource;
        #endregion
        #region Public members
        /// <summary>
        /// Raises change notification on every set, even when the value is unchanged, so bindings
        /// hear about each assignment from LoadWebView.
        /// </summary>
        public string WebViewSource
        {
            get
            {
                return webViewSource;
            }
            set
            {
                webViewSource = value; 
                OnPropertyChanged();
            }
        }

        [ObservableProperty]
        QuickLinkModel quickLink;

        [ObservableProperty] QuickLinkModel quickLinkDisplay; 

        public event EventHandler NavigatedToBrowser;  
         #endregion
         #region Commands
         /// <summary>
         /// The expression body builds a new AsyncRelayCommand on each read of the property.
         /// </summary>
         public ICommand GoToHome => new AsyncRelayCommand(PerformHomeNavigation);

         public ICommand OnBackButtonTapped => new AsyncRelayCommand(PerformBackNavigation);
         #endregion
         #region  ItemSource  
         public ObservableRangeCollection<QuickLinkModel> QuickLinks { get; set; } = new ObservableRangeCollection<QuickLinkModel>();


        #endregion


        public SewnetQuickLinkViewModel(IAnalytics analytics, INavigationService navigationService, II18n i18N) : base(analytics, navigationService)
        {
            _navigationService = navigationService;
            _i18n = i18N;
            // The library link sits at index 0 and the vault link at index 1, and UpdateQuickLink
            // depends on these positions.
            QuickLinks = new ObservableRangeCollection<QuickLinkModel>()
            {
                new QuickLinkModel() { Name = _i18n.GetString(LanguageKeys.common_btn_open_from_library), Image = FontIcons.Design_catalog_24 },
                new QuickLinkModel() { Name = _i18n.GetString(LanguageKeys.cyvarix_home_vault_tile), Image = FontIcons.Vault_24 },
            };
        }  
      
        Task INavigationParameterReceiver.OnNavigatedTo(Dictionary<string, object> parameters)
        {
            // Without a quickLink entry nothing changes and no address is set. LoadWebView runs
            // last because it reads QuickLink.Image.
            if(parameters.ContainsKey("quickLink"))
            {
                QuickLink = (parameters["quickLink"] as QuickLinkModel)!;
                QuickLinkDisplay = (parameters["quickLink"] as QuickLinkModel)!;
                LoadWebView();
            }

            return Task.CompletedTask;

        }

        /// <summary>
        /// The design-catalog icon opens the library login page and the vault icon opens the vault
        /// login page. The studio icon and any other icon open the library home page.
        /// </summary>
        public void LoadWebView()
        {
            if (QuickLink.Image == FontIcons.Studio_24)
                WebViewSource = "https://library.stitchhub.example/";
            else if (QuickLink.Image == FontIcons.Design_catalog_24)
                WebViewSource = "https://library.stitchhub.example/auth/login";
            else if(QuickLink.Image == FontIcons.Vault_24)
                WebViewSource = "https://vault.stitchhub.example/authentication/login";      
            else
                WebViewSource = "https://library.stitchhub.example/";
        }

        public void UpdateQuickLink(string url)
        {
            // Hosts are matched by substring, library before vault. With the constructor's two
            // entries the second branch runs: a vault address sets only QuickLinkDisplay to
            // QuickLinks[1], leaving QuickLink and the selection unchanged. An address matching
            // neither host changes nothing.
            if (QuickLinks != null && QuickLinks.Count == 3)
            {
                if (url.Contains("library.stitchhub.example"))
                {
                    QuickLink = QuickLinks[1];
                    QuickLinkDisplay = QuickLinks[1];
                }
                else if (url.Contains("vault.stitchhub.example"))
                {
                    QuickLink = QuickLinks[2];
                    QuickLinkDisplay = QuickLinks[2];
                }
                else if (url.Contains("www.stitchhub.example"))
                {
                    QuickLink = QuickLinks[0];
                    QuickLinkDisplay = QuickLinks[0];
                }
            }
            else if (QuickLinks.Count == 2)
            {
                if (url.Contains("library.stitchhub.example"))
                    QuickLinkDisplay = QuickLinks[0];
                else if (url.Contains("vault.stitchhub.example"))
                    QuickLinkDisplay = QuickLinks[1];
            }

        }

        /// <summary>
        /// Actions performed on OnHomeNavigation
        /// </summary>
        private async Task PerformHomeNavigation()  
        {
            await _navigationService.GoBackAsync();
        }  
  
        /// <summary>  
        /// OnBackButtonTapped  
        /// </summary>  
        private async Task PerformBackNavigation()  
        {
            await _navigationService.GoBackAsync();
        }
        /// <summary>
        /// Sets IsSelected on every entry, true only where Name equals the new link's name, so
        /// entries sharing a localized name would all be selected.
        /// </summary>
        partial void OnQuickLinkChanged(QuickLinkModel oldValue, QuickLinkModel newValue)  
        {  
            foreach (var item in QuickLinks)
            { 
                item.IsSelected = item.Name == newValue.Name ? true : false;  
            } 
        }  
   }  
}
