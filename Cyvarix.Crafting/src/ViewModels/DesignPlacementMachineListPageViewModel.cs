/*
 * Lists the machines that accept the "load-embedded-hoop-background" message and polls the API
 * every 30 seconds while the page is shown. OnNavigatedTo sets the shown flag and refreshes.
 * RefreshAsync stops the timer around each call and restarts it only while the flag is set.
 * OnNavigatedFrom and Destroy clear the flag and stop the timer. InitializeAsync attaches the tick
 * handler; without that call the timer ticks but never refreshes. Selecting a machine opens the
 * camera page, passing the machine under the key "MachineDescription".
 */
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Views;
using quasaBex.App.Shared.Services;

namespace Cyvarix.Crafting.ViewModels;

public class DesignPlacementMachineListPageViewModel : ViewModelBase, INavigationParameterReceiver, INavigatedFrom
{
	private readonly IApi _api;
	private readonly INavigationService _navigation;
	/// <summary>
	/// 30 seconds becomes 30000 ms, because the timer takes its interval in milliseconds. A timer
	/// built this way starts out stopped, and RefreshAsync starts it.
	/// </summary>
	private readonly System.Timers.Timer _refreshTimer = new System.Timers.Timer(TimeSpan.FromSeconds(30).TotalMilliseconds);
	private ICollection<MachineDescription> _machines;
	/// <summary>
	/// Starts true, so the view shows busy until the first refresh finishes.
	/// </summary>
	private bool _isBusy = true;
	/// <summary>
	/// Read in RefreshAsync's finally block to decide whether polling resumes.
	/// </summary>
	private bool _isShown;

	public DesignPlacementMachineListPageViewModel(IAnalytics analytics, INavigationService navigation, IApi api) : base(analytics)
	{
		_navigation = navigation;
		_api = api;
	}

	public bool IsBusy
	{
		get => _isBusy;
		private set => SetProperty(ref _isBusy, value);
	}

	public ICollection<MachineDescription> Machines
	{
		get => _machines;
		private set => SetProperty(ref _machines, value);
	}

	protected override string ScreenName => "design_placement_machine_list";

	/// <summary>
	/// Each read of this property builds a new command instance.
	/// </summary>
	public IAsyncRelayCommand RefreshMachines => new AsyncRelayCommand(RefreshAsync);
	
	public IAsyncRelayCommand<MachineDescription> SelectMachine => new AsyncRelayCommand<MachineDescription>(OnSelectMachine);

	public Task InitializeAsync()
	{
		_refreshTimer.Elapsed += OnRefreshTimerElapsed;
		return Task.CompletedTask;
	}

	public IAsyncRelayCommand GoBackCommand => new AsyncRelayCommand(OnGoBackCommand);
    
	public IAsyncRelayCommand CantFindMachinePopupPageCommand => 
		new AsyncRelayCommand(OnCantFindMachinePopupPageCommand);
	
	public IAsyncRelayCommand DesignPlacementHelpPageCommand => 
		new AsyncRelayCommand(OnDesignPlacementHelpPageCommand);
    
	private async Task OnGoBackCommand() => await _navigation.NavigateAsync("..");
	private async Task OnCantFindMachinePopupPageCommand() => await _navigation.NavigateAsync("CantFindMachinePopupPage");
	private async Task OnDesignPlacementHelpPageCommand() => await _navigation.NavigateAsync(nameof(DesignPlacementHelpPage));

	public void Destroy()
	{
		// Cleared first, so a refresh still in progress does not restart the timer in its finally
		// block.
		_isShown = false;
		if (_refreshTimer != null)
		{
			_refreshTimer.Stop();
			_refreshTimer.Elapsed -= OnRefreshTimerElapsed;
			_refreshTimer.Dispose();
		}
	}

	/// <summary>
	/// Elapsed is a synchronous event, so the handler is async void. System.Timers.Timer raises it
	/// on a thread-pool thread unless a SynchronizingObject is set.
	/// </summary>
	private async void OnRefreshTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
	{
		await RefreshAsync();
	}

	private async Task OnSelectMachine(MachineDescription machine)
	{
		// Busy stays set while navigation runs, so the view can block repeated taps.
		IsBusy = true;
		
		await _navigation.NavigateAsync(nameof(DesignPlacementCameraPage), new Dictionary<string, object>{
			{ nameof(MachineDescription), machine }
		});
		
		IsBusy = false;
	}

	/// <summary>
	/// The timer is stopped during the request so refreshes never overlap, and restarted in finally
	/// while the page is shown, so polling continues even after a failed call.
	/// </summary>
	private async Task RefreshAsync()
	{
		try
		{
			IsBusy = true;
			_refreshTimer.Stop();
			// If the call or the filter throws, the empty catch leaves Machines at its previous
			// value.
			var machines = await _api.GetMachinesAsync();
			// Lower-casing the Id makes the match case-insensitive, so a message with Id
			// "Load-Embedded-Hoop-Background" still keeps its machine.
			Machines = machines.Where(m => m.AcceptedMessages.Any(x => x.Id.ToLower() == "load-embedded-hoop-background")).ToArray();
		}
		catch
		{
		}
		finally
		{
			if (_isShown) _refreshTimer.Start();
			
			IsBusy = false;
		}
	}

	public async Task OnNavigatedTo(Dictionary<string, object> parameters)
	{
		// Set before refreshing, so the finally block in RefreshAsync starts the polling timer.
		_isShown = true;
		await RefreshAsync();
	}

	public Task OnNavigatedFrom(NavigationType navigationType)
	{
		_isShown = false;
		// Stops polling; a refresh already running sees the cleared flag and does not restart the
		// timer.
		_refreshTimer.Stop();
		return Task.CompletedTask;
	}
}
