/*
 * Forwards edits on a fill-mat panel to the canvas view model, saving state before each change. A
 * count change fills the mat with that many items, and an offset change recalculates how many
 * items the mat holds. On WinUI, offset changes are debounced, and taps move focus to a hidden
 * entry so the visible inputs lose focus.
 */
using Cyvarix.Crafting.CustomControls;
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views.Controls.Crafting;

public partial class CraftingMultiplyFillMat : ContentView
{
    CraftingMachineCanvasPageViewModel _viewModel => BindingContext as CraftingMachineCanvasPageViewModel;

    public CraftingMultiplyFillMat()
	{
		InitializeComponent();
	}

    void NumberChanged(object sender, EventArgs e)
    {
        // The fill runs only while FillMatSelected is false.
        if (!_viewModel.FillMatSelected)
        {
            _viewModel.SaveState();
            _viewModel.FillMatWithNumberOfitems();
        }
    }

    private int _transformRotationCounter = 0;

    [Obsolete]
    void OffsetChanged(object sender, EventArgs e)
    {
        if (global::Microsoft.Maui.Devices.DeviceInfo.Platform.Equals(Microsoft.Maui.Devices.DevicePlatform.WinUI))
        {
            // Each event takes a new id. The timer acts only if no later event has bumped the
            // counter, so a burst of changes recalculates once, 200 ms after the last change.
            int actionId = Interlocked.Increment(ref _transformRotationCounter);

            Dispatcher.StartTimer(TimeSpan.FromMilliseconds(200), () =>
            {
                if (actionId == _transformRotationCounter)
                {
                    _viewModel.SaveState();
                    _viewModel.CalCulateNumberofItemsInMat();
                }
                // Returning false stops the timer after one tick.
                return false;
            });
        }
        else
        {
            _viewModel.SaveState();
            _viewModel.CalCulateNumberofItemsInMat();
        }
    }
    void ParentLayoutTapped(object sender, TappedEventArgs e)
    {
        if (global::Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.WinUI)
        {
            spacing_control.Unfocus();
            manual_control.Unfocus();

            if (!hiddenEntry.IsFocused)
            {
                hiddenEntry.Focus();
            }
        }
    }

    /// <summary>
    /// Does the same focus shift as ParentLayoutTapped, but on every platform.
    /// </summary>
    public void ParentViewTapped()
    {
        spacing_control.Unfocus();
        manual_control.Unfocus();

        if (!hiddenEntry.IsFocused)
        {
            hiddenEntry.Focus();
        }
    }
}
