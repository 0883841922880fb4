/*
 * Builds the monitor page's markup and binds it to a view model that receives the machine and
 * message services.
 */
using quasaBex.Monitor.ViewModels;
using quasaBex.App.Shared.Services;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting;
using Microsoft.Extensions.DependencyInjection;

namespace quasaBex.Monitor.Views;
public partial class MonitorPage : ContentPage
{
    public MonitorPage()
    {
        InitializeComponent();
        // The ! only silences nullable warnings, so an unregistered service still reaches the view
        // model as null.
        BindingContext = new MonitorViewModel(ServiceProvider.GetService<IMachineService>()!, ServiceProvider.GetService<IMessageService>()!);
    }
}
