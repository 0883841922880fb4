using FFImageLoading;
using FFImageLoading.Maui;
using Microsoft.Maui.Controls.Xaml;
using quasaBex.SewingAssistant.Views.Controls;

namespace quasaBex.SewingAssistant.Views.ContentViews;

/// <summary>
/// Represents the My Machine Page 2025 / 3.0 UI
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MyMachineView : ContentView
{

    /// <summary>
    /// Listens when the emoji is selected and forces the image next to the text label to redraw
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnEmojiSelected(object sender, EventArgs e)
    {
        // Fix to force the emoji to appear in the CPU text label, weird bug!
        if (sender is SvgImageNew image) image.InvalidateViewAfterEmojiLoaded();
    }
}
