/*
 * Gives the page a parameterless constructor whose only step is calling InitializeComponent to
 * build its components.
 */
using quasaBex.App.Shared.Infrastructure;
using quasaBex.App.Shared.Services;
using quasaBex.Monitor.ViewModels;

namespace quasaBex.Monitor.Views;

public partial class MonitorPage
{

	#region Constructor

	public MonitorPage()
	{
		InitializeComponent();
	}

	#endregion

}
