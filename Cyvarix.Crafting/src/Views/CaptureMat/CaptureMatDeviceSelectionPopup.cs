/*
 * Page that lists capture mat devices from a CaptureMatDeviceSelectionViewModel and reshapes its
 * frame as that model's state changes. The constructor assigns the view model as BindingContext,
 * which triggers OnBindingContextChanged to cache it and install the list's item template.
 * OnAppearing then calls Initialize and subscribes to PropertyChanged to resize the frame per
 * platform and spin the refresh icon. Each size allocation schedules a delayed LoadDevicesCommand
 * run, so the cached view model must be set before the page appears or is laid out.
 */
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
namespace Cyvarix.Crafting.Views.CaptureMat;

public partial class CaptureMatDeviceSelectionPopup : ContentPage
{
    /// <summary>
    /// Set only in OnBindingContextChanged and read by OnAppearing and OnSizeAllocated; it stays
    /// null until a BindingContext of this type is assigned.
    /// </summary>
    CaptureMatDeviceSelectionViewModel _viewModel;
    public CaptureMatDeviceSelectionPopup(CaptureMatDeviceSelectionViewModel viewModel)
    {
        // A failure in XAML loading or binding is written to the console and swallowed, so the
        // page is still constructed, possibly with no BindingContext.
        try
        {
            InitializeComponent();

            BindingContext = viewModel;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Exception in CaptureMatDeviceSelectionPopup : {ex.Message}");
        }
    }
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // The `as` cast yields null when the new context is of another type.
        _viewModel = BindingContext as CaptureMatDeviceSelectionViewModel;

		// The factory form calls LoadDataTemplate once per item view instead of sharing one
		// template result.
		this.collectionDeviceList.ItemTemplate = new DataTemplate(() =>
		{
			return this.LoadDataTemplate();
		});
    }
    async void StartRotateAnimation()
    {
        // Each pass turns the icon from 0 to 360 degrees over 800 ms and resets it, because
        // rotating to 360 again from 360 would not move; a pass already under way finishes after
        // IsRefreshing turns false.
        while ((BindingContext as CaptureMatDeviceSelectionViewModel)?.IsRefreshing == true)
        {
            await refreshIcon.RotateTo(360, 800, Easing.Linear);
            refreshIcon.Rotation = 0;
        }
    }
    protected override void OnAppearing()
    {
        base.OnAppearing();
        _viewModel.Initialize();
        if (BindingContext is CaptureMatDeviceSelectionViewModel vm)
        {
            vm.PropertyChanged += (s, e) =>
            {
                // Only a change to true starts the loop, so a false notification leaves the
                // running loop to end on its own check.
                if (e.PropertyName == nameof(vm.IsRefreshing) && vm.IsRefreshing)
                {
                    StartRotateAnimation();
                }
                if (e.PropertyName == nameof(vm.ShowRequestStatus))
                {
                    // Showing the status shrinks the frame on Mac Catalyst and WinUI only, but on
                    // every platform it hides refresh and cancel and enables Ok; a false value
                    // only forces a layout.
                    if (vm.ShowRequestStatus)
                    {
                        if (DeviceInfo.Platform == DevicePlatform.MacCatalyst)
                        {
                            mainFrame.HeightRequest = 400;

                            gridDeviceList.HeightRequest = 200;

                            lblCaption1.Margin = new Thickness(0, 15, 0, 0);
                        }
                        else if (DeviceInfo.Platform == DevicePlatform.WinUI)
                        {
                            mainFrame.HeightRequest = 310;
                            mainFrame.WidthRequest = 450;

                            gridDeviceList.HeightRequest = 180;
                            gridDeviceList.WidthRequest = 400;

                            lblCaption1.Margin = new Thickness(0, 35, 0, 10);
                        }
                        refreshIcon.IsVisible = false;
                        btnCancel.IsVisible = false;
                        btnOk.IsEnabled = true;
                    }
                    mainFrame.ForceLayout();
                }
                if (e.PropertyName == nameof(vm.OkButtonEnabled))
                {
                    // Triggered by OkButtonEnabled but sized by DeviceLoaded: with devices the
                    // WinUI frame grows to 400×400, otherwise 380×330.
                    if (vm.DeviceLoaded)
                    {
                        if (DeviceInfo.Platform == DevicePlatform.WinUI)
                        {
                            mainFrame.HeightRequest = 400;
                            mainFrame.WidthRequest = 400;

                            gridDeviceList.HeightRequest = 250;
                            gridDeviceList.WidthRequest = 350;
                        }
                        else if (DeviceInfo.Platform == DevicePlatform.MacCatalyst)
                        {
                            mainFrame.HeightRequest = 500;
                            gridDeviceList.HeightRequest = 350;
                        }
                        mainFrame.ForceLayout();
                    }
                    else
                    {
                        if (DeviceInfo.Platform == DevicePlatform.WinUI)
                        {
                            mainFrame.HeightRequest = 330;
                            mainFrame.WidthRequest = 380;

                            gridDeviceList.HeightRequest = 180;
                            gridDeviceList.WidthRequest = 330;
                        }
                        else if (DeviceInfo.Platform == DevicePlatform.MacCatalyst)
                        {
                            mainFrame.HeightRequest = 400;
                            gridDeviceList.HeightRequest = 200;
                        }
                        mainFrame.ForceLayout();
                    }
                }
            };
        }
    }
    protected override async void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // On platforms other than WinUI and Android the help view is given the frame's current
        // measured size.
        if (DeviceInfo.Platform != DevicePlatform.WinUI && DeviceInfo.Platform != DevicePlatform.Android)
        {
            helpView.HeightRequest = mainFrame.Height;
            helpView.WidthRequest = mainFrame.Width;
        }
        // Dispatch to the main thread after the layout is completed
        Dispatcher.Dispatch(async () =>
        {
            // This runs after every size allocation, so CanExecute is what keeps repeated resizes
            // from starting overlapping loads.
            await Task.Delay(1000);
            if (_viewModel.LoadDevicesCommand.CanExecute(null))
            {
                await _viewModel.LoadDevicesCommand.ExecuteAsync(null);
            }
        });
    }
}
