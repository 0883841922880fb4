/*
 * Defines the data shapes and view models behind the membership screens: raw feature records
 * grouped into three lists, a theme-aware feature card, and the view model for the subscription
 * success page. SubscriptionFeature picks its light or dark color each time a color is read, and
 * re-announces its three derived colors whenever the app theme changes.
 * SubscriptionSuccessViewModel reads plan, price and next billing date from stored preferences
 * once, in its constructor, and picks the plan icon from the plan name. Its commands navigate
 * back, continue to the home page, or open the store's subscription settings.
 */
using System.ComponentModel;
using System.Text.Json;
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Models;
using Microsoft.Maui.Devices;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.SewingAssistant;

namespace Cyvarix.Crafting.ViewModels
{
    /// <summary>
    /// Holds raw feature records in three separate lists, one per tier property; any list left
    /// unset stays null.
    /// </summary>
    public class FeatureDataWrapperRaw
    {
        public List<FeatureModelRaw> Essential { get; set; }
        public List<FeatureModelRaw> Extra { get; set; }
        public List<FeatureModelRaw> Elite { get; set; }
    }

    /// <summary>
    /// Plain record whose fields line up with SubscriptionFeature's, plus Details; it raises no
    /// change notifications.
    /// </summary>
    public class FeatureModelRaw
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public List<string> Details { get; set; }
        public string Icon { get; set; }
        public string IconColor { get; set; }
        public string IconColorDark {get;set;}
        public string IconBackgroundColor { get; set; }
        public string IconBackgroundColorDark { get; set; }
        public string BorderColor { get; set; }
        public string BorderColorDark { get; set; }
    }

    public class SubscriptionFeature : INotifyPropertyChanged
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Icon { get; set; }
        public string IconColor { get; set; }
        public string IconColorDark { get; set; }
        public string IconBackgroundColor { get; set; }
        public string IconBackgroundColorDark { get; set; }
        public string BorderColor { get; set; }
        public string BorderColorDark { get; set; }
        
        /// <summary>
        /// The constructor does not take Details, so it starts empty and has to be assigned
        /// separately.
        /// </summary>
        public List<string> Details { get; set; } = new();

        /// <summary>
        /// Evaluated on every read: in dark theme it returns the Dark variant, otherwise the light
        /// one, so a null Dark value yields null in dark mode.
        /// </summary>
        public string EffectiveBorderColor => Application.Current.RequestedTheme == AppTheme.Dark
            ? BorderColorDark
            : BorderColor;

        public string EffectiveIconColor => Application.Current.RequestedTheme == AppTheme.Dark
            ? IconColorDark
            : IconColor;

        public string EffectiveBackgroundColor => Application.Current.RequestedTheme == AppTheme.Dark
            ? IconBackgroundColorDark
            : IconBackgroundColor;

        public SubscriptionFeature(
            string title,
            string subtitle,
            string icon,
            string iconColor,
            string iconColorDark,
            string iconBackgroundColor,
            string iconBackgroundColorDark,
            string borderColor,
            string borderColorDark
        )
        {
            Title = title;
            Subtitle = subtitle;
            Icon = icon;
            IconColor = iconColor;
            IconColorDark = iconColorDark;
            IconBackgroundColor = iconBackgroundColor;
            IconBackgroundColorDark = iconBackgroundColorDark;
            BorderColor = borderColor;
            BorderColorDark = borderColorDark;
            
            // The three derived colors cache nothing, so announcing them makes bindings read them
            // again under the new theme. The plain properties raise no notification when set.
            Application.Current.RequestedThemeChanged += (s, e) =>
            {
                OnPropertyChanged(nameof(EffectiveBorderColor));
                OnPropertyChanged(nameof(EffectiveIconColor));
                OnPropertyChanged(nameof(EffectiveBackgroundColor));
            };
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler? PropertyChanged;
    }
    public partial class SubscriptionSuccessViewModel : ObservableObject
    {
        private readonly INavigationService _navigationService;

        [ObservableProperty]
        private string plan;

        [ObservableProperty]
        private string selectedPlanIcon = FontIcons.Plan_essential_24;

        [ObservableProperty]
        private string price;

        [ObservableProperty]
        private DateTime nextBilling;

        /// <summary>
        /// Invariant culture keeps English month names whatever the device locale. This is a plain
        /// computed property, so setting NextBilling raises no change for it.
        /// </summary>
        public string NextBillingFormatted => NextBilling.ToString("MMMM dd, yyyy", System.Globalization.CultureInfo.InvariantCulture);

        public SubscriptionSuccessViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            
            // Each key falls back to a default when absent: "Unknown" for the plan, "0.00" for the
            // price, and thirty days from today for the billing date.
            Plan = Preferences.Default.Get("Plan", "Unknown");
            var preferencePrice = Preferences.Default.Get("Price", "0.00");
            Price = $"{preferencePrice}";
            NextBilling = Preferences.Default.Get("NextBilling", DateTime.Today.AddDays(30));
            // Any plan name outside the three matched ones, including the "Unknown" fallback,
            // shows the Essential icon.
            SelectedPlanIcon = Plan switch
            {
                "Essential" => FontIcons.Plan_essential_24,
                "Extra" => FontIcons.Plan_enhanced_24,
                "Elite" => FontIcons.Plan_elite_24,
                _ => FontIcons.Plan_essential_24
            };
        }
        
        [RelayCommand]
        private async Task GoBack()
        {
            // Passes the relative route "..", asking the navigation service to go back one page.
            await _navigationService.NavigateAsync("..");
        }

        [RelayCommand]
        private async Task Continue()
        {
            await _navigationService.NavigateAsync("SewnetHomePage");
        }
        
        [RelayCommand]
        private async Task ManageMembership()
        {
            try
            {
                // Opens the subscription page outside the app, so a failure here leaves the user
                // on this page.
                await Launcher.OpenAsync(new Uri("https://apps.apple.com/account/subscriptions"));
            }
            catch (Exception ex)
            {
                // The exception is written to the console and the user sees a generic alert on the
                // main page; the exception is not rethrown.
                Console.WriteLine("Failed to open subscription settings: " + ex.Message);
                await Application.Current.MainPage.DisplayAlert("Error", "Unable to open Settings.", "OK");
            }
        }
    }
}
