/*
 * Builds the monitor page from its layout, then asks the view model's back and refresh commands to
 * recheck whether they can run.
 */
using Cyvarix.Crafting.Services;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using quasaBex.Monitor.ViewModels;
using quasaBex.Monitor.Core;
using quasaBex.App.Shared.Helpers;

namespace quasaBex.Monitor.Views;


public partial class MonitorPage : ContentPage
{

    public MonitorPage()
	{
		// Runs first so a BindingContext set while loading is seen; if it is null or another type,
		// both notifications are skipped.
		InitializeComponent();
        (BindingContext as MonitorPageViewModel)?.GoBackCommand.NotifyCanExecuteChanged();
        (BindingContext as MonitorPageViewModel)?.RefreshMachines.NotifyCanExecuteChanged();

    }
}
