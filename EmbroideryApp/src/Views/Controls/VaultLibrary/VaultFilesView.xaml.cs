/*
 * Shows vault file cards in a flex layout inside a scroll view, with a loading overlay driven by
 * messenger strings, more files requested as the user scrolls near the bottom, and single taps
 * told apart from double taps. The view model is taken from the binding context. A scroll that
 * triggers loading sets a flag, and the next size change of the flex layout reads that flag and
 * then clears it. The tap counter and the selected card are static, so every instance of this view
 * shares them.
 */
using EmbroideryApp.Models.Vault;
using EmbroideryApp.ViewModels.Vault_Library;
using EmbroideryApp.ViewModels.VaultLibrary;
using CommunityToolkit.Mvvm.Messaging;
using EmbroideryApp.Utilities;
using EmbroideryApp.Views.Controls.VaultLibrary;
using MemoryToolkit.Maui;
using Microsoft.Maui.Layouts;

namespace EmbroideryApp.Views.Controls.VaultLibrary;

public partial class VaultFilesView : ContentView
{
    CraftingMachineVaultPageViewModel? _vwModel;

    private static int _tapCount;
    private static FileCardViewModel _selectedItem;
    /// <summary>
    /// Set when a load-more is requested, so the size change caused by appended cards keeps the
    /// current offset instead of jumping back to the selected file.
    /// </summary>
    private bool _isLoadingMoreInProgress;
    private int lastYScroll;
    double scrollViewWidth;

    public VaultFilesView() {

        InitializeComponent();
        TearDownBehavior.SetCascade(this, true);

        FlexControl.SizeChanged += FlexControl_SizeChanged;

        // Only "ActionNavigation" (show the overlay) and "NavigationEnd" (hide it) have an effect;
        // other strings and any exceptions are ignored.
        WeakReferenceMessenger.Default.Register<string>(this, (r, message) =>
        {
            try
            {
                if (message == "ActionNavigation")
                {
                    LoaderGrid.IsVisible = true;
                    LoadingIndicator.IsVisible = true;
                    LoadingIndicator.IsRunning = true;
                }
                else if (message == "NavigationEnd")
                {
                    LoaderGrid.IsVisible = false;
                    LoadingIndicator.IsVisible = false;
                    LoadingIndicator.IsRunning = false;
                }
            }
            catch (Exception)
            {
            }
        });

    }

    private async void FlexControl_SizeChanged(object sender, EventArgs e)
    {
        IList<IView>? children = FlexControl.Children;

        //reset scroll position after size or number of items changes
        if (children != null && children.Any() && _vwModel != null)
        {
            // When a file is selected, the matching card is found by comparing its binding context
            // with Equals.
            if (_vwModel.SelectedFile != default && !_isLoadingMoreInProgress)//on back navigation we should see selected item in the view
            {
                foreach (IView? child in children)
                {
                    if(child is BindableObject bo && bo.BindingContext is FileCardViewModel fileCardViewModel)
                    {
                        if (fileCardViewModel != null && fileCardViewModel.Equals(_vwModel.SelectedFile))//should work based on Unique ID
                        {
                            // The first call brings the card to the start; the second scrolls to
                            // the card's layout Y while keeping the current horizontal offset.
                            await ScrollControl.ScrollToAsync((Element)child, ScrollToPosition.Start, false);
                            await ScrollControl.ScrollToAsync(ScrollControl.ScrollX, child.Frame.Y, false);
                            break;
                        }
                        }
                    
                }

            }
            else
            {
                // Re-applies the current offsets after the layout changes.
                await ScrollControl.ScrollToAsync(ScrollControl.ScrollX, ScrollControl.ScrollY, false);
            }

        }
        // Cleared on every size change, including when there are no children or no view model.
        _isLoadingMoreInProgress = false;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        // Null when the binding context is another type.
        this._vwModel = this.BindingContext as CraftingMachineVaultPageViewModel;
    }

    private void ScrollControl_Scrolled(object sender, ScrolledEventArgs e)
    {
        //when size changes because of a fold
        if(scrollViewWidth != ScrollControl.Width)
        {
            scrollViewWidth = ScrollControl.Width;
            return;
        }

        
        bool isScrollingDown = (int)e.ScrollY > lastYScroll;
        int scrollToBottomDistance =(int) (ScrollControl.ContentSize.Height - ScrollControl.Height);
        int scrollY =(int) e.ScrollY;

        // For example, a content height of 2000 and a viewport of 800 give a distance of 1200; at
        // scrollY 1191, 1200 < 1201 holds, so loading runs if this offset is lower than the last
        // one.
        if (scrollToBottomDistance < scrollY+ 10 && isScrollingDown)
        {
            _isLoadingMoreInProgress= true;
            // If no album node is selected, both arguments are null.
            _vwModel.LoadMoreFiles(_vwModel.CurrentSelectedAlbumNode?.AlbumType.ToString(), _vwModel.CurrentSelectedAlbumNode?.id.ToString());
        }

        lastYScroll = (int)e.ScrollY;
        scrollViewWidth = ScrollControl.Width;
    }

    private void FileCardTapped(object sender, TappedEventArgs e)
    {
        // The first tap starts a 250 ms timer, and later taps only raise the count; when the timer
        // fires, more than one tap runs the double-tap command, otherwise the select command.
        if (_tapCount < 1)//Also can be used to check if it is locked.
        {
            TimeSpan _tapDuration = TimeSpan.FromMilliseconds(250);
            // This returns before the increment, so an unsupported card never starts the counter.
            if (!(e.Parameter as FileCardViewModel).IsSupported)
                return;

            _selectedItem = e.Parameter as FileCardViewModel;
            this.Dispatcher.StartTimer(_tapDuration,
                () =>
                {
                    if(_tapCount > 1)
                    {
                        _vwModel?.DoubleTapSelectItemCommand?.Execute(_selectedItem);
                    }
                    else
                    {
                        _vwModel?.SelectItemCommand?.Execute(_selectedItem);
                    }
                    _tapCount = 0;
                    // Returning false runs the timer only once.
                    return false;
                }
                );
        }
        _tapCount++;
    }
}
