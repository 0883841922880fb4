using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using Microsoft.Maui.Controls;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Services;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Services;
using System.Threading;
using Timer = System.Timers.Timer;

namespace quasaBex.Monitor.ViewModels
{
    /// <summary>
    /// MonitorPageViewModel provides a ViewModel for the MonitorPage.
    /// </summary>
    public class MonitorPageViewModel : ViewModelBase, INavigationParameterReceiver, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the MonitorPageViewModel class.
        /// </summary>
        public MonitorPageViewModel
        (
            IAnalytics analytics,
            INavigationService navigation,
            IApi api,
            IXamarinFormsDevice xamarinFormsDevice,
            II18n i18n
        ) : base(analytics)
        {
            _newStateSemaphore = new SemaphoreSlim(1, 1);
            _navigation = navigation;
            _api = api;
            _xamarinFormsDevice = xamarinFormsDevice;
            _i18n = i18n;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is getting machines.
        /// </summary>
        /// <value><c>true</c> if this instance is getting machines; otherwise, <c>false</c>.</value>
        public bool GettingMachines
        {
            get { return _gettingMachines; }
            private set { SetProperty(ref _gettingMachines, value); }
        }

        public bool _statusDialogOpen;

        /// <summary>
        /// Gets a value indicating whether the current machine is running.
        /// </summary>
        public bool IsRunning
        {
            get { return _isRunning; }
            private set { SetProperty(ref _isRunning, value); }
        }

        public ColorBlockViewModel CurrentColorBlock;

        public MachineStatusPageViewModel dialogViewModel;

        public ColorBlockViewModel PreviousColorBlock;

        public MachineStatus PreviousStatus;

        public MachineStatus Status;

        /// <summary>
        /// Gets the loading message.
        /// </summary>
        public string LoadingMessage
        {
            get
            {
                // Each text falls back to the English default wrapped in tildes when no i18n
                // service exists.
                string loading_message = _i18n?.GetString2(LanguageKeys.monitor_checking_machine_status, monitor_checking_machine_status, null) ?? "~" + monitor_checking_machine_status + "~";

                if (BeforeGettingMachines) return loading_message;
                if (GettingMachines) return loading_message;
                // A null collection is not treated as empty here. Only an empty fetched list shows
                // the no-machines text.
                if (Machines != null && Machines.Count == 0)
                {
                    return _i18n?.GetString2(LanguageKeys.monitor_no_machines_connected, monitor_no_machines_connected, null) ?? "~" + monitor_no_machines_connected + "~";
                }
                if (SelectedMachine == null)
                {
                    return _i18n?.GetString2(LanguageKeys.monitor_no_machines_selected, monitor_no_machines_selected, null) ?? "~" + monitor_no_machines_selected + "~";
                }
                return loading_message;
            }
        }

        /// <summary>
        /// Gets the machines.
        /// </summary>
        /// <value>The machines.</value>
        public ObservableRangeCollection<MachineDescription> Machines { get; } = new ObservableRangeCollection<MachineDescription>();

        /// <summary>
        /// Gets the color blocks of the thread palette.
        /// </summary>
        /// <value>The color blocks.</value>
        public ObservableRangeCollection<ColorBlockViewModel> ColorBlockVMs { get; } = new ObservableRangeCollection<ColorBlockViewModel>();

        /// <summary>
        /// Gets the refresh machines command.
        /// </summary>
        /// <value>The refresh machines command.</value>
        public IAsyncRelayCommand
        RefreshMachines
        {
            get
            {
                // A new command is created on every get, so the CanExecute state is not
                // re-evaluated automatically when GettingMachines changes.
                return new AsyncRelayCommand(RefreshMachinesAsync, () => !GettingMachines);
            }
        }

        /// <summary>
        /// Indicates whether the machines have not been fetched yet.
        /// </summary>
        public bool BeforeGettingMachines = true;

        /// <summary>
        /// Gets the selected machine.
        /// </summary>
        /// <value>The selected machine.</value>
        public MachineDescription
        SelectedMachine
        {
            get { return _selectedMachine; }
            private set { SetProperty(ref _selectedMachine, value); }
        }

        /// <summary>
        /// Gets the command that navigates back to the previous page.
        /// </summary>
        /// <value>The go back command.</value>
        public IAsyncRelayCommand GoBackCommand
        {
            get
            {
                return new AsyncRelayCommand(OnGoBackCommand);
            }
        }

        /// <summary>
        /// Gets the cant find machine pop up page command.
        /// </summary>
        /// <value>The cant find machine command.</value>
        public IAsyncRelayCommand CantFindMachineCommand
        {
            get
            {
                return new AsyncRelayCommand(OnCantFindMachinePopupPageCommand);
            }
        }

        /// <summary>
        /// Gets the select machine.
        /// </summary>
        /// <value>The select machine.</value>
        public IRelayCommand SelectMachine
        {
            get
            {
                return new RelayCommand<MachineDescription>(OnSelectMachine);
            }
        }

        /// <summary>
        /// Navigates back to the previous page.
        /// </summary>
        private async Task
        OnGoBackCommand()
        {
            await _navigation.NavigateAsync("..");
        }

        /// <summary>
        /// Called when the cant find machine pop up page command has been called.
        /// </summary>
        private async Task
        OnCantFindMachinePopupPageCommand()
        {
            await _navigation.NavigateAsync("CantFindMachinePopupPage");
        }

        /// <summary>
        /// Select the machine for monitoring. Track an event on how the user starts machine monitoring. 
        /// </summary>
        /// <param name="machine">Machine.</param>
        private void
        OnSelectMachine(MachineDescription machine)
        {
            // machine is dereferenced without a check, so a null parameter throws here.
            Analytics.TrackEvent("monitor_start", new Dictionary<string, object>
            {
                {"item_id", machine.productId}
            });
            SelectedMachine = machine;
        }

        public ICommand
        ShowSelectMachine
        {
            get
            {
                return new Command
                (
                    execute: () =>
                    {
                        _navigation.NavigateAsync
                        (
                            "MonitorMachineSelectionPopupPage",
                            new Dictionary<string, object>
                            {
                                { "Machines" , Machines },
                            }
                        );
                    }
                );
            }
        }

        /// <summary>
        /// Gets the time remaining.
        /// </summary>
        /// <value>The time remaining.</value>
        public TimeSpan TimeRemaining
        {
            get { return _timeRemaining; }
            private set { SetProperty(ref _timeRemaining, value); }
        }

        /// <summary>
        /// Gets the name of the screen.
        /// </summary>
        /// <value>The name of the screen.</value>
        protected override string ScreenName
        {
            get { return "monitor_page"; }
        }

        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public void
        Dispose()
        {
            if (_machinePollingTimer != null)
            {
                // Each handler is detached before the timer is stopped, so a tick already in
                // flight does not call back into a disposed view model through a stale
                // subscription.
                _machinePollingTimer.Elapsed -= GetMachines;
            }
            _machinePollingTimer?.Stop();
            _machinePollingTimer?.Dispose();
            _machinePollingTimer = null;

            if (_statusPollingTimer != null)
            {
                _statusPollingTimer.Elapsed -= GetMachineStatus;
            }
            _statusPollingTimer?.Stop();
            _statusPollingTimer?.Dispose();
            _statusPollingTimer = null;

            if (_timeRemainingTimer != null)
            {
                _timeRemainingTimer.Elapsed -= TimeRemainingTimerElapsed;
            }
            _timeRemainingTimer?.Stop();
            _timeRemainingTimer?.Dispose();
            _timeRemainingTimer = null;
        }

        public bool EqualStatus(MachineStatus a, MachineStatus b)
        {
            // Two nulls count as equal. A null a with a non-null b counts as not equal.
            return
                object.ReferenceEquals(a, b) ||
                a != null && a.Equals(b);
        }

        public bool SameColorBlockAndMode(MachineStatus a, MachineStatus b)
        {
            return
                object.ReferenceEquals(a, b) ||
                a != null && a.SameColorBlockAndMode(b);
        }

        /// <summary>
        /// Initialize this instance.
        /// </summary>
        public override void
        Initialize()
        {
            _machinePollingTimer = new Timer(8000);
            _machinePollingTimer.Elapsed += GetMachines;
            _machinePollingTimer.AutoReset = true;

            // The first status interval is the current statusPollingSpeed, which AdaptPollingSpeed
            // later changes between 500 and 3000 ms.
            _statusPollingTimer = new Timer(statusPollingSpeed);
            _statusPollingTimer.Elapsed += GetMachineStatus;
            _statusPollingTimer.AutoReset = true;

            // The countdown timer is created at field initialization with a 1 s interval, so only
            // its handler is attached here. It is started only by UpdateTimer.
            _timeRemainingTimer.Elapsed += TimeRemainingTimerElapsed;
            _timeRemainingTimer.AutoReset = true;

            // This fetches machines at once and then starts the machine polling timer.
            GetMachines(this, null);
            _machinePollingTimer.Start();
        }

        /// <summary>
        /// Called when navigated to.
        /// </summary>
        /// <returns>The navigated to.</returns>
        /// <param name="parameters">Parameters.</param>
        public Task
        OnNavigatedTo(Dictionary<string, object> parameters)
        {
            if (parameters.ContainsKey("SelectedMachine"))
            {
                SelectedMachine = parameters.GetValue<MachineDescription>("SelectedMachine");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Call after a property changed.
        /// </summary>
        /// <param name="args">Arguments.</param>
        protected override void
        OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            if (args.PropertyName == "SelectedMachine")
            {
                RaisePropertyChanged("LoadingMessage");

                // A selection change stops polling and clears the blocks first, so blocks from the
                // old machine are never mixed with the new one's.
                if (_statusPollingTimer?.Enabled == true)
                {
                    _statusPollingTimer.Stop();
                }

                ColorBlockVMs.Clear();

                if (SelectedMachine != null)
                {
                    // This polls the new machine immediately rather than waiting a full timer
                    // interval.
                    GetMachineStatus(null, null);
                    _statusPollingTimer?.Start();
                }
            }
        }

        private void AdaptPollingSpeed(MachineStatus status)
        {
            if (status is not null && status.DesignStitchNumber.HasValue && _statusPollingTimer is not null)
            {
                bool isSameNumberOfStitches = _stitchNumber == status.DesignStitchNumber.Value;

                // Adaptive polling interval. The same stitch number as the last poll means the
                // machine is idle or slow, so the interval grows by 250 ms. A new stitch number
                // halves the gap to 1000 ms. Starting at 3000 ms with progress: 3000 - (2000/2) =
                // 2000, then 1500, 1250, and so on. The result is then clamped to the 500..3000 ms
                // range.
                statusPollingSpeed += isSameNumberOfStitches ? +250 : -((statusPollingSpeed - 1000) / 2);
                statusPollingSpeed = Math.Max(statusPollingSpeed, 500);
                statusPollingSpeed = Math.Min(statusPollingSpeed, 3000);

                _statusPollingTimer.Interval = statusPollingSpeed;
                // Remember this poll's stitch number so the next call can tell whether the machine
                // made progress.
                _stitchNumber = status.DesignStitchNumber.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Gets the machines.
        /// </summary>
        /// <param name="source">Source.</param>
        /// <param name="e">Event Argument.</param>
        private void
        GetMachines(object source, ElapsedEventArgs e)
        {
            _xamarinFormsDevice.BeginInvokeOnMainThread(async () =>
            {
                await RefreshMachinesAsync();
            });
        }

        /// <summary>
        /// Gets the machine status.
        /// </summary>
        /// <param name="source">Source.</param>
        /// <param name="e">Event Argument.</param>
        private void
        GetMachineStatus(object source, ElapsedEventArgs e)
        {
            _xamarinFormsDevice.BeginInvokeOnMainThread(async () =>
            {
                RaisePropertyChanged("LoadingMessage");

                // The selected machine is captured once so that the API call uses the machine
                // chosen when this poll started, even if the selection changes during the await.
                var selectedMachine = SelectedMachine;

                if (SelectedMachine == null)
                {
                    return;
                }

                // The previous status is captured before the fetch. If the fetch throws, Status
                // keeps its old value, PreviousStatus becomes equal to it, and UpdateDialog then
                // treats this poll as no change.
                PreviousStatus = Status;
                
                try
                {
                    Status = await _api.GetMachineStatus(selectedMachine);
                }
                catch (Exception)
                {
                    await DisplayStatusDialog("server-error");
                }

                // This serializes the status update steps below. The semaphore is not reentrant,
                // so a second poll on the same thread waits until the first has released it. An
                // exception thrown before Release leaves the semaphore held.
                await _newStateSemaphore.WaitAsync();

                if (Status != null)
                {
                    // Order matters here. UpdateColorBlocks sets CurrentColorBlock and
                    // PreviousColorBlock. ScrollToColorBlock and UpdateDialog read those values,
                    // so they must run after it.
                    UpdateTimer(Status);
                    UpdateColorBlocks(Status);
                    ScrollToColorBlock();
                    AdaptPollingSpeed(Status);
                    await UpdateDialog();
                }
                
                _newStateSemaphore.Release();
            });
        }

        /// <summary>
        /// Refreshs the machines.
        /// </summary>
        /// <returns>The machines async.</returns>
        private async Task
        RefreshMachinesAsync()
        {
            // This guard prevents overlapping refreshes when the 8 s timer fires while a fetch is
            // still awaiting.
            if (GettingMachines)
            {
                return;
            }

            GettingMachines = true;
            RaisePropertyChanged("LoadingMessage");

            var machineDescriptions = await _api.GetMachinesAsync();

            // A null list means the fetch failed. The error dialog appears only on the very first
            // fetch, so later polling failures stay silent. Both flags are cleared so the loading
            // message moves on.
            if (machineDescriptions == null)
            {
                if (BeforeGettingMachines)
                {
                    await DisplayStatusDialog("server-error");
                }
                BeforeGettingMachines = GettingMachines = false;
                return;
            }

            // Only machines that accept a get-sewable message are kept. The comparison ignores
            // case through ToLower.
            machineDescriptions = machineDescriptions.Where
            (
                m => m.AcceptedMessages.Any(
                    x => x.Id.ToLower() == "get-sewable")
            ).ToList();

            if (machineDescriptions is not null)
            {
                Console.WriteLine("GetMachines");

                // Assure that a SewingMachine can only exist if it's corresponding
                // MachineDescription exists and vice versa. I.e. that we are tracking
                // changes to SewingMachines via MachineDescriptions.
                TransferState(machineDescriptions);
            }

            BeforeGettingMachines = false;
            GettingMachines = false;
            RaisePropertyChanged("LoadingMessage");
        }

        private void ScrollToColorBlock()
        {
            if (!SameColorBlockAndMode(PreviousStatus, Status))
            {
                if (ColorBlockVMs.Count() > 0)
                {
                    if (CurrentColorBlock != null)
                    {
                        // Invoked without a null check. If no handler is subscribed when the block
                        // or mode changes, this throws.
                        ScrollToEventEvent.Invoke(this, new ScrollToEventParameters
                        {
                            index = ColorBlockVMs.IndexOf(CurrentColorBlock)
                        });
                    }
                }
            }
        }

        public event EventHandler<ScrollToEventParameters> ScrollToEventEvent;

        public class ScrollToEventParameters
        {
            public int index;
        }

        /// <summary>
        /// Decreases the time remaining by one second. 
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event Argument.</param>
        private void
        TimeRemainingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            _xamarinFormsDevice.BeginInvokeOnMainThread(() =>
            {
                // Dispose may null the timer before this queued callback runs, so the check avoids
                // locking on null.
                if (_timeRemainingTimer == null) return;
                lock (_timeRemainingTimer)
                {
                    var timeRemaining = TimeRemaining.Add(TimeSpan.FromSeconds(-1));
                    // The countdown is clamped at zero so it never shows negative time.
                    TimeRemaining = timeRemaining > TimeSpan.Zero ? timeRemaining : TimeSpan.Zero;
                }
            });
        }

        /// <summary>
        /// Transfers the state. 
        /// </summary>
        /// <param name="newMachines">Machines.</param>
        private void
        TransferState(List<MachineDescription> newMachines)
        {
            // A snapshot is copied so the loop can remove items from Machines while iterating.
            List<MachineDescription> oldMachines = Machines.Select(item => item).ToList();

            // Gamla machines som inte längre är i lista tas bort
            foreach (MachineDescription machine in oldMachines)
            {
                // Machines are matched by clientId, not by reference. A machine that is gone is
                // removed, and if it was the selected one, the selection is cleared. Clearing the
                // selection stops status polling through OnPropertyChanged.
                if (newMachines.FindIndex(newMachine => newMachine.clientId == machine.clientId) == -1)
                {
                    Machines.Remove(machine);

                    if (SelectedMachine == machine)
                    {
                        SelectedMachine = null;
                    }
                }
            }

            // Listan uppdateras och nya läggs till
            int i = 0;
            foreach (MachineDescription machine in newMachines)
            {
                bool isNew = true;
                foreach (MachineDescription machineDescription in oldMachines)
                {
                    if (machineDescription.clientId == machine.clientId)
                    {
                        // Known machines keep their instance, and only the name is updated, so the
                        // existing selection and bindings stay valid.
                        machineDescription.name = machine.name;

                        Console.WriteLine("New name: " + machineDescription.name);

                        isNew = false;
                    }
                }

                // Add new machines
                if (isNew)
                {
                    // Math.Max with Count always yields Count, so new machines are appended at the
                    // end.
                    Machines.Insert(Math.Max(i, Machines.Count), machine);
                }
                i++;
            }
            RaisePropertyChanged("LoadingMessage");
        }

        private void
        UpdateColorBlocks(MachineStatus status)
        {
            _totalNumStitches = 0;
            CurrentColorBlock = null;
            _currentBlockNumStitches = null;
            PreviousColorBlock = null;

            if (status?.ColorBlocks != null)
            {
                ColorBlockViewModel previous = null;

                // This section is all about updating the thread palette, where we color the thread blocks according 
                // to what stitch nr the machine is currently on. 

                foreach (ColorBlock block in status.ColorBlocks)
                {
                    // An existing view model is reused when its ColorBlock equals the incoming
                    // block. This keeps bound UI items stable across polls instead of rebuilding
                    // the list.
                    var viewModel = ColorBlockVMs.FirstOrDefault(b => block.Equals(b?.ColorBlock));

                    // Onödigt om inte läggs till i status stitches, men bättre säkert än osäker.
                    if (viewModel == null)
                    {
                        viewModel = new ColorBlockViewModel(block, _i18n);
                        // The insert position comes from the block's own Index. That index must
                        // not exceed the current collection count, or the insert throws.
                        ColorBlockVMs.Insert((int)viewModel.ColorBlock.Index, viewModel);
                    }

                    _totalNumStitches += block.NumStitches ?? 0;

                    // UI
                    var isInProgress = viewModel.ColorBlock.Id == status.ColorBlockId;
                    if (isInProgress)
                    {
                        CurrentColorBlock = viewModel;
                        _currentBlockNumStitches = viewModel?.ColorBlock?.NumStitches;
                        // If the machine sits exactly on the last stitch counted so far, the
                        // current block itself counts as just finished. Otherwise the block before
                        // it is treated as the previous one.
                        PreviousColorBlock = (status.DesignStitchNumber == _totalNumStitches) ? CurrentColorBlock : previous;
                    }

                    // IsInProgress tells whether or not the current block is being processed by the machine.
                    viewModel.IsInProgress = isInProgress;

                    // IsComplete tells whether or not the current block is complete, which means if the machine
                    // is currently processing a block with a stitch nr higher then this blocks total stitch nr.
                    viewModel.IsComplete = status.DesignStitchNumber >= _totalNumStitches;

                    // CurrentStitch tells how many stitches the machine, has sewn in this block. Since we are 
                    // coloring the thread palette blocks according to the machines current processing status, we 
                    // want to take the following considerations: 
                    // If this block is the current one being processed, CurrentStitch equals ColorBlockStitchNumber. 
                    // If the block is not being processed and not completed
                    // CurrentStitch equals 0 and if not being processed but completed CurrentStitch equals NumStitches
                    // i.e. all the amounts of stitches in this block have been processed by the machine.
                    viewModel.CurrentStitch = isInProgress ? status.ColorBlockStitchNumber.GetValueOrDefault() :
                        viewModel.IsComplete ? viewModel.ColorBlock.NumStitches.GetValueOrDefault() : 0;

                    // Progress tells how much of the current block that has been processed by the machine. 
                    // If the block is currently being processed, Progress equals CurrentStitch divided by the total 
                    // number of stitches in the block. If the block is not being processed and not completed
                    // the  Progress equals 0 and if not being processed but completed Progress equals 1. 
                    viewModel.Progress = viewModel.IsInProgress ? (block.NumStitches > 0 ? status.ColorBlockStitchNumber.GetValueOrDefault() / (double)block.NumStitches.Value : 0) :
                        viewModel.IsComplete ? 1 : 0;

                    previous = viewModel;
                }
            }

            // When the embroidery is finished, no block may be in progress. In that case the last
            // block stands in as the previous block so that the final dialog logic still has one.
            if (status?.CurrentState == "embroidery-finished")
            {
                if (PreviousColorBlock == null && ColorBlockVMs.Count() > 0)
                {
                    PreviousColorBlock = ColorBlockVMs.Last();
                }
            }

            // Remove the zombies
            var numBlocks = status.ColorBlocks != null ? status.ColorBlocks.Count() : 0;
            var numBlocksVM = ColorBlockVMs.Count();
            if (numBlocks < numBlocksVM)
            {
                for (int i = numBlocksVM - 1; numBlocks <= i; --i)
                {
                    ColorBlockVMs.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Ensure that at most a single MachineStatus dialog is displayed.
        /// </summary> 
        public async Task<MachineStatusPageViewModel> EnsureOneOrZeroStatusDialogs(bool allowOneDialog)
        {
            // The loop pops modals until at most the allowed number of status dialogs remain. It
            // only counts status dialogs at the top of the modal stack, because TakeWhile stops at
            // the first other page.
            while (true)
            {
                var existingDialogs = _navigation.GetModalStack()
                    .TakeWhile(x => x?.BindingContext is MachineStatusPageViewModel)
                    .Select(x => x?.BindingContext as MachineStatusPageViewModel)
                    .ToList();

                if (existingDialogs.Count == 0)
                {
                    return null;
                }

                if (allowOneDialog && existingDialogs.Count == 1)
                {
                    // The remaining dialog is returned so the caller can reuse it with a new
                    // message instead of stacking another one.
                    return existingDialogs.Last();
                }

                await _navigation.GoBackAsync();
            }
        }

        private async Task
        DisplayStatusDialog(string currentState)
        {
            var parameters = new Dictionary<string, object>
            {
                {"MachineDescription", SelectedMachine},
                {"CurrentState", currentState},
                {"MonitorPageViewModel", this},
                {"PreviousStatePopup", false }
            };

            var existingDialog = await EnsureOneOrZeroStatusDialogs(allowOneDialog: true);
            if (existingDialog != null)
            {
                existingDialog.InitializeMessage(parameters);
            }
            else
            {
                await _navigation.NavigateAsync("MachineStatusPage", parameters);
            }
        }

        private async Task DisplayStatusDialogForPreviousState()
        {
            var parameters = new Dictionary<string, object>
            {
                {"MachineDescription", SelectedMachine},
                {"CurrentState", Status.CurrentState},
                {"MonitorPageViewModel", this},
                {"PreviousStatePopup", true }
            };

            var existingDialog = await EnsureOneOrZeroStatusDialogs(allowOneDialog: true);
            if (existingDialog != null)
            {
                existingDialog.InitializeMessage(parameters);
            }
            else
            {
                await _navigation.NavigateAsync("MachineStatusPage", parameters);
            }
        }

        private async Task UpdateDialog()
        {
            if (PreviousStatus == null)
            {
                return;
            }

            // When nothing changed but the machine is in an ordinary stitch-out state, any
            // leftover status dialog is closed.
            if (EqualStatus(PreviousStatus, Status))
            {
                if (Status?.CurrentState != null)
                {
                    if (IsIdleOrStitchOutState(Status?.CurrentState))
                    {
                        await EnsureOneOrZeroStatusDialogs(allowOneDialog: false);
                    }
                }
            }

            if (!EqualStatus(PreviousStatus, Status) && Status != null)
            {
                var state = Status.CurrentState;

                if (state != null)
                {
                    // Only these states open or refresh a dialog, and only on a status change. A
                    // repeated identical status does not reopen a dialog the user dismissed.
                    if
                    (
                        state.Equals("change-thread") ||
                        state.Equals("cut-thread") ||
                        state.Equals("flip-hoop") ||
                        state.Equals("flip-hoop-and-change-thread") ||
                        state.Equals("turn-hoop") ||
                        state.Equals("turn-hoop-and-change-thread") ||
                        state.Equals("embroidery-finished") ||
                        state.Equals("thread-breakage") ||
                        state.Equals("embroidery-stopped") ||
                        state.Equals("embroidery-stopped-by-user") ||
                        state.Equals("bobbin-empty")
                    )
                    {
                        await DisplayStatusDialog(state);
                    }
                }

                if (state != null)
                {
                    if (IsIdleOrStitchOutState(state))
                    {
                        await EnsureOneOrZeroStatusDialogs(allowOneDialog: false);
                    }
                }

                if (PreviousColorBlock != null)
                {
                    // This detects the start of a new block: either no block is in progress, or
                    // the first stitch of the current block. Stop and error states are excluded
                    // because they have their own dialogs.
                    if (CurrentColorBlock == null || CurrentColorBlock.CurrentStitch == 1)
                    {
                        if (
                            "thread-breakage" != state &&
                            "embroidery-stopped" != state &&
                            "embroidery-stopped-by-user" != state &&
                            "bobbin-empty" != state)
                        {
                            // A dialog for the previous state is shown only when leaving a ribbon
                            // block for a non-ribbon block.
                            if (PreviousColorBlock.ColorBlock?.Type == ColorBlockType.ribbon && CurrentColorBlock?.ColorBlock.Type != ColorBlockType.ribbon)
                            {
                                await DisplayStatusDialogForPreviousState();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This returns true for the normal running or idle states, for which no status dialog
        /// should remain open.
        /// </summary>
        internal static bool IsIdleOrStitchOutState(string state)
        {
            return state != null && (state.Equals("idle") ||
                state.Equals("embroidery-stitchout-enter") ||
                state.Equals("embroidery-stitchout-update") ||
                state.Equals("embroidery-stitchout-color-block-list-changed") ||
                state.Equals("embroidery-stitchout-exit"));
        }

        /// <summary>
        /// Sets the time remaining according to the status object. Prevent starting a timer that has already ticked passed its 
        /// estimated stop time, i.e. only set the time remaining if the block that is being processed has less stitches left 
        /// than the total number in the block. This will avoid starting timers for a block with no stitches left, which in the 
        /// case of some short mono thread blocks will incorrectly show the time remaining before stopping to change thread. 
        /// </summary>
        /// <param name="status">Status.</param>
        private void UpdateTimer(MachineStatus status)
        {
            if (status?.ColorBlocks != null)
            {
                // Requiring ColorBlockStitchNumber above 1 keeps the countdown from starting at
                // the first stitch of a block. A missing (null) estimate or stitch number makes
                // this false, which stops the countdown.
                var estimatedTimeToNextStop = status.EstimatedTimeToNextStopInSeconds > 0 && status.ColorBlockStitchNumber > 1;

                if (_timeRemainingTimer != null && estimatedTimeToNextStop)
                {
                    lock (_timeRemainingTimer)
                    {
                        _timeRemainingTimer.Stop();

                        var currentBlock = status.ColorBlocks.FirstOrDefault(b => b.Id == status.ColorBlockId);
                        IsRunning = currentBlock != null;

                        if (IsRunning)
                        {
                            // The estimate is scaled by the fraction of the block still unsewn.
                            // With a 120 s estimate, 1000 stitches and stitch 250, this is 120 *
                            // 750 = 90000. Divided by 1000 it gives 90, so the countdown shows 90
                            // s.
                            double totalNumStitchesLeft = status.EstimatedTimeToNextStopInSeconds.Value * (currentBlock.NumStitches.Value - status.ColorBlockStitchNumber.Value);
                            // Ceiling rounds a partial second up, so the countdown never reads 0
                            // while stitches remain.
                            TimeRemaining = TimeSpan.FromSeconds(Math.Ceiling(totalNumStitchesLeft / currentBlock.NumStitches.Value));

                            // The countdown value is refreshed even for a paused machine, but it
                            // only ticks while the status says the machine is running.
                            if (status.IsRunning)
                            {
                                _timeRemainingTimer.Start();
                            }
                        }
                    }
                }
                else
                {
                    IsRunning = false;
                    _timeRemainingTimer?.Stop();
                }
            }
        }

        private readonly IApi _api;
        private readonly INavigationService _navigation;
        private readonly IXamarinFormsDevice _xamarinFormsDevice;
        private readonly SemaphoreSlim _newStateSemaphore;
        private readonly II18n _i18n;
        private bool _gettingMachines;
        private MachineDescription _selectedMachine;
        private long _stitchNumber;
        private TimeSpan _timeRemaining;
        private long? _currentBlockNumStitches;
        private Timer _machinePollingTimer;
        private Timer _statusPollingTimer;
        private long _totalNumStitches;
        private bool _isRunning;
        private Timer _timeRemainingTimer = new Timer(1000);

        private static string monitor_no_machines_connected = "No machines connected to CYVARIX";
        private static string monitor_no_machines_selected = "No machine selected";
        private static string monitor_checking_machine_status = "Checking machine status...";

        /// <summary>
        /// This is the status polling interval in milliseconds, kept between 500 and 3000 by
        /// AdaptPollingSpeed.
        /// </summary>
        public int statusPollingSpeed = 3000;
    }
}
