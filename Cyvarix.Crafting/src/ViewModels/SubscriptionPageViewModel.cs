/*
 * Drives a subscription plan picker. It downloads per-plan feature lists as JSON, receives store
 * prices through purchase-service callbacks, and rebuilds the summary text, colors, icon and
 * feature list whenever the selected plan or its price changes. The constructor wires things up in
 * order: feature download, default flag, first summary, user load, service callbacks and events,
 * then the price fetch for the three product ids. A purchase first checks where an existing
 * subscription came from, then asks the service whether the product is already owned, and only
 * then buys or opens subscription settings. Completed purchases are deduplicated, written to
 * Preferences and followed by navigation to a success page.
 */
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Utility;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.SewingAssistant;
using SkiaSharp;

namespace Cyvarix.Crafting.ViewModels;


public partial class SubscriptionPageViewModel : ViewModelBase, IDisposable
{
    /// <summary>
    /// Injected services, held for the life of the view model; the navigation service is also
    /// handed to the base class.
    /// </summary>
    private readonly INavigationService _navigationService;
    private readonly IInAppPurchaseService _inAppPurchaseService;
    private readonly IAuth _auth;
    private readonly IApi _api;
    private readonly II18n _i18n;

    /// <summary>
    /// Stays null until LoadUser completes and the auth service returns a user.
    /// </summary>
    private User _user;

    /// <summary>
    /// ApplySubscription sets this to "Basic", "Essential", "Extra" or "Elite";
    /// PurchaseInternalAsync reads it to choose between a store purchase and opening subscription
    /// settings.
    /// </summary>
    [ObservableProperty] private string activePlan;

    [ObservableProperty]
    private bool isSubscribed;


    /// <summary>
    /// Holds "Essential", "Extra" or "Elite" once SelectPlan runs; it starts null, so every switch
    /// on it takes its default branch until then.
    /// </summary>
    [ObservableProperty] private string selectedPlan;
    /// <summary>
    /// Copied from the matching per-plan price in UpdatePlanSummaryAsync; with "Extra" selected it
    /// takes ExtraPrice.
    /// </summary>
    [ObservableProperty] private string selectedPlanPrice;

    public string PurchaseText => IsSubscribed
        ? "Manage your CYVARIX Membership"
        : "Buy";

    /// <summary>
    /// PurchaseText is computed rather than stored, so a change to IsSubscribed has to raise its
    /// notification for bindings to refresh.
    /// </summary>
    partial void OnIsSubscribedChanged(bool value) => OnPropertyChanged(nameof(PurchaseText));

    /// <summary>
    /// Picks one of four ARGB hex strings from two inputs: the plan family (IsEssential) and the
    /// app theme. Any theme other than light counts as dark, and so does a null
    /// Application.Current. Example: Extra selected in dark theme returns the fourth argument.
    /// </summary>
    private Color GetColor(string essentialLight, string essentialDark, string nonEssentialLight, string nonEssentialDark)
    {
        var isLightTheme = Application.Current?.RequestedTheme == AppTheme.Light;

        if (IsEssential) // Essential plans
        {
            return isLightTheme
                ? Color.FromArgb(essentialLight)
                : Color.FromArgb(essentialDark);
        }

        // Non-essential plans
        return isLightTheme
            ? Color.FromArgb(nonEssentialLight)
            : Color.FromArgb(nonEssentialDark);
    }

    /// <summary>
    /// The three audience colors are recomputed on each read; OnRequestedThemeChanged and
    /// UpdatePlanSummaryAsync raise their notifications so bindings read them again.
    /// </summary>
    public Color PlanAudienceTextColor =>
        GetColor("#2D6176", "#98D5EF", "#4D305E", "#C79FC4");

    public Color PlanAudienceBg =>
        GetColor("#FBFBFC", "#272727", "#FBF8FC", "#272727");

    public Color PlanAudienceBorder =>
        GetColor("#7CABBF", "#B8DDED", "#753E7C", "#F497FF");

    [ObservableProperty] private string planAudienceLabel; // "FOR EVERY CREATOR" or "FOR EMBROIDERISTS"


    [ObservableProperty] private string autoRenewText;

    /// <summary>
    /// Per-plan prices show "$0.00" until the purchase service reports the store's price string for
    /// each product.
    /// </summary>
    [ObservableProperty] private string essentialPrice = "$0.00";
    [ObservableProperty] private string extraPrice = "$0.00";
    [ObservableProperty] private string elitePrice = "$0.00";

    /// <summary>
    /// Only the selected plan's summary shows its price, so a price for an unselected plan triggers
    /// no refresh. The returned task is not awaited; the work is queued to the main thread inside.
    /// </summary>
    partial void OnEssentialPriceChanged(string value)
    {
        if (IsEssentialSelected)
            UpdatePlanSummaryAsync();
    }

    partial void OnExtraPriceChanged(string value)
    {
        if (IsExtraSelected)
            UpdatePlanSummaryAsync();
    }

    partial void OnElitePriceChanged(string value)
    {
        if (IsEliteSelected)
            UpdatePlanSummaryAsync();
    }

    [ObservableProperty] private string selectedPlanPriceText;

    /// <summary>
    /// SelectPlan sets exactly one of these flags from the plan name; the price-change handlers
    /// read them to decide whether to refresh.
    /// </summary>
    [ObservableProperty] private bool isEssentialSelected;
    [ObservableProperty] private bool isExtraSelected;
    [ObservableProperty] private bool isEliteSelected;

    /// <summary>
    /// Set when a purchase starts. Cleared after the price fetch, by the restore, cancel, failure
    /// and conflict handlers, by the completion handler, and in both branches of
    /// HandleSubscriptionManagement.
    /// </summary>
    [ObservableProperty] private bool isBusy;

    /// <summary>
    /// Filled by LoadFeatureDataAsync. SelectedFeatureList holds the items of one of the three
    /// lists and is rebuilt by UpdateSelectedFeatureList, so the view binds to a single collection.
    /// </summary>
    public ObservableCollection<SubscriptionFeature> EssentialFeatures { get; } = new();
    public ObservableCollection<SubscriptionFeature> ExtraFeatures { get; } = new();
    public ObservableCollection<SubscriptionFeature> EliteFeatures { get; } = new();
    public ObservableCollection<SubscriptionFeature> SelectedFeatureList { get; } = new();

    /// <summary>
    /// Copied from the loaded user and passed to the store purchase call; AccountId stays 0 until
    /// LoadUser completes.
    /// </summary>
    [ObservableProperty] private string mobileId;
    [ObservableProperty] private long accountId;

    /// <summary>
    /// These starting values match what UpdatePlanSummaryAsync produces for "Essential", so the
    /// page shows that plan before the first refresh.
    /// </summary>
    [ObservableProperty] private string planDescription =
        "Expand your access to more advanced design tools and software.";

    [ObservableProperty] private string selectedPlanIcon = FontIcons.Plan_essential_24;
    [ObservableProperty] private bool isEssential = true;

    /// <summary>
    /// The tier below the selected one, such as "Extra" when Elite is selected.
    /// </summary>
    [ObservableProperty] private string previousTier;

    /// <summary>
    /// Counts price callbacks. When the count equals TotalProducts (3), busy state is cleared and
    /// the summary is refreshed once. A product reported twice is counted twice, so this counts
    /// callbacks, not distinct ids.
    /// </summary>
    int _productsFetched = 0;

    /// <summary>
    /// Because it starts at DateTime.MinValue, the first IsRecentPurchase check sees a very large
    /// gap and returns false.
    /// </summary>
    DateTime _lastHandledTime = DateTime.MinValue;
    const int TotalProducts = 3;

    /// <summary>
    /// Product id from the last Purchase call; the conflict-check handler reads it to carry on with
    /// that product.
    /// </summary>
    private string _pendingProductId;
    private Action<bool> _restoreHandler;
    private Action<string> _cancelHandler;
    private Action<string, string> _failHandler;
    private Action<bool> _conflictHandler;

    /// <summary>
    /// Once true, HandlePurchaseCompleted skips every later navigation for this instance.
    /// </summary>
    private bool _isNavigating = false;

    /// <summary>
    /// The lock makes the check-and-set of _lastHandledTxn one step, so two simultaneous completion
    /// events for the same transaction cannot both pass.
    /// </summary>
    private readonly object _txnLock = new();
    private string? _lastHandledTxn;
    
    public SubscriptionPageViewModel(
        INavigationService navigationService,
        IInAppPurchaseService inAppPurchaseService,
        IAuth auth,
        IApi iapi,
        II18n i18N
    ) : base(null, navigationService)
    {
        _navigationService = navigationService;
        _inAppPurchaseService = inAppPurchaseService;
        _auth = auth;
        _api = iapi;
        _i18n = i18N;

        // A theme change alters the colors GetColor returns, so OnRequestedThemeChanged
        // re-announces the three color properties.
        Application.Current.RequestedThemeChanged += OnRequestedThemeChanged;

        // Not awaited. Its result is applied later on the main thread and ends with
        // SelectPlan("Essential"); failures are only logged.
        LoadFeatureDataAsync("https://productupsell-cdn.example/plandetails_2025-08-18.json");
        // Set before any plan is chosen, so an early Essential price triggers a summary refresh.
        IsEssentialSelected = true;
        IsBusy = false;
        // SelectedPlan is still null here. This first refresh writes "$0.00" prices, the "FOR
        // EMBROIDERISTS" label, IsEssential false, an empty description and previous tier, the
        // Essential icon and an empty feature list. Later calls overwrite all of these.
        UpdatePlanSummaryAsync();
        // Not awaited; MobileId, AccountId and the subscription state appear once the auth call
        // returns.
        LoadUser();

        // Registers three callbacks: one per product price, one per transaction whose details go
        // to Preferences, and one for restore results.
        _inAppPurchaseService.Initialize(
            (name, id, price) =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Each of the three product ids maps to one price property. Any other id sets
                    // no price but is still counted below.
                    switch (id)
                    {
                        case "620151096": EssentialPrice = price; break;
                        case "620151196": ExtraPrice = price; break;
                        case "620151296": ElitePrice = price; break;
                    }

                    _productsFetched++;
                    // Because this is an equality test, the refresh fires once, on the third
                    // callback; further callbacks push the count past 3 and never fire it again.
                    if (_productsFetched == TotalProducts)
                    {
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            await Task.Delay(300); // ✅ slight delay to sync with system sheet dismissal
                            IsBusy = false;
                            UpdatePlanSummaryAsync();
                        });
                    }
                });
            },
            (transactionID, originalID, productID, currencyCode, price, storefront, expiryDate, isAutoRenewing) =>
            {
                // These keys record the latest store transaction; HandlePurchaseCompleted writes a
                // separate set of keys ("Plan", "Price", "CurrencyCode", "NextBilling").
                Preferences.Default.Set("LastPurchasedPlan", productID);
                Preferences.Default.Set("IsAutoRenewing", isAutoRenewing);
                Preferences.Default.Set("PurchaseExpiry", expiryDate);
                Preferences.Default.Set("OriginalTransactionId", originalID);
            },
            (success) =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    IsBusy = false;
                    Console.WriteLine(success ? "✅ Restore completed" : "❌ Restore failed");
                });
            }
        );
        // Removing the handler before adding it keeps a single subscription of this instance's
        // method, even if the event already held it.
        _inAppPurchaseService.OnPurchaseCompleted -= HandlePurchaseCompleted;
        _inAppPurchaseService.OnPurchaseCompleted += HandlePurchaseCompleted;
        
        // Restore results can come through this event and through the Initialize callback; both
        // only clear IsBusy and log.
        _inAppPurchaseService.OnRestoreCompleted += (success) =>
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                IsBusy = false;
                Console.WriteLine(success ? "✅ Restore completed (event)" : "❌ Restore failed (event)");
            });
        };
        _inAppPurchaseService.OnPurchaseCancelled += (productId) =>
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // Waits 250 ms before clearing IsBusy, as the failure handler also does.
                await Task.Delay(250);
                IsBusy = false;
                Console.WriteLine("⚠️ Purchase cancelled for " + productId);
            });
        };

        _inAppPurchaseService.OnPurchaseFailed += (productId, error) =>
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(250);
                IsBusy = false;
                Console.WriteLine($"❌ Purchase failed for {productId}: {error}");
                await Application.Current.MainPage.DisplayAlert("Purchase Failed", "Something went wrong. Please try again.", "OK");
            });
        };

        
        // After the conflict check, busy state is cleared and the pending product goes to
        // PurchaseInternalAsync, which decides between a store purchase and opening subscription
        // settings.
        _inAppPurchaseService.OnSubscriptionConflictChecked += async isConflict =>
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                IsBusy = false;
               
                PurchaseInternalAsync(_pendingProductId);
                
            });
        };
        
        // Asks for prices of the three plan products; each result arrives through the first
        // Initialize callback.
        _inAppPurchaseService.FetchProductInfo(new[] { "620151096", "620151196", "620151296" });
    }

    private void OnRequestedThemeChanged(object? sender, AppThemeChangedEventArgs e)
    {
        OnPropertyChanged(nameof(PlanAudienceTextColor));
        OnPropertyChanged(nameof(PlanAudienceBg));
        OnPropertyChanged(nameof(PlanAudienceBorder));
    }

    /// <summary>
    /// Looks up a public static FontIcons member by the exact, case-sensitive name from the JSON.
    /// An unknown name yields an empty icon string instead of throwing.
    /// </summary>
    private string GetFontIconValue(string iconName)
    {
        var field = typeof(FontIcons).GetField(iconName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
        return field?.GetValue(null)?.ToString() ?? "";
    }

    /// <summary>
    /// Downloads the feature JSON with a 15-second timeout and deserializes it with
    /// case-insensitive names into Essential, Extra and Elite lists. Network, timeout and parse
    /// failures are only logged and leave the current lists as they were.
    /// </summary>
    private async Task LoadFeatureDataAsync(string url = "https://productupsell-cdn.example/plandetails_2025-08-18.json")
    {
        try
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
            var response = await http.GetStringAsync(quasaBex.App.Shared.Utility.ServerAddress.Apply(url));

            using var doc = JsonDocument.Parse(response);
            var root = doc.RootElement;

            // Accepts both shapes: {"plans":{"essential":[...]}} and {"essential":[...]} each
            // reach the deserializer as the object holding the plan arrays.
            var plansNode = root.TryGetProperty("plans", out var p) ? p : root;
            var data = JsonSerializer.Deserialize<FeatureDataWrapperRaw>(
                plansNode.GetRawText(),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            // A JSON literal null deserializes to null; throwing here routes it to the same
            // log-only path as other failures.
            if (data == null)
                throw new InvalidOperationException("Feature data was empty.");

            // The collections are bound to the UI, so they are cleared and refilled on the main
            // thread. A plan whose array is absent ends up with an empty list.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                EssentialFeatures.Clear();
                ExtraFeatures.Clear();
                EliteFeatures.Clear();

                if (data.Essential != null)
                    foreach (var f in data.Essential)
                        EssentialFeatures.Add(new SubscriptionFeature(
                            f.Title, f.Subtitle, GetFontIconValue(f.Icon),
                            f.IconColor, f.IconColorDark, f.IconBackgroundColor,
                            f.IconBackgroundColorDark, f.BorderColor, f.BorderColorDark)
                        { Details = f.Details });

                if (data.Extra != null)
                    foreach (var f in data.Extra)
                        ExtraFeatures.Add(new SubscriptionFeature(
                            f.Title, f.Subtitle, GetFontIconValue(f.Icon),
                            f.IconColor, f.IconColorDark, f.IconBackgroundColor,
                            f.IconBackgroundColorDark, f.BorderColor, f.BorderColorDark)
                        { Details = f.Details });

                if (data.Elite != null)
                    foreach (var f in data.Elite)
                        EliteFeatures.Add(new SubscriptionFeature(
                            f.Title, f.Subtitle, GetFontIconValue(f.Icon),
                            f.IconColor, f.IconColorDark, f.IconBackgroundColor,
                            f.IconBackgroundColorDark, f.BorderColor, f.BorderColorDark)
                        { Details = f.Details });

                // Initialize default plan
                SelectPlan("Essential");
            });
        }
        catch (Exception ex)
        {
            Console.WriteLine("⚠️ Feature load failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Replaces SelectedFeatureList's contents with the given plan's items on the main thread; an
    /// unknown or null plan leaves it empty.
    /// </summary>
    private void UpdateSelectedFeatureList(string plan)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            SelectedFeatureList.Clear();

            var planFeatures = plan switch
            {
                "Essential" => EssentialFeatures,
                "Extra" => ExtraFeatures,
                "Elite" => EliteFeatures,
                _ => new ObservableCollection<SubscriptionFeature>()
            };

            foreach (var f in planFeatures)
                SelectedFeatureList.Add(f);
        });
    }

    /// <summary>
    /// Being async void, it must catch its own failures. A null user leaves MobileId, AccountId and
    /// the subscription state unchanged.
    /// </summary>
    private async void LoadUser()
    {
        try
        {
            _user = await _auth.GetUserAsync(false);

            if (_user is not null)
            {
                MobileId = _user.MobileId;
                AccountId = _user.Id;
                ApplySubscription();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("❌ Failed to load user: " + ex.Message);
        }
    }

    /// <summary>
    /// Among purchased subscriptions whose expiration is later than now (UTC), takes the one
    /// subscribed most recently and maps its name to a tier by keyword. Example: an active "Gold
    /// Monthly" gives "Extra". A name matching no keyword gives "Basic" while IsSubscribed stays
    /// true. No active subscription gives "Basic" and not subscribed.
    /// </summary>
    private void ApplySubscription()
    {
        var now = DateTime.UtcNow;

        // Pick the latest active subscription (by SubscribedDate)
        var active = _user?.PurchasedSubscriptions?
                         .Where(s => s.ExpirationDate > now)
                         .MaxBy(s => s.SubscribedDate)
                     ?? null;

        if (active == null)
        {
            IsSubscribed = false;
            ActivePlan = "Basic";
            return;
        }

        // On Android, a cancelled date on the first purchased subscription marks the user not
        // subscribed, and ActivePlan keeps its earlier value instead of becoming "Basic".
        if (DeviceInfo.Platform == DevicePlatform.Android && _user?.PurchasedSubscriptions.ElementAt(0).CancelledDate!=null)
        {
            IsSubscribed = false;
            return;
        }

        IsSubscribed = true;

        var productName = active.Name ?? string.Empty;

        // Elite keywords are tested first, so a name containing both "gold" and "elite" maps to
        // Elite.
        ActivePlan = productName.Contains("platinum", StringComparison.OrdinalIgnoreCase) ||
                     productName.Contains("elite", StringComparison.OrdinalIgnoreCase)
            ? "Elite"
            : productName.Contains("gold", StringComparison.OrdinalIgnoreCase) ||
              productName.Contains("extra", StringComparison.OrdinalIgnoreCase)
                ? "Extra"
                : productName.Contains("silver", StringComparison.OrdinalIgnoreCase) ||
                  productName.Contains("essential", StringComparison.OrdinalIgnoreCase)
                    ? "Essential"
                    : "Basic";
    }

    /// <summary>
    /// Queues a main-thread update of every summary property derived from SelectedPlan, then
    /// rebuilds the feature list. The queued block reads SelectedPlan when it runs, not when it is
    /// called. The trailing 250 ms delay only lengthens the returned task, which the callers here
    /// don't await.
    /// </summary>
    private async Task UpdatePlanSummaryAsync()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            SelectedPlanPrice = SelectedPlan switch
            {
                "Essential" => EssentialPrice,
                "Extra" => ExtraPrice,
                "Elite" => ElitePrice,
                _ => "$0.00"
            };

            // Example: Extra selected with ExtraPrice "$4.99" gives "Auto-renews for $4.99/month
            // until canceled" and "$4.99/Month".
            AutoRenewText = $"Auto-renews for {SelectedPlanPrice}/month until canceled";
            SelectedPlanPriceText = $"{SelectedPlanPrice}/Month";

            // Only Essential gets the general label; Extra, Elite and a null selection all get the
            // other one.
            PlanAudienceLabel = SelectedPlan == "Essential"
                ? "FOR EVERY CREATOR"
                : "FOR EMBROIDERISTS";

            // Must be set before the three color notifications, because GetColor reads it when
            // bindings query the colors again; a null plan gives false.
            IsEssential = SelectedPlan?.ToLower() == "essential";
            OnPropertyChanged(nameof(PlanAudienceTextColor));
            OnPropertyChanged(nameof(PlanAudienceBg));
            OnPropertyChanged(nameof(PlanAudienceBorder));

            PlanDescription = SelectedPlan switch
            {
                "Essential" => "Expand your access to more advanced design tools and software.",
                "Extra" => "Get more with enhanced tutorials and exclusive design content.",
                "Elite" => "Unlock full potential with premium crafting tools and services.",
                _ => ""
            };

            SelectedPlanIcon = SelectedPlan switch
            {
                "Essential" => FontIcons.Plan_essential_24,
                "Extra" => FontIcons.Plan_enhanced_24,
                "Elite" => FontIcons.Plan_elite_24,
                _ => FontIcons.Plan_essential_24
            };

            PreviousTier = SelectedPlan switch
            {
                "Essential" => "Basic",
                "Extra" => "Essential",
                "Elite" => "Extra",
                _ => ""
            };
        });

        // Reads SelectedPlan right away, while the queued block above reads it later when it runs.
        UpdateSelectedFeatureList(SelectedPlan);
        await Task.Delay(250);
    }


    /// <summary>
    /// Choosing the current plan again does nothing. Otherwise the name and the three flags change
    /// together on the main thread before the refresh, so the price handlers see a consistent
    /// selection.
    /// </summary>
    [RelayCommand]
    private void SelectPlan(string plan)
    {
        if (SelectedPlan == plan) return;

        MainThread.BeginInvokeOnMainThread(() =>
        {
            SelectedPlan = plan;
            IsEssentialSelected = plan == "Essential";
            IsExtraSelected = plan == "Extra";
            IsEliteSelected = plan == "Elite";
           
            UpdatePlanSummaryAsync();
        });
    }

    /// <summary>
    /// Ignores rapid repeat taps, maps the selected plan to its product id, and returns silently
    /// when no plan is selected. IsBusy is set through the main-thread queue, while
    /// _pendingProductId is stored at once for the conflict-check handler.
    /// </summary>
    [RelayCommand]
    private void Purchase()
    {
        if (ClickHandler.Instance.IsDoubleClick()) return;
           
        var productId = SelectedPlan switch
        {
            "Essential" => "620151096",
            "Extra" => "620151196",
            "Elite" => "620151296",
            _ => null
        };

        if (string.IsNullOrEmpty(productId))
            return;

        MainThread.BeginInvokeOnMainThread(() => IsBusy = true);
        _pendingProductId = productId;
        HandleSubscriptionManagement(_pendingProductId);
        
    }

    /// <summary>
    /// The parameter hides the field of the same name. If the first purchased subscription's source
    /// calls for managing it elsewhere, a modal says where. Otherwise the service is asked whether
    /// this device already owns the product, and only a no leads to PurchaseInternalAsync.
    /// Exceptions are only logged.
    /// </summary>
    private void HandleSubscriptionManagement(string _pendingProductId)
    {
        try
        {
            string source = _user.PurchasedSubscriptions.FirstOrDefault()?.SourceDescription;
            var (alertTitle, alertMsg) = GetSubscriptionManagementMessage(source);
            
            if (!string.IsNullOrEmpty(alertMsg))
            {
               
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        IsBusy = false;
                        var vm = new ServiceAvailabilityViewModel(_auth, _api, _navigationService, "");
                        await _navigationService.PushModalAsync(new Views.ServiceAvailabilityPopup(vm, alertMsg, alertTitle));

                    });
                
            }
            else
            {
                _inAppPurchaseService.IsProductAlreadyPurchased(_pendingProductId, (isPurchased) =>
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        IsBusy = false;
                        if (isPurchased)
                        {
                            await Application.Current.MainPage.DisplayAlert("Subscription Already Exists",
                                "An active subscription is already associated with this device. Please restore it or sign in with the original account to manage the plan.",
                                "OK");
                        }
                        else
                        {
                            PurchaseInternalAsync(_pendingProductId);
                        }
                    });
                });
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception in HandleSubscriptionManagement " + ex.Message);
        }
    }

    /// <summary>
    /// Returns a title and localized message when the source must be managed elsewhere, or (null,
    /// null) when the purchase may go ahead. An empty source counts as a web purchase on all three
    /// platforms, and any other platform always gets (null, null). Example: on iOS a source
    /// containing "apple" matches nothing and returns (null, null).
    /// </summary>
    private (string, string) GetSubscriptionManagementMessage(string source)
    {
        if (source is null)
        {
            return (null, null);
        }
        
        // The platform name is lower-cased, so "iOS" matches "ios" and "MacCatalyst" matches
        // "maccatalyst".
        switch (DeviceInfo.Platform.ToString().ToLowerInvariant())
        {
            case "android":
                if (source == "" || source.Contains("cyvarix.com", StringComparison.OrdinalIgnoreCase))
                {
                    return ("Visit ALLATRA Website", _i18n.GetString2(LanguageKeys.subscription_services_web_only_message_v2, "Home", null));
                }
                else if (source.Contains("apple", StringComparison.OrdinalIgnoreCase))
                {
                    return ("Visit Appstore", _i18n.GetString2(LanguageKeys.subscription_services_ios_only_message_v2, "Home", null));
                }
                break;
            case "ios":
                if (source == "" || source.Contains("cyvarix.com", StringComparison.OrdinalIgnoreCase))
                {
                    return ("Visit ALLATRA Website", _i18n.GetString2(LanguageKeys.subscription_services_web_only_message_v2, "Home", null));
                }
                if (source.Contains("google", StringComparison.OrdinalIgnoreCase))
                {
                    return ("Visit Google Playstore", _i18n.GetString2(LanguageKeys.subscription_services_android_only_message_v2, "Home", null));
                }
                break;
            case "maccatalyst":
                if (source == "" || source.Contains("cyvarix.com", StringComparison.OrdinalIgnoreCase))
                {
                    return ("Visit ALLATRA Website", _i18n.GetString2(LanguageKeys.subscription_services_web_only_message_v2, "Home", null));
                }
                else if (source.Contains("google", StringComparison.OrdinalIgnoreCase))
                {
                    return ("Visit Google Playstore", _i18n.GetString2(LanguageKeys.subscription_services_android_only_message_v2, "Home", null));
                }
                break;
        }

        return (null, null);
    }

    /// <summary>
    /// Without an active subscription (ActivePlan "Basic" or IsSubscribed false) it starts a store
    /// purchase and leaves IsBusy set for the outcome handlers. Otherwise it clears IsBusy and
    /// opens subscription management, with an alert if the launch throws. Before LoadUser finishes,
    /// ActivePlan is null but IsSubscribed is false, so a purchase starts.
    /// </summary>
    private async Task PurchaseInternalAsync(string productId)
    {
        if (ActivePlan == "Basic" || !IsSubscribed)
        {
            _inAppPurchaseService.Purchase(productId, MobileId, AccountId.ToString());
            
        }
        else
        {
            IsBusy = false;
            try
            {
                var url = new Uri("https://apps.apple.com/account/subscriptions");
                await Launcher.Default.OpenAsync(url);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to open subscription settings: " + ex.Message);
                await Application.Current.MainPage.DisplayAlert("Error", "Unable to open subscription settings.", "OK");
            }
        }
    }

    /// <summary>
    /// IsBusy is not raised here; the restore callbacks only clear it.
    /// </summary>
    [RelayCommand]
    private void Restore() => _inAppPurchaseService.Restore();

    [RelayCommand]
    private void OpenTerms() =>
        Launcher.OpenAsync(new Uri("https://cyvarix.example/policies/terms-of-service"));

    [RelayCommand]
    private void OpenPrivacy() =>
        Launcher.OpenAsync(new Uri("https://cyvarix.example/pages/privacy-policy"));

    [RelayCommand]
    private async Task GoBack() => await _navigationService.NavigateAsync("..");

    /// <summary>
    /// True when less than five seconds have passed since _lastHandledTime; 4.9 seconds returns
    /// true, 5.0 returns false.
    /// </summary>
    private bool IsRecentPurchase()
    {
        var now = DateTime.UtcNow;
        if ((now - _lastHandledTime).TotalSeconds < 5) return true;
        return false;
    }
    
    
    /// <summary>
    /// Three guards run in order: the time window, a repeat of the last transaction id, then the
    /// navigation flag on the main thread. A completion that passes is mapped back to a plan name
    /// and its details are written to Preferences before the success page opens.
    /// </summary>
    private void HandlePurchaseCompleted(
        string transactionID, string originalID, string productID,
        string currencyCode, string price, string storefront, string expiryDate, bool isAutoRenewing)
    {
        lock (_txnLock)
        {
            if (IsRecentPurchase()) return;
        
             if (_lastHandledTxn == transactionID) return;

            _lastHandledTxn = transactionID;
        }
        
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            if (_isNavigating) return;
            _isNavigating = true;

            IsBusy = false;

            string newPlan = productID switch
            {
                "620151096" => "Essential",
                "620151196" => "Extra",
                "620151296" => "Elite",
                _ => "Unknown"
            };

            // An expiry that DateTime.TryParse can't read, such as null, falls back to today's
            // local date plus 30 days.
            DateTime nextBilling = DateTime.TryParse(expiryDate, out var exp)
                ? exp
                : DateTime.Today.AddDays(30);

            Preferences.Default.Set("Plan", newPlan);
            Preferences.Default.Set("Price", price);
            Preferences.Default.Set("CurrencyCode", currencyCode);
            Preferences.Default.Set("NextBilling", nextBilling);
            await Task.Delay(300);

            await _navigationService.NavigateAsync("SubscriptionSuccessPage");
        });
    }


    /// <summary>
    /// Detaches HandlePurchaseCompleted, which the constructor added by method reference, and
    /// removes the delegates held in the four handler fields.
    /// </summary>
    public void Dispose()
    {
        _inAppPurchaseService.OnPurchaseCompleted -= HandlePurchaseCompleted;
        _inAppPurchaseService.OnRestoreCompleted -= _restoreHandler;
        _inAppPurchaseService.OnPurchaseCancelled -= _cancelHandler;
        _inAppPurchaseService.OnPurchaseFailed -= _failHandler;
        _inAppPurchaseService.OnSubscriptionConflictChecked -= _conflictHandler;
    }
}
