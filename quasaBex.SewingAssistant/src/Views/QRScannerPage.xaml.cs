/*
 * Runs the camera barcode reader for scanning a machine QR code. Each detection is passed to the
 * view model's machine lookup, and the view model reports failures through its ScanFailed event,
 * which the page shows as alerts. Detection is switched off before a lookup starts so that only
 * one code is handled at a time. Showing the page turns detection on. Closing it or pressing back
 * turns detection off and removes the page through the navigation service.
 */
using System.Runtime.CompilerServices;
using quasaBex.SewingAssistant.Drawables;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.App.Shared.Services;
using ZXing.Net.Maui;

namespace quasaBex.SewingAssistant.Views;

/// <summary>
/// Page for QR Code
/// </summary>
public partial class QRScannerPage : BasePage
{
    #region Instance Variables
    private readonly QRScannerViewModel viewModel;

    private readonly INavigationService _navigationService;

    /// <summary>
    /// Stops a second ScanFailed from opening another alert while one is still on screen. Failures
    /// raised during that time are dropped.
    /// </summary>
    private bool isAlertShowing;
    #endregion Variables


    #region Constructor


    /// <summary>
    /// Constructor initializes a new instance of the <see cref="QRScannerPage"/> class.
    /// </summary>
    /// <param name="viewModel">ViewModel</param>
    /// <param name="navigationService">Navigation Service</param>
    public QRScannerPage(QRScannerViewModel viewModel, INavigationService navigationService)
    {
        InitializeComponent();
        this._navigationService = navigationService;
        this.viewModel = viewModel;
        BindingContext = viewModel;
        // After the alert is dismissed, the flag is cleared and SetResponse(true) is called. This
        // runs for every error code, including codes that no case here handles.
        this.viewModel.ScanFailed += async (sender, e) =>
        {
            {
                if (isAlertShowing == false)
                {
                    isAlertShowing = true;
                    switch (e.ErrorCode)
                    {
                        case QRScanningFailedErrorCode.ScanningFailed:
                            await DisplayAlert("Scanning Failed", "Unable to scan the QR code", "Retry");
                            break;

                        case QRScanningFailedErrorCode.MachineNotAddeded:
                            // Choosing Proceed removes this scanner page. Choosing Cancel leaves
                            // the page open.
                            if (await DisplayAlert("Failed to add machine", "Unable to scan QR code. Do you want to select machine manually?", "Proceed", "Cancel"))
                            {
                                this._navigationService.RemoveCurrentPage();
                            }
                            break;

                        case QRScanningFailedErrorCode.MachineNotFound:
                            await DisplayAlert("Error", "Machine not found", "Ok");
                            break;

                        case QRScanningFailedErrorCode.MachineAlreadyAdded:
                            await DisplayAlert("Error", "This machine is already added.", "Ok");
                            break;
                    }
                    isAlertShowing = false;
                    viewModel.SetResponse(true);
                }
            }
        };
    }

    #endregion Constructor

    #region Override Methods

    /// <summary>
    /// Called when the page is appearing
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();

        // These two flips put the camera back where it started, for example Rear to Front to Rear,
        // while assigning the property twice.
        cameraBarcodeReaderView.CameraLocation = cameraBarcodeReaderView.CameraLocation == CameraLocation.Rear ? CameraLocation.Front : CameraLocation.Rear;
        cameraBarcodeReaderView.CameraLocation = cameraBarcodeReaderView.CameraLocation == CameraLocation.Rear ? CameraLocation.Front : CameraLocation.Rear;
        // Scanning is turned on each time the page appears, so coming back to the page starts
        // detection again.
        cameraBarcodeReaderView.IsDetecting = true;

        var deviceOrientationService = new MauiDeviceOrientationService();

        deviceOrientationService.SetOrientationPortrait();
    }

    /// <summary>
    /// Called when the page is disappearing
    /// </summary>
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
    }

    void OnBarCodesDetected(object? sender, BarcodeDetectionEventArgs e)
    {
        // The check and the reset of IsDetecting both run on the main thread. Any detections
        // queued after the first one find it false and are ignored.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            if (cameraBarcodeReaderView.IsDetecting == true)
            {
                cameraBarcodeReaderView.IsDetecting = false;
                // Only the first result in the batch is used; any other codes detected at the same
                // moment are skipped.
                var barCode = e.Results[0].Value;
                await viewModel.GetMachineAsync(barCode, cameraBarcodeReaderView);
            }
        });
    }

    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();
    }

    /// <summary>
    /// This method will be triggered when back button is pressed
    /// </summary>
    /// <returns>True if handled/ false if not handled</returns>
    protected override bool OnBackButtonPressed()
    {
        // Detection is turned off before the page is removed, so the reader stops passing new
        // codes to the lookup.
        cameraBarcodeReaderView.IsDetecting = false;

        _navigationService.RemoveCurrentPage();

        // Returning true marks the back press as handled. This stops the platform from also
        // running its own back navigation.
        return true;
    }

    #endregion

    private void FlashBorder_Tapped(object sender, TappedEventArgs e)
    {
        // IsTorchOn decides the new state. The label shows the action the next tap will take, not
        // the current state.
        if (cameraBarcodeReaderView.IsTorchOn)
        {
            flashLabel.Text = "Turn on flash";
            flashlightBtn.Source = "icon_flashlight_off";
            flashlightBorder.BackgroundColor = Color.FromArgb("#1AFFFFFF");
            cameraBarcodeReaderView.IsTorchOn = false;
        }
        else
        {
            flashLabel.Text = "Turn off flash";
            flashlightBtn.Source = "icon_flashlight_on";
            flashlightBorder.BackgroundColor = Color.FromArgb("#E5FFFFFF");
            cameraBarcodeReaderView.IsTorchOn = true;
        }
    }

    private void OnBtnCloseClicked(object sender, TappedEventArgs e)
    {
        // This does the same as the back button, for the on-screen close control.
        cameraBarcodeReaderView.IsDetecting = false;
        _navigationService.RemoveCurrentPage();
    }

}
