/*
 * Forwards edits from the crafting path editor's controls to the view model in BindingContext,
 * with each handler making one view model call. When the context is not a
 * CraftingMachineCanvasPageViewModel, every handler does nothing. The name entry commits on both
 * completion and focus loss.
 */
using EmbroideryApp.ViewModels;

namespace EmbroideryApp.Views.Controls.Crafting;

public partial class CraftingPathView : ContentView
{
    /// <summary>
    /// Re-read from BindingContext on each access, so a replaced context is picked up without
    /// resubscribing; any other context type gives null.
    /// </summary>
    private CraftingMachineCanvasPageViewModel ViewModel => BindingContext as CraftingMachineCanvasPageViewModel;

    public CraftingPathView()
	{
		InitializeComponent();
    }

    private void CraftingPathStrokeColorChanged(object sender, EventArgs e)
    {
        ViewModel?.OnCraftingPathStrokeColorChanged();
    }

    private void CraftingPathFillColorChanged(object sender, EventArgs e)
    {
        ViewModel?.OnCraftingPathFillColorChanged();
    }

    private void CraftingPathMaterialColorChanged(object sender, EventArgs e)
    {
        ViewModel?.OnCraftingPathMaterialColorChanged();
    }

    private void CraftingPathThicknessChanged(object sender, EventArgs e)
    {
        // The argument only reports whether event args were supplied, so any non-null args pass
        // true.
        ViewModel?.PathThicknessChanged(e != null);
    }

    private void CraftingStrokeCutLengthChanged(object sender, EventArgs e)
    {
        ViewModel?.OnCraftingPathCutLengthDebounced();
    }

    private void CraftingStrokeGapLengthChanged(object sender, EventArgs e)
    {
        ViewModel?.OnCraftingPathGapLengthDebounced();
    }

    private void GuideOpacityChanged(object sender, Microsoft.Maui.Controls.ValueChangedEventArgs e)
    {
        ViewModel?.OnCraftingPathGuideOpacityDebounced();
    }

    private void PathNameCompleted(object sender, EventArgs e)
    {
        ViewModel?.OnCraftingPathNameChanged();
    }

    private void PathNameUnfocused(object sender, Microsoft.Maui.Controls.FocusEventArgs e)
    {
        ViewModel?.OnCraftingPathNameChanged();
        PathNameInput.IsEnabled = false;
        PathNameInput.IsEnabled = true;
    }

    private void ScrollViewTapped(object sender, Microsoft.Maui.Controls.TappedEventArgs e)
    {
        // Only on WinUI does tapping the scroll area unfocus the three numeric entry controls;
        // other platforms ignore the tap.
        if (Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.WinUI)
        {
            path_width_control.UnFocusEntry();
            cut_length_control.UnFocusEntry();
            gap_length_control.UnFocusEntry();
        }
    }
}
