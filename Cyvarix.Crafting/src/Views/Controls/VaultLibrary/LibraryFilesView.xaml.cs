/*
 * Shows the library's file list in a scroll view, toggles a loader on messenger strings, requests
 * more files when scrolled near the bottom, and tells single from double taps on file cards. The
 * view model comes from the binding context. Most handlers skip work while it is null, but the
 * scroll handler calls it directly. When the collection's size changes, the view either scrolls to
 * the view model's selected file or re-applies its current offset. Taps are grouped by a one-shot
 * timer that reads and clears static fields.
 */
using System;
using System.Linq;
using Cyvarix.Crafting.Models.Library;
using Cyvarix.Crafting.ViewModels.Vault_Library;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using CommunityToolkit.Mvvm.Messaging;

namespace Cyvarix.Crafting.Views.Controls.VaultLibrary;

public partial class LibraryFilesView : ContentView
{
    /// <summary>
    /// Null whenever the binding context is not a CraftingMachineLibraryPageViewModel.
    /// </summary>
    private CraftingMachineLibraryPageViewModel _vwModel;
    /// <summary>
    /// Static, so this and the tap count are shared by every instance of this view.
    /// </summary>
    private static LibraryFileModel _selectedItem;
    private static int _tapCount = 0;

    /// <summary>
    /// Set when more files are requested; while true, size changes keep the current offset instead
    /// of jumping to the selected file.
    /// </summary>
    private bool _isLoadingMoreInProgress = false;
    /// <summary>
    /// Previous vertical offset, truncated to int, used to detect downward scrolling.
    /// </summary>
    private int lastYScroll;
    private double scrollViewWidth;

    public LibraryFilesView()
    {
        InitializeComponent();
        
        LibraryFileCollection.SizeChanged += LibraryFileCollection_SizeChanged;
        
        // Only the two strings below change the loader; any other string message is ignored.
        WeakReferenceMessenger.Default.Register<string>(this, (_, message) => 
        {
            try
            {
                if (message == "ActionNavigation")
                {
                    LoaderGrid.IsVisible = true;
                    LoadingIndicator.IsVisible = true;
                    LoadingIndicator.IsRunning = true;
                }
                else if (message == "NavigationEnd") // Navigation End
                {
                    LoaderGrid.IsVisible = false;
                    LoadingIndicator.IsVisible = false;
                    LoadingIndicator.IsRunning = false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error while updating LoaderIndicator: {e.Message}");
            }
        });
    }
    
    private async void LibraryFileCollection_SizeChanged(object sender, EventArgs e)
    {
        var sortedChildren = LibraryFileCollection.Children ?? null;

        if (sortedChildren is { } && sortedChildren.Any())
        {
            if (_vwModel is not null )
            {
                // If there is selected file, scroll to it.
                if (_vwModel.SelectedFile is not null && !_isLoadingMoreInProgress)
                {
                    foreach (var child in sortedChildren)
                    {
                        if (child is BindableObject bindable)
                        {
                            var dynamicModel = (LibraryFileModel)bindable.BindingContext;
                            if (dynamicModel is LibraryFileModel model && model.Equals(_vwModel.SelectedFile))
                            {
                                // Bring the matching card into view, then align its top edge with
                                // the viewport top while keeping the horizontal offset.
                                await LibraryFileScrollVw.ScrollToAsync((Element)child, ScrollToPosition.MakeVisible, false);
                                await LibraryFileScrollVw.ScrollToAsync(LibraryFileScrollVw.ScrollX, child.Frame.Y, false);
                                break;
                            }
                        }
                    }
                }
                else // Keep scroll on current position after refresh or loading more items
                {
                    // Re-applying the same offset keeps the list in place after items are added or
                    // refreshed.
                    await LibraryFileScrollVw.ScrollToAsync(LibraryFileScrollVw.ScrollX, LibraryFileScrollVw.ScrollY, false);
                }
            }
        }
    }
    
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        _vwModel = BindingContext as CraftingMachineLibraryPageViewModel;
    }
    
    private void LibraryFileScrollVw_Scrolled(object sender, ScrolledEventArgs e)
    {
        // If there is a width change return and asign the new one
        if (scrollViewWidth != LibraryFileScrollVw.Width)
        {
            // The first Scrolled event after a width change only records the width and never
            // requests more files.
            scrollViewWidth = LibraryFileScrollVw.Width;
            return;
        }
        
        // If there is more to scroll and last scroll is diferent from previous
        var scrollDown = (int)e.ScrollY > lastYScroll;
        // Largest reachable offset. For example, content 2000 high in an 800 viewport gives 1200,
        // so a downward scroll reaching 1195 passes the 10-unit margin (1200 < 1205) and loads
        // more.
        var scrollHeight = (int)(LibraryFileScrollVw.ContentSize.Height - LibraryFileScrollVw.Height);
        var scrollY = (int)e.ScrollY;

        // Complete scroll area and check if there is more to scroll and current scroll is down
        if (scrollHeight < scrollY + 10 && scrollDown)
        {
            _isLoadingMoreInProgress = true;
            _vwModel.LoadMoreFiles();
        }

        lastYScroll = (int)e.ScrollY;
        scrollViewWidth = LibraryFileScrollVw.Width;
    }

    private void FileCardTapped(object sender, TappedEventArgs e)
    {
        // Double tap detection
        if (_tapCount < 1)
        {
            // The first tap opens a 250 ms window, and later taps only raise the count. For
            // example, two taps 150 ms apart leave the count at 2, so the timer runs the
            // double-tap command.
            var count = TimeSpan.FromMilliseconds(250);
            
            _selectedItem = e.Parameter as LibraryFileModel;
            
            Dispatcher.StartTimer(count, HandleFileCardTap);
        }
        _tapCount++;
    }

    private bool HandleFileCardTap()
    {
        if (_tapCount > 1)
        {
            _vwModel?.DoubleTapSelectItemCommand.Execute(_selectedItem);
        }
        else
        {
            
            _vwModel?.SelectItemCommand.Execute(_selectedItem);
        }
        // Resetting here lets the next tap open a fresh window.
        _tapCount = 0;
        _selectedItem = null;
        return false; // Stop timer
    }
}
