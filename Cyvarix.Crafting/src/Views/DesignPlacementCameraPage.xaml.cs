/*
 * Runs a camera preview page that starts the device camera, captures a JPEG, turns it the right
 * way up with SkiaSharp and keeps it on the view model as PNG bytes. The constructor binds the
 * view model and listens for the camera list being loaded. That handler picks a camera, starts it
 * on the main thread and sets IsTakePhotoAvailable and IsCameraViewStarted, which the shutter
 * handler needs before it will capture. Retake clears the photo and shows the preview again, and
 * the hardware back button is routed to retake.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Cyvarix.Crafting.ViewModels;
using quasaBex.App.Shared.Utility;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using SkiaSharp;
using System.Linq;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Cyvarix.Crafting.Views;

public partial class DesignPlacementCameraPage : ContentPage
{
    /// <summary>
    /// Lets the finalizer reach the view model to unsubscribe, but only if the view model is still
    /// alive.
    /// </summary>
    private WeakReference<DesignPlacementCameraPageViewModel> _vmWeak;
    /// <summary>
    /// Set whenever the binding context changes and used by OnAppearing; it is null if the context
    /// is not this view model type.
    /// </summary>
    private DesignPlacementCameraPageViewModel _viewModel;

    private void CameraView_CamerasLoaded(object sender, EventArgs e)
    {
        // Makes two attempts. The second one blocks the calling thread for 500 ms first, in case
        // cameras are not yet detected. If neither attempt finds a camera, the flags stay as they
        // were.
        foreach (int _ in new[] { 1, 2 })
        {
            if (_ == 2)
                System.Threading.Thread.Sleep(500);

            if (camera.NumCamerasDetected > 0)
            {
                // A back camera gets sort key 0 and any other camera gets 1, so a back camera wins
                // and otherwise the first listed camera is used.
                camera.Camera = camera.Cameras.OrderBy(x => x.Position == Camera.MAUI.CameraPosition.Back ? 0 : 1).First();
                // Starting is queued to the main thread, and the loop returns straight after
                // queuing it.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    if (await StartCameraForAspectAsync() == Camera.MAUI.CameraResult.Success)
                    {
                        //Ensure that camera is loaded first before we make it visible (to stop Z-ordering error on android when lauching straight to camera page without having transited to a page with camera before)
                        camera.IsVisible = true;
                        ViewModel.IsTakePhotoAvailable = true;
                        ViewModel.IsCameraViewStarted = true;
                    }
                    else
                    {
                        ViewModel.IsTakePhotoAvailable = false;
                        ViewModel.IsCameraViewStarted = false;
                    }
                });
                return;
            }
        }
    }

    private async Task<Camera.MAUI.CameraResult> StartCameraForAspectAsync()
    {
        // Falls back to 16:9 if reading the display throws or its height is zero.
        var deviceWH = 16.0 / 9.0;
        try
        {
            var w = DeviceDisplay.MainDisplayInfo.Width;
            var h = DeviceDisplay.MainDisplayInfo.Height;
            // Swaps the sides so the ratio is at least 1, e.g. a 1080×2400 portrait display gives
            // 2400/1080 ≈ 2.22.
            if (w < h) (w, h) = (h, w);
            if (h > 0) deviceWH = w / h;
        }
        catch { }

        // Orders resolutions by how close width/height is to the display ratio, closest first.
        var candidates = camera.Camera.AvailableResolutions.OrderBy(x => Math.Abs((x.Width / x.Height) - deviceWH));

        // Pixel-count bands are tried in order. The first band with any match wins, and inside it
        // the closest aspect wins, e.g. 1280×720 = 921,600 falls in the first band. The last two
        // bands allow anything up to 8 MP, then any size.
        foreach (var (mp_lo, mp_hi) in new[] {
            (500000, 1500000),
            (1500000, 4000000),
            (4000000, 6000000),
            (     1, 8000000),
            (     1, 6400000000),
        })
        {
            var matchs = candidates.Where(x => mp_lo <= x.Width * x.Height && x.Width * x.Height <= mp_hi);
            if (matchs.Any())
            {
                var size = matchs.First();
                return await camera.StartCameraAsync(size);
            }
        }

        // Reached only when no resolution falls in any band, such as an empty list.
        return await camera.StartCameraAsync();
    }

    /// <summary>
    /// Absolute ratio difference, e.g. a 4:3 size against 16/9 gives |1.333 − 1.778| ≈ 0.444.
    /// </summary>
    static double GetDiffOfAspectRatio(Size r, double targetRatio)
    {
        return Math.Abs(((r.Width / r.Height) - targetRatio));
    }

    private DesignPlacementCameraPageViewModel ViewModel => (DesignPlacementCameraPageViewModel)BindingContext;

    /// <summary>
    /// Back leaves the page showing the live preview instead of navigating away.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        OnRetakeClicked(this, EventArgs.Empty);
        return true; // Prevent default back navigation
    }
    /// <summary>
    /// Cycles Auto → Enabled → Disabled → Auto; any other value goes to Auto.
    /// </summary>
    private void FlashModeClicked(object sender, EventArgs e)
    {
        // Toggle between auto, off, on modes
        camera.FlashMode = camera.FlashMode == Camera.MAUI.FlashMode.Auto
            ? Camera.MAUI.FlashMode.Enabled
            : camera.FlashMode == Camera.MAUI.FlashMode.Enabled
                ? Camera.MAUI.FlashMode.Disabled
                : Camera.MAUI.FlashMode.Auto;
    }

    private void OnRetakeClicked(object sender, EventArgs e)
    {
        // Turns the shutter back on. Capture still also needs IsCameraViewStarted.
        ViewModel.ImageBytes = null!;
        ViewModel.IsTakePhotoAvailable = true;
        photoMode.IsVisible = false;
        photo.Source = null;
    }

    public DesignPlacementCameraPage(DesignPlacementCameraPageViewModel vm)
    {
        InitializeComponent();

        BindingContext = vm;
        // Handle CamerasLoaded event
        camera.CamerasLoaded += CameraView_CamerasLoaded;

        vm.PropertyChanged += OnViewModelPropertyChanged;

        _vmWeak = new WeakReference<DesignPlacementCameraPageViewModel>(vm);
    }
    ~DesignPlacementCameraPage()
    {
        camera.CamerasLoaded -= CameraView_CamerasLoaded;
        if (_vmWeak?.TryGetTarget(out var viewModel) == true)
        {
            viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        _viewModel = BindingContext as DesignPlacementCameraPageViewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.InitializeAsync();
    }

    private async void OnTakePhotoClicked(object sender, EventArgs e)
    {
        // Both a started camera and an enabled shutter are needed, so a second tap during capture
        // or review does nothing.
        if (!ViewModel.IsTakePhotoAvailable || !ViewModel.IsCameraViewStarted)
            return;
        try
        {
            // After a successful capture the shutter stays off, and only retake or an error turns
            // it back on.
            SetPhotoButtonState(false); // Set state to 'looks-off' the button
            var stream = await camera.TakePhotoAsync(Camera.MAUI.ImageFormat.JPEG);

            if (stream is not null)
            {
                // 'using' automatically disposes everything at the end of this code block
                using var image = Decode(stream);
                if (image is not null)
                {
                    photoMode.IsVisible = true;
                    ViewModel.ImageBytes =
                        image.Encode(SKEncodedImageFormat.Png, 100)
                        .ToArray();
                    // The factory reads ViewModel.ImageBytes each time a stream is requested, so
                    // it always reflects the current property value.
                    var imageSource = ImageSource.FromStream(() => { return new MemoryStream(ViewModel.ImageBytes); });
                    photo.Source = imageSource;
                }
            }
        }
        catch (Exception ex)
        {
            // On failure the page resets to the retake state before showing the message.
            OnRetakeClicked(this, EventArgs.Empty);
            await DisplayAlert("Error", ex.Message, "OK");
        }
    }

    void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(DesignPlacementCameraPageViewModel.DoneWithCamera)
            && ViewModel?.DoneWithCamera == true)
        {
            
        }
    }

    /// <summary>
    /// Queued to the main thread because this runs around awaited camera calls.
    /// </summary>
    private void SetPhotoButtonState(bool state) =>
        MainThread.BeginInvokeOnMainThread(() => ViewModel.IsTakePhotoAvailable = state);

    /// <summary>
    /// Any decode failure is swallowed and gives null.
    /// </summary>
    static SKBitmap? Decode(Stream stm)
    {
        try
        {
            using (var managedStream = new SkiaSharp.SKManagedStream(stm))
            using (var codec = SKCodec.Create(managedStream))
            {
                var c = SKBitmap.Decode(codec);
                // The helper's result replaces the decoded bitmap only when it is non-null, and
                // the original bitmap is disposed only in that case.
                var forOrientation = quasaBex.App.Shared.Utility.SKBitmapHelpers.RotateForOrientation(c, codec.EncodedOrigin);
                if (forOrientation is not null)
                {
                    c.Dispose();
                    c = forOrientation;
                }
                return c;
            }
        }
        catch
        { }
        return null;
    }

    private void cameraMode_SizeChanged(object sender, EventArgs e)
    {
        // Only on iOS is the camera view sized to the container's measured size, and only once
        // that size is positive.
        if (Microsoft.Maui.Devices.DeviceInfo.Platform == DevicePlatform.iOS)
        {
            if (camera is not null)
            {
                if (cameraMode.Width > 0 && cameraMode.Height > 0)
                {
                    camera.WidthRequest = cameraMode.Width;
                    camera.HeightRequest = cameraMode.Height;
                }
            }
        }
    }

    /// <summary>
    /// Disconnects the camera's handler when the page unloads.
    /// </summary>
    private void designPlacementCameraPage_Unloaded(object sender, EventArgs e)
    {
        if (camera is not null)
        {
            camera.Handler?.DisconnectHandler();
        }
    }
}
