/*
 * Code-behind for a popup that takes its view model from the app's service container, sets its
 * language flags, and hands it the parameters and close callback. Its button handler reorders
 * three grids before awaiting the view model's confirm step. On platforms other than Windows and
 * Android, each size change stretches the help view over the main grid.
 */
using EmbroideryApp.Extensions;
using EmbroideryApp.Services.JSON;
using EmbroideryApp.ViewModels;
namespace EmbroideryApp.Views;

public partial class CraftingMachineLanguagePopup
{
    #region Constructor

    private CraftingFirmwareUpdatePopupViewModel _viewModel;

    public CraftingMachineLanguagePopup(Dictionary<string, object> parameter, Action<(Utility.AppEnums.FirmwarePopupOtions, Dictionary<string, object>)> CloseOptions)
    {
        InitializeComponent();
        BindingContext = _viewModel = App.Current.Handler.MauiContext.Services.GetService<CraftingFirmwareUpdatePopupViewModel>();
        // A null parameter leaves the language-selected flag at whatever value the resolved view
        // model already holds.
        if (parameter != null)
        {
            _viewModel.IsFirmwareLanguageSelected = true;
        }
        _viewModel.IsFirmwareUpdateLanguageClicked = true;
        _viewModel.InitializeAsync(parameter);
        _viewModel.InitialiseCloseAction(CloseOptions);
    }

    #endregion Constructor

    #region Methods

    public CraftingFirmwareUpdatePopupViewModel ViewModel
    {
        // Reads back through BindingContext, so this yields null if another type was assigned
        // there.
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

    #endregion Methods

    #region Button Events

    async void FirmwareUpdate_Clicked(object sender, EventArgs e)
    {
        labelGrid.SetValue(Grid.RowProperty, 0);
        itemsGrid.SetValue(Grid.RowProperty, 1);
        textGrid.SetValue(Grid.RowProperty, 2);
        await ViewModel.FirmwareUpdateConfirmButtonCliked();
    }

    #endregion Button Events

    protected override void OnSizeAllocated(double width, double height)
    {
        // Runs on every layout pass, so the help view keeps matching the main grid's current size.
        if (DeviceInfo.Platform != DevicePlatform.WinUI && DeviceInfo.Platform != DevicePlatform.Android)
        {
            helpView.HeightRequest = mainGrid.Height;
            helpView.WidthRequest = mainGrid.Width;
            helpView.IsVisible = true;
        }
    }
}
