/*
 * Runs the popup that takes one material layer of a crafting document to a cutting machine, step
 * by step: load mat, insert tools, sending, then cutting. On first navigation it reads the
 * navigation parameters and groups the layer's paths into rows, each with an optional left pen
 * tool and an optional right blade, deboss or engrave tool. It then opens a monitor coroutine on
 * the cutter connection. A one-second timer pulls one result at a time from that coroutine, and
 * CutAndMonitorHandleResult applies each result on the main thread to connection state, progress
 * and the visible page. The user sends one row at a time through OnSendPltData, which builds
 * plotter data and pushes an undo step. When the machine reports the send finished,
 * OnFinishedSequence advances the row statuses and either returns to Insert Tools or closes with a
 * result. Dialogs stop the polling while they are open by raising a shared pause counter, and
 * lower it again when they close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Cutter;
using Cyvarix.Crafting.Cutter.Detail;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.Views;
using static Cyvarix.Crafting.Views.HelpView;
using Cyvarix.Crafting.Views.Modals;
using Cyvarix.Crafting.Views.PrepareProject;
using Cyvarix.Crafting.Views.SendToCutter;
using CraftingDocumentNS;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Mopups.Interfaces;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using SkiaSharp;

namespace Cyvarix.Crafting.ViewModels;

/// <summary>
/// The page state is VisiblePage, and every page change raises the computed button and warning
/// properties. Row progress lives in the PathStatus of each entry in _pathTypes.
/// </summary>
public class SendToCutterPopupPageViewModel : ViewModelBaseEx, INavigationParameterReceiver
{
	// Only used to guarantee uniqueness of the weakref delegate that polls the Cutter Machine status
	private static int _weakRefCounter = 0;
	/// <summary>
	/// Created by InitCutAndMonitorManager only after a command factory is obtained for
	/// CutterConnection. Until then the members that use it with the null-forgiving operator must
	/// not run.
	/// </summary>
	private CutAndMonitorManager? _cutAndMonitorManager;
	/// <summary>
	/// The enumerator over the manager's monitor coroutine. Each MoveNextAsync yields one result,
	/// and only CycleCutAndMonitor advances it.
	/// </summary>
	private IAsyncEnumerator<CutAndMonitorManager.Result>? _coroutine;
	/// <summary>
	/// Set by CloseCutAndMonitorManager. The polling timer sees it on its next tick and returns
	/// false, which stops the timer.
	/// </summary>
	private bool _cutAndMonitorTimerShouldStop;
	/// <summary>
	/// Re-entry guard. Only the caller that moves it from 0 to 1 may advance the coroutine, so at
	/// most one MoveNextAsync is in flight.
	/// </summary>
	private int _cutAndMonitorCounter;
	/// <summary>
	/// Nesting pause counter. Each dialog or recovery step adds 1 and later subtracts 1, and
	/// polling is skipped while the total is not zero. For example, two overlapping pauses give 2,
	/// and polling resumes only after both have been released.
	/// </summary>
	private int _cycleCutAndMonitorIsPaused;

	/// <summary>
	/// Last known machine state, assembled from monitor results in CutAndMonitorHandleResult.
	/// </summary>
	private class CutterStatus
	{
		public CutAndMonitorManager.MachineStatus? MachineStatus { get; set; }
		public bool HasConnection { get; set; }
		/// <summary>
		/// Starts at 1970, so CutterIsResponding is false until the first non-error result arrives.
		/// </summary>
		public DateTime MostRecentPing { get; set; } = new DateTime(1970, 1, 1);
	}

	CutterStatus _cutterStatus = new CutterStatus();

	/// <summary>
	/// Null until the first feed result carries a value. InitializeAsync treats null like true and
	/// opens Insert Tools rather than Load Mat.
	/// </summary>
	private bool? _cutterIsFedIn;

	public int CycleCutAndMonitorIsPaused
	{
		get => _cycleCutAndMonitorIsPaused;
	}

	/// <summary>
	/// Uses Interlocked so the timer thread and the main thread can change the count safely. Pass a
	/// negative number to release a pause.
	/// </summary>
	public void IncrementCycleCutAndMonitorIsPaused(int n)
	{
		Interlocked.Add(ref _cycleCutAndMonitorIsPaused, n);
	}

	/// <summary>
	/// One polling step, driven by the timer and by the initial probe in InitCutAndMonitorManager.
	/// </summary>
	private async Task CycleCutAndMonitor()
	{
		// While any dialog holds a pause, no result is pulled, so nothing can change the page
		// under the dialog.
		if (CycleCutAndMonitorIsPaused != 0)
			return;

		try
		{
			// A second caller that arrives while a step is still awaiting returns at once. The
			// finally block still undoes its increment, so the counter returns to 0 after both
			// calls.
			if (Interlocked.Increment(ref _cutAndMonitorCounter) != 1)
				return;

			if (await _coroutine!.MoveNextAsync())
			{
				var result = _coroutine.Current;
				// Results are applied on the main thread because handling them sets bound
				// properties and can show dialogs.
				MainThread.BeginInvokeOnMainThread(async () => await CutAndMonitorHandleResult(result));
			}
		}
		catch (Exception)
		{
		}
		finally
		{
			// Runs on every path, including the early return and a swallowed exception, so the
			// guard can never stay stuck above zero.
			Interlocked.Decrement(ref _cutAndMonitorCounter);
		}
	}

	/// <summary>
	/// Stops polling and releases the manager, giving an in-flight step a short time to finish
	/// first.
	/// </summary>
	private async Task CloseCutAndMonitorManager()
	{
		// Setting the flag first stops the timer from starting new steps while this method waits.
		_cutAndMonitorTimerShouldStop = true;

		if (_cutAndMonitorCounter != 0)
		{
			// Waits at most 8 × 250 ms = 2 s. After that the manager is closed even if a step is
			// still running.
			for (var i = 0; i < 8; ++i)
			{
				await Task.Delay(250);

				if (_cutAndMonitorCounter == 0)
					break;
			}
		}

		_cutAndMonitorManager?.Close();
	}

	/// <summary>
	/// Returns false when no command factory can be made for CutterConnection, and InitializeAsync
	/// then shows the no-connection error. On success it creates the manager, probes the feed state
	/// and starts the one-second polling timer.
	/// </summary>
	private async Task<bool> InitCutAndMonitorManager()
	{
		ICyreRaCommandFactoryFactory factoryFactory = new CyreRaCommandFactoryFactory();
		var factory = await factoryFactory.CreateFactory(CutterConnection);

		// A null factory leaves _cutAndMonitorManager and _coroutine untouched.
		if (factory == null)
			return false;

		_cutAndMonitorManager = new CutAndMonitorManager
		{
			Factory = factory,
			CutterConnection = CutterConnection
		};

		// The enumerator must exist before the probe loop below, because CycleCutAndMonitor
		// dereferences it.
		_coroutine = _cutAndMonitorManager.MonitorCoroutine().GetAsyncEnumerator();

		// Quick probe to get an initial is-fed-in response
		for (var i = 0; i < 5; ++i)
		{
			// Results are applied through BeginInvokeOnMainThread, so the fed-in value may arrive
			// only after these awaits yield. The loop stops early once it is known, and otherwise
			// gives up after 5 steps.
			if (CutterIsFedIn != null)
				break;

			await CycleCutAndMonitor();
			await Task.Delay(10);
		}

		// The timer holds only a weak reference, so a running timer does not keep the view model
		// alive. Once the view model is collected, TryGetTarget fails and the timer stops itself.
		var weakSelf = new WeakReference<SendToCutterPopupPageViewModel>(this);
		++_weakRefCounter;
		var counter = _weakRefCounter;
		// Returning true from the callback schedules the next tick, and returning false ends the
		// timer.
		Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
		{
			if (!weakSelf.TryGetTarget(out var vm))
			{
				return false;
			}

			// The step is not awaited, so the tick returns at once. Overlapping steps are absorbed
			// by the _cutAndMonitorCounter guard.
			_ = vm.CycleCutAndMonitor().ContinueWith(_ => "Fire and forget");

			// Stop repeating once the manager has been closed
			if (vm._cutAndMonitorTimerShouldStop)
			{
				return false;
			}

			return true;
		});

		return true;
	}

	/// <summary>
	/// Applies one monitor result. It updates connection and status fields, moves between pages and
	/// triggers the finish logic. It runs on the main thread.
	/// </summary>
	private async Task CutAndMonitorHandleResult(CutAndMonitorManager.Result current)
	{
		// Only non-error results count as a ping, and CutterIsResponding requires one within the
		// last 2 seconds.
		if (!current.isError)
			_cutterStatus.MostRecentPing = DateTime.Now;

		// Every result first marks the connection as present. The cases below clear it again for a
		// feed result with no value and for a status error.
		_cutterStatus.HasConnection = true;

		switch (current)
		{
			case CutAndMonitorManager.FeedResult feedResult:
				// A feed result without a value means the machine gave no usable answer, so it
				// counts as a lost connection rather than "not fed".
				if (feedResult.IsFedIn.HasValue)
					_cutterIsFedIn = feedResult.IsFedIn.Value;
				else
					_cutterStatus.HasConnection = false;
				break;

			case CutAndMonitorManager.StatusError _:
				_cutterStatus.HasConnection = false;
				break;

			// Matches only a status value whose machineStatus is not null. The next case handles
			// the null one and ignores it.
			case CutAndMonitorManager.StatusValue { machineStatus: { } ms }:
				_cutterStatus.MachineStatus = ms;
				if (VisiblePage == SendToCutterPage.ProcessingCut)
				{
					BumpCutPageForNewStatus(ms);
				}
				break;

			case CutAndMonitorManager.StatusValue _:
				break;

			// Polling is paused while the alert is open. After it closes, the machine is told to
			// cancel, and OnEnterInsertToolsPage(true) pops the undo action, so the row that was
			// being sent returns to its previous status.
			case CutAndMonitorManager.SendingError _:
			case CutAndMonitorManager.SendingDidNotCompleteError _:

				// In response to communication failure with the Machine, return the workflow to the Insert Tools page
				IncrementCycleCutAndMonitorIsPaused(1);
				await _dialog.DisplayAlertAsync(null, _i18n.GetString2(LanguageKeys.crafting_send_cutter_communication_failed, "Communication with the machine failed."), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
				_cutAndMonitorManager!.SendCancelCommand();
				OnEnterInsertToolsPage(true);
				IncrementCycleCutAndMonitorIsPaused(-1);
				break;

			case CutAndMonitorManager.SendingProgressError _:
				// Only switches to the Sending page while the manager is in Transfer mode. A
				// progress error received in another mode leaves the page as it is.
				if (VisiblePage != SendToCutterPage.SendToMachine && _cutAndMonitorManager!.CurrentMode == CutAndMonitorManager.Mode.Transfer)
				{
					OnEnterSendingPage();
				}
				break;

			case CutAndMonitorManager.SendingProgress sendingProgress:
				// The first progress result of a transfer moves the popup to the Sending page.
				// Later ones only update the value and the status log.
				if (VisiblePage != SendToCutterPage.SendToMachine && _cutAndMonitorManager!.CurrentMode == CutAndMonitorManager.Mode.Transfer)
				{
					OnEnterSendingPage();
				}

				SendingProgressValue = sendingProgress.Percentage;
				AddStatusTextAndScroll($"SendingProgress - {sendingProgress.Percentage}");

				break;

			case CutAndMonitorManager.CuttingProgress cuttingProgress:
				// Progress seen on Insert Tools is not allowed to switch pages, so a late report
				// after a cancel or back step cannot pull the user away from that page.
				if (VisiblePage != SendToCutterPage.ProcessingCut &&
						VisiblePage != SendToCutterPage.InsertTools &&
				    _cutAndMonitorManager!.CurrentMode == CutAndMonitorManager.Mode.Cut)
				{
					OnEnterCuttingPage();
				}

				ProcessingProgressValue = cuttingProgress.Percentage;
				AddStatusTextAndScroll($"CuttingProgress - {cuttingProgress.Percentage}");

				break;

			// The machine has reported the end of the transfer, and OnFinishedSequence decides
			// whether more rows remain.
			case CutAndMonitorManager.SendingFinished:
				await OnFinishedSequence();
				break;

			case CutAndMonitorManager.NotIdleError _:
				break;
		}
	}

	/// <summary>
	/// True only when the machine answered within 2 seconds and the manager is neither transferring
	/// nor cutting.
	/// </summary>
	private bool CutterCurrentSequenceIsFinished
	{
		get => CutterIsResponding && !CutterIsTransferring && !CutterIsCutting;
	}

	private void CutterIssueStartRequest()
	{
		// Fire-and-forget. Unlike pause and resume, this does not disable the Start/Pause/Resume
		// button.
		_cutAndMonitorManager?.RequestStartPauseResume(CutAndMonitorManager.StartPauseResume.Start).FireAndForgetSafeAsync(MainThread.IsMainThread);
	}

	private void CutterIssueResumeRequest()
	{
		if (_cutAndMonitorManager != null)
		{
			// The button stays disabled for 1 s. Because the disabling is a counter, a second
			// press within that second keeps it disabled until both delays have run out.
			DisableStartPauseResumeButton();
			Task.Delay(1000).ContinueWith(_ => ReenableStartPauseResumeButton());
			_cutAndMonitorManager.RequestStartPauseResume(CutAndMonitorManager.StartPauseResume.Resume).FireAndForgetSafeAsync(MainThread.IsMainThread);
		}
	}

	private void CutterIssuePauseRequest()
	{
		if (_cutAndMonitorManager != null)
		{
			DisableStartPauseResumeButton();
			Task.Delay(1000).ContinueWith(_ => ReenableStartPauseResumeButton());
			_cutAndMonitorManager.RequestStartPauseResume(CutAndMonitorManager.StartPauseResume.Pause).FireAndForgetSafeAsync(MainThread.IsMainThread);
		}
	}

	private bool CutterIsResponding
	{
		// For example, a last ping 1.5 s ago gives true, and one 2.1 s ago gives false.
		get => (DateTime.Now - _cutterStatus.MostRecentPing).TotalSeconds <= 2.0;
	}

	private bool CutterIsTransferring
	{
		get => _cutAndMonitorManager?.CurrentMode == CutAndMonitorManager.Mode.Transfer;
	}

	private bool CutterIsCutting
	{
		get => _cutAndMonitorManager?.CurrentMode == CutAndMonitorManager.Mode.Cut;
	}

	private bool CutterCanPause
	{
		// Both conditions are needed. The manager must be in Cut mode, and the last reported
		// status must be Running.
		get => CutterIsCutting && _cutterStatus.MachineStatus == CutAndMonitorManager.MachineStatus.Running;
	}

	private bool CutterCanResume
	{
		get => CutterIsCutting && _cutterStatus.MachineStatus == CutAndMonitorManager.MachineStatus.Paused;
	}

	private bool CutterIsPaused
	{
		get => _cutterStatus.MachineStatus == CutAndMonitorManager.MachineStatus.Paused;
	}

	private bool CutterIsIdle
	{
		get => _cutterStatus.MachineStatus == CutAndMonitorManager.MachineStatus.Idle;
	}

	/// <summary>
	/// Read-only view of _cutterIsFedIn. Only CutAndMonitorHandleResult changes it.
	/// </summary>
	private bool? CutterIsFedIn
	{
		get { return _cutterIsFedIn; }
	}

	public string PageTitle
	{
		get => _pageTitle;
		set
		{ 
			SetProperty(ref _pageTitle, value);
		}
     }
	private Cyvarix.Crafting.Views.HelpView.ID _titleHelpId;
	public Cyvarix.Crafting.Views.HelpView.ID TitleHelpId
	{
		get => _titleHelpId;
		set
		{
			SetProperty(ref _titleHelpId, value);
		}
	}

	private SendToCutterPage _visiblePage;
	public SendToCutterPage VisiblePage
	{
		get => _visiblePage;
		set
		{
			SetProperty(ref _visiblePage, value);
			// Button and warning visibility depend on the page, so they are raised again after
			// every page change.
			BumpBottomButtonVisibility();
		}
	}

	public CraftingDocumentNS.ICraftingDocument CraftingDocument
	{
		get => _craftingDocument;

		set
		{
			SetProperty(ref _craftingDocument, value);
		}
	 }

	public RectangleF PrintAndCutMarkerRectF
	{
		get => _PrintAndCutMarkerRectF;

		set
		{
			SetProperty(ref _PrintAndCutMarkerRectF, value);
		}
	}

    public bool IsContinueButtonVisible
    {
	    // Uses the non-short-circuit | operator, which gives the same result as || for these two
	    // comparisons.
	    get => VisiblePage == SendToCutterPage.LoadMat | VisiblePage == SendToCutterPage.InsertTools;
    }

    public bool IsContinueButtonEnabled
    {
	    // Continue is enabled only while some row is in next_one_to_send, which UpdatePathStatus
	    // sets.
	    get => ThereArePathsReadyToSend();
    }

    public bool IsWarningVisibleInsertTool
    {
	    get => VisiblePage == SendToCutterPage.InsertTools && !IsContinueButtonEnabled;
    }

    public bool IsWarningVisibleLoadMat
    {
	    get => VisiblePage == SendToCutterPage.LoadMat && !IsContinueButtonEnabled;
    }

    public bool IsCancelButtonVisible
    {
	    get => VisiblePage == SendToCutterPage.SendToMachine | VisiblePage == SendToCutterPage.ProcessingCut;
    }

    public bool IsBackButtonVisible
    {
	    get => true;
    }
    public bool IsBackButtonEnabled
    {
	    get => IsBackButtonVisible;
    }

    public bool IsCancelButtonEnabled
    {
		// Cancel is shown on the Sending and Processing pages, but it can be used only while the
		// machine reports Paused.
		get => IsCancelButtonVisible && CutterIsPaused;
    }

    private void BumpBottomButtonVisibility()
    {
	    RaisePropertyChanged(nameof(IsBackButtonVisible));
	    RaisePropertyChanged(nameof(IsBackButtonEnabled));
	    RaisePropertyChanged(nameof(IsCancelButtonVisible));
	    RaisePropertyChanged(nameof(IsCancelButtonEnabled));
	    RaisePropertyChanged(nameof(IsContinueButtonVisible));
	    RaisePropertyChanged(nameof(IsContinueButtonEnabled));
	    RaisePropertyChanged(nameof(IsWarningVisibleInsertTool));
	    RaisePropertyChanged(nameof(IsWarningVisibleLoadMat));
	    // When Load Mat has no row ready to send, the Load Mat error text is replaced with the
	    // no-tool message.
	    if (IsWarningVisibleLoadMat)
	    {
		    SendToCutterLoadMatErrorText = Error_NoToolFound;
	    }
    }

    /// <summary>
    /// ResetSendAndCuttingProgress adds 1 on every reset, so a change notification is raised even
    /// when both progress values were already zero.
    /// </summary>
    public int AllProgressToZero
    {
	    get => _allProgressToZero;
	    set
	    {
		    SetProperty(ref _allProgressToZero, value);
	    }
    }
    public int ProcessingProgressValue
    {
	    get => _processingProgressValue;
	    set
	    {
		    SetProperty(ref _processingProgressValue, value);
		    // Any value strictly between the ends marks the machine as operating. For example, 40
		    // gives true, while 0 and 100 give false.
		    if (value != 0 && value != 100)
		    {
			    IsMachineOperating = true;
		    }
		    else
		    {
			    IsMachineOperating = false;
		    }
	    }
    }
    public int SendingProgressValue
    {
	    get => _sendingProgressValue;
	    set
	    {
		    SetProperty(ref _sendingProgressValue, value);
		    // Shares IsMachineOperating with ProcessingProgressValue, so whichever setter ran last
		    // decides it. For example, sending 100 followed by cutting 40 leaves it true.
		    if (value != 0 && value != 100)
		    {
			    IsMachineOperating = true;
		    }
		    else
		    {
			    IsMachineOperating = false;
		    }
	    }
    }
    public int CuttingForce
    {
	    get => _cuttingForce;
	    set
	    {
		    SetProperty(ref _cuttingForce, value);
	    }
    }

    public int CuttingSpeed
    {
	    get => _cuttingSpeed;
	    set
	    {
		    SetProperty(ref _cuttingSpeed, value);
	    }
    }
    public int ForcePen
    {
	    get => _forcePen;
	    set
	    {
		    SetProperty(ref _forcePen, value);
	    }
    }

    public int SpeedPen
    {
	    get => _speedPen;
	    set
	    {
		    SetProperty(ref _speedPen, value);
	    }
    }

    public int CuttingHeadToolType
    {
	    get => _cuttingHeadToolType;
	    set
	    {
		    SetProperty(ref _cuttingHeadToolType, value);
	    }
    }

    public float CuttingOffset
    {
	    get => _cuttingOffset;
	    set
	    {
		    SetProperty(ref _cuttingOffset, value);
	    }
    }

    public bool CanCancelSendToCutter
    {
	    get => _canCancelSendToCutter;
	    set
	    {
		    SetProperty(ref _canCancelSendToCutter, value);
	    }
    }

    public bool CanTestCut
    {
	    get => _canTestCut;
	    set
	    {
		    SetProperty(ref _canTestCut, value);
	    }
    }
    public bool ISSettingsChanged
    {
	    get => _isSettingsChanged;
	    set
	    {
		    SetProperty(ref _isSettingsChanged, value);
	    }
    }

    public bool ISSettingsVisible
    {
	    get => _isSettingsVisible;
	    set
	    {
		    SetProperty(ref _isSettingsVisible, value);
	    }
    }

    public bool IsRectangleRequired
    {
	    get => _IsRectangleRequired;

	    set
	    {
		    SetProperty(ref _IsRectangleRequired, value);
	    }
    }

    public bool IsMatlessMaterial
    {
	    get => _IsMatlessMaterial;

	    set
	    {
		    SetProperty(ref _IsMatlessMaterial, value);
	    }
    }

    public bool IsShiftIgnore
    {
	    get => _isShiftIgnore;

	    set
	    {
		    SetProperty(ref _isShiftIgnore, value);
	    }
    }


    public string SendToCutterLoadMatText
    {
	    get => _sendToCutterLoadMatText;

	    set
	    {
		    SetProperty(ref _sendToCutterLoadMatText, value);
	    }
    }

    public string SelectedTool
    {
	    get => _selectedTool;

	    set
	    {
		    SetProperty(ref _selectedTool, value);
	    }
    }
    
    public string SendToCutterLoadMatErrorText
    {
	    get => _sendToCutterLoadMatErrorText;

	    set
	    {
		    SetProperty(ref _sendToCutterLoadMatErrorText, value);
	    }
    }

    public bool IsValuesUpdated
    {
	    get => _isValuesUpdated;

	    set
	    {
		    SetProperty(ref _isValuesUpdated, value);
	    }

    }
    /// <summary>
    /// A new Command is built on every read. ClosePopup navigates back without closing the cutter
    /// manager.
    /// </summary>
    public ICommand CloseCommand
	{
		get => new Command(() =>
		{
			ClosePopup();
		});
	}

	private async Task ClosePopup()
	{
		await _navigation.GoBackAsync();
	}

	/// <summary>
	/// Runs a test cut of one small square at one corner of the material, using the tool of the row
	/// that is ready to send.
	/// </summary>
	private async Task ApplyTestCut(string position)
	{
		// Refuses to run without a connection, or while the machine reports any status other than
		// Idle. An unknown status is allowed through.
		if (!_cutterStatus.HasConnection)
		{
			MainThread.BeginInvokeOnMainThread(async () => await DisplayNoConnectionError());
			return;
		}
		else if (_cutterStatus.MachineStatus is { } st && st != CutAndMonitorManager.MachineStatus.Idle)
		{
			MainThread.BeginInvokeOnMainThread(async () => await DisplayDeviceBusyAlert());
			return;
		}

		// Exceptions are swallowed here, including the ArgumentException that GeneratePltData
		// throws for an unknown position or tool, so a failed test cut shows no message.
		try
		{
			await MainThread.InvokeOnMainThreadAsync(async () =>
			{
				// Assumes a row is in next_one_to_send. If none is, the null row throws, and the
				// catch below absorbs it.
				var pathToSend = PathReadyToSend();
				var selectedTool = pathToSend.RightToolData.Tool;
				var version = _preferences.Get(Software_Version, "0");
				// Machines whose stored software version is above 2.372 get a return-to-origin
				// command and an initial position before the job is sent.
				var isNewCommandsRequired = IsVersionGreaterThan(version);

				if (isNewCommandsRequired)
				{
					_cutAndMonitorManager!.SendCommandToReturntoOrginPosition();

					// wait for machine to get into idle state
					var attempts = 0;
					for (; attempts < 10; attempts++) // max 5sec wait
					{
						await Task.Delay(500);
						if (_cutterStatus.MachineStatus is { } st1 && st1 == CutAndMonitorManager.MachineStatus.Idle)
						{
							break;
						}
					}

					// After 10 checks at 500 ms each, about 5 s, without Idle, the test cut is
					// abandoned with the busy alert.
					if (attempts == 10)
					{
						MainThread.BeginInvokeOnMainThread(async () => await DisplayDeviceBusyAlert());
						return;
					}

					FormInitialPositionCommand();

					// Waits NoToolForceValue milliseconds, which is 1000, before polling for Idle
					// again. The polling gives up after about 10 s, but the job is sent anyway.
					await Task.Delay(NoToolForceValue);

					// wait for machine to get into idle state
					for (int i = 0; i < 20; i++) // max 10sec wait
					{
						await Task.Delay(500);
						if (_cutterStatus.MachineStatus is { } st2 && st2 == CutAndMonitorManager.MachineStatus.Idle)
						{
							break;
						}
					}
				}

				// The three mat cases: "No Cutting Mat" gives offset 560, bottom 0, top 540, right
				// 600, Y 840, X 1000. A 24×12 mat either way gives offset 560, bottom 0, top 0,
				// right 180. Any other mat gives offset 0, bottom 120, top 0, right 0.
				int matOffset = MatName.Contains("24\" x 12\"") || MatName.Contains("12\" x 24\"") || MatName.Contains(_i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat")) ? 560 : 0;
				int bottomCalibration = MatName.Contains("24\" x 12\"") || MatName.Contains("12\" x 24\"") || MatName.Contains(_i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat")) ? 0 : 120;
				int topCalibration = MatName.Contains(_i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat")) ? 540 : 0;
				int rightCalibration = 0;
				int MatLessXOffset = 0;
				int MatLessYOffset = 0;

				if (MatName.Contains(_i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat,
					    "No Cutting Mat")))
				{
					rightCalibration = 600;
					MatLessYOffset = 840;
					MatLessXOffset = 1000;
				}
				else if (MatName.Contains("24\" x 12\"") || MatName.Contains("12\" x 24\""))
				{
					rightCalibration = 180;
				}
	            else
				{
					rightCalibration = 0;
				}
				// Clamps the material size to the mat size. This writes the bound properties, so
				// later uses see the clamped values too.
				if (MaterialSizeWidthInMm > MatSizeWidthInMm)
				{
					MaterialSizeWidthInMm = MatSizeWidthInMm;
				}
				if (MaterialSizeHeightInMm > MatSizeHeightInMm)
				{
					MaterialSizeHeightInMm = MatSizeHeightInMm;
				}

				var pltData = GeneratePltData(position, MaterialSizeWidthInMm, MaterialSizeHeightInMm, CuttingSpeed,
					CuttingForce, matOffset, bottomCalibration, topCalibration, rightCalibration, MatLessXOffset, MatLessYOffset, selectedTool);

				// The value 1 is the send mode also used by OnSendPltData when cutting should
				// start right after sending.
				_cutAndMonitorManager!.SendModeValue = 1;
				_cutAndMonitorManager!.StartSend(pltData);
			});
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Builds plotter text for a 320-unit square at one of four corners, using the same mm-to-units
	/// factor as the comment below (8 mm per side). The first coordinate follows the mat height and
	/// the second the mat width. It throws ArgumentException for an unknown position name, a square
	/// outside the allowed bounds, or a tool that has no command here (Pen, Heavy_Duty, None).
	/// </summary>
	public static string GeneratePltData(string position, float matWidthMm,float matHeightMm, int speed, int force, int matOffset, int bottomCalibration, int topCalibration, int rightCalibration, int matLessXOffset, int matLessYOffset, ToolAttachment bladeType)
	{
		// Convert mm to plotter units (40 per mm)
		float matWidthCm = matWidthMm * 40;
		float matHeightCm = matHeightMm * 40;

		(int, int) coordinate;
		// Corner positions keep the square inside the material. For example, TopRight on a 305 mm
		// wide standard mat gives second coordinate 12200 − 320 − 180 + 0 − 0 = 11700.
		switch (position)
		{
			case "TopLeft":
				coordinate = (topCalibration, 0);
				break;
			case "TopRight":
				coordinate = (topCalibration, (int)(matWidthCm - 320 - 180 + rightCalibration - matLessXOffset));
				break;
			case "BottomLeft":
				// For example, BottomLeft on a standard mat 305 mm high gives 12200 − 320 + 120 −
				// 0 − 0 = 12000 as the first coordinate.
				coordinate = ((int)(matHeightCm - 320 + bottomCalibration - matOffset - matLessYOffset), 0);
				break;
			case "BottomRight":
				coordinate = ((int)(matHeightCm - 320 + bottomCalibration - matOffset - matLessYOffset), (int)(matWidthCm - 320 - 180 + rightCalibration - matLessXOffset));
				break;
			default:
				throw new ArgumentException("Invalid position. Choose one of ['TopLeft', 'TopRight', 'BottomLeft', 'BottomRight'].");
		}

		var (topLeftX, topLeftY) = coordinate;
		var topRight = (topLeftX, topLeftY + 320);
		var bottomLeft = (topLeftX + 320, topLeftY);
		var bottomRight = (topLeftX + 320, topLeftY + 320);

		// Checks all four corners. The first coordinate may reach the height plus top and bottom
		// calibration plus 800, and the second the width plus right calibration. In the BottomLeft
		// example, 12000 + 320 = 12320 is within 12200 + 0 + 120 + 800 = 13120.
		foreach (var (x, y) in new[] { (topLeftX, topLeftY), (topLeftX, topLeftY + 320), (topLeftX + 320, topLeftY), (topLeftX + 320, topLeftY + 320) })
		{
			if (x < 0 || y < 0 || x > matHeightCm + topCalibration + bottomCalibration + 800 || y > matWidthCm + rightCalibration)
			{
				throw new ArgumentException("The square exceeds the mat boundaries.");
			}
		}

		string bladeCommand;
		// Blade_45 and Blade_60 share one command, so the 45° and 60° blades produce identical
		// test-cut text.
		switch (bladeType)
		{
			case ToolAttachment.Rotary:
				bladeCommand = $"T1,1,{speed},{force}";
				break;
			case ToolAttachment.Blade_45:
			case ToolAttachment.Blade_60:
				bladeCommand = $"T1,0,{speed},{force}";
				break;
			case ToolAttachment.Engrave:
				bladeCommand = $"T1,30,{speed},{force}";
				break;
			case ToolAttachment.Deboss:
				bladeCommand = $"T1,40,{speed},{force}";
				break;
			default:
				throw new ArgumentException("Invalid blade type. Choose one of ['RotaryBlade', 'BasicBlade', 'Engrave', 'Scoring', 'Deboss'].");
		}

		// The square is traced as top-left, bottom-left, bottom-right, top-right and back to
		// top-left. The text ends with a move to 0,0 and the "@;" terminator.
		return $";IN;{bladeCommand}; " +
							$"U{topLeftX},{topLeftY} " +
							$"D{topLeftX},{topLeftY} " +
							$"D{bottomLeft.Item1},{bottomLeft.Item2} " +
							$"D{bottomRight.Item1},{bottomRight.Item2} " +
							$"D{topRight.Item1},{topRight.Item2} " +
							$"D{topLeftX},{topLeftY} " +
							"U0,0 @;";
	}


/// <summary>
/// Moves the head to a material corner, with 0 for near the origin and 1–3 for the far corners. An
/// index outside 0–3 sends nothing, but _x and _y are still updated.
/// </summary>
public async void sendHeadToPosition(int pos)
	{
		// Far-corner coordinates in plotter units, minus one 320-unit square. For example, a 305
		// mm width gives 12200 − 320 = 11880.
		double x = ((MaterialSizeWidthInMm * 40) - 320);
		double y = ((MaterialSizeHeightInMm * 40) - 320);
		switch (pos)
		{
			case 0:
			{
				await SendInitialPositionCommandAsync(100, 100);
				break;
			}
			case 1:
			{
        await SendInitialPositionCommandAsync((int)x, 0);
        break;
      }
			case 2:
			{
        await SendInitialPositionCommandAsync(0, (int)y);
        break;
      }
			case 3:
			{
        await SendInitialPositionCommandAsync((int)x, (int)y);
        break;
      }
		}
		// Keeps the negated offsets of the far corner.
		_x = -x;
		_y = -y;
	}
	public async Task SendInitialPositionCommandAsync(int x, int y)
	{

		// Runs the whole manager setup on each call, including a new manager, a new probe and a
		// new polling timer, before sending the position.
		await InitCutAndMonitorManager();
		_cutAndMonitorManager?.SendInitialPositionCommand(x,y);
	}

	public ObservableCollection<CutterStatusItem> CutterStatusItemSource
	{
		get
		{
			return _cutterStatusItemSource;
		}
		set
		{
			SetProperty(ref _cutterStatusItemSource, value);
		}
	}

	/// <summary>
	/// Set to the newest status entry each time AddStatusTextAndScroll appends one.
	/// </summary>
	public CutterStatusItem Bookmark
	{
		get => _bookmark;
		set
		{
			SetProperty(ref _bookmark, value);
		}
	}

	public int MinimumSpeed
	{
		get => _minSpeed;
		set
		{
			SetProperty(ref _minSpeed, value);
		}
	}

	
	public int MaximumSpeed
	{
		get => _maxSpeed;
		set
		{
			SetProperty(ref _maxSpeed, value);
		}
	}
	
	public int MinimumForce
	{
		get => _minForce;
		set
		{
			SetProperty(ref _minForce, value);
		}
	}
	
	public int MaximumForce
	{
		get => _maxForce;
		set
		{
			SetProperty(ref _maxForce, value);
		}
	}

	public int MinimumSpeedPen
	{
		get => _minSpeedPen;
		set
		{
			SetProperty(ref _minSpeedPen, value);
		}
	}

	public int MaximumSpeedPen
	{
		get => _maxSpeedPen;
		set
		{
			SetProperty(ref _maxSpeedPen, value);
		}
	}

	public bool VisibiltySpeedForcePen
	{
		get => _visibiltySpeedForcePen;
		set
		{
			// The blade force/speed section is shown only as the opposite of this value, so its
			// change is raised only when this value actually changes.
			if(SetProperty(ref _visibiltySpeedForcePen, value))
			{
				OnPropertyChanged(nameof(IsBladeForceSpeedVisible));
			}
		}
	}

	public bool IsBladeForceSpeedVisible
	{
		get => !VisibiltySpeedForcePen;
	}
	
	public bool VisibiltySpeedForceBlade
	{
		get => _visibiltySpeedForceBlade;
		set
		{
			SetProperty(ref _visibiltySpeedForceBlade, value);
		}
	}

	public int MinimumForcePen
	{
		get => _minForcePen;
		set
		{
			SetProperty(ref _minForcePen, value);
		}
	}
	
	public int MaximumForcePen
	{
		get => _maxForcePen;
		set
		{
			SetProperty(ref _maxForcePen, value);
		}
	}
  public bool IsNumericEnabled
  {
    get => _isNumericEnabled;
    set
    {
      SetProperty(ref _isNumericEnabled, value);
    }
  }

  
	
	/// <summary>
	/// Counter rather than flag. The button is enabled only at zero, so overlapping disable periods
	/// each have to be released.
	/// </summary>
	private int _isStartPauseResumeButtonDisabled = 0;
	
	public SendToCutterPopupPageViewModel(
		IAnalytics analytics,
		II18n i18n,
		INavigationService navigationService,
		IPreferences preferences,
		IPageDialogService dialog,
        ICraftingMaterialsService craftingMaterialsService,
        IPopupNavigation popupNavigation
        ) : base(analytics, navigationService)
	{
		_i18n = i18n;
		_preferences = preferences;
		_dialog = dialog;
		_craftingMaterialsService = craftingMaterialsService;
		_navigationService = navigationService;
		_popupNavigation = popupNavigation;

		// Starts on no page, so nothing is shown until InitializeAsync chooses Load Mat or Insert
		// Tools.
		VisiblePage = SendToCutterPage.None;
		StartButtonText = LabelTextStart;
		// Restores the user's last choice, which OnCloseSendToCutterAsync saves under the same
		// key.
		IsStartCuttingAfterSending = _preferences.Get(IsStartCuttingAfterSendingKey, false);
	}

	/// <summary>
	/// React to whatever the Cutter Machine has reported as its status
	/// </summary>
	private void BumpCutPageForNewStatus(CutAndMonitorManager.MachineStatus ms)
	{
		// A tool release error shows the blade alert and sets Resume. It returns without
		// refreshing the bottom buttons.
		if (ms == CutAndMonitorManager.MachineStatus.ToolReleaseError)
		{
			StartButtonText = LabelTextResume;
			PageTitle = TitleProcessingCut;
			TitleHelpId = Cyvarix.Crafting.Views.HelpView.ID.helpid_crafting_machine_send_to_cutting_machine_label_machine_busy;
			
			DisplayBladeErrorAlert();
			return;
		}
		else
		{
			// Until cutting has been seen to start, any status other than Running keeps the page
			// in its ready state with a Start button.
			if (!_hasStartedCutting && ms != CutAndMonitorManager.MachineStatus.Running)
			{
				StartButtonText = LabelTextStart;
				PageTitle = TitleCutterMachineReady;
				TitleHelpId = Cyvarix.Crafting.Views.HelpView.ID.helpid_crafting_machine_send_to_cutting_machine_label_machine_ready;
				
				BumpBottomButtonVisibility();
				return;
			}
			
			// With no cutting progress yet, status changes do not alter the labels.
			if (ProcessingProgressValue == 0)
			{
				return;
			}
			
			switch (ms)
			{
				// Running closes any open blade alert and records that cutting has started, so
				// later Paused or Idle reports switch the label to Resume or Start.
				case CutAndMonitorManager.MachineStatus.Running:
					CloseBladeErrorAlert();
					_hasStartedCutting = true;
					StartButtonText = LabelTextPause;
					PageTitle = TitleProcessingCut;
					TitleHelpId = Cyvarix.Crafting.Views.HelpView.ID.helpid_crafting_machine_send_to_cutting_machine_label_machine_busy;
					break;
					
				case CutAndMonitorManager.MachineStatus.Paused:
					StartButtonText = LabelTextResume;
					PageTitle = TitleProcessingCut;
					TitleHelpId = Cyvarix.Crafting.Views.HelpView.ID.helpid_crafting_machine_send_to_cutting_machine_label_machine_busy;
					
					break;
					
				case CutAndMonitorManager.MachineStatus.Idle:
					StartButtonText = LabelTextStart;
					PageTitle = TitleCutterMachineReady;
					TitleHelpId = Cyvarix.Crafting.Views.HelpView.ID.helpid_crafting_machine_send_to_cutting_machine_label_machine_ready;
					break;
			}
		}
		BumpBottomButtonVisibility();
	}

	/// <summary>
	/// Driven only by the progress setters. True while either progress value lies strictly between
	/// 0 and 100.
	/// </summary>
	public bool IsMachineOperating
	{
		get => _isMachineOperating;

		set
		{
			SetProperty(ref _isMachineOperating, value);
		}
	}

	private async Task OnFinishedSequence()
	{
		// Cutter machine sometimes report progress later than complete.
		// Sometime still, it took too long to flag a PltFile complete.
		UpdatePathStatus();
		// Each UpdatePathStatus call advances at most one step. For example, with two rows, the
		// first call marks the sent row completed, and the second call, 2 s later, promotes the
		// other row to next_one_to_send.
		await Task.Delay(2000);
		UpdatePathStatus();
		
		// A sent row becomes sent_successfully only in OnEnterCuttingPage. Completion therefore
		// needs a cutting progress result to have arrived first. Otherwise the row stays in
		// sending_to_cutter.
		if (AllPathsAreCompleted())
		{
			// When the force or speed differ from the layer defaults, the user is first asked
			// whether to save them. A yes sets ISSettingsVisible.
			if (ISSettingsChanged)
				await ConfirmSaveCustomSettings();
			await OnCloseDialogWithResult();
			// The save popup is pushed only after the dialog has navigated back with its result.
			if (ISSettingsVisible)
			{
				await SaveCustomSettings();
			
			}
		}
		else
		{
			// Rows remain, so the undo stack is cleared and the completed statuses stay put before
			// the user is sent back to insert the next tools.
			_actionStack.Clear();
			OnEnterInsertToolsPage(false);
		}
	}


	public string StartButtonText
	{
		get => _StartButtonText;
		set
		{
			SetProperty(ref _StartButtonText, value);
		}
	}

	private async Task OnCloseDialogWithResult()
	{
		// Polling must stop before navigating away, or the timer would keep cycling the closed
		// manager.
		await CloseCutAndMonitorManager();
		// In rectangle or matless mode, once the elements have been shifted, NextPageLoaded is set
		// so that FormSendPlt does not shift them again.
		if (IsRectangleRequired || IsMatlessMaterial)
		{
			if (IsValuesUpdated)
			{
				_preferences.Set("NextPageLoaded", true);
			}
		}
		// The caller receives true only when every row is completed. An empty row list also gives
		// true.
		await _navigation.GoBackAsync(new Dictionary<string, object>{{ SendToCutterDialogResultKey, AllPathsAreCompleted() }});
	}

	private async Task OnForceCancelAsync()
	{
		await OnCloseDialogWithResult();
	}

	/// <summary>
	/// Returns whether the popup may close without asking, and whether the machine is paused. Sent
	/// but unfinished rows always block closing. With no rows sent, it depends on whether the
	/// machine answered within 2 s and is neither transferring nor cutting.
	/// </summary>
	private (bool, bool) IsCuttingComplete()
	{
		var canClose = true;
		var finishedWaitingNeedToPause = false;

		if (ThereArePathsSent() && !AllPathsAreCompleted())
		{
			canClose = false;
		}
		else if (CutterIsResponding)
		{
			if (CutterIsTransferring || CutterIsCutting)
			{
				canClose = false;
			}

			// Paused is reported only while the machine is responding. Otherwise the second value
			// stays false.
			finishedWaitingNeedToPause = CutterIsPaused;
		}
		else
		{
			// Can't tell work is over if can't communicate with the Cutter Machine
			canClose = false;
		}

		return (canClose, finishedWaitingNeedToPause);
	}

	private async Task OnCloseSendToCutterAsync()
	{
		// Hides any pending save-settings popup, so closing never offers to save.
		ISSettingsVisible = false;
		var (canClose, finishedWaitingNeedToCancel) = IsCuttingComplete();
		

		// Pause work if Cutter Machine is actively working
		if (!finishedWaitingNeedToCancel)
		{
			// The pause request is sent whenever the machine is not known to be paused, including
			// when it is idle or silent. It does nothing while the manager is null.
			CutterIssuePauseRequest();
		}

		if (!canClose)
		{
			var doCancel = await DisplayProcessNotCompleteCancelQuestion();
			if (!doCancel)
				return;

			// The cancel command is written straight to the connection rather than through the
			// manager. If the write fails, the popup stays open.
			var cancelCmd = new CyreRaCommand_CancelCutting_BD100_6();
			var success = await CutterConnection.SendBytes(cancelCmd.FormCommand());

			if (!success) return;
		}
		// Resets the blade-alert suppression, so the next session can show the alert again.
		_isBladeErrorDialogAlreadyShown = false;
		_preferences.Set(IsStartCuttingAfterSendingKey, IsStartCuttingAfterSending);
				await OnForceCancelAsync();
	}

	/// <summary>
	/// Set at the start of InitializeAsync, so a second navigation to this page does not run setup
	/// again.
	/// </summary>
	bool isInitialized = false;
	/// <summary>
	/// Async void. The caller cannot await it, and an exception after the first await is not
	/// returned to the caller. It reads the parameters, builds the rows, prepares the first row and
	/// then opens the cutter manager.
	/// </summary>
	public async void InitializeAsync()
	{
		isInitialized = true;
		// Clears the shift marker so that FormSendPlt shifts the elements once in this session.
		_preferences.Set("NextPageLoaded", false);
		var parameters = _navigation.GetParameters();

		var redirectKey = "redirectUrl";
		// When the parameters are wrapped under "redirectUrl", the inner dictionary replaces them
		// for all the reads below.
		if (parameters.ContainsKey(redirectKey))
		{
			var args = (Dictionary<string, object>)parameters[redirectKey];
			parameters = args;
		}

		var CraftingDocumentKey = "CraftingDocument";
		if (parameters.ContainsKey(CraftingDocumentKey))
		{
			CraftingDocument = parameters.GetValue<CraftingDocumentNS.CraftingDocument>(CraftingDocumentKey);
		}
		var IsRectangleRequiredKey = "IsRectangleRequired";
		if (parameters.ContainsKey(IsRectangleRequiredKey))
		{
			IsRectangleRequired = parameters.GetValue<bool>(IsRectangleRequiredKey);
		}
		var IsMatlessMaterialKey = "IsMatlessMaterial";
		if (parameters.ContainsKey(IsMatlessMaterialKey))
		{
			IsMatlessMaterial = parameters.GetValue<bool>(IsMatlessMaterialKey);
		}
		var IsShiftIgnoreKey = "IsShiftIgnore";
		if (parameters.ContainsKey(IsShiftIgnoreKey))
		{
			IsShiftIgnore = parameters.GetValue<bool>(IsShiftIgnoreKey);
		}

		// Without a SendToCutterSettings entry, every setting below takes the default of a newly
		// constructed SendToCutterSettings.
		var sendToCutterSettings = new SendToCutterSettings();
		if (parameters.ContainsKey(nameof(SendToCutterSettings)))
		{
			sendToCutterSettings = parameters.GetValue<SendToCutterSettings>(nameof(SendToCutterSettings));
		}

		MaterialColor = sendToCutterSettings.MaterialColor;
		MachineName = sendToCutterSettings.MachineName;
		MatName = sendToCutterSettings.MatName;
		MaterialName = sendToCutterSettings.MaterialName;
		var MaterialSizeKey = _i18n.GetString2(LanguageKeys.crafting_project_canvas_label_material_size, "Material Size");
		MaterialSize = MaterialSizeKey + ": " + sendToCutterSettings.MaterialSize;
		MaterialSizeWidthInMm = sendToCutterSettings.MaterialSizeWidthInMm;
		MaterialSizeHeightInMm = sendToCutterSettings.MaterialSizeHeightInMm;
		ArrangeCutPieces = sendToCutterSettings.ArrangeCutPieces;
		CutType = sendToCutterSettings.CutType;
		BladeKey = sendToCutterSettings.BladeKey;
		CutForce = sendToCutterSettings.CutForce;
		MatSizeHeightInMm = sendToCutterSettings.MatSizeHeightInMm;
		MatSizeWidthInMm = sendToCutterSettings.MatSizeWidthInMm;
		CutSpeed = sendToCutterSettings.CutSpeed;
		DebossForce = sendToCutterSettings.DebossForce;
		// The Default copies keep the original values, which IsSavePopUpRequired compares against
		// to detect user changes.
		DebossDefaultForce = sendToCutterSettings.DebossForce;
		DebossSpeed = sendToCutterSettings.DebossSpeed;
		DebossDefaultSpeed = sendToCutterSettings.DebossSpeed;
		EngraveForce = sendToCutterSettings.EngraveForce;
		EngraveDefaultForce = sendToCutterSettings.EngraveForce;
		EngraveSpeed = sendToCutterSettings.EngraveSpeed;
		EngraveDefaultSpeed = sendToCutterSettings.EngraveSpeed;
		CutMaxSpeed = sendToCutterSettings.MaxSpeed;
		CutMinSpeed = sendToCutterSettings.MinSpeed;
		CutMaxForce = sendToCutterSettings.MaxForce;
		CutMinForce = sendToCutterSettings.MinForce;
		DebossMaxForce = sendToCutterSettings.DebossMaximumForce;
		DebossMinForce = sendToCutterSettings.DebossMinimumForce;
		DebossMinSpeed = sendToCutterSettings.DebossMinimumSpeed;
		DebossMaxSpeed = sendToCutterSettings.DebossMaximumSpeed;
		EngraveMinForce = sendToCutterSettings.EngraveMinimumForce;
		EngraveMaxForce = sendToCutterSettings.EngraveMaximumForce;
		AllowCut = sendToCutterSettings.AllowCut;
		AllowDeboss = sendToCutterSettings.AllowDeboss;
		AllowEngrave = sendToCutterSettings.AllowEngrave;
		CanPrint = sendToCutterSettings.CanPrint;
		CutForceMatless = sendToCutterSettings.CutForceMatless;
		MatKey = sendToCutterSettings.MatKey;
		FamilyKey = sendToCutterSettings.FamilyKey;
		MaterialKey = sendToCutterSettings.MaterialKey;

		var rgb = CraftingDocumentNS.CraftingDocumentRGB.FromHex(MaterialColor.ToHex());
		// Average of the three channels. For example, (255, 255, 0) gives 170, which is above 128,
		// so the light text colour is used.
		var brightness = (rgb.r + rgb.g + rgb.b) / 3;
		MaterialIconColor = brightness > 128 ? AppColors.GetColor("LightPrimaryTextColor") : AppColors.GetColor("DarkPrimaryTextColor");

		if (parameters.ContainsKey(CutterConnectionKey))
		{
			CutterConnection = parameters.GetValue<ICutterConnection>(CutterConnectionKey);
		}

		if (parameters.ContainsKey(PrintAndCutMarkerRectFKey))
		{
			PrintAndCutMarkerRectF = parameters.GetValue<RectangleF>(PrintAndCutMarkerRectFKey);
		}

		// A missing machine size falls back to the enum default, which affects only the images for
		// the no-mat cut types.
		InitialiseLoadMatPage(sendToCutterSettings.MachineSize.GetValueOrDefault());
		SetPathTypesToSendToCutter();
		UpdatePathStatus();
		

		// The rows must already exist here, because UpdatePathStatus above has already marked the
		// first row ready.
		if (!await InitCutAndMonitorManager())
		{
			await DisplayNoConnectionError();
			await _navigation.GoBackAsync(new Dictionary<string, object>{{ SendToCutterDialogResultKey, false }});
		}
		else if (_cutterIsFedIn is false)
		{
			// The page opens on Load Mat only when the machine has said it is not fed. An unknown
			// feed state goes straight to Insert Tools.
			OnEnterLoadMatPage();
		}
		else
		{
			OnEnterInsertToolsPage(false);
		}
	}

	/// <summary>
	/// Applies M in document space. The element's local matrix is taken into global space through
	/// the parent's total matrix, M is applied, and the result is mapped back with the inverse of
	/// that parent matrix.
	/// </summary>
	public void TransformElement(ICraftingDocumentElement element, SKMatrix M)
	{
		var elementInitialMatrix = element.Transform.ToSKMatrix();
		var global = element.Parent.GetTotalMatrix();
		var skMatrix = elementInitialMatrix.PostConcat(global);
		skMatrix = skMatrix.PostConcat(M);
		element.Transform = CraftingMatrix.FromSKMatrix(skMatrix.PostConcat(global.Invert()));
	}
	
	/// <summary>
	/// Navigation and preference keys shared with the pages that open this popup and read its
	/// result.
	/// </summary>
	public static readonly string SendToCutterDialogResultKey = "SendToCutterDialogResultKey";
	public static readonly string IsStartCuttingAfterSendingKey = "IsStartCuttingAfterSendingKey";
	public static readonly string PrintAndCutMarkerRectFKey = "PrintAndCutMarkerRectFKey";
	public static readonly string CutterConnectionKey = "CutterConnectionKey";

	private readonly II18n _i18n;
	private readonly IPreferences _preferences;
	private readonly IPageDialogService _dialog;
	private readonly ICraftingMaterialsService _craftingMaterialsService;
	private readonly IPopupNavigation _popupNavigation;
    
	public ICutterConnection? CutterConnection { get; set; }

	private CraftingDocumentNS.ICraftingDocument _craftingDocument;
	private RectangleF _PrintAndCutMarkerRectF;
	private int _allProgressToZero;
	private int _processingProgressValue;
	private int _sendingProgressValue;
	private int _cuttingHeadToolType;
	private float _cuttingOffset;
	private bool _isSettingsChanged;
	private bool _isSettingsVisible;
	private bool _isShiftIgnore;
	private string _sendToCutterLoadMatText;
	private string _selectedTool;
	private string _sendToCutterLoadMatErrorText;
	public bool _isValuesUpdated;
    /// <summary>
    /// The two mat keys for which IsMatMarginAdjustmentRequired returns true.
    /// </summary>
    private string mat24_12 = "24-inch-by-12-inch-landscape";
    private string mat12_24 = "24-inch-by-12-inch-portrait";
    private ObservableCollection<CutterStatusItem> _cutterStatusItemSource = new ObservableCollection<CutterStatusItem>();
    /// <summary>
    /// Written by sendHeadToPosition as the negated far-corner offsets.
    /// </summary>
    double _x = 0;
    double _y = 0;
    private const string Software_Version = "Software_Version";
    private CutterStatusItem _bookmark;
    private int _minSpeed;
    private int _maxSpeed;
    private int _minForce;
    private int _maxForce;
    private int _minSpeedPen = 100;
    private int _maxSpeedPen = 500;
    private int _minForcePen = 100;
    private int _maxForcePen = 500;
    private bool _visibiltySpeedForcePen;
    private bool _visibiltySpeedForceBlade;
    private bool _isNumericEnabled = true;
    
    public const int ConstEngraveMinSpeed = 100;
    public const int ConstEngraveMaxSpeed = 250;
    /// <summary>
    /// Written into the speed and force ranges and values by SetInvalidSelectionValues when the
    /// layer does not allow the row's tool.
    /// </summary>
    public const int InvalidValue = 100;
    /// <summary>
    /// A speed of 500 together with a force of 1000 is the pair that
    /// CheckAndSetNoToolConditionValue reacts to. These are also the starting values of
    /// _cuttingSpeed and _cuttingForce.
    /// </summary>
    public const int NoToolSpeedValue = 500;
    public const int NoToolForceValue = 1000;
    public const int PenMinForce = 100;
    public const int PenMaxForce = 1400;
    public const int PenMaxSpeed = 500;
    public const int PenMinSpeed = 100;
    public const int PenSpeed = 500;
    public const int PenForce = 500;
	
	private readonly INavigationService _navigationService;
	
	/// <summary>
	/// False while the page waits for the user to press Start. It is set when cutting begins,
	/// either automatically after sending or when Running is first reported.
	/// </summary>
	private bool _hasStartedCutting = false;
	private bool _isMachineOperating = false;
	
	private string _StartButtonText;

    /// <summary>
    /// True while the blade alert is on screen.
    /// </summary>
    bool _isBladeErrorDialogShown = false;
		/// <summary>
		/// True once the user has acknowledged the blade alert. It suppresses further alerts until
		/// a resume, a back step or a close resets it.
		/// </summary>
		bool _isBladeErrorDialogAlreadyShown = false;


	

    private async Task DisplayNoConnectionError()
    {
	    await _dialog.DisplayAlertAsync(DialogWarningTitle, _i18n.GetString2(LanguageKeys.crafting_machine_send_to_cutter_popup_display_no_connection_error_message, "Cannot communicate with the Machine. Please check the connection and try again later."), DialogOK);
    }
    
		/// <summary>
		/// Holds the open blade alert's view model, so that CloseBladeErrorAlert can close it when
		/// the machine reports Running again.
		/// </summary>
		BladeErrorModalViewModel _AutoGeneratePopupViewModel;

private async Task DisplayBladeErrorAlert()
{
    // Both guards make repeated ToolReleaseError reports show at most one alert.
    if (_isBladeErrorDialogShown)
    {
        return;
    }
    if (_isBladeErrorDialogAlreadyShown)
    {
        return;
    }
    
    _isBladeErrorDialogShown = true;
    // StartNew with an async lambda returns a Task<Task>. Awaiting it waits only until the lambda
    // reaches its first await, not until the popup closes.
    await Task.Factory.StartNew(async () =>
    {
        var parameters = new Dictionary<string, object>();
        _AutoGeneratePopupViewModel = BladeErrorModalViewModel.GenerateVM();
        var popupResult = await _AutoGeneratePopupViewModel.GeneratePopup(parameters);
        // Only a result whose "DefaultDefined" value is true marks the alert as acknowledged. Any
        // other result leaves _isBladeErrorDialogShown set, which blocks new alerts.
        if (popupResult != null && popupResult.GetValue<bool>("DefaultDefined"))
        {
            _isBladeErrorDialogShown = false;
            _isBladeErrorDialogAlreadyShown = true;
        }
    });
}

/// <summary>
/// Does nothing unless an alert is both flagged as shown and still referenced.
/// </summary>
private void CloseBladeErrorAlert()
{
    if (_isBladeErrorDialogShown && _AutoGeneratePopupViewModel != null)
    {
        _AutoGeneratePopupViewModel.SafeCloseModal<BladeErrorModal>();
        _AutoGeneratePopupViewModel = null;
        _isBladeErrorDialogShown = false;
    }
}
    private async Task DisplayDeviceBusyAlert()
    {
	    await _dialog.DisplayAlertAsync(DialogWarningTitle, _i18n.GetString2(LanguageKeys.crafting_machine_busy_alert_message, "Momento machine is busy now. Please try again."), DialogOK);
    }
    
    private async Task<bool> DisplayProcessNotCompleteCancelQuestion()
    {
	    return await _dialog.DisplayAlertAsync(DialogWarningTitle, _i18n.GetString2(LanguageKeys.crafting_machine_send_to_cutter_popup_display_process_not_complete_cancel_question, "The process is not complete and you will have to start again. Are you sure you want to cancel?"), DialogButtonYes, DialogButtonNo);
    }
    
    private async Task<bool> DisplayBackButtonWarningQuestion()
    {
	    return await _dialog.DisplayAlertAsync(DialogWarningTitle, _i18n.GetString2(LanguageKeys.crafting_machine_send_to_cutter_popup_display_process_not_complete_cancel_question, "The process is not complete and you will have to start again. Are you sure you want to cancel?"), DialogButtonYes, DialogButtonNo);
    }

    // Tints the background layer with the given colour, then draws the foreground layer on top.
    static ImageSource CreateTintedBitmap(
	    string imageNameBgLayer, string imageNameFgLayer,
	    SKColor tintColor,
	    Assembly assembly)
    {
	    // Both layers are read as embedded resources of the given assembly. If either image cannot
	    // be decoded, the method returns null.
	    using var originalBitmapStream = assembly.GetManifestResourceStream(imageNameBgLayer);
	    using var originalBitmap = SKBitmap.Decode(originalBitmapStream);

	    if (originalBitmap == null) return null;
	    
	    using (var canvas = new SKCanvas(originalBitmap))
	    {
		    // Modulate multiplies every pixel by the tint, so white areas take the tint colour and
		    // dark areas stay dark.
		    canvas.DrawColor(tintColor, SKBlendMode.Modulate);
		    using var overlayBitmapStream = assembly.GetManifestResourceStream(imageNameFgLayer);
		    using var overlayBitmap = SKBitmap.Decode(overlayBitmapStream);

		    if (overlayBitmap == null) return null;
			    
		    // The foreground layer is drawn unscaled at the origin, so it is expected to match the
		    // background in size.
		    canvas.DrawBitmap(overlayBitmap, 0, 0, new SKPaint { BlendMode = SKBlendMode.SrcOver });
	    }

	    var pngBytes = originalBitmap.Encode(SKEncodedImageFormat.Png, quality: 100).ToArray();

	    if (pngBytes == null) return null;
	    
	    // The PNG bytes are kept, and each request for the stream gets a new MemoryStream, so the
	    // image can be loaded more than once.
	    return ImageSource.FromStream(() => new MemoryStream(pngBytes));
    }

	/// <summary>
	/// Static. Set by FormSendPlt to the document after the mat shift, so other pages can read the
	/// shifted document.
	/// </summary>
	public static ICraftingDocument CutterCraftingDocument;

	/// <summary>
	/// One entry per row of tools. It is filled once by SetPathTypesToSendToCutter, and each
	/// entry's PathStatus moves through not_sent, next_one_to_send, sending_to_cutter,
	/// sent_successfully and completed.
	/// </summary>
	private List<CraftingPathSendStatus> _pathTypes = new List<CraftingPathSendStatus>();
	/// <summary>
	/// Undo steps. OnSendPltData pushes one that restores the sent row's status.
	/// OnEnterInsertToolsPage(true) applies and pops it, and OnFinishedSequence clears the stack.
	/// </summary>
	private ActionStack _actionStack = new ActionStack();

	private Microsoft.Maui.Graphics.Color _materialColor;
	private Microsoft.Maui.Graphics.Color _materialIconColor;
	private string _iconTop1;
	private string _iconTop2;
	private string _iconTop3;
	private string _iconTop4;
	private string _iconBottom1;
	private string _iconBottom2;
	private string _iconBottom3;
	private string _iconBottom4;
	private string _machineName;
	private string _matName;
	private string _matKey;
	private string _materialName;
	private string _materialSize;
	private float _materialSizeWidthInMm;
	private float _materialSizeheightInMm;
	private float _matSizeHeightInMm;
	private float _matSizeWidthInMm;
	private bool _arrangeCutPieces;
	private bool _isFlipForReverseCutting;
	private bool _isPrintAndCut;
	private SendToCutterType _cutType;
	private string _bladeKey;
	private string _loadMatImage;
	private string _leftToolAttachmentText;
	private string _rightToolAttachmentText;
	private string _leftToolImage;
	private bool _leftToolHasColor;
	private Microsoft.Maui.Graphics.Color _leftToolColor;
	private string _rightToolImage;
	private bool _isStartCuttingAfterSending;

	public Microsoft.Maui.Graphics.Color MaterialColor { get => _materialColor; set { SetProperty(ref _materialColor, value); } }
	public Microsoft.Maui.Graphics.Color MaterialIconColor { get => _materialIconColor; set { SetProperty(ref _materialIconColor, value); } }
	public string IconTop1 { get => _iconTop1; set { SetProperty(ref _iconTop1, value); } }
	public string IconTop2 { get => _iconTop2; set { SetProperty(ref _iconTop2, value); } }
	public string IconTop3 { get => _iconTop3; set { SetProperty(ref _iconTop3, value); } }
	public string IconTop4 { get => _iconTop4; set { SetProperty(ref _iconTop4, value); } }
	public string IconBottom1 { get => _iconBottom1; set { SetProperty(ref _iconBottom1, value); } }
	public string IconBottom2 { get => _iconBottom2; set { SetProperty(ref _iconBottom2, value); } }
	public string IconBottom3 { get => _iconBottom3; set { SetProperty(ref _iconBottom3, value); } }
	public string IconBottom4 { get => _iconBottom4; set { SetProperty(ref _iconBottom4, value); } }
	public string MachineName { get => _machineName; set { SetProperty(ref _machineName, value); } }
	public string MatName { get => _matName; set { SetProperty(ref _matName, value); } }
	public string MatKey { get => _matKey; set { SetProperty(ref _matKey, value); } }
	public string MaterialName { get => _materialName; set { SetProperty(ref _materialName, value); } }
	public string MaterialSize { get => _materialSize; set { SetProperty(ref _materialSize, value); } }
	public float MaterialSizeWidthInMm { get => _materialSizeWidthInMm; set { SetProperty(ref _materialSizeWidthInMm, value); } }
	public float MaterialSizeHeightInMm { get => _materialSizeheightInMm; set { SetProperty(ref _materialSizeheightInMm, value); } }
	public float MatSizeHeightInMm { get => _matSizeHeightInMm; set { SetProperty(ref _matSizeHeightInMm, value); } }
	public float MatSizeWidthInMm { get => _matSizeWidthInMm; set { SetProperty(ref _matSizeWidthInMm, value); } }
	public bool ArrangeCutPieces { get => _arrangeCutPieces; set { SetProperty(ref _arrangeCutPieces, value); } }
	public bool IsFlipForReverseCutting { get => _isFlipForReverseCutting; set { SetProperty(ref _isFlipForReverseCutting, value); } }
	public bool IsPrintAndCut { get => _isPrintAndCut; set { SetProperty(ref _isPrintAndCut, value); } }
	public SendToCutterType CutType { get => _cutType; set { SetProperty(ref _cutType, value); } }
	public string BladeKey { get => _bladeKey; set { SetProperty(ref _bladeKey, value); } }
	public int CutForce { get; set; }
	public int CutSpeed { get; set; }
	public int DebossForce { get; set; }
	public int DebossSpeed { get; set; }
	public int EngraveForce { get; set; }
	public int EngraveSpeed { get; set; }
	public int DebossDefaultForce { get; set; }
	public int DebossDefaultSpeed { get; set; }
	public int EngraveDefaultForce { get; set; }
	public int EngraveDefaultSpeed { get; set; }
	public int DefaultSpeed { get; set; }
	public int CutMaxSpeed { get; set; }
	public int CutMinSpeed { get; set; }
	public int CutMaxForce { get; set; }
	public int CutMinForce { get; set; }
	public int DebossMaxForce { get; set; }
    public int DebossMinForce { get; set; }
	public int DebossMinSpeed { get; set; }
	public int DebossMaxSpeed { get; set; }
	public int EngraveMinForce { get; set; }
	public int EngraveMaxForce { get; set; }  
	public string AllowCut { get; set; }
	public string AllowDeboss { get; set; }
	public string AllowEngrave { get; set; }
	public string FamilyKey { get; set; }
	public string MaterialKey { get; set; }
	public int CutForceMatless { get; set; }
	private bool CanPrint { get; set; }
	public string LoadMatImage { get => _loadMatImage; set { SetProperty(ref _loadMatImage, value); } }
	public string LeftToolAttachmentText { get => _leftToolAttachmentText; set { SetProperty(ref _leftToolAttachmentText, value); } }
	public string RightToolAttachmentText { get => _rightToolAttachmentText; set { SetProperty(ref _rightToolAttachmentText, value); } }
	public Microsoft.Maui.Controls.ImageSource MakeColoredLeftPenToolImage( )
	{
		// Builds a tinted pen image only when the left tool image is the pen asset and a colour is
		// set and flagged. Otherwise, or when the colour cannot be parsed, it returns null.
		if((_leftToolImage?.Equals(AssetsImagesLeftToolPen) ?? false) && LeftToolColor != null && LeftToolHasColor)
		{
			try
			{
				SKColor lmboxSKColor = SKColor.Parse(LeftToolColor.ToHex());
				var assembly = GetType().Assembly;
				if (assembly != null)
					return CreateTintedBitmap(AssetsImagesLeftToolPenColorLayer, AssetsImagesLeftToolPen, lmboxSKColor, assembly);
			}
			catch
			{
				// We exit gracefully, and return null
			}
			return null;
		}
		else return null;
	}
	public string LeftToolImage { get => _leftToolImage; set { SetProperty(ref _leftToolImage, value); } }
	public bool LeftToolHasColor { get => _leftToolHasColor; set { SetProperty(ref _leftToolHasColor, value); } }
	public Microsoft.Maui.Graphics.Color LeftToolColor { get => _leftToolColor; set { SetProperty(ref _leftToolColor, value); } }
	public string RightToolImage { get => _rightToolImage; set { SetProperty(ref _rightToolImage, value); } }
	
	public bool IsStartCuttingAfterSending
	{
		get => _isStartCuttingAfterSending;
		set
		{
			SetProperty(ref _isStartCuttingAfterSending, value);
		}
	}
	public ICommand ToggleStartCuttingAfterSending
	{
		get => new Command(() =>
		{
			OnToggleStartCuttingAfterSending();
		});
	}

	/// <summary>
	/// The normal mat text is used for every cut type that is not listed below.
	/// </summary>
	private string GetLoadMatText()
	{
		string text = LoadMatNormalText;

		switch(CutType)
		{
			case SendToCutterType.reversed:
				text = LoadMatReversedText;
				break;
			case SendToCutterType.print:
				text = LoadMatPrintedText;
				break;
			case SendToCutterType.no_mat_normal:
				text = LoadNoMatNormalText;
				break;
			case SendToCutterType.no_mat_reversed:
				text = LoadNoMatReversedText;
				break;
			case SendToCutterType.no_mat_print:
				text = LoadNoMatPrintedText;
				break;
		}

		return text;
	}

	/// <summary>
	/// Matches by substring of the mat name, with the first match winning. An unrecognised size
	/// falls back to the 12×12 image. The Reversed and Print variants below follow the same order.
	/// </summary>
	private string GetMatImageNameNormal(string matSize)
	{
		if (matSize.Contains("24\" x 12\""))
		{
			return "Machine24_Mat_Normal_24x12_PT.png";
		}
		else if(matSize.Contains("12\" x 24\""))
		{
			return "Machine24_Mat_Normal_12x24_LS.png";
		}
		else if(matSize.Contains("12\" x 12\""))
		{
			return "Machine24_Mat_Normal_12x12.png";
		}
		else if(matSize.Contains("24\" x 24\""))
		{
			return "Machine24_Mat_Normal_24x24.png";
		}
		return "Machine24_Mat_Normal_12x12.png";
	}

	private string GetMatImageNameReversed(string matSize)
	{
		if (matSize.Contains("24\" x 12\""))
		{
			return "Machine24_Mat_Reversed_24x12_PT.png";
		}
		else if (matSize.Contains("12\" x 24\""))
		{
			return "Machine24_Mat_Reversed_12x24_LS.png";
		}
		else if (matSize.Contains("12\" x 12\""))
		{
			return "Machine24_Mat_Reversed_12x12.png";
		}
		else if (matSize.Contains("24\" x 24\""))
		{
			return "Machine24_Mat_Reversed_24x24.png";
		}

		return "Machine24_Mat_Reversed_12x12.png";
	}

	private string GetMatImageNamePrint(string matSize)
	{
		if (matSize.Contains("24\" x 12\""))
		{
			return "Machine24_Mat_Print_24x12_PT.png";
		}
		else if (matSize.Contains("12\" x 24\""))
		{
			return "Machine24_Mat_Print_12x24_LS.png";
		}
		else if (matSize.Contains("12\" x 12\""))
		{
			return "Machine24_Mat_Print_12x12.png";
		}
		else if (matSize.Contains("24\" x 24\""))
		{
			return "Machine24_Mat_Print_24x24.png";
		}
		return "Machine24_Mat_Print_12x12.png";
	}

	/// <summary>
	/// Picks the load image, the flip and print flags and the instruction text from the cut type.
	/// Mat-based types choose the image by mat name, and the no-mat types choose it by machine
	/// size.
	/// </summary>
	private void InitialiseLoadMatPage(CraftingMachineSize machineSize)
	{
		bool isFlipForReverseCutting = false;
		bool isPrintAndCut = false;

		var matSize = MatName;
		string imageName = "Machine24_Mat_Normal_12x12.png";
		imageName = GetMatImageNameNormal(matSize);

		switch (CutType)
		{
			case SendToCutterType.reversed:
				isFlipForReverseCutting = true;
				imageName = GetMatImageNameReversed(matSize);
				break;
			case SendToCutterType.print:
				isPrintAndCut = true;
				imageName = GetMatImageNamePrint(matSize);
				break;
			case SendToCutterType.no_mat_normal:
				// Only a 12-inch machine gets the machine12 image. Every other size, including the
				// default, gets the machine24 image.
				imageName = machineSize ==  CraftingMachineSize._12inch ? "machine12_no_mat_normal.png" : "machine24_no_mat_normal.png";
				break;
			case SendToCutterType.no_mat_reversed:
				isFlipForReverseCutting = true;
				imageName = machineSize ==  CraftingMachineSize._12inch ? "machine12_no_mat_reversed.png" : "machine24_no_mat_reversed.png";
				break;
			case SendToCutterType.no_mat_print:
				isPrintAndCut = true;
				imageName = machineSize ==  CraftingMachineSize._12inch ? "machine12_no_mat_print.png" : "machine24_no_mat_print.png";
				break;
		}

		IsFlipForReverseCutting = isFlipForReverseCutting;
		IsPrintAndCut = isPrintAndCut;
		LoadMatImage = "Cyvarix.Crafting.Assets.Images." + imageName;
		SendToCutterLoadMatText = GetLoadMatText();
	}

	/// <summary>
	/// Slots 0–3 are the top row and slots 4–7 the bottom row. Any other index gives an empty
	/// string.
	/// </summary>
	public string GetMaterialIcon(int index)
	{
		switch(index)
		{
			case 0:
				return IconTop1;
			case 1:
				return IconTop2;
			case 2:
				return IconTop3;
			case 3:
				return IconTop4;
			case 4:
				return IconBottom1;
			case 5:
				return IconBottom2;
			case 6:
				return IconBottom3;
			case 7:
				return IconBottom4;
		}
		return "";
	}

		/// <summary>
		/// Puts an icon into a slot unless an earlier slot already holds the same icon. For
		/// example, icons pen, pen, cut fill slot 0 with pen, reject the second pen, and put cut in
		/// slot 1. An index above 7 stores nothing but still returns true.
		/// </summary>
		public bool SetMaterialColorIcon(int index, string icon)
		{
			// If the icon has already been assigned, return false
			for (int i = 0; i < index; ++i)
				if (GetMaterialIcon(i) == icon)
					return false;

			switch (index)
			{
				case 0:
					IconTop1 = icon;
					break;
				case 1:
					IconTop2 = icon;
					break;
				case 2:
					IconTop3 = icon;
					break;
				case 3:
					IconTop4 = icon;
					break;
				case 4:
					IconBottom1 = icon;
					break;
				case 5:
					IconBottom2 = icon;
					break;
				case 6:
					IconBottom3 = icon;
					break;
				case 7:
					IconBottom4 = icon;
					break;
			}

			return true;
		}
	/// <summary>
	/// Only a pen gets left-side text, built from the pen's display name. Other tools give an empty
	/// string.
	/// </summary>
	private string GetLeftToolText(ToolAttachment toolAttachment, string pen = "")
	{
		string toolAtt = "";

		if(toolAttachment == ToolAttachment.Pen)
		{
			toolAtt = InsertToolPenLeftSide(pen);
		}

		return toolAtt;
	}

	private string GetRightToolText(ToolAttachment toolAttachment)
	{
		string toolAtt = "";

		switch(toolAttachment)
		{
			case ToolAttachment.Deboss:
				toolAtt = InsertToolDebossRightSide;
				break;
			case ToolAttachment.Engrave:
				toolAtt = InsertToolEngraveRightSide;
				break;
			case ToolAttachment.Blade_45:
				toolAtt = InsertToolCut45RightSide;
				break;
			case ToolAttachment.Blade_60:
				toolAtt = InsertToolCut60RightSide;
				break;
			case ToolAttachment.Rotary:
				toolAtt = InsertToolRotaryBladeRightSide;
				break;
			case ToolAttachment.Heavy_Duty:
				toolAtt = InsertToolHeavyDutyBladeRightSide;
				break;
		}

		return toolAtt;
	}

		string AssetsImagesLeftToolPen => "Cyvarix.Crafting.Assets.Images.left_tool_pen.png";
		string AssetsImagesLeftToolPenColorLayer => "Cyvarix.Crafting.Assets.Images.left_tool_pen_color_layer.png";

		/// <summary>
		/// Without row data, or for any tool other than a pen, the left side shows the empty-tool
		/// image.
		/// </summary>
		private string GetLeftToolImage(CraftingPathSendData data)
	{
		var toolImage = "Cyvarix.Crafting.Assets.Images.left_tool_none.png";
		if (data == null) return toolImage;
			if(data.Tool == ToolAttachment.Pen)
			{
				toolImage = AssetsImagesLeftToolPen;
			}

		return toolImage;
	}
	
	private string GetRightToolImage(CraftingPathSendData data)
	{
		var toolImage = "Cyvarix.Crafting.Assets.Images.right_tool_none.png";

		if (data == null) return toolImage;
		switch(data.Tool)
		{
			case ToolAttachment.Deboss:
				toolImage = "Cyvarix.Crafting.Assets.Images.right_tool_deboss.png";
				break;
			case ToolAttachment.Engrave:
				toolImage = "Cyvarix.Crafting.Assets.Images.right_tool_engrave.png";
				break;
			case ToolAttachment.Blade_45:
				toolImage = "Cyvarix.Crafting.Assets.Images.right_tool_45_blade.png";
				break;
			case ToolAttachment.Blade_60:
				toolImage = "Cyvarix.Crafting.Assets.Images.right_tool_60_blade.png";
				break;
			case ToolAttachment.Rotary:
				toolImage = "Cyvarix.Crafting.Assets.Images.right_tool_rotary.png";
				break;
			case ToolAttachment.Heavy_Duty:
				toolImage = "Cyvarix.Crafting.Assets.Images.right_tool_heavy_duty_blade.png";
				break;
		}

		return toolImage;
	}

	private void OnToggleStartCuttingAfterSending()
	{
		IsStartCuttingAfterSending = !IsStartCuttingAfterSending;
	}

	private void OnEnterLoadMatPage()
	{
		CanCancelSendToCutter = true;
		PageTitle = TitleLoadMat;
		TitleHelpId = Cyvarix.Crafting.Views.HelpView.ID.helpid_crafting_machine_send_to_cutting_machine_label_load_mat_material;
		VisiblePage = SendToCutterPage.LoadMat;
	}

	private void ResetSendAndCuttingProgress()
	{
		// The increment makes views see a change even when both progress values are already zero.
		AllProgressToZero += 1;
		ProcessingProgressValue = 0;
		SendingProgressValue = 0;
	}

	/// <summary>
	/// With true, the last undo step is applied, so a row that was being sent returns to
	/// next_one_to_send. With false, statuses stay as they are, as after a finished sequence.
	/// </summary>
	private void OnEnterInsertToolsPage(bool shouldRevertPathStatuses)
	{
		if (shouldRevertPathStatuses)
		{
			_actionStack.ApplyActionAndPop();
		}

		ResetSendAndCuttingProgress();
		CanCancelSendToCutter = true;
		PageTitle = TitleInsertTools;
		TitleHelpId = Cyvarix.Crafting.Views.HelpView.ID.helpid_crafting_machine_send_to_cutting_machine_label_insert_tools;
		VisiblePage = SendToCutterPage.InsertTools;
	}

	/// <summary>
	/// Cancel is disabled while data is being transferred.
	/// </summary>
	private void OnEnterSendingPage()
	{
		StartButtonText = LabelTextStart;
		CanCancelSendToCutter = false;
		PageTitle = TitleSendingToMachine;
		VisiblePage = SendToCutterPage.SendToMachine;
		TitleHelpId = Cyvarix.Crafting.Views.HelpView.ID.helpid_crafting_machine_send_to_cutting_machine_label_sending;
	}

	private void OnEnterCuttingPage()
	{
		// Entering the cutting page is the point at which the transferring row counts as sent
		// successfully. OnFinishedSequence depends on this.
		foreach (var path in _pathTypes)
		{
			if (path.PathStatus == CuttingStatusEnum.sending_to_cutter)
			{
				path.PathStatus = CuttingStatusEnum.sent_successfully;
			}
		}

		// When cutting does not start automatically, the page waits in its ready state for the
		// user to press Start. Otherwise it shows Pause, or Resume if the machine is already
		// paused.
		if (!IsStartCuttingAfterSending)
		{
			_hasStartedCutting = false;
			StartButtonText = LabelTextStart;
			PageTitle = TitleCutterMachineReady;
		}
		else
		{
			_hasStartedCutting = true;
			StartButtonText = CutterIsPaused ? LabelTextResume : LabelTextPause;
			PageTitle = TitleProcessingCut;
		}

		CanCancelSendToCutter = true;
		VisiblePage = SendToCutterPage.ProcessingCut;
	}

	/// <summary>
	/// Raises the Cancel visibility again whenever VisiblePage changes. This adds to the refresh
	/// already done in the VisiblePage setter.
	/// </summary>
	protected override void OnPropertyChanged(PropertyChangedEventArgs args)
	{
		base.OnPropertyChanged(args);

		if (args.PropertyName == nameof(VisiblePage))
		{
			RaisePropertyChanged(nameof(IsCancelButtonVisible));
		}
	}

	private void SetPathTypesToSendToCutter()
	{
		var materialColor = CraftingDocumentRGB.FromHex(MaterialColor.ToHex());
		// Only path elements whose material colour matches this popup's material are considered.
		// Elements of other materials belong to other sends.
		var materialPaths = CraftingDocument.Elements
			.Where(x => x is ICraftingDocumentPathElement)
			.Select(x => x as ICraftingDocumentPathElement)
			.Where(x => x.MaterialColor.Equals(materialColor));
		var pathTypes = materialPaths.Select(x => x.PathType);

		var leftTools = new List<CraftingPathSendData>();
		var rightTools = new List<CraftingPathSendData>();

		if (pathTypes.Contains(CraftingPathType.pen))
		{
			var penTypeSettings = _craftingMaterialsService.GetCraftingPenTypeSettings();

			// One left tool per distinct pen type and stroke colour pair, and pen paths without a
			// pen type are skipped. For example, two black paths and one red path of the same pen
			// type give two left tools.
			foreach (var (penType, stroke) in materialPaths
				         .Where(x => x.PathType == CraftingPathType.pen)
				         .Select(x => (x.PenType, x.Stroke))
				         .Distinct())
			{
				if (string.IsNullOrEmpty(penType))
					continue;

				var penName = penType;
				CraftingDocumentRGB? penColor = null;
				var force = PenForce;
				var speed = PenSpeed;
				var minForce = PenMinForce;
				var maxForce = PenMaxForce;
				var minSpeed = PenMinSpeed;
				var maxSpeed = PenMaxSpeed;

				// Without a matching pen setting, the pen keeps its key as its name, has no
				// colour, and uses the fixed pen constants for force and speed.
				var penSetting = penTypeSettings.FirstOrDefault(x => x.NameKey == penType);
				if (penSetting != null)
				{
					penName = penSetting.Name;
					penColor = stroke;
					force = penSetting.Force;
					speed = penSetting.Speed;
					minForce = penSetting.MinForce;
					maxForce = penSetting.MaxForce;
					minSpeed = penSetting.MinSpeed;
					maxSpeed = penSetting.MaxSpeed;
				}

				leftTools.Add(new CraftingPathSendData
				{
					PathType = CraftingPathType.pen,
					PenType = penType,
					PenName = penName,
					PenColor = penColor,
					Tool = ToolAttachment.Pen,
					Force = force,
					Speed = speed,
					MinForce = minForce,
					MaxForce = maxForce,
					MinSpeed = minSpeed,
					MaxSpeed = maxSpeed,
					ToolIcon = FontIcons.Action_pen
				});
			}
		}

		// Deboss and score rows both use the Deboss tool with the deboss settings, but they stay
		// separate rows with different icons.
		if (pathTypes.Contains(CraftingPathType.deboss))
		{
			rightTools.Add(new CraftingPathSendData
			{
				PathType = CraftingPathType.deboss,
				Tool = ToolAttachment.Deboss,
				Force = DebossForce,
				Speed = DebossSpeed,
				MinForce = DebossMinForce,
				MaxForce = DebossMaxForce,
				MinSpeed = DebossMinSpeed,
				MaxSpeed = DebossMaxSpeed,
				AllowCut = AllowCut,
				AllowEngrave = AllowEngrave,
				AllowDeboss = AllowDeboss,
				ToolIcon = FontIcons.Action_deboss
			});
		}

		if (pathTypes.Contains(CraftingPathType.score))
		{
			rightTools.Add(new CraftingPathSendData
			{
				PathType = CraftingPathType.score,
				Tool = ToolAttachment.Deboss,
				Force = DebossForce,
				Speed = DebossSpeed,
				MinForce = DebossMinForce,
				MaxForce = DebossMaxForce,
				MinSpeed = DebossMinSpeed,
				MaxSpeed = DebossMaxSpeed,
				ToolIcon = FontIcons.Action_score
			});
		}

		if (pathTypes.Contains(CraftingPathType.engrave))
		{
			rightTools.Add(new CraftingPathSendData
			{
				PathType = CraftingPathType.engrave,
				Tool = ToolAttachment.Engrave,
				Force = EngraveForce,
				Speed = EngraveSpeed,
				MinForce = EngraveMinForce,
				MaxForce = EngraveMaxForce,
				ToolIcon = FontIcons.Action_engrave,
				AllowCut = AllowCut,
				AllowEngrave = AllowEngrave,
				AllowDeboss = AllowDeboss
			});
		}

		if (pathTypes.Contains(CraftingPathType.cut) || pathTypes.Contains(CraftingPathType.cut))
		{
			var bladeTool = ToolAttachment.None;
			// The blade key decides the cut tool. An unrecognised key gives no cut row at all,
			// even when cut paths exist.
			if (BladeKey == "cut40")
				bladeTool = ToolAttachment.Blade_45;
			if (BladeKey == "cut60")
				bladeTool = ToolAttachment.Blade_60;
			if (BladeKey == "rotary")
				bladeTool = ToolAttachment.Rotary;
			if (BladeKey == "heavyduty")
				bladeTool = ToolAttachment.Heavy_Duty;

			if (bladeTool != ToolAttachment.None)
			{
				rightTools.Add(new CraftingPathSendData
				{
					PathTypes = new[] { CraftingPathType.cut, CraftingPathType.cut },
					Tool = bladeTool,
					Force = CutForce,
					Speed = CutSpeed,
					MinForce = CutMinForce,
					MaxForce = CutMaxForce,
					MinSpeed = CutMinSpeed,
					MaxSpeed = CutMaxSpeed,
					AllowCut = AllowCut,
					AllowEngrave = AllowEngrave,
					AllowDeboss = AllowDeboss,
					ToolIcon = FontIcons.Action_cut
				});
			}
		}

		// The icon index advances only when an icon was actually placed, so repeated icons do not
		// leave gaps.
		var iconIndex = 0;
		foreach (var data in leftTools)
		{
			if (SetMaterialColorIcon(iconIndex, data.ToolIcon))
				iconIndex++;
		}
		foreach (var data in rightTools)
		{
			if (SetMaterialColorIcon(iconIndex, data.ToolIcon))
				iconIndex++;
		}

		var leftCount = leftTools.Count;
		var rightCount = rightTools.Count;

		if (leftCount != 0)
			VisibiltySpeedForcePen = true;
		if (rightCount != 0)
			VisibiltySpeedForceBlade = true;

		// Right tools are aligned to the last rows
		var rowCount = Math.Max(leftCount, rightCount);
		for (int row = 0; row < rowCount; row++)
		{
			var leftIndex = row;
			// For example, with 3 left tools and 1 right tool, the right index is −2, −1 and then
			// 0, so the right tool shares the last row with the third pen.
			var rightIndex = row - rowCount + rightCount;
			var status = new CraftingPathSendStatus();

			if (leftIndex < leftCount)
				status.LeftToolData = leftTools[leftIndex];
			if (0 <= rightIndex && rightIndex < rightCount)
				status.RightToolData = rightTools[rightIndex];

			// An empty row is never added, so every entry in _pathTypes has at least one tool.
			if (status.LeftToolData != null || status.RightToolData != null)
				_pathTypes.Add(status);
		}

		foreach (var status in _pathTypes)
		{
			if (status.LeftToolData != null)
				status.LeftToolText = GetLeftToolText(status.LeftToolData.Tool, status.LeftToolData.PenName);
			if (status.RightToolData != null)
				status.RightToolText = GetRightToolText(status.RightToolData.Tool);
			// Appends to _pathTypes without clearing it, which is why this runs only once, from
			// InitializeAsync.
			status.PathStatus = CuttingStatusEnum.not_sent;
		}
	}

	private bool ThereArePathsNotSent()
	{
		foreach (var path in _pathTypes)
		{
			if (path.PathStatus == CuttingStatusEnum.not_sent)
				return true;
		}
		return false;
	}

	private bool ThereArePathsReadyToSend()
	{
		foreach (var path in _pathTypes)
		{
			if (path.PathStatus == CuttingStatusEnum.next_one_to_send)
				return true;
		}
		return false;
	}

	private bool ThereArePathsTransferringData()
	{
		foreach (var path in _pathTypes)
		{
			if (path.PathStatus == CuttingStatusEnum.sending_to_cutter)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Counts only rows past the sending step, that is sent_successfully or completed.
	/// </summary>
	private bool ThereArePathsSent()
	{
		foreach (var path in _pathTypes)
		{
			if (path.PathStatus != CuttingStatusEnum.not_sent &&
			    path.PathStatus != CuttingStatusEnum.next_one_to_send &&
			    path.PathStatus != CuttingStatusEnum.sending_to_cutter)
				return true;
		}
		return false;
	}

	private bool ThereArePathsSentSuccessfully()
	{
		foreach (var path in _pathTypes)
		{
			if (path.PathStatus == CuttingStatusEnum.sent_successfully)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Also true when there are no rows at all.
	/// </summary>
	private bool AllPathsAreCompleted()
	{
		foreach (var path in _pathTypes)
		{
			if (path.PathStatus != CuttingStatusEnum.completed)
				return false;
		}
		return true;
	}

	private CraftingPathSendStatus PathNotSent()
	{
		foreach (var path in _pathTypes)
		{
			if (path.PathStatus == CuttingStatusEnum.not_sent)
				return path;
		}
		return null;
	}

	private CraftingPathSendStatus PathReadyToSend()
	{
		foreach (var path in _pathTypes)
		{
			if (path.PathStatus == CuttingStatusEnum.next_one_to_send)
				return path;
		}
		return null;
	}

	private CraftingPathSendStatus PathSentSuccessfully()
	{
		foreach (var path in _pathTypes)
		{
			if (path.PathStatus == CuttingStatusEnum.sent_successfully)
				return path;
		}
		return null;
	}

	/// <summary>
	/// Moves the row list one step forward. It completes one successfully sent row, or waits while
	/// a row is transferring, or keeps a ready row, or else prepares the next unsent row and loads
	/// its tool images and settings into the bound properties.
	/// </summary>
	private void UpdatePathStatus()
	{
		// Runs first, so the no-tool speed and force pair fixes the ranges before any new row's
		// values are applied.
		CheckAndSetNoToolConditionValue();

		// Only one sent row is completed per call, and the call returns before a new row is
		// prepared. OnFinishedSequence therefore calls this twice.
		if (ThereArePathsSentSuccessfully())
		{
			var sentPath = PathSentSuccessfully();
			if (sentPath != null)
			{
				AddStatusTextAndScroll("Sending Path Complete");
				sentPath.PathStatus = CuttingStatusEnum.completed;
				return;
			}
		}

		if (ThereArePathsTransferringData())
		{
			return;
		}

		// A row that is already ready stays ready, and its settings are not reloaded.
		if (ThereArePathsReadyToSend())
		{
			PathReadyToSend();
			return;
		}

		if (ThereArePathsNotSent())
		{
			var nextPath = PathNotSent();
			if (nextPath != null)
			{
				LeftToolHasColor = nextPath.LeftToolHasColor();
				LeftToolColor = nextPath.LeftToolColor();
				LeftToolAttachmentText = nextPath.LeftToolText;
				LeftToolImage = GetLeftToolImage(nextPath.LeftToolData);
				RightToolAttachmentText = nextPath.RightToolText;
				RightToolImage = GetRightToolImage(nextPath.RightToolData);
				CuttingHeadToolType = nextPath.GetToolType();
				CuttingOffset = nextPath.GetToolOffsetInMm();
				// The row becomes ready before validation, so Continue is enabled even when the
				// tool is not allowed. The not-allowed case then keeps the placeholder values.
				nextPath.PathStatus = CuttingStatusEnum.next_one_to_send;

				if (SetInvalidSelectionValues(nextPath))
				{
					return;
				}

				CuttingForce = nextPath.GetCuttingForce();
				CuttingSpeed = nextPath.GetCuttingSpeed();
				MinimumForce = nextPath.GetMinForce();
				MaximumForce = nextPath.GetMaxForce();

				// Pen rows get the fixed pen ranges and the default pen force. Only the pen speed
				// comes from the row.
				if (nextPath.GetPen() == ToolAttachment.Pen)
				{
					var speedPen = nextPath.GetSpeedPen();
					MinimumForcePen = PenMinForce;
					MaximumForcePen = PenMaxForce;
					MaximumSpeedPen = PenMaxSpeed;
					MinimumSpeedPen = PenMinSpeed;
					ForcePen = PenForce;
					SpeedPen = speedPen;
				}

				// Engrave rows use the fixed engrave speed range of 100–250 instead of the row's
				// own range.
				if (nextPath.GetToolName() == ToolAttachment.Engrave)
				{
					MinimumSpeed = ConstEngraveMinSpeed;
					MaximumSpeed = ConstEngraveMaxSpeed;
				}
				else
				{
					MinimumSpeed = nextPath.GetMinSpeed();
					MaximumSpeed = nextPath.GetMaxSpeed();
				}

				// Test cuts are offered for every tool except a pen, matching the tools for which
				// GeneratePltData has a command.
				CanTestCut = nextPath.GetToolName() != ToolAttachment.Pen;
			}
		}
	}

	/// <summary>
	/// When the layer's settings say "no" for the row's engrave or deboss tool, every speed and
	/// force field is set to InvalidValue, 100, and true is returned.
	/// </summary>
	public bool SetInvalidSelectionValues(CraftingPathSendStatus path)
	{
		if ((path.GetToolName() == ToolAttachment.Engrave && AllowEngrave == "no") ||
		    (path.GetToolName() == ToolAttachment.Deboss && AllowDeboss == "no"))
		{
			MinimumSpeed = MaximumSpeed = InvalidValue;
			MaximumForce = InvalidValue;
			MinimumForce = InvalidValue;
			CuttingSpeed = InvalidValue;
			CuttingForce = InvalidValue;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Triggers only on the exact pair speed 500 and force 1000, which are also the starting field
	/// values. In that case both ranges collapse to those single values until a row's settings
	/// replace them.
	/// </summary>
	public void CheckAndSetNoToolConditionValue()
	{
		if (CuttingSpeed == NoToolSpeedValue && CuttingForce == NoToolForceValue)
		{
			MinimumForce = MaximumForce = NoToolForceValue;
			CuttingForce = NoToolForceValue;
			MinimumSpeed = MaximumSpeed = NoToolSpeedValue;
			CuttingSpeed = NoToolSpeedValue;
		}
	}

	/// <summary>
	/// Each property reads the localised string anew on every access, with the English text as
	/// fallback.
	/// </summary>
	private string TitleLoadMat => _i18n.GetString2(LanguageKeys.crafting_machine_send_to_cutter_popup_title_load_mat, "Load Mat / Material");
	private string TitleInsertTools => _i18n.GetString2(LanguageKeys.crafting_machine_send_to_cutter_popup_title_insert_tools, "Insert Tools");
	private string TitleSendingToMachine => _i18n.GetString2(LanguageKeys.crafting_machine_send_to_cutter_popup_title_sending_to_machine, "Sending to Cutting Machine");
	private string TitleCutterMachineReady => _i18n.GetString2(LanguageKeys.crafting_machine_send_to_cutter_popup_title_cutter_machine_ready, "Cutter Machine Ready");
	private string TitleProcessingCut => _i18n.GetString2(LanguageKeys.crafting_machine_send_to_cutter_popup_title_processing_cut, "Cutter Machine Busy");
	
	/// <summary>
	/// OnStartPauseResumeCommand tells the button state apart by comparing StartButtonText with
	/// these labels.
	/// </summary>
	private string LabelTextStart => _i18n.GetString2(LanguageKeys.crafting_send_to_cutter_btn_label_start, "Start");
	private string LabelTextContinue => _i18n.GetString2(LanguageKeys.cyvarix_onboarding_continue, "Continue");
	private string LabelTextResume => _i18n.GetString2(LanguageKeys.crafting_send_to_cutter_btn_label_resume, "Resume");
	private string LabelTextPause => _i18n.GetString2(LanguageKeys.crafting_send_to_cutter_btn_label_pause, "Pause");
	private string DialogWarningTitle => _i18n.GetString2(LanguageKeys.common_dialog_title_warning, "Warning");

	private string DialogWarningBladeErrorTitle => _i18n.GetString2(LanguageKeys.crafting_machine_blade_error_alert_title, "Incorrect Tool Error");

	private string LoadMatNormalText => _i18n.GetString2(LanguageKeys.crafting_machine_send_to_cutter_popup_load_mat_normal_text, "Place your material on the mat so that it aligns with the top left corner of the grid, and feed this into the machine.");
	private string LoadMatReversedText => _i18n.GetString2(LanguageKeys.crafting_machine_send_to_cutter_popup_load_mat_reversed_text, "Place your material face down on the mat so that it aligns with the top left corner of the grid, and feed this into the machine.");
	private string LoadMatPrintedText => _i18n.GetString2(LanguageKeys.crafting_machine_send_to_cutter_popup_load_mat_printed_text, "Place your printed material on the mat so that it aligns with the top left corner of the grid, and feed this into the machine.");

	private string LoadNoMatNormalText => _i18n.GetString2(LanguageKeys.crafting_machine_send_to_cutter_popup_load_no_mat_normal_text, "Feed your material into the machine aligned with the left guide.");
	private string LoadNoMatReversedText => _i18n.GetString2(LanguageKeys.crafting_machine_send_to_cutter_popup_load_no_mat_reversed_text, "Feed your material face down into the machine aligned with the left guide.");
	private string LoadNoMatPrintedText => _i18n.GetString2(LanguageKeys.crafting_machine_send_to_cutter_popup_load_no_mat_printed_text, "Feed your printed material into the machine aligned with the left guide.");

	private string InsertToolPenLeftSide(string arg) => _i18n.GetStringFormat(LanguageKeys.crafting_machine_send_to_cutter_popup_insert_tool_pen_left_side, "Insert the {0} pen into the left side.", arg);
	private string InsertToolDebossRightSide => _i18n.GetString2(LanguageKeys.crafting_machine_send_to_cutter_popup_insert_tool_deboss_right_side, "Insert the Debossing Tool into the right side.");
	private string InsertToolEngraveRightSide => _i18n.GetString2(LanguageKeys.crafting_machine_send_to_cutter_popup_insert_tool_engrave_right_side, "Insert the Engraving Tool into the right side.");
	private string InsertToolCut45RightSide => _i18n.GetString2(LanguageKeys.crafting_machine_send_to_cutter_popup_insert_tool_cut_45_right_side, "Insert the 45º Cutting Blade into the right side.");
	private string InsertToolCut60RightSide => _i18n.GetString2(LanguageKeys.crafting_machine_send_to_cutter_popup_insert_tool_cut_60_right_side, "Insert the 60º Cutting Blade into the right side.");
	private string InsertToolRotaryBladeRightSide => _i18n.GetString2(LanguageKeys.crafting_machine_send_to_cutter_popup_insert_tool_rotary_blade_right_side, "Insert the Rotary Blade into the right side.");
	private string InsertToolHeavyDutyBladeRightSide => _i18n.GetString2(LanguageKeys.crafting_machine_send_to_cutter_popup_insert_tool_heavy_duty_blade_right_side, "Insert the Heavy Duty Blade into the right side.");

	private string Error_NoMatFound => _i18n.GetString2(LanguageKeys.crafting_machine_send_to_cutter_popup_error_no_mat_found, "No mat found, try again.");
	private string Error_NoToolFound => _i18n.GetString2(LanguageKeys.crafting_machine_notool_warning_label, "The type of operation or the tool selected");
	private string Error_NoMachineConnected => _i18n.GetString2(LanguageKeys.crafting_machine_send_to_cutter_popup_error_no_machine_connected, "No Machine connected, please cancel and try again.");

	private string DialogButtonYes => _i18n.GetString2(LanguageKeys.common_btn_yes, "Yes");
	private string DialogButtonNo => _i18n.GetString2(LanguageKeys.common_btn_no, "No");
	private string DialogOK => _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK");

	private bool _canCancelSendToCutter = true;
	private bool _canTestCut = true;

	string _pageTitle = "";
	bool _IsRectangleRequired = true;
	bool _IsMatlessMaterial = true;
    
    /// <summary>
    /// Every command property builds a new command on each read.
    /// </summary>
    public ICommand CloseSendToCutterCommand
	{
		get => new AsyncRelayCommand(() => OnCloseSendToCutterAsync());
	}

	public ICommand StartCommand
	{
		get => new Command(() =>
		{
			OnStartCommand();
		});
	}

	public ICommand StartPauseResumeCommand
	{
		get => new Command(() =>
		{
			OnStartPauseResumeCommand();
		});
	}

	public bool IsStartPauseResumeButtonEnabled
	{
		get => _isStartPauseResumeButtonDisabled == 0;
	}

	void DisableStartPauseResumeButton()
	{
		Interlocked.Increment(ref _isStartPauseResumeButtonDisabled);
		MainThread.BeginInvokeOnMainThread(() =>
		{
			RaisePropertyChanged(nameof(IsStartPauseResumeButtonEnabled));
		});
	}

	void ReenableStartPauseResumeButton()
	{
		Interlocked.Decrement(ref _isStartPauseResumeButtonDisabled);
		MainThread.BeginInvokeOnMainThread(() =>
		{
			RaisePropertyChanged(nameof(IsStartPauseResumeButtonEnabled));
		});
	}

	public IAsyncRelayCommand TestCutCommand
	{
		get => new AsyncRelayCommand(() => OnTestCutCommandCommand());
	}

	public ICommand BackCommand
	{
		// The can-execute check is constant true, because both properties it reads always return
		// true.
		get => new AsyncRelayCommand(() => OnBackCommand(), () => IsBackButtonEnabled && IsBackButtonVisible);
	}


	/// <summary>
	/// Starting values are the no-tool pair checked by CheckAndSetNoToolConditionValue.
	/// </summary>
	private int _cuttingForce = 1000;
	private int _cuttingSpeed = 500;
	private int _forcePen =500;
	private int _speedPen =500;

	private void OnNavigatedFrom(Dictionary<string, object> parameters)
	{
	}

	async Task INavigationParameterReceiver.OnNavigatedTo(Dictionary<string, object> parameters)
	{
		// The first navigation starts setup. InitializeAsync is not awaited, so the rest of this
		// method runs while setup continues.
		if (!isInitialized)
		{
			InitializeAsync();
		}

		if (IsRectangleRequired)
		{
			IsValuesUpdated = false;
		}
		// Navigation back with this key releases one polling pause.
		if(parameters.ContainsKey("HelpButtonDialogViewModel"))
		{
			IncrementCycleCutAndMonitorIsPaused(-1);
		}
	}

	private async void OnStartPauseResumeCommand()
	{ 
		// Asks the manager whether a mat is loaded before every start, pause or resume, and stops
		// with the no-mat dialog if it is not.
		if (!await _cutAndMonitorManager.GetLoadMatStatus())
		{
			await ShowNoMatDialogAsync();
			return;
		}
		// The action follows the current button text, so the labels set by BumpCutPageForNewStatus
		// and OnEnterCuttingPage decide what a press does.
		if (StartButtonText?.Equals(LabelTextStart) ?? false)
		{
			CutterIssueStartRequest();
		}
		else if (StartButtonText?.Equals(LabelTextPause) ?? false)
		{
			CutterIssuePauseRequest();
		}
		else if (StartButtonText?.Equals(LabelTextResume) ?? false)
		{
			_isBladeErrorDialogAlreadyShown = false;
			CutterIssueResumeRequest();
		}
	}

        private async Task ShowNoMatDialogAsync()
        {
	        await _dialog?.DisplayAlertAsync(
		        _i18n.GetString2(LanguageKeys.crafting_machine_send_to_cutter_popup_error_no_mat_found_heading,"No Mat Found"),
		        _i18n.GetString2(LanguageKeys.crafting_machine_send_to_cutter_popup_error_no_mat_found_content,"Please load a mat and try again."), "OK");
        }
        
        private async void OnStartCommand()
	{
		// A second tap within the double-click window is ignored, which prevents a double send.
		if (ClickHandler.Instance.IsDoubleClick())
			return;

		if (VisiblePage == SendToCutterPage.LoadMat)
		{
			OnContinue_LoadMat();
			return;
		}

		// A machine that has said it is not fed blocks sending. An unknown feed state does not.
		if (CutterIsFedIn == false)
		{
			await ShowNoMatDialogAsync();
			return;
		}

		if (VisiblePage == SendToCutterPage.InsertTools)
			OnSendPltData();
	}

	private async Task OnTestCutCommandCommand()
	{
		if (CutterIsFedIn == false)
			await ShowNoMatDialogAsync();
		else
		{
			// TestCut popup is not re-filled over visits, so create new instance, then call GeneratePopup to show
			var popupParams = new Dictionary<string, object>();
			// The selected cell name becomes the corner position for ApplyTestCut, so it has to be
			// one of the four names that GeneratePltData accepts.
			var popupResult = await TestCutPopUpViewModel.GenerateVM().GeneratePopup(popupParams);
			if (popupResult != null)
			{
				if (popupResult != null &&
				    popupResult.TryGetValue("SelectedCell", out string? selectedCell))
				{
					await ApplyTestCut(selectedCell);
				}
			}
		}
	}
	

	/// <summary>
	/// During sending or cutting, Back asks for confirmation, cancels the job and returns to Insert
	/// Tools with the row's status restored. On other pages it closes the manager and navigates
	/// back.
	/// </summary>
	private async Task OnBackCommand()
	{
		if (VisiblePage == SendToCutterPage.ProcessingCut || VisiblePage == SendToCutterPage.SendToMachine)
		{
			// Polling is paused while the question is open, so incoming results cannot change the
			// page under it.
			IncrementCycleCutAndMonitorIsPaused(1);
			if (!await DisplayBackButtonWarningQuestion())
			{
				IncrementCycleCutAndMonitorIsPaused(-1);
				return;
			}
			// The manager's mode is reset before the cancel command, so late progress results no
			// longer match Transfer or Cut mode and cannot switch pages.
			_cutAndMonitorManager.SetModeToStart();
			_cutAndMonitorManager.SendCancelCommand();
			IncrementCycleCutAndMonitorIsPaused(-1);

			CloseBladeErrorAlert();
			_isBladeErrorDialogAlreadyShown = false;
			VisiblePage = SendToCutterPage.InsertTools;
			// Applies the undo step, so the row that was sent becomes ready to send again.
			OnEnterInsertToolsPage(true);
		}
		else
		{
			await CloseCutAndMonitorManager();
			if (IsRectangleRequired || IsMatlessMaterial)
			{
				if (IsValuesUpdated)
				{
					_preferences.Set("NextPageLoaded", true);
				}
			}
			await _navigation.GoBackAsync();
		}
	}

	/// <summary>
	/// Same as the confirmed Back path, but without the question and without resetting the
	/// blade-alert flags.
	/// </summary>
	private async Task onBackWhenBladeError()
	{
		if (VisiblePage == SendToCutterPage.ProcessingCut || VisiblePage == SendToCutterPage.SendToMachine)
		{
			IncrementCycleCutAndMonitorIsPaused(1);
			_cutAndMonitorManager.SetModeToStart();
			_cutAndMonitorManager.SendCancelCommand();
			IncrementCycleCutAndMonitorIsPaused(-1);

			VisiblePage = SendToCutterPage.InsertTools;
			OnEnterInsertToolsPage(true);
		}
		else
		{
			await CloseCutAndMonitorManager();
			await _navigation.GoBackAsync();
		}
	}

	private void OnContinue_LoadMat()
	{
		if (CutterIsFedIn is true)
		{
			OnEnterInsertToolsPage(false);
		}
		else if (!_cutterStatus.HasConnection)
		{
			// With no feed answer but a live connection, nothing changes and the user stays on
			// Load Mat.
			SendToCutterLoadMatText = GetLoadMatText();
			SendToCutterLoadMatErrorText = Error_NoMachineConnected;
			CanCancelSendToCutter = true;
		}
		else if (CutterIsFedIn == false)
		{
			SendToCutterLoadMatText = GetLoadMatText();
			SendToCutterLoadMatErrorText = Error_NoMatFound;
		}
	}

	
	
	
	/// <summary>
	/// Sends the ready row: it checks the machine, optionally homes it, builds PLT text for the pen
	/// and the right tool, merges them, positions the head and starts the transfer. Async void, so
	/// callers cannot observe failures.
	/// </summary>
	private async void OnSendPltData()
	{
		// Cleared first, so a left-over flag from an earlier row cannot trigger the save prompt.
		ISSettingsChanged = false;
		if (!ThereArePathsReadyToSend())
		{
			return;
		}

		var pathToSend = PathReadyToSend();
		if (pathToSend == null)
		{
			return;
		}

		// Without a connection, or with any reported status other than Idle, nothing is sent and
		// the row stays ready.
		if (!_cutterStatus.HasConnection)
		{
			MainThread.BeginInvokeOnMainThread(async () => await DisplayNoConnectionError());
			return;
		}
		else if (_cutterStatus.MachineStatus is { } st && st != CutAndMonitorManager.MachineStatus.Idle)
		{
			MainThread.BeginInvokeOnMainThread(async () => await DisplayDeviceBusyAlert());
			return;
		}

		string plt;
		string plt2;

		// A missing version preference gives "0", which is not above 2.372, so the homing and
		// positioning steps are skipped.
		var version = _preferences.Get(Software_Version, "0");
		var isNewCommandsRequired = IsVersionGreaterThan(version);
		
		if (isNewCommandsRequired)
		{
			_cutAndMonitorManager.SendCommandToReturntoOrginPosition();
			
			// wait for machine to get into idle state
			var attempts = 0;
			for(; attempts < 10; attempts++) // max 5sec wait
			{
				await Task.Delay(500);
				if (_cutterStatus.MachineStatus is { } st1 && st1 == CutAndMonitorManager.MachineStatus.Idle)
				{
					break;
				}
			}
			
			if (attempts == 10)
			{
				MainThread.BeginInvokeOnMainThread(async () => await DisplayDeviceBusyAlert());
				return;
			}
		}

		{
			var oldPathStatus = pathToSend.PathStatus;
			// Captures the row's status before sending, normally next_one_to_send. A cancel or a
			// communication failure restores it through OnEnterInsertToolsPage(true).
			_actionStack.Push(() =>
			{
				pathToSend.PathStatus = oldPathStatus;
			});
		}

		pathToSend.PathStatus = CuttingStatusEnum.sending_to_cutter;
		pathToSend.SetForcePen(ForcePen);
		pathToSend.SetSpeedPen(SpeedPen);
		pathToSend.SetMinForce(CutMinForce);
		pathToSend.SetMaxForce(CutMaxForce);
		pathToSend.SetMinSpeed(CutMinSpeed);
		pathToSend.SetMaxForce(CutMaxSpeed);
		// The left tool's PLT is built first and the right tool's second, so when both exist the
		// pen work comes first in the merged job.
		plt = FormSendPlt(pathToSend.LeftToolData, isNewCommandsRequired);

		if (pathToSend.RightToolData != null)
		{
			var selectedToolEnum = pathToSend.RightToolData.Tool;
			SelectedTool = selectedToolEnum.ToString();
			ISSettingsChanged = IsSavePopUpRequired(selectedToolEnum);
		}

		pathToSend.SetCuttingForce(CuttingForce);
		pathToSend.SetCuttingSpeed(CuttingSpeed);
		// A null row gives null, so a row with only one tool yields just that tool's text.
		plt2 = FormSendPlt(pathToSend.RightToolData, isNewCommandsRequired);

		// A non-empty second string is merged into the first
		if(string.IsNullOrEmpty(plt))
		{
			plt = plt2;
			plt2 = null;
		}

		if (string.IsNullOrEmpty(plt))
		{
			return;
		}

		if (!string.IsNullOrEmpty(plt2))
		{
			// Joins the two programs into one by removing the sequence between them where the
			// first ends and the second begins.
			plt = (plt + plt2).Replace("@;;IN;", "");
		}

		// The initial position is sent after the PLT text has been generated, and the machine is
		// given up to about 10 s to return to Idle.
		if (isNewCommandsRequired)
		{
			FormInitialPositionCommand();
			
			await Task.Delay(NoToolForceValue);
			
			// wait for machine to get into idle state
			for(int i = 0; i < 20; i++) // max 10sec wait
			{
				await Task.Delay(500);
				if (_cutterStatus.MachineStatus is { } st2 && st2 == CutAndMonitorManager.MachineStatus.Idle)
				{
					break;
				}
			}
		}
		
		plt = NetworkConnection.NetworkUtilities.CleanUpPltData(plt);

		// Mode 1 starts cutting right after sending, and mode 2 waits for the user to press Start.
		_cutAndMonitorManager!.SendModeValue = IsStartCuttingAfterSending ? 1 : 2;
		_cutAndMonitorManager!.StartSend(plt);
		Console.WriteLine(plt);

		MainThread.BeginInvokeOnMainThread(() =>
		{
			CutterStatusItemSource.Clear();
			AddStatusTextAndScroll("Sending to the machine…");

			OnEnterSendingPage();
		});
	}

    /// <summary>
    /// Sets ISSettingsVisible only when the settings changed and the user confirms, and
    /// OnFinishedSequence then opens the save popup.
    /// </summary>
    public async Task ConfirmSaveCustomSettings()
    {
	    if (ISSettingsChanged)
	    {
		    if (await ConfirmSaveAsync())
		    {
			    ISSettingsVisible = true;
            }
        }
    }

    /// <summary>
    /// Passes the material key, the current force and speed, and the tool name taken from the last
    /// sent row.
    /// </summary>
    public async Task SaveCustomSettings()
    {
	    var param = new Dictionary<string, object>{
		    {"MaterialKey", MaterialKey},
		    {"Force", CuttingForce},
		    {"Speed", CuttingSpeed}, 
		    {"Tool", SelectedTool}
	    };
	    await _popupNavigation.PushAsync(new CustomSettings(param, ClosePopupActions), true);
    }

    /// <summary>
    /// Whatever the popup reports, it is simply popped.
    /// </summary>
    public async void ClosePopupActions((Cyvarix.Crafting.Utility.AppEnums.PopupOptions, Dictionary<string, object>) actionParams)
    {
	    await _popupNavigation.PopAsync(true);
    }

    /// <summary>
    /// Compares the values sent against the defaults for the tool's family. Pen and any other tool
    /// never count as changed.
    /// </summary>
    private bool IsSavePopUpRequired(ToolAttachment toolAttachment)
    {
	    var isChanged = false;
	    switch (toolAttachment)
	    {
		    case ToolAttachment.Deboss:
			    if(DebossDefaultForce != CuttingForce || DebossDefaultSpeed != CuttingSpeed)
			    {
				    isChanged = true;
			    }
			    break;
		    case ToolAttachment.Engrave:
			    if(EngraveDefaultForce != CuttingForce || EngraveDefaultSpeed != CuttingSpeed)
			    {
				    isChanged = true;
			    }
			    break;
		    case ToolAttachment.Blade_45:
		    case ToolAttachment.Blade_60:
		    case ToolAttachment.Rotary:
		    case ToolAttachment.Heavy_Duty:
			    if(CutForce != CuttingForce || CutSpeed != CuttingSpeed)
			    {
				    isChanged = true;
			    }
			    break;
	    }
	    return isChanged;
    }
    private Task<bool> ConfirmSaveAsync()
    {
	    // The completion source bridges the popup result into a Task. The result is the popup's
	    // "Status" value, or false when the popup returns nothing.
	    var tcs = new TaskCompletionSource<bool>();
	    var commonDialogMessage = _i18n.GetString2(LanguageKeys.custom_setting_confirm_save, "Save Custom Settings");
	    var CommonDialogueTitle = _i18n.GetString2(LanguageKeys.custom_setting_save_title, "Custom Setting");
	    
	    _ = Task.Factory.StartNew(async () =>
	    {
		    var param = new Dictionary<string, object>
		    {
			    ["CommonDialogMessage"] = commonDialogMessage,
			    ["Title"] = CommonDialogueTitle
		    };
		    
		    var popupResult = await CustomConfirmationPoupViewModel.GenerateVM().GeneratePopup(param);
		    if (popupResult != null)
		    {
			    tcs.TrySetResult(popupResult.GetValue<bool>("Status"));
		    }
		    else
		    {
			    tcs.SetResult(false);
		    }
	    });
	    
	    return tcs.Task;
    }

    /// <summary>
    /// Chooses the head start position from the mat key and whether printing is possible, stores it
    /// in the PltGenerator statics and sends it to the machine. For example, a 12×12 mat with
    /// CanPrint gives (360, 360), and without it (−120, 0).
    /// </summary>
    private void FormInitialPositionCommand()
    {
	    switch (MatKey)
	    {
		    case "no-cutting-mat":
			    CraftingDocumentNS.PltGenerator.InitialX = -120f;
			    CraftingDocumentNS.PltGenerator.InitialY = -240f;
			    break;

		    case "24-inch-by-12-inch-landscape":
		    case "24-inch-by-12-inch-portrait":
			    CraftingDocumentNS.PltGenerator.InitialX = CanPrint ? 360f : -120f;
			    CraftingDocumentNS.PltGenerator.InitialY = CanPrint ? 0f : -200f;
			    break;

		    case "12-inch-by-12-inch":
		    case "24-inch-by-24":
			    CraftingDocumentNS.PltGenerator.InitialX = CanPrint ? 360f : -120f;
			    CraftingDocumentNS.PltGenerator.InitialY = CanPrint ? 360f : 0f;
			    break;

		    // An unmatched mat key starts the head at 0,0.
		    default:
			    CraftingDocumentNS.PltGenerator.InitialX = 0f;
			    CraftingDocumentNS.PltGenerator.InitialY = 0f;
			    break;
	    }
	    _cutAndMonitorManager.SendInitialPositionCommand((int)CraftingDocumentNS.PltGenerator.InitialX, (int)CraftingDocumentNS.PltGenerator.InitialY);
    }
    
    /// <summary>
    /// Compares the versions as decimal numbers after stripping a leading "V". For example,
    /// "V2.400" gives true and "2.37" gives false, and "2.10" is read as 2.1. A blank or unparsable
    /// value gives false.
    /// </summary>
    public bool IsVersionGreaterThan(string versionString, string compareVersionString = "2.372")
    {
	    if (string.IsNullOrWhiteSpace(versionString))
	    {
		    return false;
	    }
	    if (versionString.StartsWith("V"))
	    {
		    versionString = versionString.Substring(1);
	    }
	    return decimal.TryParse(versionString, NumberStyles.Any, CultureInfo.InvariantCulture, out var version)
	           && decimal.TryParse(compareVersionString, NumberStyles.Any, CultureInfo.InvariantCulture, out var compareVersion)
	           && version > compareVersion;
    }

	/// <summary>
	/// True only when CanPrint holds and the document has either a print path of this material's
	/// colour or an image used for printing. Image elements are not filtered by colour.
	/// </summary>
	private bool MaterialLayerHasPrintContent(ICraftingDocument CraftingDocument, Microsoft.Maui.Graphics.Color MaterialColor)
	{
		var materialColor = CraftingDocumentRGB.FromHex(MaterialColor.ToHex());
		if (CraftingDocument.Elements.Where(x => x as ICraftingDocumentPathElement != null).Select(x => x as ICraftingDocumentPathElement).Where(x => x.MaterialColor.Equals(materialColor) && x.PathType == CraftingPathType.print).Count() > 0 && CanPrint)
		{
			return true;
		}
			
		if (CraftingDocument.Elements.Where(x => x as ICraftingDocumentImageElement != null).Select(x => x as ICraftingDocumentImageElement).Where(x => x.ContainedUsage.Equals(CraftingUsage.printing)).Count() > 0 && CanPrint)
		{
			return true;
		}

		return false;
	}
	/// <summary>
	/// Moves every top-level element 8 units up in document space and marks each one as shifted.
	/// </summary>
	private void TransformForDoNotArrange(ICraftingDocument tempDocument)
	{
		foreach (var groupElement in tempDocument.Elements)
		{
			SKMatrix initialTransform = SKMatrix.CreateTranslation(0, -8);
			var elementInitialMatrix = groupElement.Transform.ToSKMatrix();
			var global = groupElement.Parent.GetTotalMatrix();
			var skMatrix = elementInitialMatrix.PostConcat(global);
			skMatrix = skMatrix.PostConcat(initialTransform);
			var temp = CraftingMatrix.FromSKMatrix(skMatrix.PostConcat(global.Invert()));
			groupElement.Transform = temp;
			IsValuesUpdated = true;
			groupElement.IsCuttingCompleted = true;
			_preferences.Set("NextPageLoaded", true);
			_preferences.Set("IsElementUpdated", false);
		}
	}

	/// <summary>
	/// Builds PLT text for one tool's data, or returns null when there is no data, the generator
	/// yields nothing, or an exception is thrown.
	/// </summary>
	private string FormSendPlt(CraftingPathSendData dataToSend, bool isRequired)
	{

		string plt = null;
		if (dataToSend == null)
		{
			return plt;
		}


		// Head 0 is used only when PathTypes is exactly the single pen type. A null PathTypes
		// counts as empty and gives head 1.
		bool areAllPathAttachment = (dataToSend.PathTypes ?? Array.Empty<CraftingPathType>()).SequenceEqual(new CraftingPathType[] { CraftingPathType.pen });	

		RectangleF? intersect = null;
		System.ValueTuple<float, float> printCutOffset = new System.ValueTuple<float, float>(0f, 0f);

		if (MaterialLayerHasPrintContent(CraftingDocument, MaterialColor))
		{
			// If there are any Printable Elements in the document, send the bounding rect of printable,
			//  otherwise pass null to let the PltGenerator calculate it.
			intersect = PrintAndCutMarkerRectF;
			// Print-and-cut paths are offset by the negated marker origin. For example, a marker
			// rectangle at left 10 and top 20 gives (−10, −20).
			printCutOffset = (-PrintAndCutMarkerRectF.Left, -PrintAndCutMarkerRectF.Top);
		}

		var material = CraftingDocumentNS.CraftingDocumentRGB.FromHex(MaterialColor.ToHex());
		try
		{
			//Modify the Document to crafting co-od system
			CraftingDocumentNS.ICraftingDocument tempDocument = CraftingDocument;
			// Only rectangle and matless sends shift the elements toward the mat corner. Other
			// sends reset the shift marker instead.
			if(IsRectangleRequired || IsMatlessMaterial)
			{
				// The "CommandsRequired" preference chooses between the two shift tables. When it
				// is false, rectangle mode shifts by (0, −15) and matless mode by (−14, −25). When
				// it is true, the shifts are (0, −8) and (−12, −18).
				var NextPageLoaded = _preferences.Get("CommandsRequired", false);
				var addLessX = 0.0f;
				var addLessY = 0.0f;
				if (!NextPageLoaded)
				{
					addLessX = IsRectangleRequired ? 0.0f : -14f;
					addLessY = IsRectangleRequired ? -15f : -25f;
				}
				else
				{
					addLessX = IsRectangleRequired ? 0.0f : -12f;
					addLessY = IsRectangleRequired ? -8f : -18f;
				}

				// The elements are shifted only once
				if (!(_preferences.Get("NextPageLoaded", false)))
				{
					// tempDocument refers to the same document object as CraftingDocument, so
					// these transforms change the document itself. All elements are handled in
					// this pass before the marker prevents later shifts.
					foreach (var groupElement in tempDocument.Elements)
					{
						groupElement.IsCuttingCompleted = false;
						// An element is shifted when it is marked as transformed, or when
						// shift-ignore is active and the element is flagged as shift-ignored,
						// provided it has a transform.
						var shouldTransform = groupElement.Transform is not null && groupElement.IsTransformed;
						var shouldIgnoreShift = IsShiftIgnore && (groupElement.Transform is not null && groupElement.IsShiftIgnored);
						if (shouldTransform || shouldIgnoreShift)
						{
							// Shift the element to approach the top left of the crafting mat.
							SKMatrix initialTransform = SKMatrix.CreateTranslation(addLessX, addLessY);
							var elementInitialMatrix = groupElement.Transform.ToSKMatrix();
							var global = groupElement.Parent.GetTotalMatrix();
							var skMatrix = elementInitialMatrix.PostConcat(global);
							skMatrix = skMatrix.PostConcat(initialTransform);
							var temp = CraftingDocumentNS.CraftingMatrix.FromSKMatrix(skMatrix.PostConcat(global.Invert()));
							groupElement.Transform = temp;
							IsValuesUpdated = true;
							groupElement.IsCuttingCompleted = true;
							_preferences.Set("NextPageLoaded", true);
							_preferences.Set("IsElementUpdated", false);
						}

						CutterCraftingDocument = tempDocument;
					}
				}
			}
            else
            {
				_preferences.Set("NextPageLoaded", false);
			}
			// The static start position is reset before generation, so a position set earlier by
			// FormInitialPositionCommand does not affect the PLT coordinates.
			CraftingDocumentNS.PltGenerator.InitialX = 0.0f;
            CraftingDocumentNS.PltGenerator.InitialY = 0.0f;
            plt = CraftingDocumentNS.PltGenerator.CreatePlt(IsRectangleRequired ? tempDocument : CraftingDocument, new CraftingDocumentNS.CraftingParameters()
			{
				MaterialColor = material,
				PathTypes = dataToSend.PathTypes,
				PenType = dataToSend.PenType,
				StrokeColor = dataToSend.PenColor
			},
				new CraftingDocumentNS.PltParameters
				{
					Force = dataToSend.Force,
					Velocity = dataToSend.Speed,
					Head = areAllPathAttachment ? 0 : 1,
					HeadToolType = dataToSend.GetToolType(),
					BladeTipOffsetInMM = dataToSend.GetToolOffsetInMm(),
					PrintAndCutMarkerRectF = intersect,
					PrintCutPathOffsetInMM = printCutOffset,
					MaterialSizeWidthInMm = MaterialSizeWidthInMm,
					IsMatMarginAdjustmentRequired = IsMatMarginAdjustmentRequired(MatKey),
					IsCommandAdjustmentRequired = isRequired,
				}
					).PltCommands;

			// An empty generator result is turned into null, which OnSendPltData treats as nothing
			// to send.
			if (!string.IsNullOrEmpty(plt))
			{
				return plt;
			}
		}
		catch (Exception)
		{
		}

		return null;
	}



	/// <summary>
	/// Every status line appended also becomes the Bookmark, so the newest line is always the one
	/// marked.
	/// </summary>
	private void AddStatusTextAndScroll(string text)
	{
		CutterStatusItemSource.Add(new CutterStatusItem { StatusText = text });
		Bookmark = CutterStatusItemSource.Last();
	}
	
	/// <summary>
	/// Despite the parameter name, callers pass MatKey. Only the two 24×12 keys need the margin
	/// adjustment.
	/// </summary>
	private bool IsMatMarginAdjustmentRequired(string MatName)
	{
		if(MatName == mat24_12 || MatName == mat12_24)
		{
			return true;
		}
		return false;
	}

    /// <summary>
    /// A failure while opening help is swallowed, so the popup keeps running.
    /// </summary>
    protected override async Task OnHelp(object helpViewID)
    {
	    try
	    {
		    await base.OnHelp(helpViewID);
	    }
	    catch
	    {
		    // Recover on failure
	    }
    }
}
