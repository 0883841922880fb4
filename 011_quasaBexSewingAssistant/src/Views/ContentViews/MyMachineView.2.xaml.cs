using FFImageLoading;
using FFImageLoading.Maui;
using Microsoft.Maui.Controls.Xaml;
using quasaBex.App.Shared.Strings.Localization;

namespace quasaBex.SewingAssistant.Views.ContentViews;

/// <summary>
/// Represents the My Machine Page 2025 / 3.0 UI
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MyMachineView : ContentView
{
    /// <summary>
    /// Constructor for the view
    /// </summary>
    public MyMachineView()
    {
        // Builds the XAML-defined children first, so the FlowDirection assigned below overrides
        // any value the markup sets, and the measure invalidation afterwards acts on a layout that
        // already exists.
        InitializeComponent();

        // Use OnPlatform to get the appropriate flow direction value
        this.FlowDirection = new OnPlatform<FlowDirection>
        {
            Default = FlowDirection.LeftToRight,
            Android = FlowDirection.LeftToRight,
            iOS = FlowDirection.RightToLeft
        };

        // Force an update to refresh the layout
        this.InvalidateMeasure();
    }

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
