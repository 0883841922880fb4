/*
 * Backs the user settings page. It loads the current user and offers commands for going back,
 * logging out, deleting the account and showing a service availability popup. Logout clears
 * authentication, resets the desktop window title, and on Mac Catalyst re-enables the top menu and
 * broadcasts a sign-out message. It then records a logout analytics event and navigates to the
 * login route. Delete account opens a confirmation modal and tells it whether the user has
 * purchased subscriptions.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Views;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using System.Collections.Concurrent;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Handlers;
using CommunityToolkit.Mvvm.Messaging;




namespace Cyvarix.Crafting.ViewModels;

public partial class UserSettingsPageViewModel : ViewModelBase
{
    private readonly IAuth _auth;
    INavigationService _navigation;
    private readonly IApi _api;

    private User? _user;

    public UserSettingsPageViewModel(IAnalytics analytics, INavigationService navigation, IApi api, IAuth auth)
        : base(analytics, navigation)
    {
        _navigation = navigation;
        _auth = auth;
        _api = api;
    }

    public User? User
    {
        get => _user;
        private set
        {
            // ShowPurchasedSubscriptions is raised as well, so bindings re-read it whenever the
            // user changes.
            SetProperty(ref _user, value);
            RaisePropertyChanged(nameof(ShowPurchasedSubscriptions));
        }
    }

    /// <summary>
    /// This is a constant false, whatever the loaded user holds.
    /// </summary>
    public bool ShowPurchasedSubscriptions => false;

    public IAsyncRelayCommand GoBackCommand => new AsyncRelayCommand(OnGoBackCommand);
    public IAsyncRelayCommand LogoutCommand => new AsyncRelayCommand(OnLogoutCommand);
    public IAsyncRelayCommand DeleteAccountCommand => new AsyncRelayCommand(OnDeleteAccountCommand);
    /// <summary>
    /// Each read of these command properties builds a new command object.
    /// </summary>
    public AsyncRelayCommand ShowServiceAvailabilityPopupCommand => new AsyncRelayCommand(OnShowServiceAvailabilityPopupCommand);

    /// <summary>
    /// This replaces the default type-name screen name used when Initialize tracks the screen view.
    /// </summary>
    protected override string ScreenName => "user_settings";

    /// <summary>
    /// If both lookups return null, User stays null, and delete account then treats the user as
    /// having no subscriptions.
    /// </summary>
    public async Task InitializeAsync()
    {
        // First try loading the user without fetching it again from the network
        User = await _auth.GetUserAsync(false);

        // If there is no user load it from the network
        if (User == null)
        {
            User = await _api.GetUserAsync();
        }
    }

    private async Task OnGoBackCommand()
    {
        try
        {
            await _navigation.NavigateAsync("..");
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Exception in OnNavigatedTo " + ex.Message);
        }
    }

    private async Task OnShowServiceAvailabilityPopupCommand()
    {
        string urlRedirect = "https://www.craftportal.example/en-us/my-account/#/my-account/my-details";

        var vm = new ServiceAvailabilityViewModel(_auth, _api, _navigation, urlRedirect);
        // The popup and its view model are built here directly, not resolved from the service
        // container.
        await _navigation.PushModalAsync(new ServiceAvailabilityPopup(vm));
    }

    private async Task OnDeleteAccountCommand()
    {
        // This is true only when a user is loaded and its subscription list is non-null and
        // non-empty.
        var isSubscription = User?.PurchasedSubscriptions != null && User.PurchasedSubscriptions.Any();
        var vm = new DeleteAccountConfirmationViewModel(_auth, _api, _navigation, isSubscription);
        await _navigation.PushModalAsync(new DeleteAccountConfirmationView(vm));
    }

    private async Task OnLogoutCommand()
    {
        // Logout is awaited first, so the title reset, messages, analytics and navigation all run
        // after authentication is cleared.
        await _auth.Logout();
        if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI)
            || DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
        {
            // On WinUI and Mac Catalyst the window title is cleared. If no title service is
            // registered, the null-conditional call is skipped.
            Application.Current.Handler.MauiContext.Services.GetService<IWindowsToolbarTitleService>()?.SetTitle("");
        }

        if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
        {
            // Mac Catalyst also sends "EnableTopMenu" with the tuple (true, NotLoggedIn as an int)
            // and a "ActionSignOut" string through the weak-reference messenger.
            MessagingCenter.Send<object, (bool enableMenu, int logoutType)>(this, "EnableTopMenu", (true, (int)Menu.LogoutType.NotLoggedIn));
            WeakReferenceMessenger.Default.Send<string>("ActionSignOut");
        }

        TriggerLogoutEvent();

        await _navigation.NavigateAsync("/LoginPage");
    }

    public void TriggerUserSettingsViewEvent()
    {
        Analytics.TrackEvent(
            "page_view",
            new Dictionary<string, object>
            {
                { "page_name", "settings_user_settings" }
            }
        );
    }

    public void TriggerLogoutEvent()
    {
        Analytics.TrackEvent("logout");
    }
}
