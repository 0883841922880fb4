/*
 * Forwards lettering text, size, gap and line-height edits to the page view model found in the
 * binding context, and on Windows takes focus off the lettering inputs when the scroll area is
 * tapped.
 */
using System;
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

/// <summary>
/// Custom control for Lettering control
/// </summary>

namespace Cyvarix.Crafting.Views.Controls.Crafting;


public partial class CraftingLetteringView : ContentView
{
	/// <summary>
	/// Read again on each access; null when the binding context is not that view model, so each
	/// handler then does nothing.
	/// </summary>
	private CraftingMachineCanvasPageViewModel _viewModel => BindingContext as CraftingMachineCanvasPageViewModel;


	public CraftingLetteringView()
	{
		InitializeComponent();
	}


    private void LetteringTextChanged(object sender, TextChangedEventArgs e)
    {
		_viewModel?.UpdateLetteringText();
	}

	private void LetteringSizeChanged(object sender, EventArgs e)
	{
		_viewModel?.UpdateLetteringSize();
	}

	private void LetteringGapChanged(object sender, EventArgs e)
	{
		_viewModel?.UpdateLetteringGap();
	}

	private void LetteringLineHeightChanged(object sender, EventArgs e)
	{
		_viewModel?.UpdateLetteringLineHeight();
    }

   
    private void ScrollViewTapped(object sender, TappedEventArgs e)
    {
		// Focus is cleared only on WinUI; other platforms ignore the tap.
		if (DeviceInfo.Platform == DevicePlatform.WinUI)
		{
			Text.Unfocus();
			size_control.UnFocusEntry();
			gap_control.UnFocusEntry();
			line_height_control.UnFocusEntry();
        }
    }

}
