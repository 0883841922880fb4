using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Views;
using quasaBex.App.Shared.Services;

namespace Cyvarix.Crafting.ViewModels;

/// <summary>
/// First step of deleting the account: warns (a paid subscription is named), offers to change the subscription instead,
/// and passes on to the final confirmation.
/// </summary>
public class DeleteAccountConfirmationViewModel : ObservableObject
{
    private readonly INavigationService _navigation;
    private readonly IApi _api;
    private readonly IAuth _auth;

    public DeleteAccountConfirmationViewModel(IAuth auth, IApi api, INavigationService navigation, bool hasPurchasedSubscriptions)
    {
        _auth = auth;
        _api = api;
        _navigation = navigation;
        HasPurchasedSubscriptions = hasPurchasedSubscriptions;
        ShowServiceAvailabilityPopupCommand = new AsyncRelayCommand(OnShowServiceAvailabilityPopup);
        DeleteAccountCommand = new AsyncRelayCommand(OnDeleteAccount);
        // Cancel only closes the dialog; no API call is made.
        CancelCommand = new AsyncRelayCommand(() => _navigation.PopModalAsync());
    }

    /// <summary>
    /// Fixed at construction and raises no change notification.
    /// </summary>
    public bool HasPurchasedSubscriptions { get; }
    public AsyncRelayCommand ShowServiceAvailabilityPopupCommand { get; }
    public AsyncRelayCommand DeleteAccountCommand { get; }
    public AsyncRelayCommand CancelCommand { get; }

    private async Task OnShowServiceAvailabilityPopup()
    {
        // Pushed on top of this dialog without popping it, so closing the availability popup
        // returns here.
        var vm = new ServiceAvailabilityViewModel(_auth, _api, _navigation, "https://www.craftportal.example/en-us/my-account/#/my-account/my-details");
        await _navigation.PushModalAsync(new ServiceAvailabilityPopup(vm));
    }

    private async Task OnDeleteAccount()
    {
        // Closes this first step before opening the final confirmation, so the two delete dialogs
        // are never both on the modal stack.
        await _navigation.PopModalAsync();
        await _navigation.PushModalAsync(new FinalDeleteAccountConfirmationPopup(new FinalDeleteAccountConfirmationPopupViewModel(_auth, _api, _navigation)));
    }
}
