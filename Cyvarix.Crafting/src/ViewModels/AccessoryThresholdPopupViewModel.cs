/*
 * A popup that shows upsell details for one accessory product and how often that accessory has
 * been used. On navigation it loads the product list once, picks the product by the passed
 * ProductID and its region by the current locale, and fills the text properties. It then reads the
 * usage count, whose setter rebuilds Content. Shopping resets the stored usage and reminder
 * countdown and opens CartPage. "Remind me later" sets the countdown to 5 and closes the popup.
 * Help mode changes the help button colours and is the only state in which HelpCommand can run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.Views;
using Cyvarix.Crafting.Views.Modals;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using Newtonsoft.Json;
    
namespace Cyvarix.Crafting.ViewModels
{
    public class AccessoryThresholdPopupViewModel : ViewModelBase, INavigationParameterReceiver
    {
        private readonly INavigationService _navigation;
        private readonly IAccessoryDataService _accessoryDataService;
        private readonly IProductUpsellJSONService _productUpsellService;
        /// <summary>
        /// Not readonly because it is filled lazily by LoadProductDataAsync and then reused on
        /// later navigations to this same instance.
        /// </summary>
        private ProductList _productList;
        /// <summary>
        /// Compared case-insensitively with each region's Locale to pick the localized entry.
        /// </summary>
        private readonly string _locale;

        private string _productID = string.Empty;
        private string _pageTitle = "";
        private string _name = "";
        private string _description = "";
        private string _content = "";
        private string _image = string.Empty;
        private string _buttonText = "";
        private string _linkDescription = "";
        private string _link = "";
        private int _accessoryUsageCount;
        
        /// <summary>
        /// Raised by OnClosePopup only after the modal pop has finished, so handlers run once the
        /// popup is gone.
        /// </summary>
        public event Action OnPopupClosed;
        public string ProductID { get => _productID; set => SetProperty(ref _productID, value); }
        public string PageTitle { get => _pageTitle; set => SetProperty(ref _pageTitle, value); }
        public string Name { get => _name; set => SetProperty(ref _name, value); }
        public string Description { get => _description; set => SetProperty(ref _description, value); }
        public string Content { get => _content; set => SetProperty(ref _content, value); }
        public string Image { get => _image; set => SetProperty(ref _image, value); }
        public string ButtonText { get => _buttonText; set => SetProperty(ref _buttonText, value); }
        public string LinkDescription { get => _linkDescription; set => SetProperty(ref _linkDescription, value); }
        public string Link { get => _link; set => SetProperty(ref _link, value); }
        public int AccessoryUsageCount
        {
            get => _accessoryUsageCount;
            set
            {
                // UpdateContent runs after every set, even when the value is unchanged, so Content
                // always uses the Name current at that moment.
                SetProperty(ref _accessoryUsageCount, value);
                UpdateContent();
            }
        }

        public ICommand ShopForMatsCommand { get; }
        public ICommand ClosePopupCommand { get; }
        public ICommand RemindMeLaterCommand { get; }

        private bool _IsInHelpMode;
        /// <summary>
        /// The extra notifications make bindings re-read the colours and fetch a fresh HelpCommand,
        /// whose CanExecute depends on this flag.
        /// </summary>
        public bool IsInHelpMode { get => _IsInHelpMode; set { SetProperty(ref _IsInHelpMode, value); OnPropertyChanged(nameof(HelpButtonBackgroundColor)); OnPropertyChanged(nameof(HelpButtonIconColor)); OnPropertyChanged(nameof(HelpCommand)); } }

        public AccessoryThresholdPopupViewModel(INavigationService navigation, IAnalytics analytics, IProductUpsellJSONService productUpsellJSONService, string locale)
            : base(analytics)
        {
            _navigation = navigation;
            // Created here rather than injected, so every popup instance has its own accessory
            // data service.
            _accessoryDataService = new AccessoryDataService();
            _productUpsellService = productUpsellJSONService;
            _locale = locale;

            ShopForMatsCommand = new AsyncRelayCommand(OnShopForMats);
            ClosePopupCommand = new AsyncRelayCommand(OnClosePopup);
            RemindMeLaterCommand = new AsyncRelayCommand(OnRemindMeLater);
        }

        public ICommand ToggleHelpMode
        {
            get
            {
                // Each read of the property builds a new Command that flips IsInHelpMode.
                return new Command(() =>
                {
                    OnToggleHelpMode();
                });
            }
        }

        private void OnToggleHelpMode()
        {
            IsInHelpMode = !IsInHelpMode;
        }

        public Color HelpButtonBackgroundColor
        {
            get
            {
                if (IsInHelpMode)
                    return AppColors.EmbroideryMenuButtonIconColor;
                else
                    return AppColors.GetColor("PanelBackground");
            }
        }

        public Color HelpButtonIconColor
        {
            get
            {
                if (IsInHelpMode)
                    return AppColors.EmbroideryMenuButtonActiveIconColor;
                else
                    return AppColors.PrimaryTextColor;
            }
        }



        public ICommand HelpCommand
        {
            get
            {
                // A new Command is built on every read, and it can execute only while IsInHelpMode
                // is true. Raising a HelpCommand change when the mode flips makes bindings pick up
                // the new state.
                return new Command<object>(async (helpViewID) => await OnHelp(helpViewID), (_) => IsInHelpMode);
            }
        }

        /// <summary>
        /// Accepts either a HelpView.ID, which is turned into its enum name, or a string. Any other
        /// parameter type does nothing. After help is handled, help mode is switched off.
        /// </summary>
        private async Task OnHelp(object helpViewID)
        {
            //Handle double clicks.
            if (ClickHandler.Instance.IsDoubleClick())
            {
                // A rapid second tap is ignored so a second help popup is not opened.
                return;
            }

            if (helpViewID is HelpView.ID)
            {
                HelpView.ID sid = (HelpView.ID)helpViewID;
                await OnHelpWithString(sid.ToString());
                IsInHelpMode = false;
                return;
            }

            if (helpViewID is String)
            {
                string sid = (String)helpViewID;
                await OnHelpWithString(sid);
                IsInHelpMode = false;
                return;
            }
        }

        private async Task LoadAccessoryUsageAsync()
        {
            // Setting the property goes through its setter, which rebuilds Content with the new
            // count.
            AccessoryUsageCount = await _accessoryDataService.GetAccessoryUsage(ProductID);
        }

        private async Task LoadProductDataAsync()
        {
            // The list is fetched only once per instance. If the service returns null, the next
            // navigation tries again.
            if (_productList == null)
            {
                _productList = await _productUpsellService.GetProductDetailsAsync();
            }
        }

        private void UpdateContent()
        {
            // For example, Name "Cutter" and count 3 give "You’ve used your Cutter 3 times." A
            // null Name leaves a double space in the sentence.
            Content = $"You’ve used your {Name} {AccessoryUsageCount} times.";
        }

        


        /// <summary>
        /// Nothing is set unless the product list loaded and the parameters hold a string under
        /// "ProductID". A missing or non-string value leaves every property as it was.
        /// </summary>
        public async Task OnNavigatedTo(Dictionary<string, object> parameters)
        {
            await LoadProductDataAsync();
            Console.WriteLine(_locale);
            // Retrieve the ProductID passed from NavigationService
            if (_productList != null && parameters.TryGetValue("ProductID", out var productIdObj) && productIdObj is string productId)
            {
                ProductID = productId;

                // Yields null when no product has this ID or when that product has no region for
                // the locale.
                var selected = _productList
                    ?.Products?
                    .FirstOrDefault(p => p.Product_ID == productId)
                    ?.Region?
                    .FirstOrDefault(r => r.Locale.Equals(_locale, StringComparison.OrdinalIgnoreCase));

                // When selected is null, these four become null, while the three below fall back
                // to empty strings.
                PageTitle = selected?.Headline;
                Name = selected?.Name;
                ButtonText = selected?.ButtonText;
                Link = selected?.Link;
                Description = selected?.Body ?? "";
                Image = selected?.Image ?? string.Empty;
                LinkDescription = selected?.LinkDescription ?? "";

                // Load the accessory usage data now that ProductID is set
                await LoadAccessoryUsageAsync();

                // These notifications are raised again even though the setters above already
                // notified.
                OnPropertyChanged(nameof(ButtonText));
                OnPropertyChanged(nameof(LinkDescription));
            }

            
        }


        private async Task OnShopForMats()
        {
            // Usage and the reminder countdown are both zeroed before analytics and navigation, so
            // the count starts again after a shop click.
            await ResetAccessoryData(ProductID);
            Analytics.TrackEvent("crafting_upsell_shopify_link_clicked", new Dictionary<string, object> {
                { "ProductID", ProductID },
            });

            // A blank or whitespace Link opens CartPage without parameters.
            if (string.IsNullOrWhiteSpace(Link))
            {
                Console.WriteLine("No cart URL provided, using default.");
                await _navigation.NavigateAsync("CartPage");
                return;
            }

            // The cart page gets the product link as its URL and the button text as its title.
            var parameters = new Dictionary<string, object>
            {
                { "CartUrl", Link },
                { "PageTitle", ButtonText }
            };

            await _navigation.NavigateAsync("CartPage", parameters);
        }

        private async Task OnClosePopup()
        {
            // Close the popup
            if (Microsoft.Maui.Controls.Application.Current.MainPage is Shell shell)
            {
                await shell.Navigation.PopModalAsync();
            }
            else
            {
                await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PopModalAsync();
            }

            
            OnPopupClosed?.Invoke();
        }

        private async Task OnRemindMeLater()
        {
            Analytics.TrackEvent("crafting_upsell_remindme_later", new Dictionary<string, object> {
                { "ProductID", ProductID },
            });
            // Stores a countdown of 5 for this product before the popup closes.
            await _accessoryDataService.SetAccessoryReminderCountdown(ProductID, 5);
            await OnClosePopup();
        }

        private async Task ResetAccessoryData(string key)
        {
            await _accessoryDataService.ResetAccessoryUsage(key, 0);
            await _accessoryDataService.SetAccessoryReminderCountdown(key, 0);
        }
        
        private async Task OnHelpWithString(string sid3)
        {
            // This reserved id toggles help mode instead of opening help. Because OnHelp then sets
            // IsInHelpMode to false, the popup ends up out of help mode.
            if (sid3 == "not_a_helpid_toggle_help_mode")
            {
                OnToggleHelpMode();
            }
            else
            {
                try
                {
                    // Any exception while building or showing the help popup is swallowed, so a
                    // help failure never reaches the command.
                    var popupVM = Cyvarix.Crafting.ViewModels.Modals.HelpButtonPopupViewModel.GenerateVM(Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<Microsoft.Maui.Storage.IPreferences>());

                    await popupVM.GeneratePopup(new Dictionary<string, object>
                    {
                        [Cyvarix.Crafting.ViewModels.Modals.HelpButtonDialogViewModel.IdUrlKey] = sid3
                    });
                }
                catch { }
            }
        }

        private bool IsLocalizedRegion(ProductRegion r)
        {
            // Uses the same case-insensitive locale match as the region lookup in OnNavigatedTo.
            return r.Locale.Equals(_locale, StringComparison.OrdinalIgnoreCase);
        }
    }
}
