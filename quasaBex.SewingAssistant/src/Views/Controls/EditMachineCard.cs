namespace quasaBex.SewingAssistant.Views.Controls;

/// <summary>Card to edit the name of the machine it is bound to.</summary>
public class EditMachineCard : ContentView
{
    private readonly Entry machineName = new();

    public EditMachineCard() => Content = machineName;

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        ResetMachineName();
    }

    /// <summary>Drops an unsaved name: the entry shows the bound machine's name again.</summary>
    public void ResetMachineName() => machineName.Text = (BindingContext as Models.Machine)?.Name;
}
