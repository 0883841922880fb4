/*
 * Code-behind for a popup page that lists font items and keeps the selected one scrolled into
 * view. It follows its view model through the binding context and re-subscribes to PropertyChanged
 * whenever the context changes. A "NeedsScroll" notification starts a short retry loop that
 * scrolls the list to the selection, and "DialogIsFinished" detaches the handler. On every size
 * allocation the outer frame is sized before the base layout runs.
 */
using System.ComponentModel;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.ViewModels.Modals;
using Mopups.Pages;
using Mopups.PreBaked.Interfaces;
using Mopups.Services;
using Cyvarix.Crafting.Models;

namespace Cyvarix.Crafting.Views.Modals;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CraftingFontDialogWin : PopupPage, IGenericViewModel<CraftingFontWinDialogViewModel>
{
    private CraftingFontWinDialogViewModel _viewModel;
    public static string FontItemKey { get; } = "FontItemKey";


    public CraftingFontDialogWin()
	{
		InitializeComponent();
	}

    /// <summary>
    /// Re-reads BindingContext on each access, so it is null whenever the context is not this view
    /// model type.
    /// </summary>
    private CraftingFontWinDialogViewModel VM => BindingContext as CraftingFontWinDialogViewModel;

    public CraftingFontWinDialogViewModel ViewModel
    {
        get => BindingContext as CraftingFontWinDialogViewModel;
        set => BindingContext = value;
    }

    private CraftingFontWinDialogViewModel _lastVM;
    private FrameBasedDialogSizer _frameSizer = new FrameBasedDialogSizer();

    public void SetViewModel(CraftingFontWinDialogViewModel viewModel)
    {
        ViewModel = viewModel;
    }

    public CraftingFontWinDialogViewModel GetViewModel() => ViewModel;

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // _lastVM records which instance holds the subscription, so that handler is detached
        // before the new one is attached.
        if (VM != null)
        {
            if (_lastVM != null)
            {
                _lastVM.PropertyChanged -= OnPropertyChanged;
            }
            VM.PropertyChanged += OnPropertyChanged;
        }
        _lastVM = VM;
        _viewModel = BindingContext as CraftingFontWinDialogViewModel;
    }

    protected override void OnAppearing()
    {
        try
        {
            base.OnAppearing();
            PerformScrollToSelectedListView(); // Perform scrolling
        }
        catch (Exception ex2)
        {
            System.Console.WriteLine("eee2" + ex2.Message);
        }
    }

    private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case "NeedsScroll":
                // add for ex. 10 times executing with a 100ms delay:
                int counter = 0;
                this.Dispatcher.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                {
                    counter++;
                    if(PerformScrollToSelectedListView() || counter == 10)
                        return false;
                    return true;
                });
                break;
            case "DialogIsFinished":
                // Unsubscribes so the finished dialog's view model no longer drives this page.
                OnRemoveBindingContext();
                break;
        }
    }

    private void OnRemoveBindingContext()
    {
        if (VM != null)
        {
            VM.PropertyChanged -= OnPropertyChanged;
        }
    }

    /// <summary>
    /// A true result only means a scroll was queued after the selected item was found in
    /// ItemsSource with ==. A false result makes the timer retry.
    /// </summary>
    private bool PerformScrollToSelectedListView()
    {
        if (VM == null || listViewFontItems == null)
            return false;

        var selectedFontItem = VM.SelectedFontItem;
        if (selectedFontItem == null)
            return false;

        var itemsList = listViewFontItems.ItemsSource?.Cast<CraftingFontItem>().ToList();
        if (itemsList == null)
            return false;

        int selectedIndex = itemsList.FindIndex(item => item == selectedFontItem);
        if (selectedIndex < 0)
            return false;

        // The scroll runs on the dispatcher after a 100 ms delay, against the list snapshot taken
        // above.
        this.Dispatcher.Dispatch(async () =>
        {
            await Task.Delay(100);
            // selectedIndex muss immer noch innerhalb der Grenzen liegen
            if (selectedIndex >= 0 && selectedIndex < itemsList.Count)
            {
                listViewFontItems.ScrollTo(itemsList[selectedIndex], ScrollToPosition.Center, false);
            }
        });

        return true;
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        try
        {
            // The frame is sized before base.OnSizeAllocated, so the base layout uses the updated
            // frame.
            _frameSizer.OnSizeChangedWidth(outermostFrame, 528);
            _frameSizer.OnSizeChangedHeight(outermostFrame, 691);
            base.OnSizeAllocated(width, height);
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("eee5"+ ex.Message);
        }
    }

}
