/*
 * Shows a popup whose view model comes from the app's service container and receives the caller's
 * parameters and close callback during construction. While the popup is visible, it sends a
 * "disableTopMenu" string message through the weak-reference messenger, and sends "enableTopMenu"
 * when it disappears.
 */
using CommunityToolkit.Mvvm.Messaging;
using Cyvarix.Crafting.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Mopups.Pages;

using static Cyvarix.Crafting.Utility.AppEnums;
namespace Cyvarix.Crafting.Views;

public partial class CraftingFirmwareUpdatePopup : PopupPage
{
    private CraftingFirmwareUpdatePopupViewModel _viewModel;

    public CraftingFirmwareUpdatePopup(Dictionary<string,object> parameter,Action<(FirmwarePopupOtions, Dictionary<string, object>)> CloseOptions)
    {
        InitializeComponent();
        BindingContext = _viewModel = Application.Current.Handler.MauiContext.Services.GetService<CraftingFirmwareUpdatePopupViewModel>();
        // A non-null parameter dictionary resets language selection to false, while null keeps the
        // view model's own value.
        if (parameter != null)
        {
            _viewModel.IsFirmwareLanguageSelected = false;
        }
        _viewModel.InitializeAsync(parameter);
        _viewModel.InitialiseCloseAction(CloseOptions);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        WeakReferenceMessenger.Default.Send("disableTopMenu");
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        WeakReferenceMessenger.Default.Send("enableTopMenu");
    }

    /// <summary>
    /// Reads BindingContext, so after SetViewModel this returns the new instance while _viewModel
    /// still holds the constructor's.
    /// </summary>
    public CraftingFirmwareUpdatePopupViewModel ViewModel
    {
        get => BindingContext as CraftingFirmwareUpdatePopupViewModel;
        set => BindingContext = value;
    }

    public void SetViewModel(CraftingFirmwareUpdatePopupViewModel viewModel)
    {
        ViewModel = viewModel;
    }

    public CraftingFirmwareUpdatePopupViewModel GetViewModel()
    {
        return ViewModel;
    }

}
