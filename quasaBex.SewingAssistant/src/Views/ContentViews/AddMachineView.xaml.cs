/*
 * Shows a list of machines in a collection view, marks one as active, and reports picks and
 * add-button taps to the host through two events. The host sets ItemsSource and SelectedItem, then
 * calls LoadMachines to wire handlers, fill the list and mark the selected machine active.
 * UnsubscribeEvents removes those handlers.
 */
using quasaBex.App.Shared.Extensions;
using quasaBex.App.Shared.Models;
using quasaBex.SewingAssistant.Extensions;
using quasaBex.SewingAssistant.Models;
using System.Collections;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class AddMachineView : ContentView
{
    public event EventHandler<SelectionChangedEventArgs>? ItemSelected;
    public event EventHandler<EventArgs>? MachineAdded;

    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(
            nameof(ItemsSource),
            typeof(IEnumerable<Machine>),
            typeof(AddMachineBottomSheet));

    public static readonly BindableProperty SelectedItemProperty =
        BindableProperty.Create(
            nameof(SelectedItem),
            typeof(Machine),
            typeof(AddMachineBottomSheet));

    public IEnumerable<Machine> ItemsSource
    {
        get => (IEnumerable<Machine>)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public Machine SelectedItem
    {
        get => (Machine)GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    public AddMachineView()
    {
        InitializeComponent();
    }

    private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Only a Machine as the first current selection counts. An empty selection is ignored and
        // raises no event.
        if (e.CurrentSelection.FirstOrDefault() is Machine newSelectedMachine)
        {
            SetActiveMachine(newSelectedMachine);

            ItemSelected?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Each call adds the handlers again, so pair every call with UnsubscribeEvents to keep one
    /// subscription per event.
    /// </summary>
    public void LoadMachines()
    {
        // Subscribe and clean setup
        collection.SelectionChanged += OnSelectionChanged;
        addButtonGesture.Tapped += OnMachineAddClicked;
        collection.SelectedItems.Clear();

        // Set machines
        collection.ItemsSource = ItemsSource;

        // Set the specific machine as active
        SetActiveMachine(SelectedItem);

        // Set the selected item
        collection.SelectedItem = SelectedItem;
    }

    /// <summary>
    /// Needs collection.ItemsSource already set, since a null list makes the foreach throw.
    /// Machines equal to selectedMachine by == get IsActive true and all others false, so null
    /// clears every flag.
    /// </summary>
    private void SetActiveMachine(Machine selectedMachine)
    {
        foreach (Machine item in collection.ItemsSource)
        {
            item.IsActive = item == selectedMachine;
        }
    }

    public void UnsubscribeEvents()
    {
        collection.SelectionChanged -= OnSelectionChanged;
        addButtonGesture.Tapped -= OnMachineAddClicked;
    }

    private void OnMachineAddClicked(object? sender, EventArgs e)
    {
        MachineAdded?.Invoke(this, EventArgs.Empty);
    }

    private void collection_Loaded(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Routes a tapped Machine through the collection's SelectedItem, so activation and
    /// ItemSelected come from the selection-change path.
    /// </summary>
    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        if (e.Parameter is Machine machine)
        {
            collection.SelectedItem = machine;
        }
    }
}
