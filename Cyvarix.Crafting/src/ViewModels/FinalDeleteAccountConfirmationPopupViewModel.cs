/*
 * Backs the final account-deletion confirmation popup with two commands. Confirming deletes the
 * user through IApi, navigates back one level, and then shows a modal DeleteAccountMessage page
 * whose view model receives the same auth, API and navigation services. Cancelling pops the
 * current modal.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Services;
using quasaBex.App.Shared.Services;
using System.Threading.Tasks;
using Cyvarix.Crafting.Views;
using Microsoft.Maui.Controls;

namespace Cyvarix.Crafting.ViewModels;
public class FinalDeleteAccountConfirmationPopupViewModel : ObservableObject
{
    private readonly INavigationService _navigation;
    private readonly IApi _api;
    private readonly IAuth _auth;

    public FinalDeleteAccountConfirmationPopupViewModel(IAuth auth, IApi api, INavigationService navigation)
    {
        _navigation = navigation;
        _api = api;
        _auth = auth;
        DeleteAccountCommand = new AsyncRelayCommand(OnDeleteAccount);
        CancelCommand = new AsyncRelayCommand(OnCancel);
    }

    public AsyncRelayCommand DeleteAccountCommand { get; }
    public AsyncRelayCommand CancelCommand { get; }

    private async Task OnDeleteAccount()
    {
        // The deletion call is awaited before any navigation, so the message page is shown only
        // after the API call returns without throwing.
        await _api.DeleteUserAsync();
        await _navigation.NavigateAsync("..");
        await NavigateToDeleteAccountMessageView();
    }

    private async Task OnCancel()
    {
        // When the main page is a Shell, the modal is popped through the Shell's navigation stack,
        // otherwise through the main page's.
        if (Application.Current.MainPage is Shell shell)
        {
            await shell.Navigation.PopModalAsync();
        }
        else
        {
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }

    private async Task NavigateToDeleteAccountMessageView()
    {
        var viewModel = new DeleteAccountMessageViewModel(_auth, _api, _navigation);
        var deleteAccountMessage = new DeleteAccountMessage
        {
            BindingContext = viewModel
        };

        await _navigation.PushModalAsync(deleteAccountMessage);
    }
}
