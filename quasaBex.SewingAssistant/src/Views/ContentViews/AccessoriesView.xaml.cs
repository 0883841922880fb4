/*
 * Shows accessories in a collection view and keeps the selected item scrolled to the top. A tap on
 * an accessory in a compact viewport opens a details bottom sheet that shares this view's view
 * model. Other taps broadcast a message instead. Callers can ask whether the sheet is loaded and
 * dismiss it.
 */
using quasaBex.App.Shared;
using quasaBex.App.Shared.Utility;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.ViewModels;
using System;
using The49.Maui.BottomSheet;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Maui.Views;
using System.Linq;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class AccessoriesView : ContentView
{
    private readonly AccessoriesViewModel _accessoriesViewModel;
    /// <summary>
    /// Starts with a sheet instance, which is replaced with a fresh one on each compact accessory
    /// tap.
    /// </summary>
    private DetailsBottomSheet? detailsBottomSheet = new DetailsBottomSheet();

    public AccessoriesView(AccessoriesViewModel accessoriesViewModel)
    {
        InitializeComponent();
        BindingContext = accessoriesViewModel;
        _accessoriesViewModel = accessoriesViewModel;
        accessoriesCollection.SelectionChanged += (sender, args) =>
        {
            accessoriesCollection.ScrollTo(_accessoriesViewModel.SelectedItemIndex, position: ScrollToPosition.Start);
        };
    }

    [Obsolete]
    void GridViewTemplate_ItemTapped(object sender, object e)
    {
        if (e is Accessory)
        {
            // Only builds a new sheet when none is loaded, so repeated taps don't stack sheets; an
            // already-open sheet falls through to the message.
            if (detailsBottomSheet?.IsLoaded != true)
            {
                var currentViewportSize = DisplayUtility.ViewportSize;
                if (currentViewportSize.Equals(ViewportSize.Compact))
                {

                    detailsBottomSheet = new();
                    detailsBottomSheet.BindingContext = _accessoriesViewModel;
                    // Closing the sheet clears the view model's selected resource.
                    detailsBottomSheet.Dismissed += (b, args) => 
                    { 
                        _accessoriesViewModel.SelectedResourceItem = null;
                    };
                    detailsBottomSheet.ShowAsync();
                    // Skips the message, since the sheet handles the tap.
                    return;
                }
            }
        }
        WeakReferenceMessenger.Default.Send("SewingResourceTapped");
    }

    public bool IsDetailsBottomSheetLoaded() => detailsBottomSheet is not null && detailsBottomSheet.IsLoaded;
    public void DismissDetailsBottomSheet() => detailsBottomSheet?.DismissAsync();

    void accessoriesCollection_Loaded(object sender, EventArgs e)
    {
    }

    void accessoriesCollection_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // An emptied selection is reset to the first resource, or to null if the list is empty.
        if (e.CurrentSelection.Count == 0)
        { 
            if(_accessoriesViewModel is not null)
            {
                accessoriesCollection.SelectedItem = _accessoriesViewModel.SewingResources.FirstOrDefault();
            }
        }
        Console.WriteLine(sender.ToString());
    }

    void AccessoriesCollection_SizeChanged(object sender, EventArgs e)
    {
    }
}
