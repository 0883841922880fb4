/*
 * Shows library file cards in a scrolling layout, turns a loading overlay on or off when string
 * messages arrive from the messenger, and loads more files when the user scrolls near the bottom.
 * When the layout resizes, it scrolls the card of the view model's selected file to the top,
 * unless a load-more has been triggered. Taps on cards are counted for 250 ms and then sent to the
 * view model as a single or double tap. The view model is taken from the binding context.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Layouts;
using EmbroideryApp.ViewModels.Vault_Library;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using EmbroideryApp.Models;
using EmbroideryApp.Models.Library;
using EmbroideryApp.ViewModels;
using EmbroideryApp.Views.Controls.VaultLibrary;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls;
using SkiaSharp.Extended.UI.Controls;
using EmbroideryApp.Views.Controls;

namespace EmbroideryApp.Views.Controls.VaultLibrary;

public partial class LibraryFilesView : ContentView
{
    /// <summary>
    /// Cast from BindingContext and null when the context is another type, so each use checks for
    /// null first.
    /// </summary>
    CraftingMachineLibraryPageViewModel _vwModel;
    private static LibraryFileModel _selectedItem;
    /// <summary>
    /// Static, so the tap count and the tapped item are shared by every instance of this view.
    /// </summary>
    private static int _tapCount;
    /// <summary>
    /// Set once scrolling reaches the bottom; while it is set, resizing no longer scrolls to the
    /// selected file.
    /// </summary>
    private bool _isLoadingMoreInProgress;

    // Variables for managing scroll event
    int lastYScroll;
    /// <summary>
    /// Last width seen; a scroll event that comes with a changed width is treated as a layout
    /// change, not as user scrolling.
    /// </summary>
    double scrollViewWidth;

    public LibraryFilesView()
    {
        InitializeComponent();
        LibraryFileCollection.SizeChanged += LibraryFileCollection_SizeChanged;
        WeakReferenceMessenger.Default.Register<string>(this, (recipient, message) =>
        {
            try
            {
                if (message == "ActionNavigation")
                {
                    // Show Loader
                    LoaderGrid.IsVisible = true;
                    LoadingIndicator.IsVisible = true;
                    LoadingIndicator.IsRunning = true;
                }
                else if (message == "NavigationEnd")
                {
                    // Hide Loader
                    LoaderGrid.IsVisible = false;
                    LoadingIndicator.IsVisible = false;
                    LoadingIndicator.IsRunning = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error while updating LoaderIndicator: " + ex.Message);
            }
        });
    }

    /// <summary>
    /// Matches cards to the selected file by their BindingContext and skips cards that have none.
    /// </summary>
    private async void LibraryFileCollection_SizeChanged(object sender, EventArgs e)
    {
        IList<IView> children = LibraryFileCollection.Children;
        if (children != null && children.Any() && _vwModel != null)
        {
            if (_vwModel.SelectedFile != null && !_isLoadingMoreInProgress)
            {
                foreach (IView child in children)
                {
                    if (child is BindableObject childBindableObject)
                    {
                        object bindingContext;
                        if ((bindingContext = childBindableObject.BindingContext) == null)
                        {
                            continue;
                        }

                        LibraryFileModel libraryFileModel = (LibraryFileModel)bindingContext;
                        if (libraryFileModel != null && libraryFileModel.Equals(_vwModel.SelectedFile))
                        {
                            // First brings the card into view, then scrolls to its Y offset so its
                            // top lines up with the top of the viewport.
                            await LibraryFileScrollVw.ScrollToAsync((Element)child, ScrollToPosition.MakeVisible, animated: false);
                            await LibraryFileScrollVw.ScrollToAsync(LibraryFileScrollVw.ScrollX, child.Frame.Y, animated: false);
                            break;
                        }
                    }
                }
            }
            else
            {
                await LibraryFileScrollVw.ScrollToAsync(LibraryFileScrollVw.ScrollX, LibraryFileScrollVw.ScrollY, animated: false);
            } 
        }
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        _vwModel = base.BindingContext as CraftingMachineLibraryPageViewModel;
    }

    private void LibraryFileScrollVw_Scrolled(object sender, Microsoft.Maui.Controls.ScrolledEventArgs e)
    {
        if (scrollViewWidth != LibraryFileScrollVw.Width)
        {
            scrollViewWidth = LibraryFileScrollVw.Width;
            // Records the new width and ignores this event, so an offset change from resizing
            // can't start a load-more.
            return;
        }

        // True only when the offset grew since the last event, meaning the user scrolled down.
        bool scrollUpArrowVisible = (int)e.ScrollY > lastYScroll;
        // Example: content 2000 high in an 800 high viewport gives 1200; at ScrollY 1195, 1195 +
        // 10 > 1200, so the load starts within 10 units of the bottom.
        int num = (int)(LibraryFileScrollVw.ContentSize.Height - LibraryFileScrollVw.Height);
        int num2 = (int)e.ScrollY;

        // Load more files if scroll views height is crossing to scroll content height
        if (num < num2 + 10 && scrollUpArrowVisible)
        {
            _isLoadingMoreInProgress = true;
            _vwModel?.LoadMoreFiles();
        }

        lastYScroll = (int)e.ScrollY;
        scrollViewWidth = LibraryFileScrollVw.Width;
    }

    private void FileCardTapped(object sender, TappedEventArgs e)
    {
        // Only the first tap of a burst records the item and starts the 250 ms timer; later taps
        // in that window only raise the count.
        if (_tapCount < 1)
        {
            TimeSpan delayInterval = new TimeSpan(0, 0, 0, 0, 250);

            _selectedItem = e.Parameter as LibraryFileModel;
            Dispatcher.StartTimer(delayInterval, HandleFileCardTap);
        }

        _tapCount++;
    }

    // It handles tap as single tap or double tap action
    bool HandleFileCardTap()
    {
        // Two or more taps within the window count as a double tap on the item from the first tap.
        if (_tapCount > 1)
        {
            // Do something for double tap action
            _vwModel?.DoubleTapSelectItemCommand.Execute(_selectedItem);
        }
        else
        {
            // Do something for single tap action
            _vwModel?.SelectItemCommand.Execute(_selectedItem);
        }

        _tapCount = 0;
        _selectedItem = null;

        // Returning false stops the timer, so it runs once per burst of taps.
        return false;
    }
}
