/*
 * Wires the capture-preparation popup's controls to its view model through property-name bindings,
 * so colors, commands, the mat items list and the help-mode switch follow PrepareCaptureViewModel
 * once it is the BindingContext. The info button also has a click handler that opens the view
 * model's info dialog directly.
 */
using Camera.MAUI;
using Microsoft.Maui.Controls;

namespace Cyvarix.Crafting.Views.CaptureMat;

public partial class PrepareCapturePopup
{
    private async void OnInfoButtonClicked(object sender, EventArgs e)
    {
        // If the BindingContext is null or of another type, the click does nothing.
        if (BindingContext is ViewModels.PrepareCaptureViewModel viewModel)
            await viewModel.ShowInfoDialog();
    }

    private void ApplyCaptureBindings()
    {
        helpButton.SetBinding(VisualElement.BackgroundColorProperty, nameof(ViewModels.PrepareCaptureViewModel.HelpButtonBackgroundColor));
        helpButtonIcon.SetBinding(FontImageSource.ColorProperty, nameof(ViewModels.PrepareCaptureViewModel.HelpButtonIconColor));
        helpButton.SetBinding(Button.CommandProperty, nameof(ViewModels.PrepareCaptureViewModel.ToggleHelpMode));

        // The path "." gives the items view the popup's own current context.
        craftingMatItemsView.SetBinding(BindableObject.BindingContextProperty, ".");
        craftingMatItemsView.SetBinding(ItemsView.ItemsSourceProperty, nameof(ViewModels.PrepareCaptureViewModel.CraftingMatItems), BindingMode.TwoWay);

        closeButton.SetBinding(Button.CommandProperty, nameof(ViewModels.PrepareCaptureViewModel.ClosePrepareCaptureCommand));
        applyButton.SetBinding(Button.CommandProperty, nameof(ViewModels.PrepareCaptureViewModel.ApplyPrepareCaptureCommand));

        // TwoWay mode lets toggling the switch write IsInHelpMode back to the view model.
        helpModeSwitch.SetBinding(Switch.IsToggledProperty, nameof(ViewModels.PrepareCaptureViewModel.IsInHelpMode), BindingMode.TwoWay);
        infoButton.SetBinding(Button.CommandProperty, nameof(ViewModels.PrepareCaptureViewModel.HelpCommand));
    }
}
