/*
 * Shows items in a popup, marks the OptionItem matching the current selection, and on a tap
 * re-marks the tapped option, raises ItemSelected with it, then closes the popup.
 */
using Mopups.Services;
using quasaBex.App.Shared.Models;

namespace quasaBex.App.Shared.Views.Controls;

public partial class DropDownPopupView
{
    public event EventHandler<object>? ItemSelected;

    private readonly System.Collections.IEnumerable _items;
    private readonly object? _selected;

    public DropDownPopupView(System.Collections.IEnumerable items, object? selectedItem)
    {
        InitializeComponent();

        _items = items;
        _selected = selectedItem;

        // The list is materialized once to drive the layout, while the tap handler enumerates
        // _items again.
        var list = items.Cast<object>().ToList();

        // Markiere das ausgewählte OptionItem
        foreach (var item in list)
        {
            if (item is OptionItem option)
                option.IsSelected = option.Equals(_selected);
        }

        BindableLayout.SetItemsSource(pickerItems, list);
    }

    private async void Item_Tapped(object sender, TappedEventArgs e)
    {
        if (e.Parameter is OptionItem tapped)
        {
            foreach (var item in _items)
            {
                if (item is OptionItem option)
                    option.IsSelected = option == tapped;
            }

            // Raised before the popup is popped, and only for OptionItem parameters.
            ItemSelected?.Invoke(this, tapped);
            await MopupService.Instance.PopAsync();
        }
    }
}
