/*
 * Bottom sheet that binds its XAML to its own selected-machine property and re-raises the inner
 * delete view's request as its own DeleteMachine event.
 */
namespace quasaBex.SewingAssistant.Views.ContentViews;

using quasaBex.SewingAssistant.Models;

public partial class MoreMachineBottomSheet : BaseBottomSheet
{
    public static readonly BindableProperty SelectedMachineProperty = BindableProperty.Create(nameof(SelectedMachine), typeof(Machine), typeof(MoreMachineBottomSheet));

    public MoreMachineBottomSheet()
	{
		InitializeComponent();
        BindingContext = this;
        // Forwarding swaps the sender, so subscribers receive this sheet rather than the inner
        // view.
        deletemachineView.DeleteMachine += (_, _) => DeleteMachine?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler<EventArgs>? DeleteMachine;

    public Machine? SelectedMachine
    {
        get => (Machine)GetValue(SelectedMachineProperty);
        set => SetValue(SelectedMachineProperty, value);
    }
}
