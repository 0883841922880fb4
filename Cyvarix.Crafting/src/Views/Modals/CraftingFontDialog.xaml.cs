/*
 * Shows a font-selection popup bound to a CraftingFontDialogViewModel and closes it with whatever
 * result the view model's close request carries. It listens to the view model's property changes.
 * A NeedsScroll change starts retries that bring the selected font item into view, and
 * DialogIsFinished removes the listener. The listener moves with BindingContext changes, from the
 * previous view model to the new one.
 */
using Cyvarix.Crafting.ViewModels.Modals;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Cyvarix.Crafting.Views.Modals;

public partial class CraftingFontDialog : Popup
{
    private CraftingFontDialogViewModel? _viewModel;
    private CraftingFontDialogViewModel? _lastVM;

    public static string FontItemKey => "FontItemKey";

    private FrameBasedDialogSizer _frameSizer = new FrameBasedDialogSizer();

    public CraftingFontDialog(CraftingFontDialogViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;

        vm.RequestClose += OnRequestClose;

        // Outside WinUI and Android, the help view takes the main grid's size and is made visible.
        if (Microsoft.Maui.Devices.DeviceInfo.Platform != Microsoft.Maui.Devices.DevicePlatform.WinUI && Microsoft.Maui.Devices.DeviceInfo.Platform != Microsoft.Maui.Devices.DevicePlatform.Android)
        {
            helpView.HeightRequest = mainGrid.Height;
            helpView.WidthRequest = mainGrid.Width;
            helpView.IsVisible = true;
        }
    }

    private void OnRequestClose(object sender, CommunityToolkit.Maui.Core.PopupClosedEventArgs e)
    {
        Close(e.Result);
    }

    private CraftingFontDialogViewModel? VM => BindingContext as CraftingFontDialogViewModel;

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        var vm = VM;
        if (vm != null)
        {
            // Unhooking the previous view model first stops a replaced one from still triggering
            // scrolls in this dialog.
            if (_lastVM != null)
            {
                _lastVM.PropertyChanged -= OnPropertyChanged;
            }
            vm.PropertyChanged += OnPropertyChanged;
        }
        _lastVM = vm;

        _viewModel = BindingContext as CraftingFontDialogViewModel;
    }

    private void OnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        switch(e.PropertyName)
        {
            case "NeedsScroll":
                {
                    int counter = 0;
                    // The list may not be filled yet, so the scroll is retried every 100 ms; the
                    // timer stops on the first success or on the tenth tick, about one second.
                    Dispatcher.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                    {
                        counter++;
                        if (PerformScrollToSelectedListView() || counter == 10)
                            return false;
                        return true;
                    });
                }
                break;
            case "DialogIsFinished":
                OnRemoveBindingContext();
                break;
        }
    }

    private void OnRemoveBindingContext()
    {
        var vm = VM;
        if (vm != null)
        {
            vm.PropertyChanged -= OnPropertyChanged;
        }
    }

    private bool PerformScrollToSelectedListView()
    {
        var vm = VM;
        if (vm == null || listViewFontItems == null)
            return false;

        var selectedItem = vm.SelectedFontItem;
        if (selectedItem == null)
            return false;

        var itemsList = listViewFontItems.ItemsSource?.Cast<CraftingFontItem>().ToList();
        if (itemsList == null)
            return false;

        // Matching uses ==, so the selected item must be found in ItemsSource itself; a miss
        // returns false and the timer tries again.
        int selectedIndex = itemsList.FindIndex(item => item == selectedItem);
        if (selectedIndex < 0)
            return false;

        // True is returned once the index is known; the scroll itself runs after another 100 ms,
        // centered and without animation.
        Dispatcher.Dispatch(async () =>
        {
            await Task.Delay(100);
            if (selectedIndex >= 0 && selectedIndex < itemsList.Count)
            {
                listViewFontItems.ScrollTo(itemsList[selectedIndex], ScrollToPosition.Center, false);
            }
        });

        return true;
    }
}
