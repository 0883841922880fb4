using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.ViewModels;
using quasaBex.App.Shared.Services;
using quasaBex.SewingAssistant.Services;

namespace Cyvarix.Crafting.Views;

public partial class LoginIntroPage : ContentPage
{
	private readonly INavigationService _navigationService;

	private EventHandler<AppThemeChangedEventArgs> _titlebarThemeChangeHandler;

	public LoginIntroPage(LoginIntroPageViewModel loginIntroPageViewModel, INavigationService navigationService)
	{
		InitializeComponent();
		BindingContext = loginIntroPageViewModel;
		_navigationService = navigationService;
		// This subscription is never removed, so the static display event keeps the page alive.
		Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfoChanged += HandleOrientationChanged;
		// Kept in a field so the same delegate instance can be detached in OnDisappearing; a new
		// lambda there would remove nothing.
		_titlebarThemeChangeHandler = (s, e) => ApplyDarkTitleBar();
		Microsoft.Maui.Controls.Application.Current.RequestedThemeChanged += _titlebarThemeChangeHandler;
	}

	/// <summary>Apply dark-mode title-bar colours.</summary>
	private async void ApplyDarkTitleBar()
	{
		// The 400 ms wait lets the native window and its handler exist before the handle is read;
		// with no delay, Windows[0].Handler can still be null when the page first appears.
#if WINDOWS
		await Task.Delay(400);
		var appWindow = Microsoft.UI.Windowing.AppWindow.GetFromWindowId(
			Microsoft.UI.Win32Interop.GetWindowIdFromWindow(
				WinRT.Interop.WindowNative.GetWindowHandle(
					(Application.Current.Windows[0].Handler.PlatformView as Microsoft.UI.Xaml.Window)!)));
		var tb = appWindow.TitleBar;
		tb.ForegroundColor               = Microsoft.UI.Colors.White;
		tb.ButtonForegroundColor         = Microsoft.UI.Colors.White;
		tb.ButtonHoverBackgroundColor    = Microsoft.UI.Colors.DimGray;
		tb.ButtonHoverForegroundColor    = Microsoft.UI.Colors.White;
		tb.ButtonPressedBackgroundColor  = Microsoft.UI.Colors.Gray;
		tb.ButtonPressedForegroundColor  = Microsoft.UI.Colors.White;
#endif
		await Task.CompletedTask;
	}

	private void HandleOrientationChanged(object? sender, Microsoft.Maui.Devices.DisplayInfoChangedEventArgs e)
	{
		var orientation = e.DisplayInfo.Orientation;

		// Other orientations, such as Unknown, leave compactImage's visibility unchanged.
		if (orientation == Microsoft.Maui.Devices.DisplayOrientation.Landscape)
		{
			compactImage.IsVisible = true;
		}
		else if (orientation == Microsoft.Maui.Devices.DisplayOrientation.Portrait)
		{
			compactImage.IsVisible = false;
		}
	}

	private async void CustomButton_ButtonClicked(object? sender, EventArgs e)
	{
		await _navigationService.NavigateAsyncWithOutAnimation("/LoginPage");
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();

		var screenOrientationService = new MauiDeviceOrientationService();
		// Re-applied on every appearance so returning from another page locks the device back to
		// portrait.
		screenOrientationService.SetOrientationPortrait();

		ApplyDarkTitleBar();
	}

	protected override void OnDisappearing()
	{
		base.OnDisappearing();
		Microsoft.Maui.Controls.Application.Current.RequestedThemeChanged -= _titlebarThemeChangeHandler;
	}

	private async Task AnimateBorderHeight()
	{
		var borderHeight = introBorder.Height;
		var MaxBorderHeight = outerBorder.Height;
		Animation animation = new Animation(
			v => introBorder.HeightRequest = v,
			borderHeight, MaxBorderHeight
		);

		// Rate 16 ms and length 500 ms match the following delay, so the task completes about when
		// the animation ends.
		animation.Commit(this, "MoveToStartAnimation", 16, 500, Easing.CubicInOut);
		await Task.Delay(500);
	}

	private async void CustomOutlineButton_ButtonClicked(object? sender, EventArgs e)
	{
		await _navigationService.NavigateAsyncWithOutAnimation("/RegisterAccountPage");
	}
}
