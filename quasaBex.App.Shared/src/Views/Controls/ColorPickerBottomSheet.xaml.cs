/*
 * Colour picker shown as a bottom sheet on phones: it gets its view model from the app's services,
 * passes it the callback and texts, and closes when the embedded picker layout asks to be
 * dismissed.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using quasaBex.App.Shared.ViewModels.ColorPicker;
using quasaBex.App.Shared.Views.Controls.BottomSheet;

namespace quasaBex.App.Shared.Views.Controls;

public partial class ColorPickerBottomSheet : CustomBottomSheet
{
	private readonly ColorPickerViewModel _viewModel;

	public ColorPickerBottomSheet(Action<Color> onColorPicked, string dialogTitle, string recentColorsTitle, string applyButtonText, Color selectedColor)
	{
		InitializeComponent();
		BindingContext = _viewModel = Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<ColorPickerViewModel>();
		// The callback either sets ColorPicker.SelectedColor or completes the task awaited by
		// ShowColorPickerDialogAsync.
		_viewModel.InitData(onColorPicked, dialogTitle, recentColorsTitle, applyButtonText, selectedColor);
		ColorPickerLayoutView.DismissColorPickerEvent += DismissBottomSheetEvent;
	}

	private void DismissBottomSheetEvent(object sender, EventArgs e)
	{
		DismissAsync(true);
	}
}
