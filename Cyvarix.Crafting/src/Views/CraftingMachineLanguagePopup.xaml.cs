/*
 * Shows a Mopups popup whose view model comes from the app's service provider, is flagged for
 * language selection, and gets the incoming parameters and a close callback. The button handler
 * moves three grids into rows 0 to 2, then awaits the view model's confirm action. On resize, a
 * help overlay is sized to the main grid on platforms other than WinUI and Android.
 */
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.ViewModels;
using Mopups.Pages;

namespace Cyvarix.Crafting.Views
{
    public partial class CraftingMachineLanguagePopup : PopupPage
    {
        private CraftingFirmwareUpdatePopupViewModel _viewModel;

        public CraftingMachineLanguagePopup(Dictionary<string,object>? parameter, Action<(AppEnums.FirmwarePopupOtions, Dictionary<string, object>?)> CloseOptions)
        {
            InitializeComponent();
            // The same instance goes into the field and the BindingContext, so ViewModel returns
            // it until SetViewModel replaces the binding context.
            BindingContext = _viewModel = Application.Current.Handler.MauiContext.Services.GetService<CraftingFirmwareUpdatePopupViewModel>();

            // A non-null parameter dictionary marks a language as already chosen.
            if (parameter != null)
            {
                _viewModel.IsFirmwareLanguageSelected = true;
            }
            _viewModel.IsFirmwareUpdateLanguageClicked = true;

            // InitializeAsync is not awaited, so the close action is registered while
            // initialization may still be running.
            _viewModel.InitializeAsync(parameter);
            _viewModel.InitialiseCloseAction(CloseOptions);
        }

        public CraftingFirmwareUpdatePopupViewModel ViewModel
        {
            // The as-cast yields null if BindingContext holds another type.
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

        private async void FirmwareUpdate_Clicked(object sender, EventArgs e)
        {
            Grid.SetRow(labelGrid, 0);
            Grid.SetRow(itemsGrid, 1);
            Grid.SetRow(textGrid, 2);

            await ViewModel.FirmwareUpdateConfirmButtonCliked();
        }

        #region - HELPER METHODS -

        protected override void OnSizeAllocated(double width, double height)
        {
            // The overlay is shown here, and nothing in this class hides it again.
            if (Microsoft.Maui.Devices.DeviceInfo.Platform != Microsoft.Maui.Devices.DevicePlatform.WinUI && Microsoft.Maui.Devices.DeviceInfo.Platform != Microsoft.Maui.Devices.DevicePlatform.Android)
            {
                helpView.HeightRequest = mainGrid.Height;
                helpView.WidthRequest = mainGrid.Width;
                helpView.IsVisible = true;
            }
        }

        #endregion
    }
}
