/*
 * Code-behind that forwards each crafting path editor event to the page view model, which does the
 * actual work; the view keeps no state beyond its binding context.
 */
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views.Controls.Crafting;

public partial class CraftingPathView : ContentView
{
    /// <summary>
    /// Resolves to null when the binding context is absent or of another type, so every handler
    /// below then does nothing.
    /// </summary>
    private CraftingMachineCanvasPageViewModel? ViewModel => BindingContext as CraftingMachineCanvasPageViewModel;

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
        // Passes true whenever the event arrives with non-null args.
        ViewModel?.PathThicknessChanged(e is not null);
    }

    private void CraftingStrokeCutLengthChanged(object sender, EventArgs e)
    {
        ViewModel?.OnCraftingPathCutLengthDebounced();
    }

    private void CraftingStrokeGapLengthChanged(object sender, EventArgs e)
    {
        ViewModel?.OnCraftingPathGapLengthDebounced();
    }

    private void GuideOpacityChanged(object sender, ValueChangedEventArgs e)
    {
        ViewModel?.OnCraftingPathGuideOpacityDebounced();
    }

    private void PathNameCompleted(object sender, EventArgs e)
    {
        ViewModel?.OnCraftingPathNameChanged();
    }

    private void PathNameUnfocused(object sender, FocusEventArgs e)
    {
        // Committing on unfocus as well as on Completed pushes the name when the user leaves
        // without pressing Enter, so one edit can trigger both.
        ViewModel?.OnCraftingPathNameChanged();

        PathNameInput.IsEnabled=false;
        PathNameInput.IsEnabled=true;
    }

    private void ScrollViewTapped(object sender, TappedEventArgs e)
    {
        // Only on WinUI does tapping the scroll view clear focus from the three numeric entries.
        if(DeviceInfo.Platform==DevicePlatform.WinUI)
        {
            path_width_control.UnFocusEntry();
            cut_length_control.UnFocusEntry();
            gap_length_control.UnFocusEntry();
        }
    }
}
