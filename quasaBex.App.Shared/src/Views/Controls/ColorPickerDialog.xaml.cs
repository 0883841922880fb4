/*
 * Shows a popup that takes its view model from the app's service container, gives it the pick
 * callback, labels and starting colour, and closes when the embedded picker layout raises its
 * dismiss event.
 */
using System;
using quasaBex.App.Shared.ViewModels.ColorPicker;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Extensions.DependencyInjection;
using Mopups.Pages;
using Mopups.Services;

namespace quasaBex.App.Shared.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColorPickerDialog : PopupPage
    {
        private readonly ColorPickerViewModel _viewModel;

        public ColorPickerDialog(Action<Color> onColorPicked, string dialogTitle, string recentColorsTitle, string applyButtonText, Color selectedColor)
        {
            InitializeComponent();
            // ColorPickerViewModel must be registered with the container; one instance serves as
            // both field and binding context.
            this.BindingContext = _viewModel = Application.Current.Handler.MauiContext.Services.GetService<ColorPickerViewModel>();
            _viewModel.InitData(onColorPicked, dialogTitle, recentColorsTitle, applyButtonText, selectedColor);
            ColorPickerLayoutView.DismissColorPickerEvent += DismissDialogEvent;
        }

        private async void DismissDialogEvent(object sender, EventArgs e)
        {
            // Pops the topmost popup on the Mopups stack, with animation.
            await MopupService.Instance.PopAsync(true);
        }
    }
}
