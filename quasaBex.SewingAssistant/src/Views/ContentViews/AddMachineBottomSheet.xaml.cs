/*
 * A bottom sheet that passes a machine list and the current selection to its embedded machine
 * view, then re-raises that view's selection and add events with itself as sender. Callers set
 * ItemsSource and SelectedItem before calling LoadMachines.
 */
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.ViewModels;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class AddMachineBottomSheet : BaseBottomSheet
{
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
    nameof(ItemsSource),
    typeof(IEnumerable<Machine>),
    typeof(AddMachineBottomSheet));

    public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
    nameof(SelectedItem),
    typeof(Machine),
    typeof(AddMachineBottomSheet));

	public event EventHandler<SelectionChangedEventArgs>? ItemSelected;
    public event EventHandler<EventArgs>? MachineAdded;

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

	public AddMachineBottomSheet()
	{
		InitializeComponent();

        // Binds the XAML to this sheet's own bindable properties.
        BindingContext = this;
	}

	public void LoadMachines()
	{
		// Values are copied once here, so later changes to ItemsSource or SelectedItem reach the
		// inner view only on the next call.
		addMachineView.ItemsSource = ItemsSource;
		addMachineView.SelectedItem = SelectedItem;

		addMachineView.LoadMachines();

		// Handlers are attached on each call, and each one re-raises the inner event with this
		// sheet as sender.
		addMachineView.ItemSelected += (_, e) => ItemSelected?.Invoke(this, e);
		addMachineView.MachineAdded += (_, _) => MachineAdded?.Invoke(this, EventArgs.Empty);
	}
}
