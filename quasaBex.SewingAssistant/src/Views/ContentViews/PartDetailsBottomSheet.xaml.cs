using System;
using CommunityToolkit.Maui.Views;
using The49.Maui.BottomSheet;

namespace quasaBex.SewingAssistant.Views.ContentViews;

/// <summary>
/// BottomSheet item to display the details of a part, phase, step or summary.
/// </summary>
public partial class PartDetailsBottomSheet : BaseBottomSheet
{

    /// <summary>
    /// Constructor that sets up the component.
    /// </summary>
    public PartDetailsBottomSheet()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Handler for the Done Button's Clicked event.
    /// </summary>
    /// <param name="sender"> Source of the event (button).</param>
    /// <param name="e">Arguments.</param>
    private async void Done_Button_Clicked(object sender, EventArgs e)
    {
        // Dismiss only while the sheet is loaded, so a Done tap that arrives after unloading is
        // ignored.
        if (IsLoaded)
        {
            // Passing true asks for an animated dismissal.
            await DismissAsync(true);
        }
    }
}
