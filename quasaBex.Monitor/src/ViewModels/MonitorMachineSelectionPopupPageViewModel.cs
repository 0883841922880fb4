/*
 * Shows the machines passed in the "Machines" navigation parameter and returns the chosen one to
 * the previous page. The choice travels as the "SelectedMachine" parameter of the back navigation.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using quasaBex.App.Shared.Services;
using Microsoft.Maui.Controls;

namespace quasaBex.Monitor.ViewModels;

public class MonitorMachineSelectionPopupPageViewModel : ViewModelBase
{
    private readonly INavigationService _navigation;
    
    private ICollection<MachineDescription> _machines;
    
    public MonitorMachineSelectionPopupPageViewModel(IAnalytics analytics, INavigationService navigation) : base (analytics)
    {
        this._navigation = navigation;
    }

    public Task InitializeAsync()
    {
        // The lookup result is not checked, so Machines takes whatever the out value holds, even
        // when the key is absent.
        _navigation.GetParameters().TryGetValue("Machines", out ICollection<MachineDescription> machines);

        this.Machines = machines;

        return Task.CompletedTask;
    }

    public ICollection<MachineDescription> Machines
    {
        get => _machines;
        private set => SetProperty(ref _machines, value);
    }

    public ICommand SelectMachine 
    {
        get
        {
            // Builds a new Command on every read of SelectMachine. The command navigates back with
            // the tapped machine, which may be null if the binding supplies none.
            return new Command<MachineDescription>(async (machine) =>
            {
                await _navigation.GoBackAsync(new Dictionary<string, object>
                {
                    { "SelectedMachine", machine }
                });
            });
        }
    }

    protected override string ScreenName => "monitor_machine_selection";
}
