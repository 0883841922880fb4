/*
 * Keeps a navigation service and a purpose string, and exposes an async cancel command that closes
 * the topmost modal page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Services;
using System;
using System.Threading.Tasks;

namespace Cyvarix.Crafting.ViewModels;

public class QuickNotifyViewModel : ObservableObject
{
    private readonly INavigationService _navigation;
    private string _notificationPurpose;

    public AsyncRelayCommand CancelCommand { get; }

    public QuickNotifyViewModel(INavigationService navigation, string purpose)
    {
        _navigation = navigation;
        _notificationPurpose = purpose;

        CancelCommand = new AsyncRelayCommand(OnCancel);
    }

    private async Task OnCancel()
    {
        // When the main page is a Shell, the modal is popped through the shell's navigation.
        // Otherwise the main page's own navigation is used.
        if (Application.Current.MainPage is Shell shell)
        {
            await shell.Navigation.PopModalAsync();
        }
        else
        {
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
