/*
 * Passes edits to the lettering text, size, gap and line height on to the canvas page view model,
 * and on Windows clears focus from all four entries when the scroll area is tapped.
 */
using EmbroideryApp.CustomControls;
using EmbroideryApp.ViewModels;

namespace EmbroideryApp.Views.Controls.Crafting;

public partial class CraftingLetteringView : ContentView
{
    /// <summary>
    /// Cast again on each access, so it is null until the binding context is that view model, and
    /// the handlers then do nothing.
    /// </summary>
    CraftingMachineCanvasPageViewModel? _viewModel => BindingContext as CraftingMachineCanvasPageViewModel;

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

    void ScrollViewTapped(object sender, TappedEventArgs e)
    {
        // On other platforms the tap does nothing.
        if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
        {
            Text.Unfocus();
            size_control.UnFocusEntry();
            gap_control.UnFocusEntry();
            line_height_control.UnFocusEntry();
        }

    }


}
