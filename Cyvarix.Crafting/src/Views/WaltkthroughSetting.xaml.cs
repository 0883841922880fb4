/*
 * Walkthrough settings page: a tap resets the walkthrough preference, removes this page, raises
 * the view model's walkthrough event and navigates to the home route. On each size allocation, the
 * crafting setting is shown only on non-phone devices whose main display is at least 640 by 640
 * dp.
 */
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Controls;

namespace Cyvarix.Crafting.Views;

using quasaBex.App.Shared.Services;

public partial class WalkthroughSetting : ContentPage
{
	private readonly INavigationService _navigationService;
	private WalkthroughSettingsViewModel _walkthroughSettingsViewModel;
	private readonly IWalkthroughPreference _walkthroughPreference;

	public WalkthroughSetting(WalkthroughSettingsViewModel walkthroughSettingsViewModel, INavigationService navigationService, IWalkthroughPreference walkthroughPreference)
	{
		InitializeComponent();
		BindingContext = walkthroughSettingsViewModel;
		_walkthroughSettingsViewModel = walkthroughSettingsViewModel;
		_navigationService = navigationService;
		_walkthroughPreference = walkthroughPreference;
	}

	private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
	{
		_walkthroughPreference.Reset();
		_navigationService.RemoveCurrentPage();
		_walkthroughSettingsViewModel.TriggerSettingsWalkthroughViewEvent();
		// The navigation task is not awaited, so the handler returns before navigation finishes.
		_navigationService.NavigateAsync("SewnetHomePage");
	}

	protected override void OnSizeAllocated(double width, double height)
	{
		CheckCraftingCompatibility();
		base.OnSizeAllocated(width, height);
	}

	private void CheckCraftingCompatibility()
	{
		var displayInfo = Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo;
		// Raw pixels are converted to dp before comparing with 640; 1600 px at density 2.0 gives
		// 800.
		int screenWidth = PixelsToDp((float)displayInfo.Width);
		int screenHeight = PixelsToDp((float)displayInfo.Height);
		if (Microsoft.Maui.Devices.DeviceInfo.Idiom.Equals(Microsoft.Maui.Devices.DeviceIdiom.Phone) ||
			screenWidth < 640 || screenHeight < 640)
		{
			crafting_setting.IsVisible = false;
		}
		else
		{
			crafting_setting.IsVisible = true;
		}
	}

	public static int PixelsToDp(float pixelValue)
	{
		var displayInfo = Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo;
		// The int cast truncates, so 1279 px at density 2.0 gives 639, not 640.
		return (int)(((float)pixelValue) / displayInfo.Density);
	}
}
