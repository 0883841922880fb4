using CommunityToolkit.Mvvm.Messaging;
using Cyvarix.Crafting.ViewModels;
using Mopups.PreBaked.Interfaces;

namespace Cyvarix.Crafting.Views;

/// <summary>
/// PopUp Page Code Behind Information Popup Class.
/// </summary>
public partial class CraftingMachineInformationPopup : IGenericViewModel<CraftingMachineInformationPopupViewModel>
{
    /// <summary>
    /// Constructor for CraftingMachineInformationPopup.
    /// </summary>
    public CraftingMachineInformationPopup()
    {
        // Loads the XAML layout. It must run before the view model is set, because the bindings
        // resolve against BindingContext.
        InitializeComponent();
    }


    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Send disableTopMenu message to top Navigation Menu
		WeakReferenceMessenger.Default.Send("disableTopMenu");

    }

    /// <summary>
    /// The top menu is re-enabled here, so every path that closes the popup restores it.
    /// </summary>
    protected override void OnDisappearing()
    {
        base.OnDisappearing();		

        // Send enableTopMenu message to top Navigation Menu
        WeakReferenceMessenger.Default.Send("enableTopMenu");
    }


    /// <summary>
    /// Synchronize ViewModels only on Framework level.
    /// </summary>
    public CraftingMachineInformationPopupViewModel ViewModel
    {
        // Returns null when BindingContext holds anything other than this view model type.
        get => BindingContext as CraftingMachineInformationPopupViewModel;
        set => BindingContext = value;
    }

    /// <summary>
    /// Mopups prebaked factories call this to attach the view model. Setting it replaces
    /// BindingContext.
    /// </summary>
    public void SetViewModel(CraftingMachineInformationPopupViewModel viewModel)
    {
        ViewModel = viewModel;
    }

    public CraftingMachineInformationPopupViewModel GetViewModel()
    {
        return ViewModel;
    }

}
