/*
 * Shows a camera preview for photographing a mat, with a dimmed overlay that frames the mat area
 * and an accelerometer-driven bubble level, and hands each captured photo to the view model.
 * OnAppearing starts detection: it hooks the camera view's CamerasLoaded and MatDetected events,
 * starts the camera and starts accelerometer leveling. OnDisappearing undoes all three. When
 * cameras load, the back camera is chosen and restarted, and a failed start falls through to the
 * permission flow. Leveling keeps the bubble color and the camera view's leveled flag in step, and
 * the paint handler passes the drawn frame rectangle to the camera view as its detection area.
 */
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Devices;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Utility;
using Camera.MAUI;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using Microsoft.Maui.Controls.Shapes;

namespace Cyvarix.Crafting.Views;

public partial class CaptureMatPage : ContentPage
{
    /// <summary>
    /// Set in OnBindingContextChanged and used by nearly every handler below, so the page only
    /// works when its binding context is a CaptureMatViewModel.
    /// </summary>
    CaptureMatViewModel _viewModel;

    private Stream _photoStream;
    /// <summary>
    /// Bubble offsets in device units, written on the sensor callback and read on the main thread
    /// by AnimateBubble.
    /// </summary>
    private double _targetXOffset;
    private double _targetYOffset;
    /// <summary>
    /// Last level state applied to the UI, so colors change only when the state flips, not on every
    /// reading.
    /// </summary>
    private bool _isLevel = false;
    private bool _isCameraLoaded = false;

    public CaptureMatPage(CaptureMatViewModel vm)
	{
		// Assigning BindingContext before InitializeComponent raises OnBindingContextChanged, so
		// _viewModel is already set when the XAML elements are built.
		BindingContext = vm;
        InitializeComponent();

    }

    /// <summary>
    /// Handles an automatic mat detection from the camera view: it stops reacting to camera
    /// reloads, shows the preview and lets the view model process the image stream.
    /// </summary>
    private async void OnMatDetected(object? sender, Stream? resultStream)
    {
        
        if (resultStream != null && BindingContext is CaptureMatViewModel && resultStream != null)
        {
            // Unhooking here means a later camera reload no longer reselects and restarts the
            // camera or executes ChangeMat over the preview.
            cameraView.CamerasLoaded -= CameraView_CamerasLoaded;
            _viewModel.UpdatePreviewVisibility(true);
            await _viewModel.ProcessCapturedImage(resultStream);
        }
        Application.Current.RequestedThemeChanged += OnThemeChanged;
       
    }

    private void OnThemeChanged(object? sender, AppThemeChangedEventArgs e)
    {
        SetSwitchColor();
    }

    private void SetSwitchColor()
    {
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        _viewModel = this.BindingContext as CaptureMatViewModel;
        _viewModel.PropertyChanged += (s, e) =>
        {
            switch (e.PropertyName)
            {
                case "PhotoPath":
                    break;
            }
        };
    }


    private void StartLeveling()
    {
        // The guard avoids a second subscription and start while the sensor is already running;
        // StopCameraDetection removes the handler again.
        if (Accelerometer.IsMonitoring) return;

        Accelerometer.ReadingChanged += OnAccelerometerReadingChanged;
        Accelerometer.Start(SensorSpeed.UI);
    }


    /// <summary>
    /// Turns each accelerometer reading into a bubble target. Example: X = 0.1, Z = 1 gives atan2
    /// of about 5.71 degrees, times 5 is about 28.6, which is outside the centered band.
    /// </summary>
    private void OnAccelerometerReadingChanged(object? sender, AccelerometerChangedEventArgs e)
    {
        var data = e.Reading;

        // Compute tilt angles
        double tiltX = Math.Atan2(data.Acceleration.Y, data.Acceleration.Z) * (180 / Math.PI);
        double tiltY = Math.Atan2(data.Acceleration.X, data.Acceleration.Z) * (180 / Math.PI);

        // Adjust sensitivity
        _targetXOffset = tiltY * 5;
        // Tilt around the Y axis moves the bubble sideways and tilt around the X axis moves it
        // vertically; the factor 5 turns degrees into device units.
        _targetYOffset = tiltX * 5;

        // Limit bubble movement within the circle
        _targetXOffset = Math.Clamp(_targetXOffset, -150, 150);
        // A clamp of ±150 is reached at 30 degrees of tilt.
        _targetYOffset = Math.Clamp(_targetYOffset, -150, 150);

    // Centered needs less than 2 degrees of sideways tilt (10 / 5) and less than 1 degree of
    // vertical tilt (5 / 5).
    bool isCentered = Math.Abs(_targetXOffset) < 10 && Math.Abs(_targetYOffset) < 5;

    // **Perform UI updates on the Main Thread**
    MainThread.BeginInvokeOnMainThread(() =>
        {
            // Readings arrive off the UI thread, so animation and color changes are queued to the
            // main thread.
            AnimateBubble();

            if (isCentered && !_isLevel)
            {
                ChangeBubbleColors(true); // Level -> Turn Green
                _isLevel = true;
            }
            else if (!isCentered && _isLevel)
            {
                ChangeBubbleColors(false); // Not Level -> Turn Red
                _isLevel = false;
            }
        });
    }

    private void AnimateBubble()
    {
        var anim = new Animation();
        // Both axes animate from the bubble's current translation to the latest target, so a new
        // reading continues from wherever the previous animation had reached.
        anim.Add(0, 1, new Animation(v => Bubble.TranslationX = v, Bubble.TranslationX, _targetXOffset, easing: Easing.SinOut));
        anim.Add(0, 1, new Animation(v => Bubble.TranslationY = v, Bubble.TranslationY, _targetYOffset, easing: Easing.SinOut));
        // Each reading commits a 200 ms ease-out under one animation name.
        anim.Commit(this, "BubbleAnimation", length: 200);

    }

    private void ChangeBubbleColors(bool isLevel)
    {
        if (isLevel)
        {
            // The camera view's leveled flag always follows the same transition that recolors the
            // bubble and ring.
            cameraView.MatDetectionCameraLeveled = true;
            Bubble.Color = Colors.Green; // Level -> Green
            Circle.Stroke = Colors.Green;
        }
        else
        {
            cameraView.MatDetectionCameraLeveled = false;
            Bubble.Color = Colors.Red; // Not Level -> Red
            Circle.Stroke = new SolidColorBrush(Colors.Red);
        }
    }


        private void StartCameraDetection()
    {
        try
        {
            // These subscriptions pair with the unsubscriptions in StopCameraDetection, since the
            // two run on every appear and disappear.
            cameraView.CamerasLoaded += CameraView_CamerasLoaded;
            cameraView.MatDetected += OnMatDetected;

            // Force UI update before starting the camera
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // The start is queued on the main thread; StartLeveling runs right away and does
                // not wait for the camera.
                await cameraView.StartCameraAsync();
            });
            StartLeveling();
            }
        catch (Exception ex)
        {
            Console.WriteLine($"Exception in StartCameraDetection: {ex.Message}");
        }
    }

    private async void StopCameraDetection()
    {
        // The sensor is stopped and unhooked before the camera so no further level updates reach a
        // stopping preview.
        Accelerometer.Stop();
        Accelerometer.ReadingChanged -= OnAccelerometerReadingChanged;
        cameraView.MatDetected -= OnMatDetected;

        if ( cameraView != null)
        {
            await cameraView.StopCameraAsync();
            cameraView.CamerasLoaded -= CameraView_CamerasLoaded;
        }
    }
    
    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Resume the camera when the page appears
            StartCameraDetection();
        // Call API
        _viewModel.InitializeApi();
    }
    
    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        // Stop and release the camera when the page disappears
        StopCameraDetection();
    }

    ~CaptureMatPage()
    {
        cameraView.CamerasLoaded -= CameraView_CamerasLoaded;
    }

    /// <summary>
    /// Runs once the camera view has enumerated its cameras: it prefers the back camera, or falls
    /// back to the first one.
    /// </summary>
    private void CameraView_CamerasLoaded(object? sender, EventArgs e)
    {
        try
        {
            cameraView.IsVisible = true;
            // The count check keeps First() from throwing on an empty camera list.
            if (cameraView.NumCamerasDetected > 0)
            {
                var backCamera = cameraView.Cameras.FirstOrDefault(c => c.Position == CameraPosition.Back)
                                 ?? cameraView.Cameras.First();

                cameraView.Camera = backCamera;

                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // The camera is stopped and started again so the newly assigned camera takes
                    // effect.
                    await cameraView.StopCameraAsync(); // Stop before switching

                    var result = await cameraView.StartCameraAsync();

                    if (result != CameraResult.Success)
                    {
                        // A failed start hides the preview and hands off to RequestPermission,
                        // which either rehooks this handler or closes the page.
                        cameraView.IsVisible = false;
                        Console.WriteLine($"Failed to start back camera: {result}");
                        await RequestPermission();
                    }
                    else
                    {
                        // After a successful start, a one-second delay is followed by a second
                        // back-camera selection and restart before ChangeMat runs.
                        await Task.Delay(1000);
                        OnSwitchCameraClicked();
                        Console.WriteLine($"Back camera started successfully!");
                        if (_viewModel.ChangeMat?.CanExecute(null) == true)
                        {
                            _viewModel.ChangeMat.Execute(null);
                        }
                    }
                });
            }
            else
            {
                Console.WriteLine("No cameras detected.");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Exception in CameraView_CamerasLoaded: {ex.Message}");
        }
    }


    /// <summary>
    /// Reselects the back camera and restarts the preview, using the same fallback as
    /// CameraView_CamerasLoaded, and routes a failed restart into the permission flow.
    /// </summary>
    private void OnSwitchCameraClicked()
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // Ensure we pick the back camera properly
            var backCamera = cameraView.Cameras.FirstOrDefault(c => c.Position == CameraPosition.Back)
                             ?? cameraView.Cameras.First();

            cameraView.Camera = backCamera; // Assign the back camera

            await cameraView.StopCameraAsync(); // Stop first to apply new camera
            var result = await cameraView.StartCameraAsync(); // Restart with new selection

            if (result != CameraResult.Success)
            {
                await RequestPermission();
            }
        });
    }

    /// <summary>
    /// On a grant, the handler is removed and then added again so it stays subscribed exactly once,
    /// since removing a handler that is not attached does nothing. On a refusal, the user is
    /// alerted and ClosePage runs.
    /// </summary>
    private async Task RequestPermission()
    {
        var status = await CheckCameraPermissionAsync();

        if (status)
        {
            cameraView.CamerasLoaded -= CameraView_CamerasLoaded;
            cameraView.CamerasLoaded += CameraView_CamerasLoaded;
            if (_viewModel.ChangeMat?.CanExecute(null) == true)
            {
                _viewModel.ChangeMat.Execute(null);
            }
        }
        else
        {
            await Shell.Current.DisplayAlert("Camera Access Denied",
                "Camera access is required to proceed. Since permission was denied, you will now be redirected.", "OK");

            if (_viewModel.ClosePage?.CanExecute(null) == true)
            {
                _viewModel.ClosePage.Execute(null);
            }
        }
    }

    /// <summary>
    /// Returns true only when camera permission ends up Granted. On Android an existing Denied
    /// status is not requested again; the user is offered the app settings and the result is false
    /// either way.
    /// </summary>
    public async Task<bool> CheckCameraPermissionAsync()
    {
        var status = await Permissions.CheckStatusAsync<Permissions.Camera>();

        if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.Android)
        {
            bool goToSettings = await Shell.Current.DisplayAlert(
                "Camera Permission Required",
                "You have denied camera access. Please enable it from Settings.",
                "Open Settings",
                "Cancel"
            );

            if (goToSettings)
            {
                AppInfo.ShowSettingsUI();
            }
            return false;
        }

        if (status != PermissionStatus.Granted)
        {
            // Any other non-granted status, such as Unknown, triggers the system prompt once.
            status = await Permissions.RequestAsync<Permissions.Camera>();
            if (status != PermissionStatus.Granted)
            {
                await Shell.Current.DisplayAlert("Permission Denied", "Camera permission is required to take photos.", "OK");
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Draws a dark mask over the whole canvas with a transparent window showing the mat area, plus
    /// a red border around that window.
    /// </summary>
    private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs e)
    {
        SKCanvas canvas = e.Surface.Canvas;
        SKImageInfo info = e.Info;

        canvas.Clear(SKColors.Transparent);

        // Example conversions: assume 160 DPI scale (default for phones)
        float density = (float)DeviceDisplay.MainDisplayInfo.Density * 160f;

        float widthInInches = 12f;   // Fallback width
        float heightInInches = 24f;  // Fallback height

        // Behavior based on matKey
        if (!string.IsNullOrEmpty(_viewModel.matKey))
        {
            var matKeyLower = _viewModel.matKey.ToLowerInvariant();

            // Keys that contain either size pattern get a square 24 by 24 frame; any other
            // non-empty key, or no key, keeps the 12 by 24 fallback.
            if (matKeyLower.Contains("12-inch-by-12-inch") || matKeyLower.Contains("24-inch-by-24"))
            {
                widthInInches = 24f;
                heightInInches = 24f;
            }
            else if (matKeyLower.Contains("12-inch-by-12-inch"))
            {
                widthInInches = 12f;
                heightInInches = 24f;
            }
        }

        // Convert real-world inches to pixels
        float widthInPixels = widthInInches * density;
        float heightInPixels = heightInInches * density;

        // Determine scaling factor to fit frame on screen (90% of screen width/height)
        float widthScale = info.Width * 0.9f / widthInPixels;
        float heightScale = info.Height * 0.9f / heightInPixels;
        // The density cancels out, so only the aspect ratio and the canvas size matter. Example:
        // 24 by 24 on a 1080 by 2000 canvas gives a width scale that is smaller than the height
        // scale, so the frame is 972 by 972 at left 54, top 514.
        float scaleFactor = Math.Min(widthScale, heightScale);

        // Apply scaling to dimensions
        float adjustedWidth = widthInPixels * scaleFactor;
        float adjustedHeight = heightInPixels * scaleFactor;

        // Center frame
        float left = (info.Width - adjustedWidth) / 2;
        float top = (info.Height - adjustedHeight) / 2;

        // Create semi-transparent overlay
        SKPaint overlayPaint = new SKPaint
        {
            Color = new SKColor(0, 0, 0, 180), // Black semi-transparent background
            Style = SKPaintStyle.Fill
        };

        // Red highlight border
        SKPaint frameBorderPaint = new SKPaint
        {
            Color = SKColors.Red,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 8,
            IsAntialias = true
        };

        // Create mask path
        SKPath maskPath = new SKPath();
        maskPath.AddRect(new SKRect(0, 0, info.Width, info.Height), SKPathDirection.Clockwise);
        maskPath.AddRect(new SKRect(left, top, left + adjustedWidth, top + adjustedHeight), SKPathDirection.Clockwise);
        // With even-odd fill the inner rectangle is covered twice and left unfilled, which leaves
        // a clear window in the overlay.
        maskPath.FillType = SKPathFillType.EvenOdd; // Removes only the inner frame area

        // Draw overlay
        canvas.DrawPath(maskPath, overlayPaint);

        // Draw red border
        SKRect frameRect = new SKRect(left, top, left + adjustedWidth, top + adjustedHeight);
        canvas.DrawRect(frameRect, frameBorderPaint);

        // Provide detection area
        if (_viewModel.matKey != null)
        {
            cameraView.MatDetectionRectOverlay = new Microsoft.Maui.Graphics.Rect(
                frameRect.Left,
                frameRect.Top,
                frameRect.Width,
                frameRect.Height
            );
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // On platforms other than Android the help view is sized to the main grid on each layout
        // pass.
        if (DeviceInfo.Platform != DevicePlatform.Android)
        {
            helpView.HeightRequest = mainGrid.Height;
            helpView.WidthRequest = mainGrid.Width;
        }
    }

    private async void Capture_Tapped(object sender, TappedEventArgs e)
    {
        try
        {
            // Rapid repeat taps are ignored so that only one photo is taken and processed.
            if (ClickHandler.Instance.IsDoubleClick())
            {
                return;
            }
            // Take photo
            Stream photo = await cameraView.TakePhotoAsync();

            // A null photo is skipped, and any exception during capture or processing is logged
            // instead of being raised from this async void handler.
            if (photo != null)
            {
                _viewModel.UpdatePreviewVisibility(true);
                await _viewModel.ProcessCapturedImage(photo);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Exception in Capture_Tapped : {ex.Message}");
        }
    }
}
