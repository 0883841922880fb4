/*
 * Builds and runs a step-by-step project reader for a sewing project and keeps it in step with a
 * connected machine. On navigation it turns the provider's abstract, material list and step pages
 * into ProjectStep items for a carousel. Page changes made by the user raise a short-lived
 * counter, which lets OnCarouselPositionChanged send a debounced step change to the machine. A
 * five-second dispatcher timer polls machine status and moves the carousel when the machine
 * reports a new step, unless that counter is raised. Bottom sheets let the user pick a fabric
 * (which rebuilds every page), a target machine, or a stitch or embroidery asset to load. The
 * nested Automation class steps through pages by itself on a timer.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Extensions;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Services;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.ProjectReader.Models;
using quasaBex.ProjectReader.Views;
using quasaBex.ProjectReader.Views.ContentViews;
using quasaBex.ProjectReader.Views.ContentViews.BottomSheets;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Views.ContentViews;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using The49.Maui.BottomSheet;
namespace quasaBex.ProjectReader.ViewModels;

public partial class ProjectReaderViewModel : ViewModelBase, INavigationParameterReceiver {
	#region private
	/// <summary>
	/// Both the outgoing step change (SendChangeStepToMachine) and the machine-driven carousel move
	/// (MoveCarouselToPositionFromMachineDebounced) debounce on this one channel, so a newer
	/// request of either kind cancels a pending one of the other.
	/// </summary>
	const string DebounceChannel_ChangeStepToMachine = "DebounceChannel_ChangeStepToMachine";
	const string DebounceChannel_ChangeStepFromMachine = "DebounceChannel_ChangeStepFromMachine";
	/// <summary>
	/// Maps fabric IDs to icon glyph strings; GetFabricListsForTheProject copies the match into
	/// SelectionData.Image, leaving it null for an ID not listed here.
	/// </summary>
	public Dictionary<string, string> FabricIdImageLookup = new Dictionary<string, string>
			{
				{"WovenLight", "\uea7d"},
				{"WovenMedium", "\uea7e"},
				{"WovenHeavy", "\uea7c"},
				{"StretchMedium", "\uea7B"},
				{"StretchLight", "\uea7a"},
				{"StretchHeavy", "\uea79"},
				{"Vinyl", "\ueaf6" },
				{ "Leather", "\ueaf5" },
			};
	/// <summary>
	/// Per debounce channel, the token sources of pending delayed actions; after each Debounce call
	/// a channel's list holds only the newest source.
	/// </summary>
	Dictionary<string, List<CancellationTokenSource>> _channels = new();
	/// <summary>
	/// Single-slot gate for LearningDoneAsync, so a second tap cannot start a second modal pop.
	/// </summary>
	SemaphoreSlim doneBtnSemaphoreSlim = new SemaphoreSlim(1, 1);
	/// <summary>
	/// Strong references to every image byte array handed to MakeStreamImageOnVMBackBytes; the
	/// ImageSource itself holds only a weak reference, so these keep the bytes alive while the view
	/// model lives.
	/// </summary>
	List<byte[]> _imgBytesContainer = new List<byte[]>();

	/// <summary>
	/// Null means polling is not running; StartMachineStatusCheckingTimerIfNeeded relies on this to
	/// avoid creating a second timer.
	/// </summary>
	IDispatcherTimer? _timerSyncAppToMachinePage;
	readonly INavigationService _navigationService;
	readonly IAnalytics _analytics;
	readonly IProjectInformationProvider _projectInformationProvider;
	CommonSelectorBottomSheet fabricSelectionBottomSheet;
	readonly IFabricRepository _fabricRepository;
	readonly IStringLocalization _stringLocalization;
	readonly IMachineRepository _machineRepository;
	readonly IHtmlConverter _htmlConverter;
	private readonly IProjectReaderMachines _projectReaderMachines;
	readonly IMachineCommunicationAPI _machineComms;
	readonly IPressTouchEvents _pressTouchEvents;
	readonly IFabricSorter _fabricSorter;
	SendToMachineBottomSheet? sendToMachineBottomSheet;
	SingleAssetsBottomSheet? _singleAssetsBottomSheet;
	AssetsBottomSheet? _assetsBottomSheet;
	/// <summary>
	/// Greater than zero for two seconds after a user-driven page change; while raised it allows
	/// sending the step to the machine and blocks machine-driven carousel moves. Overlapping
	/// presses stack.
	/// </summary>
	int _changeStepByButtonCounter;
	/// <summary>
	/// Non-zero while CarouselPositionChangeScope is running its action.
	/// </summary>
	int _isCarouselPositionChangeCounter;
	#endregion
	/// <summary>
	/// Read by Automation to decide whether to go forward or back.
	/// </summary>
	public int CurrentPage => CarouselPosition;
	/// <summary>
	/// Runs func once after the delay unless another call on the same channel arrives first.
	/// Example: calls at 0 ms and 500 ms with 1000 ms each cancel the first, so func runs once at
	/// about 1500 ms. func runs on a thread-pool thread, so callers that touch the UI must marshal
	/// to the main thread themselves.
	/// </summary>
	private void Debounce(System.Action func, string channel, int milliseconds = 1000) {
		CancellationTokenSource? cancelTokenNew = null;

		// Serializes channel updates, since calls come both from the UI thread and from timer
		// continuations.
		lock (this) {
			if (!_channels.TryGetValue(channel, out var _)) {
				_channels[channel] = new List<CancellationTokenSource>();
			}

			var _cancelTokenSrc = _channels[channel];
			var toRemove = new HashSet<CancellationTokenSource>();
			// cancelTokenNew is still null here, so the filter passes every existing source; all
			// pending actions on the channel are cancelled and dropped. Exceptions from Cancel are
			// swallowed.
			foreach (var c in _cancelTokenSrc.Where(x => x != cancelTokenNew)) {
				try {
					c.Cancel();
				} catch (Exception) { }
				toRemove.Add(c);
			}

			_cancelTokenSrc = _cancelTokenSrc.Where(x => !toRemove.Contains(x)).ToList();

			cancelTokenNew = new CancellationTokenSource();
			_cancelTokenSrc.Add(cancelTokenNew);

			_channels[channel] = _cancelTokenSrc;
		}

#pragma warning disable CS8602
		// A cancelled delay ends in the Canceled state, so only an uncancelled delay reaches func.
		Task.Delay(milliseconds, cancelTokenNew.Token).ContinueWith((t) => {
			if (t.Status == TaskStatus.RanToCompletion)
				func();
		}, TaskScheduler.Default);
#pragma warning restore CS8602
	}

	/// <summary>
	/// Item count of the carousel, set before the position changes so the page label and button
	/// states use the new count.
	/// </summary>
	int carouselCount;

	[ObservableProperty]
	string _carouselHeading;

	[ObservableProperty]
	int _carouselPosition = -1;

	[ObservableProperty]
	bool _prevLessonEnabled;

	[ObservableProperty]
	bool _nextLessonEnabled = true;

	[ObservableProperty]
	string _carouselPageNo;

	[ObservableProperty]
	string selectedProjectNumber;

	[ObservableProperty]
	string selectedMachineID;

	[ObservableProperty]
	bool showMachineSyncButton;

	[ObservableProperty]
	bool showAssetsButton;

	[ObservableProperty]
	bool _isMachineSyncedToProject;

	[ObservableProperty]
	bool _isMachineSynced;

	/// <summary>
	/// Example: value 2 with 10 items gives "03 / 10" with both buttons enabled; value 9 disables
	/// Next. A touch or press under two seconds ago marks the change as user-driven; the lesson
	/// commands call Pressed() just before setting the position for this check. Only user-driven
	/// changes are sent to the machine, so a move that came from machine polling is not echoed
	/// back.
	/// </summary>
	partial void OnCarouselPositionChanged(int value) {
		CarouselPageNo = $"{value + 1:D2} / {carouselCount:D2}";
		PrevLessonEnabled = value > 0 && carouselCount > 1;
		NextLessonEnabled = value + 1 < carouselCount && carouselCount > 1;
		var secondsSinceLastTouch = _pressTouchEvents.GetSecondsSinceLastTouchOrPressEvent();
		if (secondsSinceLastTouch >= 0 && secondsSinceLastTouch < 2) {
			IncrementDelayedDecrementStepByButtonCounter(2000);
		}
		if (_changeStepByButtonCounter > 0) {
			SendChangeStepToMachine(value);
		}
	}

	/// <summary>
	/// Sets the machine and project identity on the comms object before loading, passes the current
	/// carousel position as the start page and an empty fabric ID when none is chosen. Polling
	/// starts only after a successful load; any exception ends the method quietly without starting
	/// it.
	/// </summary>
	private async Task LoadProject(string clientID, string sewableID) {
		_machineComms.MachineIdentifier = clientID;
		_machineComms.ProjectId = this.SelectedProjectNumber;
		try {
			var currentPageNo = 0;
			currentPageNo = this.CarouselPosition;
#pragma warning disable CS8602
			var fabric = string.Empty;
			fabric = this.SelectedFabric?.ID ?? "";
#pragma warning restore CS8602
			await _machineComms.LoadProject(sewableID, fabric, currentPageNo);
			this.StartMachineStatusCheckingTimerIfNeeded();
		} catch (Exception) {
			return;

		}
	}

	/// <summary>
	/// Resolves the selected machine model to a machine code (returning silently when none), lists
	/// devices for that code and shows a picker sheet. Each call builds a new sheet; its handlers
	/// are attached after ShowAsync completes. Picking a device dismisses the sheet and loads the
	/// project with sewableID on that device's client.
	/// </summary>
	private async Task SendToMachine(string sewableID) {
		var machineList = await _machineRepository.GetAll();
		var selectedMachine = machineList.Find(x => x.ID == SelectedMachineID);

		var machineID = _projectReaderMachines.MachineCodeFromID(SelectedMachineID);
		if (machineID == null) {
			return;
		}
		var devices = await _projectReaderMachines.GetProjectReaderMachines(machineID);
		// Name, manufacturer and image come from the selected machine model and are the same for
		// every listed device; they are null when the model is not found.
		var sendMachines = devices.Select(x => new SendMachine() { ID = x.ID, Nickname = x.Nickname, ClientID = x.ClientID, Name = selectedMachine?.Name, Manufacturer = selectedMachine?.Manufacturer, Image = selectedMachine?.Image });
		sendToMachineBottomSheet = new SendToMachineBottomSheet(_navigationService);
		sendToMachineBottomSheet.FoundMachines = sendMachines.Count() > 0;
		sendToMachineBottomSheet.ItemsSource = sendMachines;
		await sendToMachineBottomSheet.ShowAsync(true);

		sendToMachineBottomSheet.ItemSelected += async (sender, args) => {
			var selectedData = args.CurrentSelection.FirstOrDefault() as SendMachine;

			if (selectedData != null) {
				await sendToMachineBottomSheet.DismissAsync(true);
				await LoadProject(selectedData.ClientID, sewableID);

			}
		};

		// Refresh re-queries devices with the machine code captured above, with IsRefreshing set
		// around the reload.
		sendToMachineBottomSheet.RefreshMachines += async (sender, args) => {
			sendToMachineBottomSheet.IsRefreshing = true;
			var _ = await _machineRepository.GetAll();
			var all_machines = await _projectReaderMachines.GetProjectReaderMachines(machineID);
			var sm = all_machines.Select(x => new SendMachine() { ID = x.ID, Nickname = x.Nickname, ClientID = x.ClientID, Name = selectedMachine?.Name, Manufacturer = selectedMachine?.Manufacturer, Image = selectedMachine?.Image });
			sendToMachineBottomSheet.FoundMachines = sm.Count() > 0;
			sendToMachineBottomSheet.ItemsSource = sm;
			sendToMachineBottomSheet.IsRefreshing = false;
		};
	}

	/// <summary>
	/// Clearing the field lets a later LoadProject start a fresh timer.
	/// </summary>
	public void CancelMachineStatusCheckingTimer() {
		if (_timerSyncAppToMachinePage != null) {
			_timerSyncAppToMachinePage.Stop();
		}
		_timerSyncAppToMachinePage = null;
	}

	private void StartMachineStatusCheckingTimerIfNeeded() {
		if (_timerSyncAppToMachinePage != null)
			return;
		// The tick handler captures only a weak reference, so the running timer does not keep this
		// view model alive; once it is collected, ticks do nothing.
		var weakRef = new WeakReference<ProjectReaderViewModel>(this);
		_timerSyncAppToMachinePage = Application.Current.Dispatcher.CreateTimer();
		var timer = _timerSyncAppToMachinePage;
		timer.Interval = TimeSpan.FromSeconds(5.0);
		timer.Tick += (sender, args) =>
		{
			ProjectReaderViewModel.StatusCheckingTimerHandler(weakRef, sender, args);
		};
		timer.Start();
	}

	/// <summary>
	/// Each tick sends the current fabric ID and whether the project has allowed fabrics. On
	/// success the synced flag is refreshed on the main thread; then, unless the user changed step
	/// in the last two seconds, a MovedToNextStep result whose machine step differs from the
	/// carousel schedules a debounced carousel move.
	/// </summary>
	private static void StatusCheckingTimerHandler(WeakReference<ProjectReaderViewModel> weakRef, object sender, EventArgs args) {
		if (weakRef.TryGetTarget(out var strong)) {
			var mc = strong._machineComms;

			mc.UpdateMachineStatus(
				(strong?.SelectedFabric?.ID ?? "", SelectedFabric_HasFabrics(strong)), false
			).ContinueWith(res => {
				if (res.IsCompletedSuccessfully) {
					MainThread.BeginInvokeOnMainThread(() => {
						strong.BumpMachineIsSynced();
					});
					if (strong._changeStepByButtonCounter > 0)
						return;
					// Bit-flag test, so other flags set in the same result do not hide
					// MovedToNextStep.
					if ((res.Result & IMachineCommunicationAPI.UpdateMachineStatusFlags.MovedToNextStep) ==
						IMachineCommunicationAPI.UpdateMachineStatusFlags.MovedToNextStep) {
						var newStep = mc.LastGoodMachineStatus?.Step;
						if (newStep != null) {
							if (strong.CarouselPosition != newStep) {
								strong.MoveCarouselToPositionFromMachineDebounced(newStep.Value);
							}
						}
					}
				}
			});

		}
		// True when the provider lists at least one allowed fabric for the project.
		static bool SelectedFabric_HasFabrics(ProjectReaderViewModel? strong) {
			if (strong == null)
				return false;
			return strong._projectInformationProvider.ListOfAllowedFabrics.Count() > 0;
		}
	}

	/// <summary>
	/// The step applied is the latest LastGoodMachineStatus.Step read when the two-second delay
	/// ends, not the argument. It is applied on the main thread only if it is a valid index: with
	/// 10 items, step 4 is applied and step 10 is ignored.
	/// </summary>
	private void MoveCarouselToPositionFromMachineDebounced(int stepFromMachine) {
		Debounce(() => {
			var currentCarouselPosition = CarouselPosition;
			int? machineStepIndex = _machineComms.LastGoodMachineStatus?.Step;
			if (machineStepIndex == null)
				return;
			if (!(machineStepIndex.Equals(currentCarouselPosition))) {
				MainThread.BeginInvokeOnMainThread(() => {
					int? lc = LearnCarouselItems?.Count;
					var newpos = machineStepIndex;
					if (lc == null || newpos == null) {
						return;
					}
					if ((lc > 0) && (newpos < lc)) {
						CarouselPosition = machineStepIndex.Value;
					}
				});
			}
		}, DebounceChannel_ChangeStepToMachine, 2000);
	}

	/// <summary>
	/// Clamped to the last index: at index 9 of 10 the position stays 9. The scope guard drops the
	/// call if a position change is already running.
	/// </summary>
	[RelayCommand]
	void GoToNextLesson() {
		_pressTouchEvents.Pressed();
		CarouselPositionChangeScope(() => {
			CarouselPosition = Math.Min(carouselCount - 1, CarouselPosition + 1);
		});
	}


	[RelayCommand]
	void GoToPreviousLesson() {
		_pressTouchEvents.Pressed();
		CarouselPositionChangeScope(() => {
			CarouselPosition = Math.Max(0, CarouselPosition - 1);
		});
	}

	/// <summary>
	/// Taps arriving while a pop is in progress are dropped rather than queued.
	/// </summary>
	[RelayCommand]
	async Task LearningDoneAsync() {
		if (doneBtnSemaphoreSlim.CurrentCount == 0)
			return;
		await doneBtnSemaphoreSlim.WaitAsync();
		try {
			await _navigationService.PopModalAsync();
		} finally {
			doneBtnSemaphoreSlim.Release();
		}
	}

	/// <summary>
	/// Clears sync state and stops polling before leaving, then returns the chosen fabric to the
	/// previous page under the "SelectionData" key.
	/// </summary>
	[RelayCommand]
	public async Task GoBackAsync() {
		_machineComms.ClearSyncParameters();
		CancelMachineStatusCheckingTimer();
		BumpMachineIsSynced();
		await _navigationService.GoBackAsync(new Dictionary<string, object>()
		{
			{ "SelectionData", SelectedFabric }
		});
	}

	/// <summary>
	/// Each read creates a new command instance.
	/// </summary>
	public IRelayCommand StitchTapped { 
		get{ return new AsyncRelayCommand<ProjectStep>(PerformStitchTapped); } }

	public IRelayCommand EmbroideryTapped{
		get{ return new AsyncRelayCommand<ProjectStep>(PerformEmbroideryTapped); } }

	public IRelayCommand ImageTapped{
		get{ return new AsyncRelayCommand<ProjectStep>(PerformImageTapped); } }

	/// <summary>
	/// Does nothing unless machine sync is shown. When synced to the project it tries loading the
	/// sewable directly; if not synced or the load returns false, it falls back to the machine
	/// picker.
	/// </summary>
	async Task PerformStitchTapped(ProjectStep item) {
		if (!ShowMachineSyncButton)
			return;
		bool loadedSewable = false;
		if (this.IsMachineSyncedToProject) {
			loadedSewable = await _machineComms.LoadSewable(item.SewableID);
		}
		if (!loadedSewable) {
			await this.SendToMachine(item.SewableID);
		}
	}
	/// <summary>
	/// Same load-or-pick-machine flow as PerformStitchTapped.
	/// </summary>
	async Task PerformEmbroideryTapped(ProjectStep item) {
		if (!ShowMachineSyncButton)
			return;
		var loadedSewable = false;
		if (this.IsMachineSyncedToProject) {
			loadedSewable = await _machineComms.LoadSewable(item.SewableID);
		}
		if (!loadedSewable) {
			await this.SendToMachine(item.SewableID);
		}

		
	}
	/// <summary>
	/// Starts from the item's page image and swaps in the step's PageLargerImage resource when one
	/// exists, then opens it in a modal popup.
	/// </summary>
	async Task PerformImageTapped(ProjectStep item) {
		object image = item.Image;
		var steps = _projectInformationProvider.GetSteps(item.StepIndex, 1, SelectedFabric?.ID);
		var step = steps.FirstOrDefault();
		if (step != null) {
			var larger = await GetPageImageResource(step.Resources, StepResourceSubType.PageLargerImage);
			if (larger != null) {
				image = larger;
			}
		}
		await _navigationService.PushModalAsync(new ImagePopupPage(new ImagePopupViewModel(_analytics, _navigationService)), new Dictionary<string, object>() {
				{ "Image", image }
			});
	}

	#region INavigationParameterReceiver

	/// <summary>
	/// SelectedMachine is required; without it nothing is set. Other parameters are optional. With
	/// no ProjectNumber or no steps the carousel stays empty at position -1. carouselCount is set
	/// before the position so the label reads correctly; moving from the initial -1 to 0 always
	/// raises the change hook.
	/// </summary>
	public async Task OnNavigatedTo(Dictionary<string, object> parameters) {
		var selectedMachine = parameters.GetValue<string>("SelectedMachine");
		if (selectedMachine == null)
			return;
		SelectedMachineID = selectedMachine;
		if (parameters.TryGetValue<bool>("ShowMachineSyncButton", out var showMachineSyncButton)) {
			ShowMachineSyncButton = showMachineSyncButton;
		}
		if (parameters.TryGetValue<string>("ProjectTitle", out var projectTitle)) {
			CarouselHeading = projectTitle;
		}
		if (parameters.TryGetValue<SelectionData>("SelectedFabric", out var selectedFabric)) {
			SelectedFabric = selectedFabric;
		}

		List<ProjectStep> projectSteps = new List<ProjectStep>();
		if (parameters.TryGetValue<string>("ProjectNumber", out var projectNumber)) {
			SelectedProjectNumber = projectNumber;
			projectSteps = await GetStepsFromProvider(projectNumber);
		}
		if (projectSteps.Count == 0) {
			return;
		}
		carouselCount = projectSteps.Count;

		CarouselPosition = 0;

		LearnCarouselItems.AddRange(projectSteps, NotifyCollectionChangedAction.Add);
	}

	/// <summary>
	/// Null when there is no byte factory or it yields null.
	/// </summary>
	async Task<object?> GetAbstractImage(Func<Task<byte[]?>>? bytesMakerOrNull) {
		if (bytesMakerOrNull == null)
			return null;
		var bytes = await bytesMakerOrNull();
		if (bytes != null) {
			return MakeStreamImageOnVMBackBytes(bytes);
		}
		return null;
	}

	/// <summary>
	/// Builds the carousel pages in order: the abstract page when the provider has one, the
	/// material list page when present, then one page per step; the first two use StepIndex -1. It
	/// also appends to AllowedFabricsForProject, Stitches and Embroideries, so callers reloading
	/// for a new fabric clear those first.
	/// </summary>
	async Task<List<ProjectStep>> GetStepsFromProvider(string projectID) {
		List<ProjectStep> projectSteps = new List<ProjectStep>();
		var stepsT = _projectInformationProvider.GetAbstract(SelectedFabric?.ID);
		var materials = _projectInformationProvider.ListMaterials;
		// Must run before GetFabricListsForTheProject, which keeps only fabrics found in this
		// collection.
		AllowedFabricsForProject.AddRange(_projectInformationProvider.ListOfAllowedFabrics, NotifyCollectionChangedAction.Add);

		await GetFabricListsForTheProject();
		GetAssetsData();

		if (stepsT != null) {
			projectSteps.Add(new ProjectStep() {
				StepIndex = -1,
				Image = await GetAbstractImage(stepsT?.ImagePresentable),
				Steps = stepsT?.AbstractText,
			});
		}
		if (materials != null) {
			projectSteps.Add(new ProjectStep() {
				StepIndex = -1,
				Image = GetMaterialListsImage(materials),
				Steps = _htmlConverter.
					ListMaterialToHtml(materials.Value.list_mat,
									   StringLocalizationHelpersPR.GetTranslatedStringFromKey(_stringLocalization, LanguageKeys.List_Of_Materials, "List of Materials"),
									   projectID
									   )
			});
		}

		var fabricID = SelectedFabric?.ID;
		IEnumerable<IStepInformation> steps = _projectInformationProvider.GetSteps(0, 1000, fabricID);

		IEnumerable<ISewable> sewables = _projectInformationProvider.GetAllSewables(fabricID);
		
		foreach (var step in steps) {
			step.ToString();
			// Steps are matched to sewables by SewableID; an unmatched step gets no stitch or
			// embroidery icon.
			var sewable = sewables.FirstOrDefault(x => x.Id == step.SewableID);
			string? stitch = sewable != null ? GetSewableResource(sewable.IconSource) : null;
			object? embroidery = sewable != null ? GetEmbroideryResource(sewable.IconSource) : null;
			var page = await GetPageImageResource(step.Resources, StepResourceSubType.Page);
			projectSteps.Add(new ProjectStep() {
				StepIndex = step.StepIndex,
				SewableID = step.SewableID,
				Stitch = stitch,
				Embroidery = embroidery,
				Image = page,
				Steps = _htmlConverter.StepPageContentToHtml(step)
			});
		}
		return projectSteps;
	}

	/// <summary>
	/// Only .svg icons (case-insensitive, so "a.SVG" counts) are returned, as Base64 text; any
	/// other extension gives null.
	/// </summary>
	string? GetSewableResource(string? iconFileSourceOptional) {
		if (iconFileSourceOptional == null)
			return null;
		if (!iconFileSourceOptional.ToLowerInvariant().EndsWith(".svg"))
			return null;
		var data = _projectInformationProvider.GetStreamNamedItem(iconFileSourceOptional);
		if (data == null)
			return null;
		return Convert.ToBase64String(data);
	}
	/// <summary>
	/// Only .png icons are returned, as an image source; since GetSewableResource accepts only
	/// .svg, one icon file fills at most one of the two.
	/// </summary>
	object? GetEmbroideryResource(string? iconFileSourceOptional) {
		if (iconFileSourceOptional == null)
			return null;
		if (!iconFileSourceOptional.ToLowerInvariant().EndsWith(".png"))
			return null;
		var data = _projectInformationProvider.GetStreamNamedItem(iconFileSourceOptional);
		if (data == null)
			return null;
		return MakeStreamImageOnVMBackBytes(data);
	}

	/// <summary>
	/// The stream factory builds a new MemoryStream over the same bytes each time it is invoked,
	/// and returns null if the bytes have been collected.
	/// </summary>
	ImageSource MakeStreamImageOnVMBackBytes(byte[]? imgBytes) {
		var weakBytes = new WeakReference<byte[]>(imgBytes);
		_imgBytesContainer.Add(imgBytes);
		return ImageSource.FromStream(() => {
			if (weakBytes.TryGetTarget(out var bytes)) {
				return new MemoryStream(bytes);
			}
			return null;
		});
	}

	/// <summary>
	/// Returns the first Image resource of the requested subtype whose factory yields bytes; later
	/// matches are ignored, and null is returned when none qualify.
	/// </summary>
	async Task<object?> GetPageImageResource(ICollection<(Func<Task<byte[]>> bytesMaker, string name, StepResourcePresentableType type, StepResourceSubType subType)> resources, StepResourceSubType subType) {
		foreach (var page in resources) {
			if (page.type == StepResourcePresentableType.Image && page.subType == subType) {
				var bytes = await page.bytesMaker();
				if (bytes != null) {
					return MakeStreamImageOnVMBackBytes(bytes);
				}
			}
		}
		return null;
	}
	/// <summary>
	/// Null when there is no material data or it carries no image bytes.
	/// </summary>
	public object? GetMaterialListsImage((IEnumerable<string> list_mat, byte[]? img_bytes)? materials) {

		if (materials?.img_bytes != null) {
			return MakeStreamImageOnVMBackBytes(materials.Value.img_bytes);
		}
		return null;
	}
	#endregion

	#region " Data of the project reader"

	public ObservableRangeCollection<ProjectStep> LearnCarouselItems { get; set; } = new ObservableRangeCollection<ProjectStep>();

	public ObservableRangeCollection<string> AllowedFabricsForProject { get; set; } = new ObservableRangeCollection<string>();

	public ObservableCollection<SelectionData> Fabrics { get; set; } = new ObservableCollection<SelectionData>();

	public ObservableCollection<Assets> Stitches { get; set; } = new ObservableCollection<Assets>();

	public ObservableCollection<Assets> Embroideries { get; set; } = new ObservableCollection<Assets>();

	SelectionData _selectedFabric;
	/// <summary>
	/// Raises PropertyChanged only when a different reference is assigned.
	/// </summary>
	public SelectionData SelectedFabric {
		get => _selectedFabric;
		set {
			if (_selectedFabric != value) {
				_selectedFabric = value;
				OnPropertyChanged(nameof(SelectedFabric));
			}
		}
	}

	/// <summary>
	/// Fetches localised fabrics, orders them by the sorter's key and keeps only those allowed for
	/// the project, attaching the matching glyph by ID.
	/// </summary>
	async Task GetFabricListsForTheProject() {
		var fabrics = await _fabricRepository.GetAllWithLocalisation();

		Fabrics.Clear();
		var sortedFabrics = fabrics.OrderBy(fab => _fabricSorter.SortKey(fab.ID));
		foreach (var fab in sortedFabrics) {
			if (AllowedFabricsForProject.Contains(fab.ID)) {
				FabricIdImageLookup.TryGetValue(fab.ID, out var fabImage);
				Fabrics.Add(new SelectionData() {
					ID = fab.ID,
					Title = fab.Name,
					Image = fabImage,
					Description = fab.Desc
				});
			}
		}
	}

	/// <summary>
	/// A new sheet is built on every call and preselects the current fabric. Choosing a fabric
	/// dismisses the sheet, clears the collections, rebuilds all pages for that fabric and returns
	/// to the first page.
	/// </summary>
	[RelayCommand(AllowConcurrentExecutions = false)]
	async Task FabricSwitchChange() {
		fabricSelectionBottomSheet = new CommonSelectorBottomSheet();
		fabricSelectionBottomSheet.Title = _stringLocalization.GetTranslatedStringFromKey("fabric_popup_choose_fabric_02", null);
		fabricSelectionBottomSheet.SubTitleIcon = "\uEA90";
		fabricSelectionBottomSheet.ItemsSource = Fabrics;
		if (SelectedFabric != null) {
			fabricSelectionBottomSheet.SelectedItem = SelectedFabric;
		}
		await fabricSelectionBottomSheet.ShowAsync(true);

		fabricSelectionBottomSheet.ItemSelected += async (sender, args) => {
			if (args.CurrentSelection.FirstOrDefault() is SelectionData selectedData) {
				SelectedFabric = selectedData;
				await fabricSelectionBottomSheet.DismissAsync(true);
				ClearCollections();
				LearnCarouselItems.AddRange(await GetStepsFromProvider(SelectedProjectNumber), NotifyCollectionChangedAction.Add);
				int newPos = 0;
				carouselCount = LearnCarouselItems.Count;
				CarouselPosition = newPos;
			}
		};
	}

	/// <summary>
	/// Opens the machine picker with an empty sewable ID, so only the project itself is loaded.
	/// </summary>
	[RelayCommand]
	async Task MachineSwitchChange() {
		await this.SendToMachine("");
	}

	/// <summary>
	/// Clears the collections GetStepsFromProvider appends to; Fabrics is cleared inside
	/// GetFabricListsForTheProject.
	/// </summary>
	private void ClearCollections() {
		LearnCarouselItems.Clear();
		AllowedFabricsForProject.Clear();
		Stitches.Clear();
		Embroideries.Clear();
	}

	/// <summary>
	/// Both Embroidery and Stitch kinds go into Stitches, and Motif goes into Embroideries. Titles
	/// number by position, so the third stitch gets "3" and "Stitches 3". Sewables without an icon
	/// source are skipped.
	/// </summary>
	private void GetAssetsData() {
		
		var fabricID = SelectedFabric?.ID;
		IEnumerable<ISewable> sewables = _projectInformationProvider.GetAllSewables(fabricID);
		foreach (var sewable in sewables) {
			if (!string.IsNullOrEmpty(sewable.IconSource)) {
				if (sewable.SewableKind == ISewable.PresentableKind.Embroidery) {
					Stitches.Add(new Assets() { ID = sewable.Id, Title = $"{Stitches.Count() + 1}", Image = GetEmbroideryResource(sewable.IconSource), StitchesImage = GetSewableResource(sewable.IconSource), Description = $"Stitches {Stitches.Count() + 1}", Settings = sewable.Settings });
				} else if (sewable.SewableKind == ISewable.PresentableKind.Stitch) {
					Stitches.Add(new Assets() { ID = sewable.Id, Title = $"{Stitches.Count() + 1}", Image = GetEmbroideryResource(sewable.IconSource), StitchesImage = GetSewableResource(sewable.IconSource), Description = $"Stitches {Stitches.Count() + 1}", Settings = sewable.Settings });
				} else if (sewable.SewableKind == ISewable.PresentableKind.Motif) {
					Embroideries.Add(new Assets() { ID = sewable.Id, Title = $"{Embroideries.Count() + 1}", Image = GetEmbroideryResource(sewable.IconSource), StitchesImage = GetSewableResource(sewable.IconSource), Description = $"Embroideries {Embroideries.Count() + 1}", Settings = sewable.Settings });
				}
			}
		}
		ShowAssetsButton = (Stitches.Count() + Embroideries.Count()) > 0;
	}

	/// <summary>
	/// Handlers are attached after the sheet is shown. A pick dismisses the sheet, then follows the
	/// same load-or-pick-machine flow as a stitch tap.
	/// </summary>
	async Task SingleAssetsSwitch(string title, IEnumerable<Assets> assets) {
		_singleAssetsBottomSheet = new SingleAssetsBottomSheet();
		_singleAssetsBottomSheet.Title = title;
		_singleAssetsBottomSheet.ItemsSource = assets;
		await _singleAssetsBottomSheet.ShowAsync(true);

		_singleAssetsBottomSheet.AssetItemSelected += async (sender, args) => {
			var selectedData = args.Parameter as Assets;

			if (selectedData != null) {
				await _singleAssetsBottomSheet.DismissAsync(true);
				if (!ShowMachineSyncButton)
					return;
				var loadedSewable = false;
				if (this.IsMachineSyncedToProject) {
		            loadedSewable = await _machineComms.LoadSewable(selectedData.ID);
				}
				if (!loadedSewable) {
					await this.SendToMachine(selectedData.ID);
				}
			}
		};
	}

	/// <summary>
	/// Same flow as SingleAssetsSwitch, with stitches and embroideries shown together.
	/// </summary>
	async Task MultipleAssetsSwitch(IEnumerable<Assets> stitches, IEnumerable<Assets> embroideries) {
		_assetsBottomSheet = new AssetsBottomSheet();
		_assetsBottomSheet.StitchItemsSource = stitches;
		_assetsBottomSheet.EmbroideryItemsSource = embroideries;
		await _assetsBottomSheet.ShowAsync(true);

		_assetsBottomSheet.AssetItemSelected += async (sender, args) => {
			var selectedData = args.Parameter as Assets;

			if (selectedData != null) {
				await _assetsBottomSheet.DismissAsync(true);
				if (!ShowMachineSyncButton)
					return;
				var loadedSewable = false;
				if (this.IsMachineSyncedToProject) {
					loadedSewable = await _machineComms.LoadSewable(selectedData.ID);
				}
				if (!loadedSewable) {
					await this.SendToMachine(selectedData.ID);
				}
			}
		};
	}

	/// <summary>
	/// Chooses a single-list sheet when one of the two lists is empty, otherwise the combined
	/// sheet.
	/// </summary>
	[RelayCommand]
	async Task AssetSwitch() {
		if (Stitches.Count() == 0) {
			var title = StringLocalizationHelpersPR.GetTranslatedStringFromKey(_stringLocalization, LanguageKeys.Embroideries, "Embroidery Design(s)");
			await SingleAssetsSwitch(title, Embroideries);
			return;
		}
		if (Embroideries.Count() == 0) {
			var title = StringLocalizationHelpersPR.GetTranslatedStringFromKey(_stringLocalization, LanguageKeys.Stitches_, "Stitches");
			await SingleAssetsSwitch(title, Stitches);
			return;
		}
		await MultipleAssetsSwitch(Stitches, Embroideries);
	}

	#endregion


	/// <summary>
	/// Stores the injected services; analytics and navigation are also passed to the base class.
	/// </summary>
	public ProjectReaderViewModel(INavigationService navigationService,
								  IProjectInformationProvider projectInformationProvider,
								  IFabricRepository fabricRepository,
								  IHtmlConverter htmlConverter,
								  IAnalytics analytics,
								  IStringLocalization stringLocalization,
								  IMachineRepository machineRepository,
								  IProjectReaderMachines projectReaderMachines,
								  IMachineCommunicationAPI machineComms,
								  IFabricSorter fabricSorter,
								  IPressTouchEvents pressTouchEvents) : base(analytics, navigationService) {
		_navigationService = navigationService;
		_analytics = analytics;
		_projectInformationProvider = projectInformationProvider;
		_fabricRepository = fabricRepository;
		_stringLocalization = stringLocalization;
		_htmlConverter = htmlConverter;
		_machineRepository = machineRepository;
		_projectReaderMachines = projectReaderMachines;
		_machineComms = machineComms;
		_pressTouchEvents = pressTouchEvents;
		_fabricSorter = fabricSorter;
	}

	~ProjectReaderViewModel() {
	}

	/// <summary>
	/// The fabric ID is read now, at the time of the change; with the 1500 ms debounce, rapid
	/// paging sends only the last step.
	/// </summary>
	void SendChangeStepToMachine(int value) {
		var fabric = SelectedFabric?.ID ?? "";
		Debounce(() => {
			_machineComms.ChangeStep(fabric, value).FireAndForgetSafeAsync();
		}, DebounceChannel_ChangeStepToMachine, 1500);
	}
	/// <summary>
	/// A call made while another is running, such as one made from a change handler, is skipped
	/// rather than nested.
	/// </summary>
	void CarouselPositionChangeScope(System.Action? function) {
		if (_isCarouselPositionChangeCounter != 0)
			return;
		Interlocked.Increment(ref _isCarouselPositionChangeCounter);
		try {
			function?.Invoke();
		}
		finally {
			Interlocked.Decrement(ref _isCarouselPositionChangeCounter);

		}
	}

	/// <summary>
	/// Example: two presses 500 ms apart raise the counter to 1 and then 2; it falls back to 1 at
	/// 2000 ms and to 0 at 2500 ms.
	/// </summary>
	void IncrementDelayedDecrementStepByButtonCounter(int millisecondsDelay = 2000) {
		Interlocked.Increment(ref _changeStepByButtonCounter);
		Task.Delay(millisecondsDelay).ContinueWith(_ => DelayedDecrementStepByButtonCounter());
	}
	void DelayedDecrementStepByButtonCounter() {
		Interlocked.Decrement(ref _changeStepByButtonCounter);
	}
	/// <summary>
	/// True only when the last good status reports LearningAndConnected; false when there is no
	/// status yet.
	/// </summary>
	void BumpMachineIsSynced() {
		var machineStatus = _machineComms.LastGoodMachineStatus?.MachineStatus;
		IsMachineSyncedToProject = machineStatus != null && 
			                       machineStatus.Equals(IMachineCommunicationAPI.MachineStatus.LearningAndConnected);
	}

	/// <summary>
	/// Drives the app by itself: after StartAutomationOnce, NextStage runs every three seconds and
	/// acts on the Shell's current page.
	/// </summary>
	public static class Automation
	{
		static bool _started;

		/// <summary>
		/// Only the first call schedules NextStage; later calls do nothing.
		/// </summary>
		public static void StartAutomationOnce() { 
			if (!_started) {
				_started = true;
				Application.Current.Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(3000), NextStage);
				return;
			}
		}
		/// <summary>
		/// Incremented before use, so the first project opened is at index 1.
		/// </summary>
		static int _projectReaderPageIndex = 0;
		/// <summary>
		/// On the home page it opens the next project file. In the reader it goes forward from page
		/// 0 and back from page 1. On the empty reader page it goes back.
		/// </summary>
		public static void NextStage() {
			if (Application.Current?.MainPage is Shell shell)
			{
				var vm = shell.CurrentPage?.BindingContext;
				var curPageType = shell.CurrentPage?.GetType()?.Name;
				var isHP = curPageType?.Equals("HomePage") ?? false;
				var isPRP = curPageType?.Equals("ProjectReaderPage") ?? false;
				var isEPRP = curPageType?.Equals("EmptyProjectReaderPage") ?? false;
				var mauiCtx = Application.Current.Handler.MauiContext;

				void QueueNext() {
					Application.Current.Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(3000), NextStage);
				}
				// The page checks above are made before this runs on the main thread.
				MainThread.BeginInvokeOnMainThread(() => {
					
					if (isHP) {
						var hpvm = vm as SewingAssistant.ViewModels.HomePageViewModel;
                        Interlocked.Increment(ref _projectReaderPageIndex);
                        hpvm.OpenProjectFileAtIndex(_projectReaderPageIndex);
                        return;
					}
					if (isPRP) {
						var viewModel = vm as ProjectReaderViewModel;
						if (viewModel.CurrentPage == 0) {
							viewModel.GoToNextLessonCommand.Execute(null);
							return;
						}
						if (viewModel.CurrentPage == 1) {
							viewModel.GoBackCommand.Execute(null);
							return;
						}
						return;
					}
					if (isEPRP) {
						var navSvc = mauiCtx.Services.GetService<INavigationService>();
						var prvm = vm as ProjectReaderViewModel;
						if (prvm != null) {
							prvm.GoBackCommand.Execute(null);
							return;
						}
						// Falls back to plain back navigation when the page's binding context is
						// not this view model.
						navSvc.NavigateBackAsync().ContinueWith(_ => {
						});
						return;
					}
				});
				// Rescheduled on every call while MainPage is a Shell; otherwise the chain stops.
				QueueNext();
			}
			return;
		}
	}
}
