/*
 * Shows the vault's file cards in a scrollable flex layout and turns taps on them into select or
 * double-tap commands on the page view model. A messenger subscription shows or hides a loading
 * overlay around navigation. Scrolling near the bottom asks the view model for more files. Each
 * later size change of the card layout scrolls back to the selected card, unless the change came
 * from such a load. The tap counter and tapped item are static, so all instances of this view
 * share them.
 */
using Cyvarix.Crafting.Models.Vault;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.Vault_Library;
using Cyvarix.Crafting.ViewModels.VaultLibrary;
using CommunityToolkit.Mvvm.Messaging;
using MemoryToolkit.Maui;

namespace Cyvarix.Crafting.Views.Controls.VaultLibrary;

public partial class VaultFilesView : ContentView
{
    public VaultFilesView()
	{
		InitializeComponent();
		BindableLayout.SetItemTemplate(FlexControl, CreateFileCardTemplate());
		TearDownBehavior.SetCascade(this, true);
		FlexControl.SizeChanged += FlexControl_SizeChanged;
		// Messages other than the two names below are ignored.
		WeakReferenceMessenger.Default.Register<VaultFilesView, string>(this, (view, message) =>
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

	/// <summary>
	/// Runs after the cards are laid out, so each card's Frame is already known when scrolling to
	/// it.
	/// </summary>
	private async void FlexControl_SizeChanged(object sender, EventArgs e)
	{
        IList<IView> children = FlexControl.Children;
        if (children is not null && children.Any())
        {
            if (_vwModel is not null)
			{
				// Find selected file
				if(_vwModel.SelectedFile is not null && !_isLoadingMoreInProgress)
				{
					foreach (IView child in children)
					{
                        var bindableCard = child as BindableObject;
                        if (bindableCard is not null)
                        {
                            var bindingContext = bindableCard.BindingContext;
                            if (bindingContext is not null)
                            {
                                // Matches cards by Equals against SelectedFile, so the match
                                // depends on how FileCardViewModel defines equality.
                                var card = (FileCardViewModel)bindingContext;
                                if (card is not null && card.Equals(_vwModel.SelectedFile))
                                {
                                    await ScrollControl.ScrollToAsync((Element)child, ScrollToPosition.Center, false);
                                    // After centering, scrolls again to the card's Y, keeping the
                                    // current horizontal offset.
                                    await ScrollControl.ScrollToAsync(ScrollControl.ScrollX, child.Frame.Y, false);
                                    break;
                                }
                            }
                        }
						
					}
				}
				else
				{
					await ScrollControl.ScrollToAsync(ScrollControl.ScrollX, ScrollControl.ScrollY, false);
				}
			}
		}
		// Cleared on every size change, including when the view model is missing, so only the
		// first layout after a load skips the jump to the selection.
		_isLoadingMoreInProgress = false;
	}

	protected override void OnBindingContextChanged()
	{
		base.OnBindingContextChanged();

        _vwModel = BindingContext as CraftingMachineVaultPageViewModel;
	}
	
	CraftingMachineVaultPageViewModel _vwModel;
	static int _tapCount = 0;
	static FileCardViewModel _selectedItem;
	bool _isLoadingMoreInProgress = false;
	int lastYScroll = 0;
	private double scrollViewWidth;

	private void ScrollControl_Scrolled(object sender, ScrolledEventArgs e)
	{
		// A width change, such as a rotation, records the new width and skips the load check for
		// that event.
		if(scrollViewWidth != ScrollControl.Width)
        {
			scrollViewWidth = ScrollControl.Width;
            return;
        }
		
		bool isScrollingDown = (int)(e.ScrollY) > lastYScroll;
		// Example: content 2000, viewport 800 gives a limit of 1200, so scrolling down to any Y
		// above 1190 requests more files.
		if ((int)(ScrollControl.ContentSize.Height - ScrollControl.Height) < (int)(e.ScrollY) + 10 && isScrollingDown)
		{
			_isLoadingMoreInProgress = true;
			_vwModel.LoadMoreFiles(_vwModel.CurrentSelectedAlbumNode?.AlbumType.ToString(), _vwModel.CurrentSelectedAlbumNode?.id.ToString());
		}
		
		lastYScroll = (int)(e.ScrollY);
		scrollViewWidth = ScrollControl.Width;
	}
    
	/// <summary>
    /// Handles multiple taps on Filecards in the Library.
    /// A single-tap selects the design. 
    /// A double-tap executes the double-tap selection command.
    /// </summary>
    private void FileCardTapped(object sender, TappedEventArgs e)
    {        
        // Only the first tap starts the 250 ms timer. An unsupported card returns before the count
        // rises, so it is never selected.
        if (_tapCount < 1)
        {
            var t = TimeSpan.FromMilliseconds(250);
            if((e.Parameter as FileCardViewModel).IsSupported == false)
            {
                return;
            }

            _selectedItem = e.Parameter as FileCardViewModel;

            Dispatcher.StartTimer(t, HandleFileCardTap);
        }

        _tapCount++;
    }

    /// <summary>
    /// Handling single-tap and double-tap logic
    /// after a small delay to check for multi-taps.
    /// </summary>
    /// <returns>If false, does not repeat timer.</returns>
    bool HandleFileCardTap()
    {
        // For example, taps at 0 ms and 100 ms leave the count at 2 when the timer fires, so the
        // double-tap command runs.
        if(_tapCount > 1)
        {
            _vwModel?.DoubleTapSelectItemCommand.Execute(_selectedItem);
        }
        else
        {
            _vwModel?.SelectItemCommand.Execute(_selectedItem);
        }

        _tapCount = 0;
        // Returning false stops the timer after one run, and the count is reset so the next tap
        // starts a new timer.
        return false;
    }
}
