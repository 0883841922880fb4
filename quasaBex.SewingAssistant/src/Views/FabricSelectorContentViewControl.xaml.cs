/*
 * A MAUI content view that lists SelectionData items in its `collection` element and exposes the
 * list, the selected item, a title, a subtitle and a subtitle icon as bindable properties. A host
 * sets ItemsSource and SelectedItem, then calls LoadFabrics. LoadFabrics flags the selected item
 * by ID, gives the list to the collection and hooks SelectionChanged, which raises ItemSelected.
 * UnSubscribeEvents removes that hook. A tap on an item replaces SelectedItem.
 */
using quasaBex.App.Shared.Extensions;
using quasaBex.App.Shared.Models;
using quasaBex.SewingAssistant.Converters;
using quasaBex.SewingAssistant.Extensions;
using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Views;

using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class FabricSelectorContentViewControl : ContentView, System.ComponentModel.INotifyPropertyChanged
{
    /// <summary>
    /// Forwards the collection's own event args, but only when the first current selection is a
    /// SelectionData.
    /// </summary>
    public event EventHandler<SelectionChangedEventArgs> ItemSelected;
    /// <summary>
    /// Raised only by the ItemsSource and SelectedItem CLR setters; bindings call SetValue directly
    /// and skip them.
    /// </summary>
    public event System.ComponentModel.PropertyChangedEventHandler ItemPropertyChanged;

    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
        nameof(ItemsSource),
        typeof(IEnumerable<SelectionData>),
        typeof(FabricSelectorContentViewControl),
        null,
        BindingMode.OneWay);

    public IEnumerable<SelectionData> ItemsSource
    {
        get => (IEnumerable<SelectionData>)GetValue(ItemsSourceProperty);
        set
        {
            SetValue(ItemsSourceProperty, value);
            OnItemPropertyChanged(nameof(ItemsSource));
        }
    }

    private void OnItemPropertyChanged(string propertyName)
    {
        ItemPropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// TwoWay, so a tap that sets SelectedItem writes the new value back to the bound source.
    /// </summary>
    public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem),
            typeof(SelectionData),
            typeof(FabricSelectorContentViewControl),
            null,
            BindingMode.TwoWay);

    public SelectionData SelectedItem
    {
        get => (SelectionData)GetValue(SelectedItemProperty);
        set
        {
            SetValue(SelectedItemProperty, value);
            OnItemPropertyChanged(nameof(SelectedItem));
        }
    }

    public static readonly BindableProperty TitleProperty = BindableProperty.Create(
        nameof(Title),
        typeof(string),
        typeof(FabricSelectorContentViewControl),
        string.Empty,
        BindingMode.OneWay);

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public static readonly BindableProperty SubTitleProperty = BindableProperty.Create(
        nameof(SubTitle),
        typeof(string),
        typeof(FabricSelectorContentViewControl),
        string.Empty,
        BindingMode.OneWay);

    public string SubTitle
    {
        get => (string)GetValue(SubTitleProperty);
        set => SetValue(SubTitleProperty, value);
    }

    public static readonly BindableProperty SubTitleIconProperty = BindableProperty.Create(
        nameof(SubTitleIcon),
        typeof(string),
        typeof(FabricSelectorContentViewControl),
        string.Empty,
        BindingMode.OneWay);

    public string SubTitleIcon
    {
        get => (string)GetValue(SubTitleIconProperty);
        set => SetValue(SubTitleIconProperty, value);
    }

    public FabricSelectorContentViewControl()
    {
        InitializeComponent();
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Clearing the selection leaves CurrentSelection empty, so FirstOrDefault is null and
        // ItemSelected is not raised.
        if (e.CurrentSelection.FirstOrDefault() is SelectionData selectionData)
            ItemSelected?.Invoke(this, e);
    }

    public void LoadFabrics()
    {
        // Each call adds the handler once more, and each UnSubscribeEvents call removes one.
        collection.SelectionChanged += OnSelectionChanged;
        collection.SelectedItems.Clear();
        // ItemsSource must not be null. Items are changed in place: with SelectedItem ID 3, the
        // item with ID 3 gets isSelected true and all others false.
        List<SelectionData> items = ItemsSource.Select(f =>
        {
            if (f.ID == SelectedItem?.ID)
            {
                f.isSelected = true;
            }
            else
            {
                f.isSelected = false;
            }

            return f;
        }).ToList();

        // ToList runs the projection first, so every flag is set before the collection receives
        // the list.
        collection.ItemsSource = items;
        collection.SelectedItem = SelectedItem;
    }

    public void ScrollToTop()
    {
        // First throws when ItemsSource is empty; the scroll is animated.
        collection.ScrollTo(ItemsSource.First(), ScrollToPosition.Start, ScrollToPosition.MakeVisible, true);
    }

    public void UnSubscribeEvents()
    {
        collection.SelectionChanged -= OnSelectionChanged;
    }

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        SelectionData selectionData = e.Parameter as SelectionData;
        // Taps whose parameter is not a SelectionData are ignored. Tapping the item that is
        // already selected is also ignored, because it is the same reference.
        if ((selectionData is not null) && (selectionData != collection.SelectedItem))
        {
            SelectedItem = selectionData;
        }
    }
}
