using System.ComponentModel;
using System.Linq;

using Camera.MAUI;

using EmbroideryApp.ViewModels;

using quasaBex.App.Shared.Utility;

using SkiaSharp;

namespace EmbroideryApp.Views;

/// <summary>
/// Full-screen camera capture page for Design Placement.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DesignPlacementCameraPage : ContentPage
{
	private readonly WeakReference<DesignPlacementCameraPageViewModel>? _vmWeak;
	private DesignPlacementCameraPageViewModel? _viewModel;

	public DesignPlacementCameraPage(DesignPlacementCameraPageViewModel vm)
	{
		InitializeComponent();
		BindingContext = vm;
		camera.CamerasLoaded += CameraView_CamerasLoaded;
		vm.PropertyChanged += OnViewModelPropertyChanged;
		_vmWeak = new WeakReference<DesignPlacementCameraPageViewModel>(vm);
	}

	~DesignPlacementCameraPage()
	{
		camera.CamerasLoaded -= CameraView_CamerasLoaded;
		if (_vmWeak?.TryGetTarget(out var vm) == true)
			vm.PropertyChanged -= OnViewModelPropertyChanged;
	}

	protected override void OnBindingContextChanged()
	{
		base.OnBindingContextChanged();
		_viewModel = this.BindingContext as DesignPlacementCameraPageViewModel;
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();
		await _viewModel.InitializeAsync();
	}

	/// <summary>
	/// How much a camera format's aspect ratio differs from the screen's
	/// (0 = exact match).
	/// </summary>
	internal static double AspectMismatch(Size r, double targetRatio)
		=> Math.Abs((r.Width / r.Height) - targetRatio);

	/// <summary>
	/// Starts the camera at the resolution whose aspect ratio is closest to the
	/// display's, trying the pixel-count bands in order; if none matches, the
	/// camera starts with its default resolution.
	/// </summary>
	private async Task<CameraResult> StartCameraForAspectAsync()
	{
		// Used when the display size cannot be read or its shorter side is zero.
		var deviceWH = 16d / 9d;
		try
		{
			var dw = DeviceDisplay.MainDisplayInfo.Width;
			var dh = DeviceDisplay.MainDisplayInfo.Height;
			// The display ratio is always taken as width over height of the longer side, so a
			// portrait screen of 1080x2400 gives 2400/1080 ≈ 2.22, not 0.45.
			if (dw < dh)
			{
				var t = dw;
				dw = dh;
				dh = t;
			}

			if (dh > 0)
				deviceWH = dw / dh;
		}
		catch
		{
		}

		// Resolutions are ordered by how closely they match the screen's landscape ratio, so in
		// each band the first match is the one nearest in shape.
		var all = camera.Camera.AvailableResolutions.OrderBy(x => AspectMismatch(x, deviceWH));

		// (minPixels, maxPixels) bands, tried in order.
		(int Min, long Max)[] bands =
		{
			(500_000, 1_500_000),
			(1_500_000, 4_000_000),
			(4_000_000, 6_000_000),
			(1, 8_000_000),
			(1, 6_400_000_000)
		};

		// Bands are tried in order, so a well-matched resolution under 500,000 pixels is only
		// chosen once the first three bands have no resolution at all.
		foreach (var (mpLo, mpHi) in bands)
		{
			var pool = all.Where(x => mpLo <= x.Width * x.Height && x.Width * x.Height <= mpHi);
			if (pool.Any())
			{
				var chosen = pool.First();

				return await camera.StartCameraAsync(chosen);
			}
		}

		// No band matched: start with the camera's default resolution.
		return await camera.StartCameraAsync();
	}

	private void CameraView_CamerasLoaded(object sender, EventArgs e)
	{
		const int attempts = 2;

		// The cameras may not be counted yet when this event fires, so there is one retry after a
		// 500 ms pause on the calling thread.
		for (var i = 1; i <= attempts; i++)
		{
			if (i == 2)
				Thread.Sleep(500);

			if (camera.NumCamerasDetected > 0)
			{
				// Back cameras sort to 0 and all others to 1, so a back camera is picked when one
				// exists, otherwise the first camera listed.
				camera.Camera = camera.Cameras.OrderBy(x => x.Position != CameraPosition.Back ? 1 : 0).First();
				// Starting the camera and setting view-model flags are marshalled to the main
				// thread.
				MainThread.BeginInvokeOnMainThread(async () =>
				{
					if (await StartCameraForAspectAsync() == CameraResult.Success)
					{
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

				break;
			}
		}
	}

	DesignPlacementCameraPageViewModel ViewModel => (DesignPlacementCameraPageViewModel) BindingContext;

	/// <summary>Hardware back button / gesture: dismiss the taken photo.</summary>
	protected override bool OnBackButtonPressed()
	{
		// Returning true keeps the page open; back only closes the photo preview.
		OnRetakeClicked(this, EventArgs.Empty);
		return true;
	}

	void FlashModeClicked(object sender, EventArgs e)
	{
		// The flash cycles Auto → Enabled → Disabled → Auto; any other mode goes to Auto.
		camera.FlashMode = camera.FlashMode == FlashMode.Auto ? FlashMode.Enabled
						 : camera.FlashMode == FlashMode.Enabled ? FlashMode.Disabled
						 : FlashMode.Auto;
	}

	#region Methods

	private async void OnTakePhotoClicked(object sender, EventArgs e)
	{
		if (!ViewModel.IsTakePhotoAvailable || !ViewModel.IsCameraViewStarted) return;

		SKBitmap? skBitmap = null;
		try
		{
			// Blocks a second tap while the capture runs; on every early return the flag stays
			// false until Retake sets it back, and an exception runs Retake at once.
			SetTakePhotoAvailable(false);

			var stream = await camera.TakePhotoAsync(Camera.MAUI.ImageFormat.JPEG);
			if (stream == null) return;

			skBitmap = DecodeAndUprightSkBitmap(stream);
			if (skBitmap is null)
				return;

			using (skBitmap)
			{
				photoMode.IsVisible = true;
				// The upright bitmap is re-encoded as PNG, so the stored bytes carry no EXIF
				// orientation and are passed on as shown.
				ViewModel.ImageBytes = skBitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();

				// The factory opens a new stream over the stored bytes each time the image asks,
				// so the source never holds a stream that has been read to the end.
				var imageSource = ImageSource.FromStream(() => new MemoryStream(ViewModel.ImageBytes));
				photo.Source = imageSource;
			}
		}
		catch (Exception ex)
		{
			OnRetakeClicked(this, EventArgs.Empty);
			await DisplayAlert("Error", ex.Message, "OK");
		}
	}

	private void OnRetakeClicked(object sender, EventArgs e)
	{
		ViewModel.ImageBytes = null;
		ViewModel.IsTakePhotoAvailable = true;
		photoMode.IsVisible = false;
		photo.Source = null;
	}

	private void SetTakePhotoAvailable(bool state)
	{
		MainThread.BeginInvokeOnMainThread(() => ViewModel.IsTakePhotoAvailable = state);
	}

	internal static SKBitmap? DecodeAndUprightSkBitmap(Stream stm)
	{
		// 1. Преобразование потока в SKBitmap
		// SKBitmap.Decode(stm) возвращает битмап в его оригинальной ориентации (pixel data)
		// НО мета-данные EXIF остаются в потоке.
		try
		{
			using var managedStream = new SKManagedStream(stm);
			using var codec = SKCodec.Create(managedStream);

			var skBitmap = SKBitmap.Decode(codec);

			// 2. Коррекция ориентации
			var rotatedBitmap = SKBitmapHelpers.RotateForOrientation(skBitmap, codec.EncodedOrigin);

			// Если RotateForOrientation потребовал повернуть, он вернет новый битмап, и старый можно освободить
			if (rotatedBitmap != null)
			{
				skBitmap.Dispose();
				skBitmap = rotatedBitmap;
			}

			return skBitmap;
		}
		catch (Exception)
		{
			// Any decode failure yields null, and the caller then leaves the page in camera mode.
			return null;
		}

	}

	private void cameraMode_SizeChanged(object sender, EventArgs e)
	{
		// On iOS the camera view is sized to the region explicitly whenever the region changes.
		if (Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS
			&& camera is not null
			&& cameraMode.Width > 0
			&& cameraMode.Height > 0)
		{
			camera.WidthRequest = cameraMode.Width;
			camera.HeightRequest = cameraMode.Height;
		}
	}

	private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
	}

	#endregion Methods

	private void designPlacementCameraPage_Unloaded(object sender, EventArgs e)
	{
		camera?.Handler?.DisconnectHandler();
	}
}
