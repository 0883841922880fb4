/*
 * Rearranges the welcome header for the view's proportions: portrait stacks the labels in column
 * 1, and landscape puts them side by side in row 1.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Cyvarix.Crafting.Views.Controls.VaultLibrary;

public partial class RecentFilesView : ContentView
{
    #region Welcome Layout

    private void UpdateWelcomeLayout(double width, double height)
    {
        // The changes are queued onto the main thread, so they may take effect after this method
        // returns.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Equal sides count as landscape: 400 by 800 goes vertical, 800 by 800 horizontal.
            if (width < height)
            {
                this.outerStack.Orientation = StackOrientation.Vertical;

                Grid.SetColumn(this.welcome_label, 1);
                Grid.SetRow(this.welcome_label, 0);

                Grid.SetColumn(this.crafting_label, 1);
                Grid.SetRow(this.crafting_label, 2);
                return;
            }

            this.outerStack.Orientation = StackOrientation.Horizontal;

            Grid.SetColumn(this.welcome_label, 0);
            Grid.SetRow(this.welcome_label, 1);

            Grid.SetColumn(this.crafting_label, 2);
            Grid.SetRow(this.crafting_label, 1);
        });
    }

    #endregion
}
