using Cyvarix.Crafting.CustomControls;
using Cyvarix.Crafting.Utility;
using Microsoft.Extensions.DependencyInjection;
using Cyvarix.Crafting.ViewModels;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Devices;
using static Cyvarix.Crafting.Utility.AppEnums;
using Mopups.Pages;

namespace Cyvarix.Crafting.Views.PrepareProject;

public partial class CustomSettings : PopupPage
{

	private CustomSettingsViewModel? _viewModel = null;

	public CustomSettings(Dictionary<string, object> presets, Action<(PopupOptions, Dictionary<string, object>)> closeOptions)
	{
		InitializeComponent();
		// The view model comes from the app's service container, so presets and the close action
		// must be applied after it is set as BindingContext.
		BindingContext = _viewModel = Application.Current.Handler.MauiContext.Services.GetService<CustomSettingsViewModel>();
		_viewModel.OnDialogOpened(presets);
		_viewModel.InitialiseCloseAction(closeOptions);
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
	}

	public CustomSettingsViewModel ViewModel
	{
		get => BindingContext as CustomSettingsViewModel;
		set => BindingContext = value;
	}

	public void SetViewModel(CustomSettingsViewModel viewModel)
	{
		ViewModel = viewModel;
	}

	public CustomSettingsViewModel GetViewModel()
	{
		return ViewModel;
	}

	/// <summary>
	/// We must ensure that once size allocated, we set the height and width of the help mode grid
	/// </summary>
	/// <param name="width">The width.</param>
	/// <param name="height">The height.</param>
	protected override void OnSizeAllocated(double width, double height)
	{
		// Only on platforms other than WinUI and Android is the help overlay sized to the border
		// and shown here; on those two it keeps IsVisible="False" from the XAML. The size is read
		// from mainFrame rather than the page arguments so the overlay covers just the dialog.
		if (DeviceInfo.Platform != DevicePlatform.WinUI && DeviceInfo.Platform != DevicePlatform.Android)
		{
			helpView.HeightRequest = mainFrame.Height;
			helpView.WidthRequest = mainFrame.Width;
			helpView.IsVisible = true;
		}
	}

	/// <summary>
	/// Handles the tapped.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="e">The e.</param>
	private void OuterBorderTapped(object sender, TappedEventArgs e)
	{
		// On WinUI a tap on the border takes focus from both numeric entries, so their
		// TextUnfoccus binding can fire before Save.
		if (DeviceInfo.Platform == DevicePlatform.WinUI)
		{
			custom_speed_control.UnFocusEntry();
			custom_force_control.UnFocusEntry();
		}
	}
}
