/*
 * Handles canvas selection, local autosave and the start of a send to a crafting machine, all
 * routed through the shared CraftingDocument. The selection methods take an undo snapshot first
 * and commit it only once the document reports a change; on success they bump
 * SelectedSvgElementCounter. Edits reach StoreLocalCCMFileDebounced, which collapses bursts of
 * calls into one write of the project file plus a metadata file in the app's local folder.
 * OnCraftingProject checks the USB or network machine and the firmware version, then opens the
 * prepare-project popup. The rest builds per-platform toolbar item lists and machine-list
 * properties for binding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;

using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui;
using Windows.Globalization.NumberFormatting;
using Windows.UI.Popups;
using Newtonsoft.Json;
using MR.Gestures; // for .GetAbsoluteBounds();
using SkiaSharp;
using SkiaSharp.Views.Maui;
using CraftingDocumentNS;
using quasaBex.App.Shared.Services;
using EmbroideryApp.Services;
using EmbroideryApp.Models;
using EmbroideryApp.Views;


using TraceSource_quasaBex = System.Diagnostics.TraceSource;

namespace EmbroideryApp.ViewModels {
	public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, quasaBex.App.Shared.Services.INavigationParameterReceiver, quasaBex.App.Shared.Services.INavigatedFrom, IMultiplyPanelPageViewModel {
		#region SelectionCanvasContextMenu Functions

		public bool SelectNoneAndRefreshUI()
		{
			// Reads the document once into a local, so the null check and the calls below use the
			// same instance.
			var doc = CraftingDocument;
			if (doc == null)
				return false;

			// When the document is null, the null-conditional comparison is false, so nothing is
			// cleared and the method returns false.
			if (CraftingDocument?.SelectedObjects.Count() > 0)
			{
				// The undo function is made before the selection is cleared and is run only if
				// SetSelectedNone reports a change. The counter is bumped whenever something was
				// selected, even if SetSelectedNone returns false.
				Action fnReAddPreUndoAction = doc.MakeAddPreUndoFunction();
				if (doc.SetSelectedNone())
					fnReAddPreUndoAction();

				++SelectedSvgElementCounter;
				return true;
			}
			return false;
		}

		public bool SelectByRectangle(float left, float top, float right, float bottom)
		{
			var doc = CraftingDocument;
			if (doc == null)
				return false;

			// don't include all elements when SelectByRectangle is called
			// (SelectionCanvasPopup relies on this)
			bool selectMultiple = IsMultipleSelection;

			// if we need to call fnAddPreUndoAction(), then do it after a successful select
			var fnAddPreUndoAction = doc.MakeAddPreUndoFunction();
			// The box is passed as a (left, top, right, bottom) tuple. On failure the captured
			// undo function is dropped, so a failed box select leaves no undo entry and the
			// counter unchanged.
			if (!doc.SelectByRectangle((left, top, right, bottom), selectMultiple))
				return false;

			fnAddPreUndoAction();
			++SelectedSvgElementCounter;
			return true;
		}

		// if allowEmptySelect is false, an unsuccessful find will not turn off the selection
		public bool SelectSvgElement(SKPoint ptDocument, bool allowEmptySelect = true)
		{
			// The hit tolerance is one real-world millimetre in document units when a canvas page
			// exists; with no canvas page it falls back to .01 document units.
			var pickedElement = CraftingDocument.RootElement.HitTest(ptDocument, _canvasPage?.RealWorldMmAsDocumentUnit() ?? .01f);
			if (pickedElement is not null) {
				// always pick the parenting group of an element
				while (pickedElement is not null && pickedElement.Parent.IsGroupType())
					pickedElement = pickedElement.Parent;
			}
			// With allowEmptySelect true, a miss goes on with a null element, which
			// SetSelectedElement receives in place of a picked element.
			if (pickedElement is null && !allowEmptySelect)
				return false;

			// A click selection leaves the multiply FillMat state before any undo snapshot is
			// taken.
			if (MultiplySelectionState == MultiplySelectionEnum.FillMat)
				DisableMultiplyMode();

			var fnAddPreUndoAction = CraftingDocument.MakeAddPreUndoFunction();
			// Two undo paths are prepared. If RenameElement reports no change, the clone taken
			// before mutation is removed. Otherwise the pre-undo entry is added, so a rename that
			// does nothing leaves no undo step.
			var (fnRemoveLastPreUndoAction, _) = CraftingDocument.CloneElementsBeforeMutation();

			// must rename element before a call to SetSelectedElement
			// this causes links in paths to be renamed as well
			if (!CraftingDocument.RenameElement(GroupName, CraftingPathName, CraftingImageName))
				fnRemoveLastPreUndoAction();
			else
				fnAddPreUndoAction();

			// after rename, set selected element
			if (!CraftingDocument.SetSelectedElement(pickedElement, IsMultipleSelection))
				return false;

			// Reached only when SetSelectedElement succeeds; the counter stays unchanged on a
			// failed selection.
			++SelectedSvgElementCounter;
			return true;
		}

		#endregion

		/// <summary>
		/// Returns null when CalculateTotalTransformedBounds gives no bounds, for example for an
		/// empty selection. Otherwise it copies the four edges into a MAUI RectF.
		/// </summary>
		internal static RectF? GetTotalBoundsF(IEnumerable<CraftingDocumentNS.ICraftingDocumentElement> selectedSvgElements)
		{
			var r = selectedSvgElements.CalculateTotalTransformedBounds();
			if (r is null)
				return null ;

			// convert to RectF object
			return new RectF() {
				Left = r.Value.Left, Top = r.Value.Top,
				Right = r.Value.Right, Bottom = r.Value.Bottom
			};
		}

		internal void BumpSvgElementCounter()
		{
			SvgElementCounter += 1;
		}

		/// <summary>
		/// Bumps the counter first, then runs Update_PopulateFilmstrip_SaveCCM with the caller's
		/// delay flag.
		/// </summary>
		internal void BumpSvgElementCounterAndPopulateFilmstripEtc(bool withFilmstripDelay)
		{
			++SvgElementCounter;

			Update_PopulateFilmstrip_SaveCCM(withFilmstripDelay);
		}

		/// <summary>
		/// Stored in _preferences under the property's own name, with null as the default, so the
		/// value persists beyond this view model's lifetime. StoreLocalCCMFile uses it as the base
		/// name of the saved files.
		/// </summary>
		public string CraftingProjectID {
			get => _preferences.Get<string>(nameof(CraftingProjectID), null); 
			set => _preferences.Set(nameof(CraftingProjectID), value); 
		}
		public string FileID { 
			get => _preferences.Get<string>(nameof(FileID), null); 
			set => _preferences.Set(nameof(FileID), value); 
		}
		public string FolderPath { 
			get => _preferences.Get<string>(nameof(FolderPath), null); 
			set => _preferences.Set(nameof(FolderPath), value); 
		}
		/// <summary>
		/// Unlike the neighbouring IDs, this one is held only in memory and is written into the
		/// project's .json metadata on each save.
		/// </summary>
		public string FileUploadId { get; set; } // cloud save id

		/// <summary>
		/// Builds a new list from the service on every read, so callers get a snapshot. Later
		/// changes to the service are not seen until the property is read again.
		/// </summary>
		public ICollection<CraftingMachinesItem> CraftingMachineItems => _craftingMachinesService.Machines.ToList();

		/// <summary>
		/// Counts as empty when Machines is null as well as when it has no items.
		/// </summary>
		public bool CraftingMachinesListIsEmpty => _craftingMachinesService.Machines == null || _craftingMachinesService.Machines.Count() == 0;


		/// <summary>
		/// Starts true. OnCraftingProject uses it as a re-entry guard while a send is being
		/// prepared.
		/// </summary>
		bool _startButtonEnabled = true;
		public bool StartButtonEnabled {
			get => _startButtonEnabled;
			set => SetProperty(ref _startButtonEnabled, value);
		}

		#region Commands

		/// <summary>
		/// Each read of this command property, and of the one below, creates a new Command
		/// instance.
		/// </summary>
		public ICommand ExportPlt
		{
			get
			{
				return new Command(
					OnExportPlt
				);
			}
		}
		public ICommand SelectedCraftingMachineChanged
		{
			get
			{
				return new Command(
					(object control) => { OnSelectedCraftingMachine(control); }
				);
			}
		}

		#endregion Commands

		void OnExportPlt()
		{
		}

		// can delay calls
		int _storeLocalCCMFile = 0;
		void StoreLocalCCMFile()
		{
			string ccmID = CraftingProjectID;
			// With no project ID there is no file name to build, so nothing is saved or deleted.
			if (string.IsNullOrEmpty(ccmID))
				return;

			// An empty document deletes the autosave for this ID through _recentFiles instead of
			// writing an empty project.
			if (!CraftingDocument.Elements.Any()) {
				_recentFiles.DeleteAutoSaveFile(ccmID);
				return;
			}


			string ccmPath = Windows.Storage.ApplicationData.Current.LocalFolder.Path;
			string ccmFilename = Path.Combine(ccmPath, ccmID + ".ccm");

			// construct ccmFilename and save as CCM json file in ccmPath folder
			CraftingDocument.EncryptProtectedElements(EncryptionHelper);
			string ccmJson = CraftingDocument.SaveCCM(bForVectorViewer: false);

			// File.Create truncates any earlier file with this name, so each save fully replaces
			// <ID>.ccm.
			using (FileStream fs = File.Create(ccmFilename)) {
				Byte[] info = Encoding.UTF8.GetBytes(ccmJson);
				fs.Write(info, 0, info.Length);
			}

			// construct .json and save in ccmPath folder
			var modalDataPath = Windows.Storage.ApplicationData.Current.LocalFolder.Path;
			// Writes a metadata file next to the project file, named <ID>.json. An empty
			// ProjectName is stored as the localized "Untitled" string, and modifiedDate uses
			// local time.
			string json = JsonConvert.SerializeObject(new ProjectInformation {
				FileUploadId = FileUploadId,
				Name = string.IsNullOrEmpty(ProjectName) ? _i18n.GetString2(LanguageKeys.common_filename_untitled, "Untitled") : ProjectName,
				FolderPath = FolderPath,
				modifiedDate = DateTime.Now,
				Type = "ccm",
			}, Formatting.Indented);
			File.WriteAllText(Path.Combine(modalDataPath, ccmID + ".json"), json);

		}

		public void StoreLocalCCMFileDebounced()
		{
			// Skips saving when neither undo nor redo is available.
			if (!UndoIsAvailable && !RedoIsAvailable)
				return;

			_storeLocalCCMFile++;
			// Example: three calls within the delay raise the counter to 1, 2 and 3. After the
			// delay only the callback that captured 3 matches, so the file is written once.
			int storeValue = _storeLocalCCMFile;
			// Runs on the main thread; StoreLocalCCMFile and the top-menu updates below
			// therefore run on the UI thread, after the delay.
			_ = MainThread.InvokeOnMainThreadAsync(async () => {
				await Task.Delay(PathThicknessChangedDelayInMilliseconds);

				// A later call that changed the counter means a newer callback is waiting, so this
				// one does nothing.
				if (storeValue.Equals(_storeLocalCCMFile)) {
					StoreLocalCCMFile();

					// update top menu states (i.e. grayout)
					// EnableTopMenu npte uses TopMenuVW to check whether the menu item handler should be triggered
					if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
						UpdatePreferencesAndSendMessage();
					if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI)) {
						// Enables the top menu with a topMenuVW value of 1.
						MessagingCenter.Send<object, (bool enable, int topMenuVW)>(this, "EnableTopMenu", (true, 1));

						// after an undo/redo/stroke change, set the user-hit-the-quit-button flag to false
						// BUT don't check for unsaved changes at this point
						if (CraftingDocument.Elements.Any()) {
							// The service is resolved from the MAUI service container on each
							// save. When no handler, context or service is available, this step is
							// skipped.
							var quitConfirmationService = Microsoft.Maui.Controls.Application.Current.Handler?.MauiContext?.Services.GetService<EmbroideryApp.Services.IQuitConfirmationService>();
							if (quitConfirmationService is not null) {
								quitConfirmationService.HasUnsavedChanges = true;
								quitConfirmationService.CheckIfUserPressedCloseButton = false;
							}
						}
					}
				}
				return false;
			});
		}

		/// <summary>
		/// Writes four flags to the static MAUI Preferences, not to _preferences. The debounced
		/// save calls it on MacCatalyst after each save.
		/// </summary>
		public void UpdatePreferencesAndSendMessage() 
		{
			// update preferences used for topmenu grayout state
			bool hasElements = CraftingDocument.Elements.Any();
			Preferences.Set("HasElements", hasElements);

			bool canGroup = CraftingDocument.CanGroup();
			Preferences.Set("CanGroup", canGroup);

			bool canUngroup = CraftingDocument.CanUngroup();
			Preferences.Set("CanUngroup", canUngroup);

			bool canDetach = CraftingDocument.CanDetach();
			Preferences.Set("CanDetach", canDetach);
		}

		void OnSelectedCraftingMachine(object control) {
			PickerEx pickerEx;
			// Acts only when the sender is a PickerEx whose selected item is a
			// CraftingMachinesItem. The pick is saved as the default machine and a firmware check
			// starts without being awaited.
			if ((pickerEx = control as PickerEx) is not null) {
				var selectedItem = pickerEx.SelectedItem as CraftingMachinesItem;
				if (selectedItem != null)
				{			
					_craftingMachinesService.SetDefaultMachine(selectedItem);
					CheckForFirmwareUpdatesAsync();
				}
			}	
		}

		/// <summary>
		/// Picks the first machine marked IsDefault, otherwise the first in the list. Example: [A,
		/// B(default)] gives B, and [A, B] with no default gives A.
		/// </summary>
		public CraftingMachinesItem SelectedCraftingMachine {
			get {
				if (CraftingMachineItems?.Count() <= 0)
					return null;
				foreach (var item in CraftingMachineItems.Where(x => x.IsDefault))
					return item;

				return CraftingMachineItems.First();
			}
		}

		public IAsyncRelayCommand CraftingProject
		{
			get
			{
				return new AsyncRelayCommand(
					() => OnCraftingProject()
				);
			}
		}

		void InitCyreRaSettings()
		{
		}

		public int Head
		{
			get => _Head;
			set => SetProperty(ref _Head, value);
		}

		public int HeadToolType
		{
			get => _HeadToolType;
			set => SetProperty(ref _HeadToolType, value);
		}

		/// <summary>
		/// The three machine properties have no backing fields, so change notices are raised here
		/// to make bindings read them again.
		/// </summary>
		void SetCraftingMachineItems() {
			// Notify that the CraftingMachine selections have changed.
			OnPropertyChanged("CraftingMachineItems");
			OnPropertyChanged("CraftingMachinesListIsEmpty");
			OnPropertyChanged("SelectedCraftingMachine");
		}


		/// <summary>
		/// First probes the last known IP and accepts the machine only if the reply's first item
		/// matches its MAC address.
		/// </summary>
		async Task<CraftingMachinesItem> VerifyCraftingProjectSendMachine(bool returnNullIfCannotConnect)
		{
			var machine = SelectedCraftingMachine;
			if (machine is null)
				return null;

			// quick verify machine is alive and well
			var isCraftingMachine = await EmbroideryApp.Cutter.ReachableDevices.CheckHostIsCyreRaMachine(machine.LastKnownIPAddress, true);
			if (isCraftingMachine is not null && isCraftingMachine.Value.Item1 == machine.MacAddress)
				return machine;

			// mDNS cache could be out of date if the machine changed IP address since the last query
			var newMachine = await ResolveMachine_mDNS(machine);
			// With returnNullIfCannotConnect true, the caller gets whatever ResolveMachine_mDNS
			// returns, which may be null. With false, the stored machine is returned even if it
			// could not be reached.
			if (returnNullIfCannotConnect)
				return newMachine;

			return machine;
		}

		async Task ForceUpdateFirmwarePopup()
		{
			// Pushes a modal QuickNotify view model created with the "firmwareupdatealert" key.
			var vmModal = new ViewModels.Modals.QuickNotifyViewModel(_navigation, "firmwareupdatealert");
			await _navigation.PushModalAsync(new EmbroideryApp.Views.Modals.QuickNotifyModal(vmModal));
		}

		async Task OnCraftingProject() {
			if (!StartButtonEnabled)
				return;

			// handle crafting project, i.e. call to native code to send SVG vector data to crafting machine
			Analytics.TrackEvent("crafting_send_project", null);

			// turn off START/PRINT button since this action could take a lot of time
			StartButtonEnabled = false;

			// Cleared first so a failed check cannot leave an earlier run's machine in place. A
			// clone is stored, not the shared list item.
			_craftingProjectMachine = null;
			if (SelectedCraftingMachine is not null && SelectedCraftingMachine.ConnectionType == CraftingMachinesItem.eConnectionType.CONNECTION_TYPE_USB) {
				_craftingProjectMachine = SelectedCraftingMachine.Clone();

				// Only failedShouldShowError shows the disconnected alert here;
				// failedErrorWasShown already showed its own alert. Each failure re-enables the
				// Start button before returning.
				switch (await VerifyUSBIsConnected()) {
					case VerifyUSBStatus.ok: break;
					case VerifyUSBStatus.failedErrorWasShown: StartButtonEnabled = true; return;   // an error alert was shown
					case VerifyUSBStatus.failedShouldShowError: await ShowCutPrintDisconnectedAsync(); StartButtonEnabled = true; return;
				}
			}
			else {
				// paranoid verify machine is still connected and we've locked on to the correct IP address
				if (await VerifyCraftingProjectSendMachine(true) is not CraftingMachinesItem verifiedMachine) {
					await ShowCutPrintDisconnectedAsync();
					StartButtonEnabled = true;
					return;
				}

				_craftingProjectMachine = verifiedMachine.Clone();
			}

			// A stored version of "0", which is also the default when no value is saved, is
			// treated like a disconnected machine.
			var softwareVersion = _preferences.Get<string>(Software_Version, "0");

			if (softwareVersion == "0") {
				await ShowCutPrintDisconnectedAsync();
				StartButtonEnabled = true;
				CheckForFirmwareUpdatesAsync();
				return;
			}
			else if (FirmwareUpdateflag && IsVersionGreaterThan(softwareVersion, "2.372")) {
				if (FirmwareUpdateflag) { FirmwareUpdateflag = false; }
				CheckForFirmwareUpdatesAsync();
			}
			else if (!IsVersionGreaterThan(softwareVersion, "2.372")) {
				StartButtonEnabled = true;
				await ForceUpdateFirmwarePopup();
				return;
			}

			bool forPrintingKey = false;

			// Material size comes from the selected preset key and the canvas width and height
			// fields, which are passed as millimetre values.
			CraftingMaterialColorSettings craftingMaterialColorSettings = new (displayName: "12-inch-by-12-inch") {
				MaterialSize = SelectedPresetCanvasSize.Key,
				MaterialSizeWidthInMm = SvgCanvasWidth,
				MaterialSizeHeightInMm = SvgCanvasHeight
			};

			var flexiElements = CraftingDocument.Elements.Where(x => x is CraftingDocumentNS.ICraftingElementLeaf).Select(x => x as CraftingDocumentNS.ICraftingElementLeaf).Where(x => x.Usage == CraftingDocumentNS.CraftingUsage.FlexiOnly);

			// navigate to the prepare project popup
			await _navigation.NavigateAsync("PrepareProjectPopup", new Dictionary<string, object> {
				{ "ForPrintingKey", forPrintingKey },
				{ "CraftingMaterialColorSettings", craftingMaterialColorSettings },
				{ "CraftingMachineKey", _craftingProjectMachine }
			});

			// needed to ensure popup is displayed on Catalyst
			if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
				await Task.Delay(1000);

			// Re-enabled only after navigation and the MacCatalyst delay have finished, so the
			// button stays off while the popup is opening.
			StartButtonEnabled = true;

		}

		enum VerifyUSBStatus { ok, failedErrorWasShown, failedShouldShowError }
		/// <summary>
		/// Opens a USB connection only as a probe and always closes it before returning.
		/// </summary>
		async Task<VerifyUSBStatus> VerifyUSBIsConnected()
		{
			// make sure we can create a USB connection object
			EmbroideryApp.Services.IMomentoUsbFactory momentoUsb = null;
			// Any exception while resolving the factory is treated the same as a missing service.
			try { momentoUsb = Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<EmbroideryApp.Services.IMomentoUsbFactory>(); } catch { }
			if (momentoUsb is null) {
				await _pageDialogService.DisplayAlertAsync("", "Unexpected internal error with USB.", "OK");
				return VerifyUSBStatus.failedErrorWasShown;
			}

			EmbroideryApp.Cutter.ICutterConnection connection = null;
			try {
				connection = await momentoUsb?.CreateConnection();
				// Returns ok only when the connection exists and IsValidAndOpen is true; a null
				// connection gives failedShouldShowError. An exception from CreateConnection
				// propagates to the caller, and the finally block then has nothing to close.
				return connection?.IsValidAndOpen == true ? VerifyUSBStatus.ok : VerifyUSBStatus.failedShouldShowError;
			}
			finally {
				connection?.Close();
			}
		}

		public ICollection<ToolbarItems> TopLeftBarItemSource { get; set; }

		public ICollection<ToolbarItems> ToolbarItemSource { get; set; }

		public ICollection<ToolbarItems> SelectionToolgroupItemSource { get; set; }

		public ICollection<ToolbarItems> ClipboardToolgroupItemSource { get; set; }

		public ICollection<ToolbarItems> FinalToolgroupItemSource { get; set; }

		public ICollection<ToolbarItems> TopLeftBarItemSourceNonUWP
		{
			get
			{
				return MakeTopLeftBarItemSourceNonUWP();
			}
		}

		public ICollection<ToolbarItems> TopLeftBarItemSourceUWP
		{
			get
			{
				return MakeTopLeftBarItemSourceUWP();
			}
		}

		public ICollection<ToolbarItems> MakeTopLeftBarItemSourceNonUWP()
		{
			// Returns null on MacCatalyst and WinUI. Other platforms get six icon-only buttons,
			// including Delete and SelectionToggle, which the UWP list does not have.
			if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst)||DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
			{
				return null;
			}
			return new ToolbarItems[]
			{
				new ToolbarItems { ItemIcon = FontIcons.Undo, ItemClassID = TopLeftBarCID_UndoButton, IsActive = false, IsEnabled = true },
				new ToolbarItems { ItemIcon = FontIcons.Redo, ItemClassID = TopLeftBarCID_RedoButton, IsActive = false, IsEnabled = true },
				new ToolbarItems { ItemIcon = FontIcons.Save_flyout, ItemClassID = "SaveButton" },
				new ToolbarItems { ItemIcon = FontIcons.Delete, ItemClassID = "DeleteButton" },
				new ToolbarItems { ItemIcon = FontIcons.Multiple_select, ItemClassID = "SelectionToggle", IsActive = false },
				new ToolbarItems { ItemIcon = FontIcons.Help, ItemClassID = "HelpButton" },
			};
		}

		public ICollection<ToolbarItems> MakeTopLeftBarItemSourceUWP()
		{
			// Four buttons with tooltips. Each GetString2 call falls back to the English text
			// given when the language key is missing.
			return new ToolbarItems[]
			{
				new ToolbarItems { ItemIcon = FontIcons.Undo, ItemClassID = TopLeftBarCID_UndoButton, IsActive = false, IsEnabled = true, TooltipText = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_undo, "Undo") },
				new ToolbarItems { ItemIcon = FontIcons.Redo, ItemClassID = TopLeftBarCID_RedoButton, IsActive = false, IsEnabled = true, TooltipText = _i18n.GetString2(LanguageKeys.common_tooltip_redo, "Redo") },
				new ToolbarItems { ItemIcon = FontIcons.Save_flyout, ItemClassID = "SaveButton", TooltipText = _i18n.GetString2(LanguageKeys.common_tooltip_file_options, "File Options") },
				new ToolbarItems { ItemIcon = FontIcons.Help, ItemClassID = "HelpButton", TooltipText = _i18n.GetString2(LanguageKeys.common_label_menu_group_help, "Help")},
			};
		}

		public ICollection<ToolbarItems> ToolbarItemListSource()
		{
			// Returns null on MacCatalyst and WinUI. Elsewhere it lists six buttons, each opening
			// a submenu.
			if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst)||DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
			{
				return null;
			}
			return new ToolbarItems[]
			{
				new ToolbarItems { ItemIcon = FontIcons.Select, ItemClassID = MenuBtn_Select, HasSubMenu = true, IsActive = false },
				new ToolbarItems { ItemIcon = FontIcons.Paste, ItemClassID = MenuBtn_Clipboard, HasSubMenu = true, IsActive = false  },
				new ToolbarItems { ItemIcon = FontIcons.Group, ItemClassID = MenuBtn_Group, HasSubMenu = true, IsActive = false  },
				new ToolbarItems { ItemIcon = FontIcons.Insert_CCMS, ItemClassID = MenuBtn_InsertEmbroidery, HasSubMenu = true, IsActive = false  },
				new ToolbarItems { ItemIcon = FontIcons.Add_element_CCMS, ItemClassID = MenuBtn_AddElement, HasSubMenu = true, IsActive = false  },
				new ToolbarItems { ItemIcon = FontIcons.Zoom, ItemClassID = MenuBtn_Zoom, HasSubMenu = true, IsActive = false  },
			};
		}

		ICollection<ToolbarItems> SelectionToolbarItemSource()
		{
			// Returns null on Android for any idiom and on iOS tablets. iOS phones, WinUI and
			// MacCatalyst get the five selection buttons.
			if (DeviceInfo.Platform.Equals(DevicePlatform.Android) || DeviceInfo.Platform.Equals(DevicePlatform.iOS)) {
				if (DeviceInfo.Idiom.Equals(DeviceIdiom.Tablet) || DeviceInfo.Platform.Equals(DevicePlatform.Android))
					return null;
			}

			return new ToolbarItems[]
			{
				new ToolbarItems { ItemIcon = FontIcons.Multiple_select, ItemClassID = MenuBtn_MultipleSelect, IsActive = false, TooltipText = _i18n.GetString2(LanguageKeys.common_tooltip_multiple_select, "Multiple select") },
				new ToolbarItems { ItemIcon = FontIcons.Select_box, ItemClassID = MenuBtn_BoxSelect, IsActive = false, TooltipText = _i18n.GetString2(LanguageKeys.common_label_select_box_select, "Box Select") },
				new ToolbarItems { ItemIcon = FontIcons.Select_all, ItemClassID = MenuBtn_SelectAll, IsActive = false, TooltipText = _i18n.GetString2(LanguageKeys.common_label_select_all, "Select All")},
				new ToolbarItems { ItemIcon = FontIcons.Select_none, ItemClassID = MenuBtn_SelectNone, IsActive = false, TooltipText = _i18n.GetString2(LanguageKeys.common_label_select_none, "Select None") },
				new ToolbarItems { ItemIcon = FontIcons.Alignments, ItemClassID = MenuBtn_Align, IsActive = false, HasSubMenu = true, TooltipText = _i18n.GetString2(LanguageKeys.common_label_menu_group_item_align, "Align") },
			};
		}

		ICollection<ToolbarItems> ClipboardToolbarItemSource()
		{
			// Same platform rule as the selection list. Here the MenuBtn_* identifier also serves
			// as the tooltip text when the language key is missing.
			if (DeviceInfo.Platform.Equals(DevicePlatform.Android) || DeviceInfo.Platform.Equals(DevicePlatform.iOS)) {
				if (DeviceInfo.Idiom.Equals(DeviceIdiom.Tablet) || DeviceInfo.Platform.Equals(DevicePlatform.Android))
					return null;
			}

			return new ToolbarItems[]
			{
				new ToolbarItems { ItemIcon = FontIcons.Cut, ItemClassID = MenuBtn_Cut, IsActive = false, TooltipText = _i18n.GetString2(LanguageKeys.common_label_cut, MenuBtn_Cut) },
				new ToolbarItems { ItemIcon = FontIcons.Copy, ItemClassID = MenuBtn_Copy, IsActive = false, TooltipText = _i18n.GetString2(LanguageKeys.common_label_copy, MenuBtn_Copy) },
				new ToolbarItems { ItemIcon = FontIcons.Paste, ItemClassID = MenuBtn_Paste, IsActive = false, TooltipText = _i18n.GetString2(LanguageKeys.common_label_paste, MenuBtn_Paste) },
				new ToolbarItems { ItemIcon = FontIcons.Duplicate, ItemClassID = MenuBtn_Duplicate, IsActive = false, TooltipText = _i18n.GetString2(LanguageKeys.common_lable_duplicate, MenuBtn_Duplicate) },
				new ToolbarItems { ItemIcon = FontIcons.Delete, ItemClassID = MenuBtn_Delete, IsActive = false, TooltipText = _i18n.GetString2(LanguageKeys.common_label_delete, MenuBtn_Delete) },
			};
		}
	}

}
