/*
 * Drives a popup that tells the user how often they have used an accessory product and offers
 * three choices: shop for more, close, or be reminded later. On navigation it loads the product
 * upsell list if it is not cached yet. It then picks the product whose ID came in the parameters
 * and takes that product's region entry for the constructor locale to fill the display properties.
 * Last, it reads the stored usage count, which rebuilds Content. Shopping zeroes the stored usage
 * and reminder countdown before opening the cart page, while remind-me-later stores a countdown
 * and closes the popup. A help mode switches the help button colors and whether HelpCommand can
 * run.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using EmbroideryApp.Services;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Models;
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Extensions.DependencyInjection;
using EmbroideryApp.ViewModels.Modals;
using EmbroideryApp.Views;
using EmbroideryApp.Utility;
using EmbroideryApp.Models;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Microsoft.Maui.Storage;

namespace EmbroideryApp.ViewModels
{
    public class AccessoryThresholdPopupViewModel : ViewModelBase, INavigationParameterReceiver
    {
        private readonly INavigationService _navigation;
        private readonly IAccessoryDataService _accessoryDataService;
        private readonly IProductUpsellJSONService _productUpsellService;
        /// <summary>
        /// Cached upsell list, null until the first OnNavigatedTo; LoadProductDataAsync fetches it
        /// only while it is null.
        /// </summary>
        private ProductList? _productList;
        /// <summary>
        /// Compared case-insensitively with each region's Locale to pick the localized text.
        /// </summary>
        private readonly string _locale;
        private int _accessoryUsageCount;
        private string _productID = string.Empty;

        /// <summary>
        /// Raised by OnClosePopup after the modal pop completes, including when closing through
        /// remind-me-later.
        /// </summary>
        public event Action? OnPopupClosed;
        public string ProductID { get => _productID; set => SetProperty(ref _productID, value); }

        private string _pageTitle = "";
        public string PageTitle { get => _pageTitle; set => SetProperty(ref _pageTitle, value); }

        private string _name = "";
        public string Name { get => _name; set => SetProperty(ref _name, value); }

        private string _description = "";
        public string Description { get => _description; set => SetProperty(ref _description, value); }

        private string _content = "";
        public string Content { get => _content; set => SetProperty(ref _content, value); }

        private string _image = string.Empty;
        public string Image { get => _image; set => SetProperty(ref _image, value); }

        private string _buttonText = "";
        public string ButtonText { get => _buttonText; set => SetProperty(ref _buttonText, value); }

        private string _linkDescription = "";
        public string LinkDescription { get => _linkDescription; set => SetProperty(ref _linkDescription, value); }

        private string _link = "";
        public string Link { get => _link; set => SetProperty(ref _link, value); }
        /// <summary>
        /// The setter rebuilds Content on every assignment, so Name must already be set; for
        /// example, Name "Mat" and a count of 12 give "You’ve used your Mat 12 times."
        /// </summary>
        public int AccessoryUsageCount
        {
            get => _accessoryUsageCount;
            set
            {
                SetProperty(ref _accessoryUsageCount, value);
                UpdateContent();
            }
        }

        public ICommand ShopForMatsCommand { get; }
        public ICommand ClosePopupCommand { get; }
        public ICommand RemindMeLaterCommand { get; }

        public AccessoryThresholdPopupViewModel(
    INavigationService navigation,
    IAnalytics analytics,
    IProductUpsellJSONService productUpsellJSONService,
                        string locale)
        : base(analytics)
        {
            _navigation = navigation;
            _accessoryDataService = new AccessoryDataService();
            _productUpsellService = productUpsellJSONService;
            _locale = locale;

            ShopForMatsCommand = new AsyncRelayCommand(OnShopForMats);
            ClosePopupCommand = new AsyncRelayCommand(OnClosePopup);
            RemindMeLaterCommand = new AsyncRelayCommand(OnRemindMeLater);
        }


        private bool _IsInHelpMode;
        /// <summary>
        /// The color properties and HelpCommand are computed getters, so their change is raised
        /// here; rereading HelpCommand hands bindings a new command whose CanExecute sees the new
        /// mode.
        /// </summary>
        public bool IsInHelpMode
        {
            get => _IsInHelpMode;
            set
            {
                SetProperty(ref _IsInHelpMode, value);
                OnPropertyChanged(nameof(HelpButtonBackgroundColor));
                OnPropertyChanged(nameof(HelpButtonIconColor));
                OnPropertyChanged(nameof(HelpCommand));
            }
        }

        /// <summary>
        /// Builds a new command on each read.
        /// </summary>
        public ICommand ToggleHelpMode
        {
            get => new Command(() =>
            {
                OnToggleHelpMode();
            });
        }

        private void OnToggleHelpMode()
        {
            IsInHelpMode = !IsInHelpMode;
        }

        public Microsoft.Maui.Graphics.Color HelpButtonBackgroundColor
        {
            get
            {
                if (IsInHelpMode)
                    return AppColors.EmbroideryMenuButtonIconColor;

                return AppColors.GetColor("PanelBackground");
            }
        }

        public Microsoft.Maui.Graphics.Color HelpButtonIconColor
        {
            get
            {
                if (IsInHelpMode)
                    return AppColors.EmbroideryMenuButtonActiveIconColor;

                return AppColors.PrimaryTextColor;
            }
        }

        /// <summary>
        /// A new command is built on each read and can execute only while help mode is on.
        /// </summary>
        public ICommand HelpCommand
        {
            get
            {
                return new Command<object>(async helpViewID =>
                {
                    await OnHelp(helpViewID);
                },
                helpViewID =>
                {
                    return IsInHelpMode;
                });
            }
        }

        /// <summary>
        /// A double click is ignored. A HelpView.ID is turned into its name, and a string is used
        /// as is; any other parameter type does nothing. Help mode is switched off once the popup
        /// call returns.
        /// </summary>
        private async Task OnHelp(object helpViewID)
        {
            if (ClickHandler.Instance.IsDoubleClick())
                return;

            if (helpViewID is HelpView.ID id)
            {
                var sid = id.ToString();
                await ShowHelpPopupAsync(sid);
                IsInHelpMode = false;
                return;
            }

            if (helpViewID is string helpIDString)
            {
                await ShowHelpPopupAsync(helpIDString);
                IsInHelpMode = false;
                return;
            }
        }

        private async Task LoadAccessoryUsageAsync()
        {
            // Assigned through the property so Content is rebuilt with the loaded count.
            AccessoryUsageCount = await _accessoryDataService.GetAccessoryUsage(ProductID);
        }
        private async Task LoadProductDataAsync()
        {
            // Load the product list if it is not already loaded
            if (_productList == null)
            {
                _productList = await _productUpsellService.GetProductDetailsAsync();
            }
        }

        private void UpdateContent()
        {
            Content = $"You’ve used your {Name} {AccessoryUsageCount} times.";
        }


    /// <summary>
    /// Does nothing if the list could not be loaded, the ProductID key is absent, or its value is
    /// not a string. If no product or locale matches, regionData is null: PageTitle, Name,
    /// ButtonText and Link become null, while Description, Image and LinkDescription fall back to
    /// empty strings.
    /// </summary>
    public async Task OnNavigatedTo(Dictionary<string, object> parameters)
    {
        await LoadProductDataAsync();

        System.Console.WriteLine(_locale);

        // Get which product was triggered from the navigation parameters and match proper content
        if (_productList != null && parameters.TryGetValue(nameof(ProductID), out object value))
        {
            if (value is string productId)
            {
                ProductID = productId;
                // Takes the first product with an exactly equal ID, then its first region whose
                // locale matches ignoring case, so "en-US" matches "en-us".
                var regionData = _productList?
                .Products?
                .FirstOrDefault(p => p.Product_ID == productId)?
                .Region?
                .FirstOrDefault(r => r.Locale.Equals(_locale, StringComparison.OrdinalIgnoreCase));

                PageTitle = regionData?.Headline;
                Name = regionData?.Name;
                ButtonText = regionData?.ButtonText;
                Link = regionData?.Link;
                Description = regionData?.Body ?? "";
                Image = regionData?.Image ?? string.Empty;
                LinkDescription = regionData?.LinkDescription ?? "";    

                // Runs after Name is set so the rebuilt Content includes the product name.
                await LoadAccessoryUsageAsync();
                OnPropertyChanged(nameof(ButtonText));
                OnPropertyChanged(nameof(LinkDescription));
            }
        }
    }

        /// <summary>
        /// Zeroes the stored usage and countdown before navigating. A null or whitespace Link opens
        /// CartPage with no parameters; otherwise the link and the button text are passed as
        /// CartUrl and PageTitle.
        /// </summary>
        private async Task OnShopForMats()
        {
            await ResetAccessoryData(ProductID);

            Analytics.TrackEvent("crafting_upsell_shopify_link_clicked", new Dictionary<string, object> { { "ProductID", ProductID } });

            // Navigate to the Shopify link - if none, navigate to the default Cart view.
            if (string.IsNullOrWhiteSpace(Link))
            {
                Console.WriteLine("No cart URL provided, using default.");
                await _navigation.NavigateAsync("CartPage");
                return;
            }

            var parameters = new Dictionary<string, object>
            {
                { "CartUrl", Link },
                { "PageTitle", ButtonText}
            };

            await _navigation.NavigateAsync("CartPage", parameters);
        }

        /// <summary>
        /// Both branches pop the top modal page, from the Shell's navigation or from MainPage's. If
        /// the pop throws, OnPopupClosed is not raised.
        /// </summary>
        private async Task OnClosePopup()
        {
            // Attempt to pop the modal page if it's one
            if (Application.Current.MainPage is Shell shell)
            {
                // Remove the popup from the navigation stack
                await shell.Navigation.PopModalAsync();
            }
            else
            {
                // Fallback if it's a standard modal page
                await Application.Current.MainPage!.Navigation.PopModalAsync();
            }

            OnPopupClosed?.Invoke();
        }

        private async Task OnRemindMeLater()
        {
            Analytics.TrackEvent("crafting_upsell_remindme_later", new Dictionary<string, object> { { "ProductID", ProductID } });

            // Stores a countdown of 5 for this product before the popup closes.
            await _accessoryDataService.SetAccessoryReminderCountdown(ProductID, 5);

            await OnClosePopup();
        }

        /// <summary>
        /// Sets both the usage count and the reminder countdown for the key to zero.
        /// </summary>
        private async Task ResetAccessoryData(string key)
        {
            await _accessoryDataService.ResetAccessoryUsage(key, 0);
            await _accessoryDataService.SetAccessoryReminderCountdown(key, 0);
        }

        private async Task ShowHelpPopupAsync(string sid)
        {

            // This ID is a sentinel: it toggles help mode instead of opening a popup.
            if (sid == "not_a_helpid_toggle_help_mode")
            {
                OnToggleHelpMode();
                return;
            }

            // The help popup gets the preferences service from the app's MAUI services, with the
            // ID passed under IdUrlKey. Any exception is swallowed, so OnHelp still leaves help
            // mode.
            try
            {
                await HelpButtonPopupViewModel.GenerateVM(
                    Application.Current.Handler.MauiContext.Services.GetService<IPreferences>()
                ).GeneratePopup(new Dictionary<string, object>
                {
                    [HelpButtonDialogViewModel.IdUrlKey] = sid
                });
            }
            catch { }
        }

        /// <summary>
        /// Same case-insensitive locale test as the one inlined in OnNavigatedTo.
        /// </summary>
        private bool IsLocaleMatch(Region r) =>
        r.Locale.Equals(_locale, StringComparison.OrdinalIgnoreCase);
    }
}
