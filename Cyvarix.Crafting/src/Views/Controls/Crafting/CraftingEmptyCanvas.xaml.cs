/*
 * A MAUI page takes its view model through the constructor and keeps a typed copy of the binding
 * context. Except on WinUI and Android, it sizes the help view and main grid to the main frame. On
 * WinUI, tapping the scroll view unfocuses both size entries.
 */
namespace Cyvarix.Crafting.Views.Controls.Crafting;

using System;
using Cyvarix.Crafting.CustomControls;
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;


[XamlFilePathAttribute("Views\\Controls\\Crafting\\CraftingEmptyCanvas.xaml")]
public partial class CraftingEmptyCanvas : ContentPage
{
	private CraftingEmptyCanvasViewModel _viewModel;

	public CraftingEmptyCanvas(CraftingEmptyCanvasViewModel vm)
	{
		InitializeComponent();

		BindingContext = vm;
	}


	protected override void OnBindingContextChanged()
	{
		base.OnBindingContextChanged();
		// The "as" cast gives null when the context is not this view model type, so _viewModel can
		// be null.
		_viewModel = BindingContext as CraftingEmptyCanvasViewModel;
	}


	protected override void OnSizeAllocated(double width, double height)
	{
		base.OnSizeAllocated(width, height);
		// This runs on every size allocation, so the help view and grid follow the frame's size
		// after each layout pass.
		if (DeviceInfo.Platform != DevicePlatform.WinUI && DeviceInfo.Platform != DevicePlatform.Android)
		{
			helpView.HeightRequest = mainFrame.Height;
			helpView.WidthRequest = mainFrame.Width;
			mainGrid.HeightRequest = mainFrame.Height;
		}
	}

	private void ScrollViewTapped(object sender, TappedEventArgs e)
	{
		if (DeviceInfo.Platform == DevicePlatform.WinUI)
		{
			height_control.UnFocusEntry();
			width_control.UnFocusEntry();
		}
	}
}
