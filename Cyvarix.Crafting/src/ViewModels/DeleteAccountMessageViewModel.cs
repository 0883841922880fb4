using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Services;
using quasaBex.App.Shared.Services;

namespace Cyvarix.Crafting.ViewModels;

/// <summary>
/// Tells that the account is deleted; OK closes the message, ends the session and goes to the login page.
/// </summary>
public class DeleteAccountMessageViewModel : ObservableObject
{
    private readonly INavigationService _navigation;
    private readonly IApi _api;
    private readonly IAuth _auth;

    public DeleteAccountMessageViewModel(IAuth auth, IApi api, INavigationService navigation)
    {
        _auth = auth;
        _api = api;
        _navigation = navigation;
        OkCommand = new AsyncRelayCommand(OnOk);
    }

    public AsyncRelayCommand OkCommand { get; }

    private async Task OnOk()
    {
        await _navigation.PopModalAsync();
        await _auth.Logout();
        await _navigation.NavigateAsync("/LoginPage");
    }
}
