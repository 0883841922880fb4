/*
 * Code-behind for a stitches list bound to the view model passed in. Tapping a stitch on a compact
 * viewport opens a details bottom sheet bound to that same view model. Any other tap sends a
 * "SewingResourceTapped" string through the default weak-reference messenger. Selection changes
 * scroll the list to the view model's selected index, and a cleared selection is reset to the
 * first resource. Callers can check whether the sheet is loaded and dismiss it.
 */
using CommunityToolkit.Mvvm.Messaging;
using quasaBex.App.Shared.Utility;
using The49.Maui.BottomSheet;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.ViewModels;
using System;
using System.Linq;

namespace quasaBex.SewingAssistant.Views.ContentViews;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class StitchesView : ContentView
{
    private readonly StitchesViewModel _stitchesViewModel;
    /// <summary>
    /// Starts as an unshown sheet so the IsLoaded check works before the first tap; each
    /// compact-viewport tap replaces it.
    /// </summary>
    private DetailsBottomSheet detailsBottomSheet = new();
    public StitchesView(StitchesViewModel stitchesViewModel)
    {
        InitializeComponent();
        BindingContext = stitchesViewModel;
        this._stitchesViewModel = stitchesViewModel;

        stitchesCollection.SelectionChanged += delegate {
            // A group index of -1 means the list is treated as ungrouped.
            stitchesCollection.ScrollTo(_stitchesViewModel.SelectedItemIndex, -1, ScrollToPosition.Start, true);
        };
    }

    [Obsolete]
    void GridViewTemplate_ItemTapped(object sender, object e)
    {
        // Taps that are not stitches, taps while a sheet is loaded, and taps on larger viewports
        // all fall through to the message below.
        if (e is Stitch && !detailsBottomSheet.IsLoaded)
        {

            ViewportSize viewportSize = DisplayUtility.ViewportSize;
            if (viewportSize.Equals(ViewportSize.Compact))
            {
                detailsBottomSheet = new DetailsBottomSheet();
                detailsBottomSheet.BindingContext = _stitchesViewModel;
                detailsBottomSheet.Dismissed += (b, args) => { };
                detailsBottomSheet.ShowAsync(true);
                return;
            }
        }
        WeakReferenceMessenger.Default.Send("SewingResourceTapped");
    }

    public bool IsDetailsBottomSheetLoaded()
    {
        return detailsBottomSheet is not null && detailsBottomSheet.IsLoaded;
    }

    public void DismissDetailsBottomSheet()
    {
        detailsBottomSheet.DismissAsync(true);
    }

    void stitchesCollection_Loaded(object sender, EventArgs e)
    {

    }
    void stitchesCollection_SelectionChanged(object sender, Microsoft.Maui.Controls.SelectionChangedEventArgs e)
    {
        // This keeps a selection whenever resources exist; with no resources, FirstOrDefault
        // returns null and nothing gets selected.
        if (e.CurrentSelection.Count == 0 && _stitchesViewModel is not null)
        {
            stitchesCollection.SelectedItem = _stitchesViewModel.SewingResources.FirstOrDefault();
        }
        Console.WriteLine(sender.ToString());
    }
    private void StitchesCollection_SizeChanged(object sender, System.EventArgs e)
    {
    }
}
