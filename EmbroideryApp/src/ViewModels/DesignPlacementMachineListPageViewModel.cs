/*
 * Lists the machines that accept the "load-embedded-hoop-background" message and reloads that list
 * on entry, then every 30 seconds while the page is shown. OnNavigatedTo sets the shown flag and
 * calls RefreshAsync. Each refresh stops the timer during the request and restarts it only if the
 * page is still shown, so stopping in OnNavigatedFrom ends the polling. InitializeAsync must run
 * first, because it attaches the timer handler; without it, ticks refresh nothing. A chosen
 * machine goes to the camera page under the "MachineDescription" key, and Destroy detaches and
 * disposes the timer.
 */
using System.Timers;
using quasaBex.App.Shared.Services;
using EmbroideryApp.Services;
using EmbroideryApp.Models;
using CommunityToolkit.Mvvm.Input;

namespace EmbroideryApp.ViewModels
{
    public class DesignPlacementMachineListPageViewModel : ViewModelBase, INavigationParameterReceiver, INavigatedFrom
    {
        private readonly IApi _api;
        private readonly INavigationService _navigation;
        /// <summary>
        /// The interval is 30 s, given in milliseconds (30000). The timer is not started here;
        /// RefreshAsync starts it.
        /// </summary>
        private readonly System.Timers.Timer _refreshTimer = new(TimeSpan.FromSeconds(30).TotalMilliseconds);
        /// <summary>
        /// Starts true, so the page shows as busy until the first refresh finishes.
        /// </summary>
        private bool _isBusy = true;
        private bool _isShown;
        private ICollection<MachineDescription> _machines;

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
        public IAsyncRelayCommand RefreshMachines => new AsyncRelayCommand(RefreshAsync);

        public IAsyncRelayCommand<MachineDescription> SelectMachine => new AsyncRelayCommand<MachineDescription>(OnSelectMachine);
        public Task InitializeAsync()
        {
            _refreshTimer.Elapsed += OnRefreshTimerElapsed;
            return Task.CompletedTask;
        }


        public IAsyncRelayCommand GoBackCommand => new AsyncRelayCommand(OnGoBackCommand);
        public IAsyncRelayCommand CantFindMachinePopupPageCommand => new AsyncRelayCommand(OnCantFindMachinePopupPageCommand);
        public IAsyncRelayCommand DesignPlacementHelpPageCommand => new AsyncRelayCommand(OnDesignPlacementHelpPageCommand);

        private async Task OnGoBackCommand() => await _navigation.NavigateAsync("..");

        private async Task OnCantFindMachinePopupPageCommand() => await _navigation.NavigateAsync("CantFindMachinePopupPage");
        
        private async Task OnDesignPlacementHelpPageCommand() => await _navigation.NavigateAsync("DesignPlacementHelpPage");

        public void Destroy()
        {
            // Clearing the flag first keeps a refresh that is already in flight from calling Start
            // on the timer after it has been disposed.
            _isShown = false;
            if (_refreshTimer is not null)
            {
                _refreshTimer.Stop();
                _refreshTimer.Elapsed -= OnRefreshTimerElapsed;
                _refreshTimer.Dispose();
            }
        }
        /// <summary>
        /// This is async void because Elapsed is an event. System.Timers.Timer raises it on a
        /// thread-pool thread unless a synchronizing object is set.
        /// </summary>
        private async void OnRefreshTimerElapsed(object sender, ElapsedEventArgs e)
        {
            await RefreshAsync();
        }
        private async Task OnSelectMachine(MachineDescription machine)
        {
            IsBusy = true;
            await _navigation.NavigateAsync("DesignPlacementCameraPage", new Dictionary<string, object> { { "MachineDescription", machine } });
            IsBusy = false;
        }

        private async Task RefreshAsync()
        {
            try
            {
                IsBusy = true;
                // Stopping before the request means no tick fires while it is pending, so a slow
                // response cannot stack further refreshes.
                _refreshTimer.Stop();
                var response = await _api.GetMachinesAsync();
                // Ids are lower-cased before comparing, so "Load-Embedded-Hoop-Background" also
                // matches. On any failure Machines keeps its previous value, which is null before
                // the first successful load.
                Machines = response.Where(m => m.AcceptedMessages.Any(x => x.Id.ToLower() == "load-embedded-hoop-background")).ToArray();
            }
            catch (Exception) { }
            finally
            {
                if (_isShown) _refreshTimer.Start();
                IsBusy = false;
            }
        }

        public async Task OnNavigatedTo(Dictionary<string, object> parameters)
        {
            _isShown = true;
            await RefreshAsync();
        }

        public Task OnNavigatedFrom(NavigationType navigationType)
        {
            _isShown = false;
            _refreshTimer.Stop();   
            return Task.CompletedTask;
        }
    }
}
