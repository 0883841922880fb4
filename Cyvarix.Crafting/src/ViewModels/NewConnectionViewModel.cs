/*
 * Drives a multi-page wizard that adds a cutting machine to the app's saved machines, by mDNS
 * discovery, manual IP entry, Wi-Fi provisioning or a direct USB cable. The view binds to
 * VisiblePage, and every assignment to it is appended to _pageVisitOrder; OnApplyNewConnection
 * later reads that history through MostRecentPageOf to choose which save path runs. OnNextPage and
 * OnBackPage move between pages, recording PreviousPage first so later branches can test where the
 * user came from, and each move ends with BumpBackButtonVisibility refreshing the computed button
 * states. Long operations share one counter, _spinnerCounter, adjusted on the main thread, which
 * keeps the scanning spinner shown while any of them is running. InitializeAsync picks the start
 * page and settles the USB availability flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using CommunityToolkit.Mvvm.Input;
using System.Windows.Input;
using quasaBex.App.Shared.Services;
using Microsoft.Maui.ApplicationModel;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Cutter;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Views;
using System.Threading.Tasks;
using System.Collections;
using System.Diagnostics;
using NetworkConnection;
using System.Collections.Immutable;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Devices;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Cyvarix.Crafting.Extensions;
using static NetworkConnection.NetworkUtilities;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Dispatching;
using quasaBex.SewingAssistant;
using CyreRa = Cyvarix.Crafting.Cutter;

namespace Cyvarix.Crafting.ViewModels
{
    /// <summary>
    /// Inherits _navigation, the help-mode hooks and the SetProperty and RaisePropertyChanged
    /// helpers from ViewModelBaseEx; the analytics and navigation services are handed to its
    /// constructor.
    /// </summary>
    public class NewConnectionViewModel : ViewModelBaseEx
    {
        /// <summary>
        /// Backing field for the spinner flag; it is written only by
        /// AdjustSpinnerCounterOnMainThread, so it follows _spinnerCounter rather than being set by
        /// callers.
        /// </summary>
        bool _isShowingScanningSpinner;
        public bool IsShowingScanningSpinner {
            get { return _isShowingScanningSpinner; }
            set { SetProperty(ref _isShowingScanningSpinner, value); }
        }
        /// <summary>
        /// Number of long-running operations currently in progress; the spinner is visible while it
        /// is above zero. It is changed only through Interlocked calls queued to the main thread.
        /// </summary>
        private int _spinnerCounter;

        /// <summary>
        /// Key under which each save path passes the stored machine item back in the navigation
        /// parameters when the page closes.
        /// </summary>
        public const string NewMachineResultKey = "NewMachineResultKey";

        private readonly IPageDialogService _pageDialogService;
        private readonly IZeroconf _zeroconf;
        private readonly IPageDialogService _dialog;
        private readonly II18n _i18n;
        private readonly ICraftingMachinesService _craftingMachinesService;
        private readonly IMomentoUsbFactory _usbFactory;

        /// <summary>
        /// Machine used by the mDNS and Wi-Fi save path; set by OnMachineSelect and after a machine
        /// is located on the local network, then read by OnApplyNewConnection_mDNS.
        /// </summary>
        private MachineNameItem _selectedMachineNameItem;

        /// <summary>
        /// Both IPageDialogService parameters are kept: _pageDialogService serves most prompts and
        /// alerts, _dialog the permission, scan-error and USB alerts. The analytics service goes
        /// only to the base class.
        /// </summary>
        public NewConnectionViewModel(IAnalytics analytics, INavigationService navigation, IPageDialogService pageDialog, ICraftingMachinesService craftingMachinesService, IZeroconf zeroconf, II18n i18n, IPageDialogService dialog, IMomentoUsbFactory usbFactory)
            : base(analytics, navigation)
        {
            _pageDialogService = pageDialog;
            _craftingMachinesService = craftingMachinesService;
            _zeroconf = zeroconf;
            _i18n = i18n;
            _dialog = dialog;

            // The USB factory is stored only on Mac Catalyst and Windows; on every other platform
            // _usbFactory stays null, which InitializeAsync and InitializeIsUsbAvailable treat as
            // no USB.
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || (DeviceInfo.Platform.Equals(DevicePlatform.WinUI)))
                _usbFactory = usbFactory;
        }

        #region Bindable Properties
        /// <summary>
        /// List shown on the scan results page. It is always replaced with a fresh array rather
        /// than edited in place, and its Count decides between ScanSuccessful and ScanUnsuccesful.
        /// </summary>
        ICollection<MachineNameItem> _machineNameItems;
        public ICollection<MachineNameItem> MachineNameItems {
            get { return _machineNameItems; }
            set { SetProperty(ref _machineNameItems, value); }
        }

        /// <summary>
        /// Name shown and edited on the SaveMachine page. It is prefilled from the found machine,
        /// and when non-empty at save time it replaces the saved item's MachineName.
        /// </summary>
        string _saveMachineName;
        public string SaveMachineName {
            get { return _saveMachineName; }
            set { SetProperty(ref _saveMachineName, value); }
        }

        /// <summary>
        /// Set true while the USB save runs.
        /// </summary>
        bool _isBusy;
        public bool IsBusy {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        /// <summary>
        /// SSID of the user's own network that the machine should join; filled from the device's
        /// current network, from the selected list entry, or typed by the user.
        /// </summary>
        string _WiFiSSID;
        public string WiFiSSID {
            get { return _WiFiSSID; }
            set { SetProperty(ref _WiFiSSID, value); }
        }

        /// <summary>
        /// Password for WiFiSSID; it is sent to the machine and also used to check the credentials
        /// by connecting the device itself first.
        /// </summary>
        string _WiFiPassword;
        public string WiFiPassword {
            get { return _WiFiPassword; }
            set { SetProperty(ref _WiFiPassword, value); }
        }
        #endregion Bindable Properties

        #region SpinnerCountingHandling

        private enum SpinnerIncrement { plus1, minus1 }

        /// <summary>
        /// Usage example:
        /// 
        /// using (MakeScopeGuardToUnhideAndRevertSpinner()) {
        ///   ... long running tasks ...
        /// }
        /// </summary>
        private ScopeGuard MakeScopeGuardToUnhideAndRevertSpinner() {
            // Snapshots the counter at call time. With a snapshot of zero or less both guard
            // actions do nothing; otherwise the first action queues that many increments and the
            // second the same number of decrements, so the pair leaves the counter where it
            // started. Example: with the counter at 2, the actions add 2 (giving 4 if nothing else
            // changes it) and later remove 2 again.
            var oldValue = _spinnerCounter;
            if (oldValue <= 0)
                return new ScopeGuard(() => { }, () => { });
            return new ScopeGuard(
                () => {
                    for (int i = 0; i < oldValue; ++i)
                        AdjustSpinnerCounterOnMainThread(SpinnerIncrement.plus1);
                },
                () => {
                    for (int i = 0; i < oldValue; ++i)
                        AdjustSpinnerCounterOnMainThread(SpinnerIncrement.minus1);
                });
        }

        /// <summary>
        /// Queues the change to the main thread and returns at once, so the counter and spinner
        /// update shortly after the call. The value returned by Interlocked, not a separate read,
        /// decides visibility, so the flag matches the count produced by this very change. An enum
        /// value outside the two cases throws NotSupportedException on the main thread.
        /// </summary>
        private void AdjustSpinnerCounterOnMainThread(SpinnerIncrement operation) {
            MainThread.BeginInvokeOnMainThread(() => {
                var localSpinnerCounter = (operation switch {
                    SpinnerIncrement.plus1 => Interlocked.Increment(ref _spinnerCounter),
                    SpinnerIncrement.minus1 => Interlocked.Decrement(ref _spinnerCounter),
                    _ => throw new NotSupportedException()
                });
                IsShowingScanningSpinner = (localSpinnerCounter > 0);
            });
        }

        #endregion SpinnerCountingHandling

        #region WifiAvailabilityCheck
        /// <summary>
        /// Each read of these properties builds a new command; both answers to the Wi-Fi question
        /// run the same scan-and-route step.
        /// </summary>
        public IAsyncRelayCommand WifiSetupConnectedYesCommand =>
            new AsyncRelayCommand(() => OnWifiSetupScanForMachines());

        public IAsyncRelayCommand WifiSetupConnectedDontKnowCommand =>
            new AsyncRelayCommand(() => OnWifiSetupScanForMachines());
        #endregion WifiAvailabilityCheck

        #region Page:ScanPage
        // the page for scan the cutter when no machines Found
        public IAsyncRelayCommand ScanPageTrySearchingAgainCmd =>
            new AsyncRelayCommand(() => OnScanTrySearchingAgain());

        /// <summary>
        /// Retrying from the empty-results page repeats the full scan and routing of the first
        /// attempt.
        /// </summary>
        private async Task OnScanTrySearchingAgain() {
            await OnWifiSetupScanForMachines();
        }
        #endregion Page:ScanPage

        #region PagesAgregate:WifiSetup
        private void AskForLocationPermission() {
        }

        /// <summary>
        /// This call updates the MachineNameItems list
        /// </summary>
        private async Task ScanDevices_mDNS() {
            // The spinner counter is raised for the duration of the discovery and lowered by the
            // guard's closing action when the using block ends, also when the await throws.
            using (var spinnerScope = new ScopeGuard(
                () => AdjustSpinnerCounterOnMainThread(SpinnerIncrement.plus1),
                () => AdjustSpinnerCounterOnMainThread(SpinnerIncrement.minus1))) {
                await InitializeMachines_mDNS();
            }
        }

        private async Task OnWifiSetupScanForMachines() {
            // After the scan MachineNameItems is never null, because InitializeMachines_mDNS falls
            // back to an empty array, so the Count test below always has a list to read.
            await ScanDevices_mDNS();

            // One or more found machines leads to ScanSuccessful, none to ScanUnsuccesful. If the
            // visible page at this moment is UseMachineScreen, OnNextPage(ScanSuccessful) scans a
            // second time before showing the list.
            NewConnectionPage nextPage = (MachineNameItems.Count > 0) ? NewConnectionPage.ScanSuccessful : NewConnectionPage.ScanUnsuccesful;
            await OnNextPage(nextPage);
        }

        /// <summary>
        /// True only on iOS with a major version at or above the argument; every other platform
        /// returns false. Example: iOS 17.2 with 16 gives true, with 18 gives false.
        /// </summary>
        public bool IsIOSVersionAtLeast(int majorVersion) {
            return (DeviceInfo.Platform == DevicePlatform.iOS) &&
                   (DeviceInfo.Version.Major >= majorVersion);
        }
        #endregion PagesAgregate:WifiSetup

        #region Page:ScanSuccessful
        /// <summary>
        /// Query mDNS for Momento machines
        /// </summary>
        // common call for page ScanningForMachine and ScanSuccessful
        private async Task InitializeMachines_mDNS() {
            try {
                // Discovery is delegated to the static finder on
                // CraftingMachineCanvasPageViewModel; each result becomes one unselected list
                // entry labelled with its AccessPointName and keeping the result itself as
                // MachineItem.
                var detectionResults = await CraftingMachineCanvasPageViewModel.FindCutters_mDNS(_zeroconf);

                // Update the MachineNameItems collection
                MachineNameItems = detectionResults
                    .Select(item => new MachineNameItem {
                        Name = item.AccessPointName, 
                        IsSelected = false,
                        MachineItem = item,
                    })
                    .ToArray();
            } catch (Exception) {
                // Any discovery failure is reported as an empty result, which the callers show as
                // an unsuccessful scan.
                MachineNameItems = new MachineNameItem[0];
            }
        }
        #endregion Page:ScanSuccessful

        #region ()
        /// <summary>
        /// Find the most recent element of `VisiblePages` whose value is in the specified list of allowed values.
        /// </summary>
        NewConnectionPage? MostRecentPageOf(params NewConnectionPage[] pages) {
            // Walks the visit history from newest to oldest, so the first match is the latest
            // visit of any listed page; returns null when the history is empty or nothing matches.
            // Example: history WifiStart, WifiSetup, EnterIPManually, SaveMachine, asked for
            // ScanSuccessful or EnterIPManually, yields EnterIPManually.
            for (var i = _pageVisitOrder.Count; i >= 1; --i) {
                var page = _pageVisitOrder[i - 1];
                if (pages.Contains(page))
                    return page;
            }
            return null;
        }

        /// <summary>
        /// Every assignment is appended to the history, including Back moves and repeated values,
        /// so the history grows for the life of the view model and a page reached by Back counts as
        /// its latest visit.
        /// </summary>
        public NewConnectionPage VisiblePage {
            get { return _visiblePage; }
            set {
                SetProperty(ref _visiblePage, value);
                _pageVisitOrder.Add(value);
            }
        }
        /// <summary>
        /// Page shown before the latest forward move. OnNextPage, OnPlugInUSBCableContinue and
        /// OnEnterSSIDAndPasswordContinueAsync set it; the VisiblePage setter does not, and
        /// OnBackPage changes it only when leaving ConnectMachineWiFi.
        /// </summary>
        NewConnectionPage PreviousPage { get; set; }
        List<NewConnectionPage> _pageVisitOrder = new List<NewConnectionPage>();

        /// <summary>
        /// Whether Cancel is enabled; help mode forces it on and restores the saved value on
        /// leaving.
        /// </summary>
        bool _canCancel = true;
        public bool CanCancel {
            get => _canCancel;
            set => SetProperty(ref _canCancel, value);
        }

        /// <summary>
        /// Cancel and Back are hidden on SaveMachine. Being computed, these only update in the view
        /// when BumpBackButtonVisibility raises their change events.
        /// </summary>
        public bool CancelButtonVisible => VisiblePage != NewConnectionPage.SaveMachine;
        public bool BackButtonVisible => VisiblePage != NewConnectionPage.SaveMachine;

        #region Toggle Password Field Visibility
        /// <summary>
        /// An obscured password shows the hide glyph, a visible password the show glyph.
        /// </summary>
        public string GlyphForShowPassword => ShouldObscurePassword ? FontIcons.Hide_pw : FontIcons.Show_pw;
        bool _shouldObscurePassword = true;
        public bool ShouldObscurePassword {
            get { return _shouldObscurePassword; }
            set {
                SetProperty(ref _shouldObscurePassword, value);
                // The glyph is derived from this flag and has no setter of its own, so its change
                // must be raised here for the icon to follow the toggle.
                RaisePropertyChanged(nameof(GlyphForShowPassword));
            }
        }
        #endregion Toggle Password Field Visibility

        #region IP Entry
        /// <summary>
        /// Stores the text only when it is blank or parses as an int; other text is dropped. The
        /// change event is raised even for rejected or unchanged values so the bound entry reads
        /// back the stored part and discards the rejected typing. Example: "19" is kept, while
        /// "19a" leaves the previous value in place.
        /// </summary>
        public string IpAddressPartOne {
            get { return _ipAddressPartOne; }
            set {
                if (_ipAddressPartOne != value) {
                    int result = 0;
                    if (string.IsNullOrWhiteSpace(value) || int.TryParse(value, out result))
                        _ipAddressPartOne = value;
                }
                RaisePropertyChanged("IpAddressPartOne");
            }
        }

        /// <summary>
        /// Help topic for the Continue button on the current page; pages without a dedicated topic
        /// get the connection-setup header topic.
        /// </summary>
        public HelpView.ID ContinueHelpID {
            get {
                if (VisiblePage == NewConnectionPage.WifiStart)
                    return HelpView.ID.helpid_new_connection_button_continue_to_wifisetup;
                else if (VisiblePage == NewConnectionPage.ResetMachine)
                    return HelpView.ID.helpid_new_connection_button_continue_reset_machine;
                else if (VisiblePage == NewConnectionPage.EnterSSIDAndPassword)
                    return HelpView.ID.helpid_new_connection_button_continue_save_entered_ssid_password;
                else if (VisiblePage == NewConnectionPage.OtherWiFiNetwork)
                    return HelpView.ID.helpid_new_connection_other_networks_button_continue;
                else if (VisiblePage == NewConnectionPage.ConnectUsualWiFi)
                    return HelpView.ID.helpid_new_connection_NewConnectionConnectToUsualWiFi_button_continue;
                else if (VisiblePage == NewConnectionPage.ConnectMachineWiFi)
                    return HelpView.ID.helpid_new_connection_connect_machine_wifi_continiue_button;
                else if (VisiblePage == NewConnectionPage.PlugInUSBCable)
                    return HelpView.ID.helpid_new_connection_button_continue_in_plug_in_usb;
                else if (VisiblePage == NewConnectionPage.EnterIPManually)
                    return HelpView.ID.helpid_new_connection_button_continue_save_manual_ip;
                else if (VisiblePage == NewConnectionPage.UseMachineScreen)
                    return HelpView.ID.helpid_new_connection_button_continue_to_scansuccesful;
                return HelpView.ID.helpid_new_connection_header_setup_connection;
            }
        }

        /// <summary>
        /// Target page for Continue when OnNextPage() has no dedicated handler for the current
        /// page. Example: ResetMachine continues to EnterSSIDAndPassword, ConnectMachineWiFi to
        /// ConnectUsualWiFi. Pages not listed fall back to WifiStart.
        /// </summary>
        public NewConnectionPage ContinueParameter {
            get {
                if (VisiblePage == NewConnectionPage.WifiStart)
                    return NewConnectionPage.WifiSetup;
                else if (VisiblePage == NewConnectionPage.WifiSetup)
                    return NewConnectionPage.WifiSetUpMenu;
                else if (VisiblePage == NewConnectionPage.EnterIPManually)
                    return NewConnectionPage.SaveMachine;
                else if (VisiblePage == NewConnectionPage.ResetMachine)
                    return NewConnectionPage.EnterSSIDAndPassword;
                else if (VisiblePage == NewConnectionPage.ConnectMachineWiFi)
                    return NewConnectionPage.ConnectUsualWiFi;
                else if (VisiblePage == NewConnectionPage.ConnectUsualWiFi)
                    return NewConnectionPage.SaveMachine;
                else if (VisiblePage == NewConnectionPage.UseMachineScreen)
                    return NewConnectionPage.ScanSuccessful;
                return NewConnectionPage.WifiStart;
            }
        }

        /// <summary>
        /// Same acceptance rule as IpAddressPartOne; parts three and four follow it too.
        /// </summary>
        public string IpAddressPartTwo {
            get { return _ipAddressPartTwo; }
            set {
                if (_ipAddressPartTwo != value) {
                    int result = 0;
                    if (string.IsNullOrWhiteSpace(value) || int.TryParse(value, out result))
                        _ipAddressPartTwo = value;
                }
                RaisePropertyChanged("IpAddressPartTwo");
            }
        }

        public string IpAddressPartThree {
            get { return _ipAddressPartThree; }
            set {
                if (_ipAddressPartThree != value) {
                    int result = 0;
                    if (string.IsNullOrWhiteSpace(value) || int.TryParse(value, out result))
                        _ipAddressPartThree = value;
                }
                RaisePropertyChanged("IpAddressPartThree");
            }
        }

        public string IpAddressPartFour {
            get { return _ipAddressPartFour; }
            set {
                if (_ipAddressPartFour != value) {
                    int result = 0;
                    if (string.IsNullOrWhiteSpace(value) || int.TryParse(value, out result))
                        _ipAddressPartFour = value;
                }
                RaisePropertyChanged("IpAddressPartFour");
            }
        }

        /// <summary>
        /// Result of the last manual-IP probe, read by OnApplyNewConnection_ByIP. A failed probe
        /// stores a default tuple, not null, so the field is non-null after the first validation
        /// either way; it is null only until ValidateIPAddressAndContinue has probed once.
        /// </summary>
        private (string MacAddress, CraftingMachineSize MachineSize, string LastKnownIPAddress)? _lastManualIPAddressScanResult = null;
        #endregion IP Entry

        #region Back Button
        /// <summary>
        /// When set, CanGoBack reports false except in help mode; the setter raises CanGoBack so
        /// the button updates.
        /// </summary>
        bool _forceGoBackIsDisabled;
        bool ForceGoBackIsDisabled {
            set {
                _forceGoBackIsDisabled = value;
                RaisePropertyChanged(nameof(CanGoBack));
            }
        }

        /// <summary>
        /// Checks in priority order: help mode always allows Back, then the forced flag blocks it,
        /// then the page decides. WifiStart allows Back only when USB is available, since Back from
        /// there goes to DesktopStart. DesktopStart, SaveMachine, ConnectUsualWiFi and Unknown fall
        /// through to false.
        /// </summary>
        public bool CanGoBack {
            get {
                // Help-mode called specifically by user leaving the page disabled so it is not safe to base this calculation
                // on whether the current view would normally have a back button.
                if (IsInHelpMode)
                    return true;

                if (_forceGoBackIsDisabled)
                    return false;

                if (VisiblePage == NewConnectionPage.WifiStart)
                    return IsUsbAvailable;
                else if (VisiblePage == NewConnectionPage.WifiSetup)
                    return true;
                else if (VisiblePage == NewConnectionPage.ScanSuccessful)
                    return true;
                else if (VisiblePage == NewConnectionPage.WifiSetUpMenu)
                    return true;
                else if (VisiblePage == NewConnectionPage.ResetMachine)
                    return true;
                else if (VisiblePage == NewConnectionPage.EnterSSIDAndPassword)
                    return true;
                else if (VisiblePage == NewConnectionPage.OtherWiFiNetwork)
                    return true;
                else if (VisiblePage == NewConnectionPage.ConnectMachineWiFi)
                    return true;
                else if (VisiblePage == NewConnectionPage.PlugInUSBCable)
                    return true;
                else if (VisiblePage == NewConnectionPage.ScanUnsuccesful)
                    return true;
                else if (VisiblePage == NewConnectionPage.EnterIPManually)
                    return true;
                else if (VisiblePage == NewConnectionPage.UseMachineScreen)
                    return true;

                return false;
            }
        }

        // CanContinue can't be true on initial pages like ScanningForMachines.
        public bool CanContinue {
            // Continue is enabled on nine pages; the others, such as DesktopStart, WifiSetup, both
            // scan result pages, WifiSetUpMenu, SaveMachine and Unknown, report false.
            get {
                // CanContinue can't be true on initial pages like ScanningForMachines
                if (VisiblePage == NewConnectionPage.WifiStart)
                    return true;
                else if (VisiblePage == NewConnectionPage.PlugInUSBCable)
                    return true;
                else if (VisiblePage == NewConnectionPage.EnterIPManually)
                    return true;
                else if (VisiblePage == NewConnectionPage.ResetMachine)
                    return true;
                else if (VisiblePage == NewConnectionPage.EnterSSIDAndPassword)
                    return true;
                else if (VisiblePage == NewConnectionPage.OtherWiFiNetwork)
                    return true;
                else if (VisiblePage == NewConnectionPage.ConnectMachineWiFi)
                    return true;
                else if (VisiblePage == NewConnectionPage.ConnectUsualWiFi)
                    return true;
                else if (VisiblePage == NewConnectionPage.UseMachineScreen)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// The finishing save step is offered only on SaveMachine.
        /// </summary>
        public bool CanFinish {
            get {
                if (VisiblePage == NewConnectionPage.SaveMachine)
                    return true;
                return false;
            }
        }
        #endregion Back Button

        /// <summary>
        /// Leaves the wizard without saving anything; the navigation task is not awaited.
        /// </summary>
        public ICommand CloseNewConnectionCommand {
            get {
                return new Command(() => {
                    OnCloseNewConnection();
                });
            }
        }

        private void OnCloseNewConnection() {
            _navigation.NavigateBackAsync();
        }

        public ICommand BackPageCommand {
            get {
                return new Command(() => {
                    OnBackPage();
                });
            }
        }

        /// <summary>
        /// Back follows a fixed page map rather than the visit history; DesktopStart,
        /// ConnectUsualWiFi and Unknown are not mapped and stay as they are. Because the setter
        /// appends, each Back move is itself recorded as a visit, which later steers
        /// MostRecentPageOf and the USB continue check.
        /// </summary>
        public void OnBackPage() {
            switch (VisiblePage) {
                case NewConnectionPage.WifiStart:
                    VisiblePage = NewConnectionPage.DesktopStart;
                    break;

                case NewConnectionPage.WifiSetup:
                    VisiblePage = NewConnectionPage.WifiStart;
                    break;

                case NewConnectionPage.PlugInUSBCable:
                    VisiblePage = NewConnectionPage.DesktopStart;
                    break;

                case NewConnectionPage.ScanUnsuccesful:
                    VisiblePage = NewConnectionPage.WifiSetup;
                    break;

                case NewConnectionPage.ScanSuccessful:
                    VisiblePage = NewConnectionPage.WifiSetup;
                    break;

                case NewConnectionPage.SaveMachine:
                    VisiblePage = NewConnectionPage.ScanSuccessful;
                    break;

                case NewConnectionPage.EnterIPManually:
                    VisiblePage = NewConnectionPage.WifiSetup;
                    break;

                case NewConnectionPage.WifiSetUpMenu:
                    VisiblePage = NewConnectionPage.WifiSetup;
                    break;

                case NewConnectionPage.ResetMachine:
                    VisiblePage = NewConnectionPage.WifiSetUpMenu;
                    break;

                case NewConnectionPage.EnterSSIDAndPassword:
                    VisiblePage = NewConnectionPage.WifiSetUpMenu;
                    break;

                case NewConnectionPage.OtherWiFiNetwork:
                    VisiblePage = NewConnectionPage.WifiSetUpMenu;
                    break;

                case NewConnectionPage.ConnectMachineWiFi:
                    // Leaving ConnectMachineWiFi is the one Back move that sets PreviousPage, to
                    // ResetMachine, so continuing from EnterSSIDAndPassword without a chosen
                    // machine access point routes on to ConnectMachineWiFi again.
                    PreviousPage = NewConnectionPage.ResetMachine;
                    VisiblePage = NewConnectionPage.EnterSSIDAndPassword;
                    break;
                case NewConnectionPage.UseMachineScreen:
                    VisiblePage = NewConnectionPage.WifiSetUpMenu;
                    break;
            }
            // Refreshes the computed button states for the page just set.
            BumpBackButtonVisibility();
        }

        /// <summary>
        /// The view passes the target page as the command parameter; each read builds a new
        /// command.
        /// </summary>
        public ICommand NextPageCommand {
            get {
                return new AsyncRelayCommand<NewConnectionPage>(page => OnNextPage(page));
            }
        }

        public ICommand ContinueCommand {
            get {
                return new AsyncRelayCommand(() => OnNextPage());
            }
        }

        public ICommand PlugInUSBCableContinueCommand {
            get {
                return new AsyncRelayCommand(() => OnPlugInUSBCableContinue());
            }
        }

        /// <summary>
        /// Three pages run their own validation and network work on Continue; any other page moves
        /// to ContinueParameter. Example: on ConnectMachineWiFi, Continue becomes
        /// OnNextPage(ConnectUsualWiFi).
        /// </summary>
        private Task OnNextPage() {
            switch (VisiblePage) {
                case NewConnectionPage.PlugInUSBCable :
                    return OnPlugInUSBCableContinue();

                case NewConnectionPage.EnterSSIDAndPassword:
                    return OnEnterSSIDAndPasswordContinueAsync();

                case NewConnectionPage.OtherWiFiNetwork:
                    return OnOtherNetworksContinue();
            }

            return OnNextPage(ContinueParameter);
        }

        /// <summary>
        /// Checks the when-in-use location permission and asks only if it is not yet granted;
        /// returns false when the request is also not granted.
        /// </summary>
        public static async Task<bool> RequestPermissions() {
            var statusDeviceInfo = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (statusDeviceInfo != PermissionStatus.Granted) {
                statusDeviceInfo = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                if (statusDeviceInfo != PermissionStatus.Granted) {
                    return false;
                }
            }
            return true;

        }
        #region OnNextPageCommand
        // OnNextPageCommand
        private async Task OnNextPage(NewConnectionPage page) {
            // Recorded before any branch runs so the cases below can tell where the user came
            // from; nested calls to OnNextPage overwrite it again.
            PreviousPage = VisiblePage;

            switch (page) {
                case NewConnectionPage.Unknown:
                    UnknownPage();
                    break;

                case NewConnectionPage.DesktopStart:
                    VisiblePage = NewConnectionPage.DesktopStart;
                    break;

                case NewConnectionPage.WifiStart:
                    if (DeviceInfo.Platform.Equals(Microsoft.Maui.Devices.DevicePlatform.iOS)) {
                        // Permission needed for iOS
                        AskForLocationPermission();
                    }
                    VisiblePage = NewConnectionPage.WifiStart;
                    break;

                case NewConnectionPage.WifiSetup:
                    VisiblePage = NewConnectionPage.WifiSetup;
                    break;

                case NewConnectionPage.ScanSuccessful:
                    // Coming from UseMachineScreen the list is rescanned and an empty result
                    // diverts to ScanUnsuccesful; from any other page the existing list is shown
                    // as it is.
                    if (PreviousPage == NewConnectionPage.UseMachineScreen) {
                        await ScanDevices_mDNS();
                        if (MachineNameItems.Count == 0) {
                            VisiblePage = NewConnectionPage.ScanUnsuccesful;
                            break;
                        }
                    }
                    VisiblePage = NewConnectionPage.ScanSuccessful;
                    break;

                case NewConnectionPage.SaveMachine:
                    // Reaching SaveMachine depends on the source page: from the scan list it is
                    // shown directly, from manual IP entry ValidateIPAddressAndContinue decides
                    // the page, from ConnectUsualWiFi the machine is located on the local network
                    // first, and from anywhere else it is shown directly.
                    if (PreviousPage == NewConnectionPage.ScanSuccessful) {
                        VisiblePage = NewConnectionPage.SaveMachine;
                    } else if (PreviousPage == NewConnectionPage.EnterIPManually) {
                        await ValidateIPAddressAndContinue();
                    } else if (PreviousPage == NewConnectionPage.ConnectUsualWiFi) {
                        string chosenAccessPointSSID;
                        string cutterAccessPointIP;

                        // On Mac Catalyst this path hands over to manual IP entry; the nested call
                        // records ConnectUsualWiFi as PreviousPage and shows EnterIPManually.
                        if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst)) {
                            // We are on the Crafting app on Mac - normally the operating system will connect to the CyreRa machine's AP,
                            await OnNextPage(NewConnectionPage.EnterIPManually);
                            break;
                        }

                        // The device must already be on the network named in WiFiSSID; otherwise
                        // the wizard stays on the current page with no message. The SSID lookup
                        // returns an empty string when the device reports no connection.
                        if (!(await (FindCurrentNetworkSSIDAsync()) == WiFiSSID)) {
                            // Wifi does not currently have machine something to establish a connection to the Cutter
                            break;
                        }

                        // With no chosen machine access point the lookup is skipped and the wizard
                        // still moves on to SaveMachine.
                        if (!string.IsNullOrEmpty(ChosenCutterAP)) {
                            // Trigger the machine to join LAN with local network, and then save the machine.
                            chosenAccessPointSSID = ChosenCutterAP;

                            cutterAccessPointIP = chosenAccessPointSSID;

                            // Looks the machine up by its access point name over mDNS, up to ten
                            // attempts; an empty result means it was not seen on the local
                            // network.
                            cutterAccessPointIP = await LocateMachineIpAddress_mDNS(chosenAccessPointSSID);

                            if (!string.IsNullOrEmpty(cutterAccessPointIP)) {
                                List<MachineNameItem> _items = new List<MachineNameItem>();
                                try {
                                    // Get the machine's information
                                    var findCyreRaMachineResult = await CyreRa.ReachableDevices.CheckHostIsCyreRaMachine(cutterAccessPointIP);
                                    CraftingMachinesItem item = new CraftingMachinesItem() {
                                        mDNSName = "",
                                        LastKnownIPAddress = cutterAccessPointIP,

                                        MacAddress = (findCyreRaMachineResult != null) ? findCyreRaMachineResult.Value.MacAddress : "",
                                        AccessPointName = ChosenCutterAP,
                                        ConnectionType = CraftingMachineConnectionType.wifi,
                                        MachineSize = (findCyreRaMachineResult != null) ? findCyreRaMachineResult.Value.MachineSize : CraftingMachineSize.unknown,
                                    };

                                    _items.Add(new MachineNameItem { Name = item.AccessPointName, IsSelected = false, MachineItem = item });
                                } finally {
                                    // The one-item list replaces MachineNameItems and its entry
                                    // becomes the selection, with the save name taken from
                                    // MachineName or, when that is null, from AccessPointName.
                                    MachineNameItems = _items.ToArray();

                                    // set first item selected by default
                                    var machineNameItem = MachineNameItems.First();
                                    _selectedMachineNameItem = machineNameItem;
                                    SaveMachineName = machineNameItem.MachineItem.MachineName ?? machineNameItem.MachineItem.AccessPointName;
                                }
                            } else {
                                // Not found on the network: an alert, then the empty-results page.
                                await _pageDialogService?.DisplayAlertAsync(
                                    _i18n.GetString2(LanguageKeys.common_label_alert, "alert"),
                                    _i18n.GetString2(LanguageKeys.crafting_new_connection_cant_find_cutter_info, "Can't find the cutter within the network"),
                                    _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                                VisiblePage = NewConnectionPage.ScanUnsuccesful;
                                return;
                            }
                        }

                        VisiblePage = NewConnectionPage.SaveMachine;
                    } else
                        VisiblePage = NewConnectionPage.SaveMachine;
                    break;

                case NewConnectionPage.WifiSetUpMenu:
                    VisiblePage = NewConnectionPage.WifiSetUpMenu;
                    break;

                case NewConnectionPage.ResetMachine:
                    VisiblePage = NewConnectionPage.ResetMachine;

                    // The page is shown first; on Mac Catalyst and iOS the Wi-Fi connector from
                    // the app's service container is then asked for location permission.
                    if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) ||DeviceInfo.Platform.Equals(DevicePlatform.iOS)) {
                    // Permission only needed for Mac and iOS
                    Application.Current.Handler.MauiContext.Services.GetService<IWifiConnector>().ObtainPermissionToLocationIfNeeded();
                    }
                    break;

                case NewConnectionPage.EnterSSIDAndPassword:
                    // Only valid after ResetMachine or OtherWiFiNetwork; any other source throws
                    // InvalidOperationException. With permission, each platform prefills WiFiSSID
                    // from the device's current network and picks the next page; a break inside
                    // these try blocks leaves the switch, while a caught exception falls through
                    // to the later platform checks and finally to OtherWiFiNetwork.
                    if (PreviousPage == NewConnectionPage.ResetMachine || PreviousPage == NewConnectionPage.OtherWiFiNetwork) {
                        // OK for user to specify their WiFi credentials
                        if (await CheckPermissionToLocationAsync()) {
                                string defaultNetworkSSID;

                                // iOS takes typed entry: a known current SSID prefills WiFiSSID
                                // and shows OtherWiFiNetwork, while no SSID shows the
                                // location-permission alert and keeps the page.
                                if (DeviceInfo.Platform.Equals(DevicePlatform.iOS)) {
                                defaultNetworkSSID = await FindCurrentNetworkSSIDAsync();

                                if (!string.IsNullOrEmpty(defaultNetworkSSID)) {
                                    // record network wifi SSID even if the current network does not have internet access (as long as it has an SSID)
                                    WiFiSSID = defaultNetworkSSID;
                                }

                                try {
                                    if (defaultNetworkSSID != null && (defaultNetworkSSID.Length > 0) && (!string.IsNullOrWhiteSpace(defaultNetworkSSID))) {
                                        WiFiSSID = defaultNetworkSSID;
                                        VisiblePage = NewConnectionPage.OtherWiFiNetwork;
                                        break;
                                    } else {
                                        await _dialog.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.dialog_error_title, "Error"), _i18n.GetString2(LanguageKeys.location_and_wifi_error, "Make sure the app has the permission to access your location"), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                                        break;
                                    }
                                } catch (Exception ex) {
                                    Console.WriteLine("Exception: " + ex.Message);
                                }
                            }

                            // Mac Catalyst always goes to typed entry on OtherWiFiNetwork.
                            if (DeviceInfo.Platform.Equals(Microsoft.Maui.Devices.DevicePlatform.MacCatalyst)) {
                                try {
                                    VisiblePage = NewConnectionPage.OtherWiFiNetwork;
                                    break;
                                } catch (Exception ex) {
                                    Console.WriteLine("Exception: " + ex.Message);
                                }
                            }

                            // Android scans for networks only when the current SSID is real; the
                            // literal "<unknown ssid>" is treated like no SSID.
                            // ScanWiFiForEnterSSIDPage then returns EnterSSIDAndPassword,
                            // OtherWiFiNetwork or WifiSetUpMenu.
                            if (DeviceInfo.Platform.Equals(Microsoft.Maui.Devices.DevicePlatform.Android)) {
                                defaultNetworkSSID = await FindCurrentNetworkSSIDAsync();

                                try {
                                    // Once SSID network THAT IS ACTIVE is discovered, present the EnterSSIDAndPassword page from which the user may select a specific network
                                    if (defaultNetworkSSID != null && (defaultNetworkSSID.Length > 0) && (!string.IsNullOrWhiteSpace(defaultNetworkSSID)) && (defaultNetworkSSID != "<unknown ssid>")) {
                                        WiFiSSID = defaultNetworkSSID;
                                        VisiblePage = await ScanWiFiForEnterSSIDPage();
                                        break;
                                    } else {
                                        await _dialog.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.dialog_error_title, "Error"), _i18n.GetString2(LanguageKeys.location_and_wifi_error, "Make sure the app has the permission to access your location"), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                                        break;
                                    }
                                } catch (Exception ex) {
                                    Console.WriteLine("Exception: " + ex.Message);
                                }
                            }

                            // Windows follows the Android path without the literal check.
                            if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI)) {
                                defaultNetworkSSID = await FindCurrentNetworkSSIDAsync();

                                try {
                                    if (defaultNetworkSSID != null && (defaultNetworkSSID.Length > 0) && (!string.IsNullOrWhiteSpace(defaultNetworkSSID))) {
                                        WiFiSSID = defaultNetworkSSID;
                                        var nextPage = await ScanWiFiForEnterSSIDPage();

                                        VisiblePage = nextPage;
                                        break;
                                    } else {
                                        await _dialog.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.dialog_error_title, "Error"), _i18n.GetString2(LanguageKeys.location_and_wifi_error, "Make sure the app has the permission to access your location"), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                                        break;
                                    }
                                } catch (Exception ex) {
                                    Console.WriteLine("Exception: " + ex.Message);
                                }
                            }
                        } else if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI) || DeviceInfo.Platform.Equals(DevicePlatform.iOS) || DeviceInfo.Platform.Equals(DevicePlatform.Android)) {
                            await _dialog.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.dialog_error_title, "Error"), _i18n.GetString2(LanguageKeys.location_and_wifi_error, "Make sure the app has the permission to access your location"), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                            break;
                        }

                        VisiblePage = NewConnectionPage.OtherWiFiNetwork;
                    } else
                        throw new InvalidOperationException("Unexpected EnterSSIDAndPassword case.");
                    break;

                case NewConnectionPage.OtherWiFiNetwork:
                    //Save the current SSID on the EnterSSID before sending user to page OtherWifiNetwork
                    if (PreviousPage == NewConnectionPage.EnterSSIDAndPassword) {
                        string currentWifiSSIDReloaded = await FindCurrentNetworkSSIDAsync();
                        WiFiSSID = currentWifiSSIDReloaded;
                    }
                    VisiblePage = NewConnectionPage.OtherWiFiNetwork;
                    break;

                case NewConnectionPage.ConnectUsualWiFi:
                    // Without permission the wizard stays put with no message.
                    bool havePermission = await CheckPermissionToLocationAsync();
                    if (!havePermission)
                        return;

                    bool isConnectedToCutterAP = false;
                    // Probes the machine's default access point address up to four times (attempts
                    // 1 to 4, since the loop stops before 5) with no pause between them; any
                    // non-null result means the device is on a machine's access point.
                    for (int attempt = 1, allowance = 5; attempt < allowance; ++attempt) {
                        var findCyreRaMachineResult = await CyreRa.ReachableDevices.CheckHostIsCyreRaMachine(CyreRa.CutterConstants.CutterDefaultAccessPointIP, false);
                        if (findCyreRaMachineResult != null) {
                            isConnectedToCutterAP = true;
                            break;
                        }
                    }

                    string currentDeviceAccessPointSSID;

                    // Not on a machine's access point: the wizard stays on the current page
                    // without a message.
                    if (!isConnectedToCutterAP)
                        return;

                    currentDeviceAccessPointSSID = await FindCurrentNetworkSSIDAsync();
                    // The network the device is on now is taken as the machine's access point and
                    // kept for the save step.
                    ChosenCutterAP = currentDeviceAccessPointSSID;

                    // With a target network known, the machine is told to join it. The encryption
                    // choice comes from the machine's reported size, and "0" is passed as the last
                    // IP section argument.
                    if (!string.IsNullOrEmpty(WiFiSSID)) {
                        // Switch from AP to LAN mode
                        string apiReturn = "0";
                        string cyrera_machine_ip = CyreRa.CutterConstants.CutterDefaultAccessPointIP;
                        bool useEncryptedMethod = await IsNewTypeCyreRaMachine(cyrera_machine_ip);

                        // Send the connect to LAN command to Momento
                        var (success, ip) = await SwitchCutterToLocalWiFi(WiFiSSID, WiFiPassword, apiReturn, cyrera_machine_ip, useEncryptedMethod, _i18n);
                        // On failure the returned text is the error message shown in the alert,
                        // and the wizard stays on the current page.
                        if (!success) {
                            await _pageDialogService?.DisplayAlertAsync(
                                _i18n.GetString2(LanguageKeys.common_label_alert, "alert"),
                                ip,
                                _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                            return;
                        }

                        // Give momento some time to switch machine to WiFi client network.
                        await Task.Delay(2000); // we always have to disassociate from current network before it can switch to the new WiFi network
                    }

                    // Shown whether or not credentials were sent; with no WiFiSSID the machine is
                    // not switched.
                    VisiblePage = NewConnectionPage.ConnectUsualWiFi;
                    break;

                case NewConnectionPage.ConnectMachineWiFi:
                    VisiblePage = NewConnectionPage.ConnectMachineWiFi;
                    break;

                case NewConnectionPage.PlugInUSBCable:
                    VisiblePage = NewConnectionPage.PlugInUSBCable;
                    break;

                case NewConnectionPage.ScanUnsuccesful:
                    VisiblePage = NewConnectionPage.ScanUnsuccesful;
                    break;

                case NewConnectionPage.EnterIPManually:
                    VisiblePage = NewConnectionPage.EnterIPManually;
                    break;

                case NewConnectionPage.UseMachineScreen:
                    VisiblePage = NewConnectionPage.UseMachineScreen;
                    break;
            }
            BumpBackButtonVisibility();
        }

        /// <summary>
        /// Repeats the network scan for as long as the user picks Try again, returns WifiSetUpMenu
        /// on cancel, and otherwise fills the SSID list. Because the scan reports success only when
        /// at least one machine access point was seen, the list is filled when the current network
        /// was scanned or when at least one other network exists; otherwise typed entry on
        /// OtherWiFiNetwork is used.
        /// </summary>
        private async Task<NewConnectionPage> ScanWiFiForEnterSSIDPage() {
            #region ScanWiFi
            string defaultNetworkSSID = await FindCurrentNetworkSSIDAsync();

            (var SSIDsScanned, var SSIDsMachines, CollectWiFiResult scanResult) =  await CollectWiFi2GHzNetworkSSIDs();

            while (scanResult == CollectWiFiResult.tryAgain)
                (SSIDsScanned, SSIDsMachines, scanResult) = await CollectWiFi2GHzNetworkSSIDs();

            if (scanResult == CollectWiFiResult.cancel) {
                // Cancel using the WiFi setup menu
                return NewConnectionPage.WifiSetUpMenu;
            }

            {
                {
                    // Example: scanned Cafe, Home and one machine access point with current
                    // network Office gives 3 minus 1 = 2 other networks, so the list is still
                    // filled.
                    if (SSIDsScanned.Contains(defaultNetworkSSID)) {
                        await PopulateSSIDsInEnterSSIDPasswordPage(SSIDsScanned, defaultNetworkSSID);

                    } else if ((SSIDsScanned.Length - SSIDsMachines.Length) > 0) {
                        await PopulateSSIDsInEnterSSIDPasswordPage(SSIDsScanned, defaultNetworkSSID);

                    }  else {
                        return NewConnectionPage.OtherWiFiNetwork;
                    }
                }
            }
            #endregion ScanWiFi

            return NewConnectionPage.EnterSSIDAndPassword;
        }

        /// <summary>
        /// Every address field must be non-blank, else an alert is shown and the wizard stays on
        /// EnterIPManually.
        /// </summary>
        private async Task ValidateIPAddressAndContinue() {
            // Make sure the user has entered IP
            if (string.IsNullOrWhiteSpace(IpAddressPartOne) ||
                string.IsNullOrWhiteSpace(IpAddressPartTwo) ||
                string.IsNullOrWhiteSpace(IpAddressPartThree) ||
                string.IsNullOrWhiteSpace(IpAddressPartFour)) {
                await _pageDialogService?.DisplayAlertAsync(
                    _i18n.GetString2(LanguageKeys.common_label_alert, "alert"),
                    _i18n.GetString2(LanguageKeys.crafting_new_connection_enter_valid_ip_info, "Please enter valid ip address "),
                    _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                return;
            }

            string ipAddress = $"{IpAddressPartOne}.{IpAddressPartTwo}.{IpAddressPartThree}.{IpAddressPartFour}";
            if (ipAddress != null) {
                (string MacAddress, CraftingMachineSize MachineSize)? findCyreRaMachineResult;

                using (new ScopeGuard(
                    () => AdjustSpinnerCounterOnMainThread(SpinnerIncrement.plus1),
                    () => AdjustSpinnerCounterOnMainThread(SpinnerIncrement.minus1))) {
                    // The probe runs under the spinner; its outcome is kept for the later save, as
                    // a default tuple when nothing answered.
                    findCyreRaMachineResult = await CyreRa.ReachableDevices.CheckHostIsCyreRaMachine(ipAddress);
                    _lastManualIPAddressScanResult = (findCyreRaMachineResult != null) ?
                        ValueTuple.Create(findCyreRaMachineResult.Value.MacAddress, findCyreRaMachineResult.Value.MachineSize, ipAddress) :
                        default((string MacAddress, CraftingMachineSize MachineSize, string LastKnownIPAddress));
                }

                if (findCyreRaMachineResult != null) {
                    // A reported MAC address names the machine through
                    // SetAccessPointNameFromMacAddress; with no MAC, a 16-inch machine gets a
                    // fixed name, and any other size keeps the current SaveMachineName.
                    if (findCyreRaMachineResult.Value.MacAddress != null) {
                        // If machine was find in the network get the Macaddress and save the IP
                        CraftingMachinesItem item = new CraftingMachinesItem() {
                            MacAddress = findCyreRaMachineResult.Value.MacAddress
                        };
                        item.SetAccessPointNameFromMacAddress();
                        SaveMachineName = item.AccessPointName;
                    } else if (findCyreRaMachineResult.Value.MachineSize == CraftingMachineSize._c16inch) {
                        SaveMachineName = "CyreRa_C16";
                    }

                    VisiblePage = NewConnectionPage.SaveMachine;
                } else {
                    // No machine at that address: the first button keeps the user on
                    // EnterIPManually to edit the address, the second goes to WifiSetUpMenu.
                    string message = _i18n.GetStringFormat(LanguageKeys.crafting_new_connection_Momento_machine_found_info, "No Momento machine was found using this IP Address {0}", ipAddress);

                    // Give the user a choice between Retry and Cancel
                    // User chose 'Try Again'?
                    if (!await _pageDialogService.DisplayAlertAsync(
                            "",
                            message,
                            _i18n.GetString2(LanguageKeys.common_label_try_again, "Try again"),
                            _i18n.GetString2(LanguageKeys.crafting_new_connection_connect_to_wifi_machine, "connect to wifi machine"))) {
                        VisiblePage = NewConnectionPage.WifiSetUpMenu;
                    }
                }
            }
        }

        /// <summary>
        /// Declared async void, so OnNextPage continues to BumpBackButtonVisibility without waiting
        /// for the alert to close; the visible page does not change.
        /// </summary>
        private async void UnknownPage() {
            await _pageDialogService?.DisplayAlertAsync(
                _i18n.GetString2(LanguageKeys.common_label_alert, "alert"),
                "Not yet implemented",
                _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
        }
        #endregion OnNextPageCommand

        public ICommand TogglePasswordVisibleCmd {
            get {
                return new Command((passwordEntryCtrl) => {
                    // Toggle password visibility
                    OnTogglePasswordVisible(passwordEntryCtrl);
                });
            }
        }

        /// <summary>
        /// Flips the obscured flag; a command parameter that is not a VisualElement, including
        /// null, only flips the flag without moving focus.
        /// </summary>
        private void OnTogglePasswordVisible(object passwordEntryControl) {
            ShouldObscurePassword = !ShouldObscurePassword;

            // iOS and the Mac need kick to correctly change password entry control's font when toggle password visible.
            // Other platforms don't seem to need it but don't have a problem with it.
            if (passwordEntryControl is VisualElement visualElement)
                visualElement.Focus();
        }

        #region Apply New Connection Command
        public ICommand ApplyNewConnectionCommand {
            get {
                return new Command(() => {
                    OnApplyNewConnection();
                });
            }
        }

        /// <summary>
        /// Chooses the save path from whichever of five pages was visited most recently: the scan
        /// list, list-based SSID entry and the usual-Wi-Fi step use the selected machine, manual IP
        /// uses the stored probe result, and the USB page saves a USB entry. With none of them in
        /// the history nothing happens. Example: a user who tried manual IP, went Back, then picked
        /// from the scan list saves via mDNS, since ScanSuccessful is the later visit.
        /// </summary>
        void OnApplyNewConnection() {
            NewConnectionPage? mostRecentResult = MostRecentPageOf(
                    NewConnectionPage.ScanSuccessful,
                    NewConnectionPage.EnterSSIDAndPassword,
                    NewConnectionPage.EnterIPManually,
                    NewConnectionPage.ConnectUsualWiFi,
                    NewConnectionPage.PlugInUSBCable);

            if (mostRecentResult is NewConnectionPage nonNullResult) {
                switch (nonNullResult) {
                    case NewConnectionPage.WifiSetUpMenu:
                    case NewConnectionPage.ResetMachine:
                    case NewConnectionPage.ScanUnsuccesful:
                        break;
                    case NewConnectionPage.ScanSuccessful:
                    case NewConnectionPage.EnterSSIDAndPassword:
                    case NewConnectionPage.ConnectUsualWiFi:
                        OnApplyNewConnection_mDNS();
                        return;
                    case NewConnectionPage.EnterIPManually:
                        OnApplyNewConnection_ByIP();
                        return;
                    case NewConnectionPage.PlugInUSBCable:
                        OnApplyNewConnection_USB();
                        return;
                }
            }
        }

        /// <summary>
        /// Starts from Clone() of the selected machine, applies the custom name, stores it with
        /// AddOrMergeMachine, then makes the stored item the default and passes it back.
        /// </summary>
        void OnApplyNewConnection_mDNS() {
            try {
                // We have already found the machine (via mDNS or scan) as part of the New Connection UI flow.
                var craftingMachineItem = _selectedMachineNameItem.MachineItem.Clone();
                if (!string.IsNullOrEmpty(SaveMachineName)) {
                    // User wants a custom name for the machine
                    craftingMachineItem.MachineName = SaveMachineName;
                }
                // The item returned by AddOrMergeMachine, not the local one, is what is made
                // default and returned to the caller.
                craftingMachineItem = _craftingMachinesService.AddOrMergeMachine(craftingMachineItem);
                _craftingMachinesService.SetDefaultMachine(craftingMachineItem);
                _navigation.GoBackAsync(new Dictionary<string, object> { { NewMachineResultKey, craftingMachineItem } });
            } catch (Exception ex) {
                // Any failure, including having no selected machine, is shown as an error alert
                // carrying the exception text; the alert task is discarded.
                _ = _pageDialogService?.DisplayAlertAsync(
                    _i18n.GetString2(LanguageKeys.dialog_error_title, "Error"),
                    ex.Message,
                    _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
            }
        }

        void OnApplyNewConnection_ByIP() {
            try {
                // Rebuilds the machine from the last manual-IP probe: MAC, size, IP and a Wi-Fi
                // connection type, with the access point name derived from the MAC. Reading Value
                // before any probe has run throws, and every exception here is swallowed, so the
                // page then simply stays open.
                var lastManualIPResult = _lastManualIPAddressScanResult.Value;
                // We have found the machine as part of the New Connection UI flow.
                var craftingMachinesItem = new CraftingMachinesItem() {
                    MacAddress = lastManualIPResult.MacAddress,
                    MachineSize = lastManualIPResult.MachineSize,
                    ConnectionType = CraftingMachineConnectionType.wifi,
                    LastKnownIPAddress = lastManualIPResult.LastKnownIPAddress,
                };
                craftingMachinesItem.SetAccessPointNameFromMacAddress();
                if (!string.IsNullOrEmpty(SaveMachineName)) {
                    // User wants a custom name for the machine
                    craftingMachinesItem.MachineName = SaveMachineName;
                }
                craftingMachinesItem = _craftingMachinesService.AddOrMergeMachine(craftingMachinesItem);
                _craftingMachinesService.SetDefaultMachine(craftingMachinesItem);
                _navigation.NavigateBackAsync(new Dictionary<string, object> { { NewMachineResultKey, craftingMachinesItem } });
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Raises change events for the five computed button properties; callers run it after each
        /// VisiblePage change they make so the buttons match the new page.
        /// </summary>
        void BumpBackButtonVisibility() {
            RaisePropertyChanged(nameof(CanGoBack));
            RaisePropertyChanged(nameof(BackButtonVisible));
            RaisePropertyChanged(nameof(CancelButtonVisible));
            RaisePropertyChanged(nameof(CanContinue));
            RaisePropertyChanged(nameof(CanFinish));
        }
        #endregion Apply New Connection Command

        #region PlugInUsbCommand Stuff
        /// <summary>
        /// Backing fields for VisiblePage and the four IP address parts.
        /// </summary>
        NewConnectionPage _visiblePage;
        string _ipAddressPartOne;
        string _ipAddressPartTwo;
        string _ipAddressPartThree;
        string _ipAddressPartFour;

        /// <summary>
        /// Starting value for IsUsbAvailable, decided from the lower-cased platform name: "winui"
        /// and "maccatalyst" give true, while "android", "ios" and any other name give false.
        /// Example: WinUI becomes "winui", so Windows starts as available until
        /// InitializeIsUsbAvailable checks.
        /// </summary>
        static bool InitialIsUsbAvailableState() {
            var platform = DeviceInfo.Platform.ToString().ToLower();
            switch (platform) {
                // Always true for MacCatalyst/macOS: Momento always has an Ethernet connection on that platform
                case "maccatalyst": return true;
                // Always true for Desktop (must interrogate for Tablet, but we're not doing that for now because we have no Windows tablets).
                case "winui": return true;
                case "android": return false;
                case "ios": return false;
            }
            return false;
        }

        /// <summary>
        /// Localized title used by the USB alert.
        /// </summary>
        string DialogWarningTitle => _i18n.GetString2(LanguageKeys.common_dialog_title_warning, "Warning");

        public bool IsUsbAvailable {
            get { return _isUsbAvailable; }
            set {
                SetProperty(ref _isUsbAvailable, value);
            }
        }
        bool _isUsbAvailable = InitialIsUsbAvailableState();

        /// <summary>
        /// Settles the flag: true on Mac Catalyst, false off Windows or without a factory, and on
        /// Windows the result of the factory check raced against a three-second delay. If the delay
        /// wins the flag is false while the check keeps running unobserved; if the check wins but
        /// faulted, reading Result throws an AggregateException out of this method.
        /// </summary>
        async Task InitializeIsUsbAvailable() {
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst)) {
                IsUsbAvailable = true;
                return;
            }

            // Do not to check for USB on non Windows platforms
            if (!DeviceInfo.Platform.Equals(DevicePlatform.WinUI) || _usbFactory == null) {
                IsUsbAvailable = false;
                return;
            }

            // Timebox -- we don't want to wait too long for connection test
            var delayTask = Task.Delay(TimeSpan.FromSeconds(3));
            var isAvailableTask = _usbFactory.IsAvailable();
            var finished = await Task.WhenAny(delayTask, isAvailableTask);
            if (finished == delayTask) // time box expired before testing completed?
                IsUsbAvailable = false;
            else if (finished == isAvailableTask)
                IsUsbAvailable = isAvailableTask.Result;
        }

        async Task OnPlugInUSBCableContinue() {
            // The cable is tested only when the USB page is more recent in the history than
            // WifiStart; otherwise Continue goes straight to the routing below.
            var startPage = MostRecentPageOf(NewConnectionPage.PlugInUSBCable, NewConnectionPage.WifiStart);

            if (startPage == NewConnectionPage.PlugInUSBCable) {
                // Opens a USB connection and asks for the software version; no connection or a
                // null reply shows the no-connection alert and keeps the page. The connection is
                // closed in finally whether or not a reply arrived.
                var connection = await _usbFactory.CreateConnection();
                if (connection != null) {
                    try {
                        string reply = await connection.SendCommandWithResponseAsync(CyreRaCommandWithReply.SoftwareVersion);
                        if (reply == null) {
                            await DisplayNoUSBConnectionAlertDialogAsync();
                            return;
                        }
                        // A working cable prefills the save name with the localized direct USB
                        // label.
                        SaveMachineName = _i18n.GetString2(LanguageKeys.crafting_machine_canvas_connection_method_direct_usb_cable, "Direct USB Cable");
                    } finally {
                        connection.Close();
                    }
                } else {
                    await DisplayNoUSBConnectionAlertDialogAsync();
                    return;
                }
            }

            // Use the page logic for the back button to determine what to do when Continue is clicked
            var nextPage = NewConnectionPage.Unknown;
            // The next page follows from PreviousPage: entered from DesktopStart goes to
            // SaveMachine, from WifiSetUpMenu to EnterSSIDAndPassword, and any other source does
            // nothing.
            switch (PreviousPage) {
                case NewConnectionPage.DesktopStart:
                    nextPage = NewConnectionPage.SaveMachine;
                    break;
                case NewConnectionPage.WifiSetUpMenu:
                    nextPage = NewConnectionPage.EnterSSIDAndPassword;
                    break;
            }
            // nothing to do
            if (nextPage == NewConnectionPage.Unknown)
                return;

            // PreviousPage becomes the USB page here, which lets
            // OnEnterSSIDAndPasswordContinueAsync route to SaveMachine later when no machine
            // access point is chosen.
            PreviousPage = VisiblePage;
            VisiblePage = nextPage;
            BumpBackButtonVisibility();
        }

        async Task DisplayNoUSBConnectionAlertDialogAsync() {
            await _dialog.DisplayAlertAsync(DialogWarningTitle, _i18n.GetString2(LanguageKeys.crafting_machine_usb_connect_to_cutter_popup_display_no_connection_error_message, "Cannot connect with the machine. Please check the USB connection and try again."), "OK");
        }

        /// <summary>
        /// Saves a USB machine entry with empty MAC and IP, unknown size and USB connection type,
        /// named by SaveMachineName or the localized USB label. A second click detected by
        /// ClickHandler is ignored, and IsBusy marks the work while it runs.
        /// </summary>
        private async void OnApplyNewConnection_USB() {
            if (ClickHandler.Instance.IsDoubleClick())
                return;

            try {
                IsBusy = true;
                await Task.Delay(250);
                CraftingMachinesItem item = new CraftingMachinesItem() {
                    MacAddress = "",
                    MachineSize = CraftingMachineSize.unknown,
                    ConnectionType = CraftingMachineConnectionType.usb,
                    LastKnownIPAddress = "",
                    MachineName = _i18n.GetString2(LanguageKeys.crafting_machine_canvas_connection_method_direct_usb_cable, "Direct USB Cable") // Default just in case the user doesn't enter their own
                };
                if (!string.IsNullOrEmpty(SaveMachineName)) {
                    // User wants a custom name for the machine
                    item.MachineName = SaveMachineName;
                }
                // The merged item is made default and passed back under NewMachineResultKey; the
                // navigation task is not awaited.
                item = _craftingMachinesService.AddOrMergeMachine(item);

                _craftingMachinesService.SetDefaultMachine(item);

                _navigation.NavigateBackAsync(new Dictionary<string, object> { { NewMachineResultKey, item } });
                IsBusy = false;

            } catch (Exception) {
            }
        }
        #endregion PlugInUsbCommand Stuff

        #region WiFiConnectivity
        /// <summary>
        /// Lazily yields every SSID beginning with the machine access point prefix; a null array is
        /// treated as empty. Example: Home plus two prefixed SSIDs yields the two prefixed ones in
        /// input order. Only the first entry of the prefix array is tested.
        /// </summary>
        private static IEnumerable<string> FindCutterAP(string[] SSIDs) {
            string[] _known_prefixes = { "momento_", };
            foreach (var ssid in SSIDs ?? (new string[0])) {
                if (ssid.StartsWith(_known_prefixes[0]))
                    yield return ssid;
            }
        }

        /// <summary>
        /// Outcome of a network scan: cancel and tryAgain come from the user's answer to the
        /// not-found prompt, success means a machine access point was seen.
        /// </summary>
        enum CollectWiFiResult { cancel, tryAgain, success }

        /// <summary>
        /// Outcome of switching the machine onto the user's network, mapped by
        /// ProcessSwitchMachineToWiFiNetwork to SaveMachine, ResetMachine or ScanUnsuccesful.
        /// </summary>
        enum ScanMachineIPStatus { success, failedTryAgain, failedGiveup }

        /// <summary>
        /// This method can be expensive, so callers need to take that into account.
        /// </summary>
        async Task<(string[] AllDetected, string[] individualMachines, CollectWiFiResult succeeded)> CollectWiFi2GHzNetworkSSIDs(
            double maximumScanTimeInSeconds = 10 /*seconds*/ ) {

            // Scans repeatedly until a machine access point appears or the time budget passes,
            // returning the cleaned list of all SSIDs, the machine-prefixed ones and the outcome.
            // The spinner counter is raised for the whole method.
            using (new ScopeGuard(
                () => { AdjustSpinnerCounterOnMainThread(SpinnerIncrement.plus1); },
                () => { AdjustSpinnerCounterOnMainThread(SpinnerIncrement.minus1); })) {

                // Give the scan results a moment to update before scanning.
                await Task.Delay(100);

                // Elapsed time is measured from here with wall-clock DateTime.Now.
                DateTime startTime = DateTime.Now; // record beginning time

                for (var attempt = 1; true ; ++attempt) {
                    // From the second attempt on, each scan waits 2 seconds first; with the
                    // 10-second default and instant scans the prompt comes after the seventh scan
                    // at about 12 s, and after fewer scans when scanning takes time.
                    if (attempt > 1) {
                        await Task.Delay(2000);
                    }
                    string[] SSIDs = await DetectAvailable2GHzWiFiListAsync();
                    // A null scan result is turned into an empty array.
                    SSIDs = SSIDs ?? new string[0];

                    // Cleans the list first; an empty list shows the nothing-found error on that
                    // attempt, and the loop keeps going.
                    if (SortAndCountSSIDs() == 0) {
                        // Tell the user we have a problem with the WiFi
                        await SSIDScanError(_i18n.GetString2(LanguageKeys.crafting_wificonnect_ssid_scan_error_nothing_found, "The app couldn't find any Wi-Fi routers (SSIDs)"));
                    }

                    // Find the Cutter's AP and any other AP:
                    IEnumerable<string> SSIDsMachines = FindCutterAP(SSIDs);

                    // Any machine access point ends the scan with success.
                    if (SSIDsMachines.Count() > 0)
                        return (SSIDs, SSIDsMachines.ToArray(), CollectWiFiResult.success);

                    var scanTime = DateTime.Now.Subtract(startTime);
                    // Past the budget the user chooses inside the snapshot spinner guard: the
                    // first button returns tryAgain, the second cancel, both with an empty machine
                    // list.
                    if (scanTime.TotalSeconds > maximumScanTimeInSeconds) {
                        using (MakeScopeGuardToUnhideAndRevertSpinner()) {
                            // Give the user a choice between Retry and Cancel
                            // User chose 'Try Again'?
                            if (!await _pageDialogService.DisplayAlertAsync(
                                    "",
                                    _i18n.GetString2(LanguageKeys.crafting_new_connection_Momento_machine_hotspot_not_found, "Your Momento machine hotspot was not found"),
                                    _i18n.GetString2(LanguageKeys.common_label_try_again, "Try again"),
                                    _i18n.GetString2(LanguageKeys.emb_btn_cancel, "cancel"))) {
                                return (SSIDs, new string[0], CollectWiFiResult.cancel);
                            }
                            return (SSIDs, new string[0], CollectWiFiResult.tryAgain);
                        }
                    }

                    // Local function that sorts, removes duplicates and empty names, writes the
                    // result back into this iteration's SSIDs and returns its count. Example: b,
                    // empty, a, b becomes a, b with count 2.
                    int SortAndCountSSIDs() {
                        SSIDs = SSIDs.OrderBy(x => x)
                                     .Distinct()
                                     .Where(x => !string.IsNullOrEmpty(x))
                                     .OrderBy(x => x)
                                     .ToArray();
                        return SSIDs.Length;
                    }
                }
            }
        }

        /// <summary>
        /// True only when both the network-state and when-in-use location permissions are Granted;
        /// the two status checks run concurrently.
        /// </summary>
        async Task<bool> HasPermissionToLocationAsync() {
            var status1 = Permissions.CheckStatusAsync<Permissions.NetworkState>();
            var status2 = Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            await Task.WhenAll(status1, status2);
            if (!(new[] { status1.Result, status2.Result }).All(x => x == PermissionStatus.Granted))
                return false;
            return true;
        }

        /// <summary>
        /// Blocking form of the same check; Task.WaitAll holds the calling thread until both
        /// statuses are known.
        /// </summary>
        bool HasPermissionToLocation() {
            var status1 = Permissions.CheckStatusAsync<Permissions.NetworkState>();
            var status2 = Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            Task.WaitAll(status1, status2);
            if (!(new[] { status1.Result, status2.Result }).All(x => x == PermissionStatus.Granted))
                return false;
            return true;
        }

        /// <summary>
        /// Mirrors the result of the most recent check made through CheckPermissionToLocationAsync.
        /// </summary>
        bool _CanSearchForSSIDNetworks;
        public bool CanSearchForSSIDNetworks {
            get { return _CanSearchForSSIDNetworks; }
            set { SetProperty(ref _CanSearchForSSIDNetworks, value); }
        }

        async Task<bool> CheckPermissionToLocationAsync() {
            bool result = await HasLocationPermissionAsync();
            CanSearchForSSIDNetworks = result;
            return result;
        }

        /// <summary>
        /// On Mac Catalyst, Android and iOS the Wi-Fi connector is asked for location permission
        /// and the method returns true regardless of the outcome; other platforms report whether
        /// both permissions are already granted.
        /// </summary>
        async Task<bool> HasLocationPermissionAsync() {
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.Android) || DeviceInfo.Platform.Equals(DevicePlatform.iOS)) {
                Application.Current.Handler.MauiContext.Services.GetService<IWifiConnector>().ObtainPermissionToLocationIfNeeded();
                return true;
            }
            if (await HasPermissionToLocationAsync())
                return true;
            if (!await HasPermissionToLocationAsync())
                return false;
            return true;
        }
        #endregion WiFiConnectivity

        #region SSIDList
        /// <summary>
        /// Returns null instead of an empty array; the scan loop turns that back into an empty
        /// array.
        /// </summary>
        async Task<string[]> DetectAvailable2GHzWiFiListAsync() {
            var result = (await GetAvailableWiFiNetworksAsync2GHzOnly()).ToArray();
            if (result.Length != 0)
                return result.ToArray();
            return null;
        }

        /// <summary>
        /// Shows the scan error through the main-thread variant of the alert.
        /// </summary>
        async Task SSIDScanError(string message) {
            await _dialog.DisplayAlertOnMainThreadAsync(_i18n.GetString2(LanguageKeys.crafting_wificonnect_ssid_scan_error_title, "Cannot Detect SSID"), message, _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
        }

        async Task SSIDScanErrorPermissions() {
            await SSIDScanError(_i18n.GetString2(LanguageKeys.crafting_wificonnect_ssid_scan_error_permissions, "The app doesn't have the required location and/or network permissions"));
        }

        /// <summary>
        /// Splits the scanned SSIDs into ordinary networks and machine access points by prefix.
        /// Ordinary ones keep input order except the device's current network, which goes first and
        /// selected. Example: Cafe, Home and one machine SSID with current network Home give Home
        /// (selected), Cafe, and one access point. Always returns true.
        /// </summary>
        async Task<bool> PopulateSSIDsInEnterSSIDPasswordPage(string[] ssids, string defaultNetworkSSID) {
            List<SSIDEntry> networkEntries = new List<SSIDEntry>();
            List<string> cutterAPs = new List<string>();

            foreach (var ssid in ssids) {
                if (!ssid.StartsWith("momento_")) {
                    // The device's current network goes first and is selected
                    if (ssid == defaultNetworkSSID)
                        networkEntries.Insert(0, new SSIDEntry { Name = ssid, IsSelected = true });
                    else
                        networkEntries.Add(new SSIDEntry { Name = ssid, IsSelected = false });
                } else
                    cutterAPs.Add(ssid);
            }
            // A new list is assigned so the bound page sees the change.
            SSIDs = networkEntries;

            // The choice is cleared first: a single access point is taken as is; several are
            // offered in an action sheet on Android and iOS or as one yes/no prompt each
            // elsewhere, where ignoring every prompt leaves it null.
            ChosenCutterAP = null;
            if (cutterAPs.Count == 1) {
                ChosenCutterAP = cutterAPs.First();
            } else if (cutterAPs.Count > 1) {
                if (DeviceInfo.Platform.Equals(DevicePlatform.Android) || DeviceInfo.Platform.Equals(DevicePlatform.iOS)) {
                    ChosenCutterAP = await _pageDialogService.DisplayActionSheetAsync("Multiple cutters detected. Please choose one to set up:", null, null, cutterAPs.ToArray());
                } else {
                    foreach (var cutterAP in cutterAPs) {
                        if (await _pageDialogService.DisplayAlertAsync(
                                "Choose among multiple Cutter Access Points",
                                "Use detected Cutter Access Point " + cutterAP + " ?",
                                _i18n.GetString2(LanguageKeys.cyvarix_onboarding_continue, "Continue"),
                                _i18n.GetString2(LanguageKeys.common_label_ignore, "Ignore"))) {
                            ChosenCutterAP = cutterAP;
                            break;
                        }
                    }
                }
            }
            return true;
        }
        #endregion SSIDList

        #region EnterSSIDViewModel
        /// <summary>
        /// Entries shown on EnterSSIDAndPassword; OnEnterSSIDAndPasswordContinueAsync takes the
        /// first entry marked selected.
        /// </summary>
        public List<SSIDEntry> SSIDs {
            get { return _SSIDs; }
            set { SetProperty(ref _SSIDs, value); }
        }
        List<SSIDEntry> _SSIDs = new List<SSIDEntry>();

        public ICommand SSIDEntryTappedCommand {
            get {
                return new Command(item => OnSSIDEntryTappedCommand(item));
            }
        }

        /// <summary>
        /// A tap marks the tapped entry selected and every other entry unselected; a parameter that
        /// is not an SSIDEntry changes nothing.
        /// </summary>
        void OnSSIDEntryTappedCommand(object item) {
            if (item is SSIDEntry selectedSSID) {
                // Only select the tapped item
                foreach (var candidateSSID in SSIDs) {
                    candidateSSID.IsSelected = (candidateSSID == selectedSSID);
                }
            }
        }

        /// <summary>
        /// SSID of the machine access point to provision; null or empty means none, which sends the
        /// Wi-Fi continue handlers to ConnectMachineWiFi or to the PreviousPage routing instead of
        /// switching the machine.
        /// </summary>
        public string ChosenCutterAP {
            get { return _ChosenCuterAP; }
            set { SetProperty(ref _ChosenCuterAP, value); }
        }
        string _ChosenCuterAP;

        /// <summary>
        /// Runs the whole provisioning sequence under the spinner and returns the page to show:
        /// ConnectMachineWiFi when permission or joining the machine's access point fails,
        /// otherwise the page mapped from the switch status. Unknown is returned only for a status
        /// outside the three cases.
        /// </summary>
        async Task<NewConnectionPage> ProcessSwitchMachineToWiFiNetwork(string machineAP_SSID) {
            NewConnectionPage nextPage = NewConnectionPage.Unknown;

            using (new ScopeGuard(
                () => AdjustSpinnerCounterOnMainThread(SpinnerIncrement.plus1),
                () => AdjustSpinnerCounterOnMainThread(SpinnerIncrement.minus1))) {
                // Declared inside the spinner block, so the network binding is released when that
                // block ends, before the spinner guard's closing action, on every return path.
                using var networkBindingScope = new ScopeGuard(() => { },
                                                               () => { NetworkConnection.NetworkUtilities.ReleaseNetworkBinding(); });

                // make sure device is connected to AP (ask to join the machines wifi if it is not)
                if (!await EnsureHavePermissionToLocation()) {
                    return NewConnectionPage.ConnectMachineWiFi;
                }

                // Joins the machine's access point if the device is not already on it, offering
                // Try again on failure.
                if (!await SwitchDeviceToCutterIfNecessary(machineAP_SSID, allowRepeat: true)) {
                    return NewConnectionPage.ConnectMachineWiFi;
                }

                var switchMachineWiFiResult = await SwitchMachineToWiFiNetwork(machineAP_SSID);
                switch (switchMachineWiFiResult.Status) {
                    // Success repeats the one-item list set-up used after ConnectUsualWiFi: probe
                    // the new IP, build a Wi-Fi item named by ChosenCutterAP, select it and
                    // prefill the save name.
                    case ScanMachineIPStatus.success:
                        List<MachineNameItem> _items = new List<MachineNameItem>();

                        try {
                            // Get the machine's information
                            var findCyreRaMachineResult = await CyreRa.ReachableDevices.CheckHostIsCyreRaMachine(switchMachineWiFiResult.IP);
                            CraftingMachinesItem item = new CraftingMachinesItem() {
                                mDNSName = "",
                                LastKnownIPAddress = switchMachineWiFiResult.IP,

                                MacAddress = (findCyreRaMachineResult != null) ? findCyreRaMachineResult.Value.MacAddress : "",
                                AccessPointName = ChosenCutterAP,
                                ConnectionType = CraftingMachineConnectionType.wifi,
                                MachineSize = (findCyreRaMachineResult != null) ? findCyreRaMachineResult.Value.MachineSize : CraftingMachineSize.unknown,
                            };
                            _items.Add(new MachineNameItem { Name = item.AccessPointName, IsSelected = false, MachineItem = item });
                        } finally {
                            MachineNameItems = _items.ToArray();

                            // set first item selected by default
                            var machineNameItem = MachineNameItems.First();
                            _selectedMachineNameItem = machineNameItem;
                            SaveMachineName = machineNameItem.MachineItem.MachineName ?? machineNameItem.MachineItem.AccessPointName;
                        }

                        nextPage = NewConnectionPage.SaveMachine;
                        break;

                    case ScanMachineIPStatus.failedTryAgain:
                        // The machine took the credentials but the device got no IP on the new
                        // network: back to ResetMachine.
                        nextPage = NewConnectionPage.ResetMachine;
                        break;

                    case ScanMachineIPStatus.failedGiveup:
                        // Any other failure ends on the empty-results page.
                        nextPage = NewConnectionPage.ScanUnsuccesful;
                        break;
                }
                return nextPage;
            }
        }
        #endregion EnterSSIDViewModel

        #region OtherWiFiVewModel
        public ICommand OtherNetworksContinueCmd {
            get {
                return new AsyncRelayCommand(() => OnOtherNetworksContinue());
            }
        }

        /// <summary>
        /// Rejects a blank SSID or password with an alert. On platforms other than iOS and Mac
        /// Catalyst it then waits 5 s, checks the credentials by connecting the device, and waits
        /// 10 s more. With no chosen machine access point it shows ConnectMachineWiFi; otherwise it
        /// provisions the machine and shows the resulting page, or stays on OtherWiFiNetwork when
        /// the result is Unknown.
        /// </summary>
        async Task OnOtherNetworksContinue() {
            // Whitespace-only input counts as blank.
            if (string.IsNullOrEmpty(WiFiSSID) || WiFiSSID.Trim().Equals("")) {
                await _pageDialogService?.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.common_label_alert, "alert"), _i18n.GetString2(LanguageKeys.crafting_machine_wifi_network_name_empty_message, "Network name (SSID) cannot be empty. Please enter a network name"), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                return;
            }
            if (string.IsNullOrEmpty(WiFiPassword) || WiFiPassword.Trim().Equals("")) {
                await _pageDialogService?.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.common_label_alert, "alert"), _i18n.GetString2(LanguageKeys.crafting_machine_wifi_password_empty_message, "Wi-Fi password cannot be empty. Please enter a password"), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                return;
            }

            // Allow caller to see that we are busy with this code
            if (!DeviceInfo.Platform.Equals(Microsoft.Maui.Devices.DevicePlatform.iOS))
                if (!DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
                    using (new ScopeGuard(
                        () => AdjustSpinnerCounterOnMainThread(SpinnerIncrement.plus1),
                        () => AdjustSpinnerCounterOnMainThread(SpinnerIncrement.minus1))) {
                            // Check if credential is valid.
                            // Give Wi-Fi some time to stabilize before attempting to connect.
                            await Task.Delay(TimeSpan.FromSeconds(5));

                            var connectResult = await ConnectAndVerifyWifiCredentials(WiFiSSID, WiFiPassword);

                            // Bad credentials stop here with an alert, before the machine is
                            // contacted.
                            if (connectResult == false) {
                                await _pageDialogService?.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.common_label_alert, "alert"), _i18n.GetString2(LanguageKeys.wifi_ssid_password_incorrect_message, "The Wi-Fi SSID or password is incorrect. Please check and try again."), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                                return;
                            }

                            // Give momento some time to switch machine to WiFi client network.
                            await Task.Delay(10000);     // we always have to disassociate from current network before it can switch to the new WiFi network
                    }

            if (string.IsNullOrEmpty(ChosenCutterAP)) {
                VisiblePage = NewConnectionPage.ConnectMachineWiFi;
                BumpBackButtonVisibility();
                return;
            }

            NewConnectionPage nextPage = await ProcessSwitchMachineToWiFiNetwork(ChosenCutterAP);
            if (nextPage != NewConnectionPage.Unknown) {
                VisiblePage = nextPage;
                BumpBackButtonVisibility();
                return;
            }

            VisiblePage = NewConnectionPage.OtherWiFiNetwork;
            BumpBackButtonVisibility();
        }
        #endregion OtherWiFiVewModel

        #region EnterSSIDPasswordVewModel
        public ICommand EnterSSIDAndPasswordContinueCommand {
            get {
                return new AsyncRelayCommand(() => OnEnterSSIDAndPasswordContinueAsync());
            }
        }

        /// <summary>
        /// Takes the SSID from the first selected list entry, not from any typed value; with none
        /// selected it returns silently, leaving WiFiSSID null. A blank password is rejected. Then,
        /// under the spinner, it waits 5 s, verifies the credentials by connecting the device,
        /// waits 10 s, and either provisions the chosen machine or routes by PreviousPage.
        /// </summary>
        async Task OnEnterSSIDAndPasswordContinueAsync() {
            NewConnectionPage nextPage = NewConnectionPage.Unknown;

            // Get the selected SSID from the list
            WiFiSSID = null;
            foreach (var candidateSSID in SSIDs) {
                if (candidateSSID.IsSelected) {
                    WiFiSSID = candidateSSID.Name;
                    break;
                }
            }
            if (string.IsNullOrEmpty(WiFiSSID)) {
                // User didn't select from the select list and didn't type in an SSID?
                return;
            }

            if (string.IsNullOrEmpty(WiFiPassword) || WiFiPassword.Trim().Equals("")) {
                await _pageDialogService?.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.common_label_alert, "alert"), _i18n.GetString2(LanguageKeys.crafting_machine_wifi_password_empty_message, "Wi-Fi password cannot be empty. Please enter a password"), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                return;
            }

            using (new ScopeGuard(
                () => AdjustSpinnerCounterOnMainThread(SpinnerIncrement.plus1),
                () => AdjustSpinnerCounterOnMainThread(SpinnerIncrement.minus1))) {
                // Give Wi-Fi some time to stabilize before attempting to connect.
                await Task.Delay(TimeSpan.FromSeconds(5));

                var connectResult = await ConnectAndVerifyWifiCredentials(WiFiSSID, WiFiPassword);

                if (connectResult == false) {
                    await _pageDialogService?.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.common_label_alert, "alert"), _i18n.GetString2(LanguageKeys.wifi_ssid_password_incorrect_message, "The Wi-Fi SSID or password is incorrect. Please check and try again."), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                    return;
                }

                // Give momento some time to switch machine to WiFi client network.
                await Task.Delay(10000);     // we always have to disassociate from current network before it can switch to the new WiFi network

                if (!string.IsNullOrEmpty(ChosenCutterAP)) {
                    var maybeNextPage = await ProcessSwitchMachineToWiFiNetwork(ChosenCutterAP);
                    nextPage = maybeNextPage;
                } else {
                    // processing not needed
                    switch (PreviousPage) {
                        // Entered from the USB page the wizard goes to SaveMachine, from
                        // ResetMachine to ConnectMachineWiFi; any other source leaves nextPage
                        // Unknown and the page unchanged.
                        case NewConnectionPage.PlugInUSBCable: nextPage = NewConnectionPage.SaveMachine; break;
                        // we entered with past with previous page of ResetMachine
                        case NewConnectionPage.ResetMachine: nextPage = NewConnectionPage.ConnectMachineWiFi; break;
                        default: break;
                    }
                }

                // nothing to do
                if (nextPage == NewConnectionPage.Unknown)
                    return;

                // Unlike the provisioning path in OnOtherNetworksContinue, this handler records
                // PreviousPage before showing the next page.
                PreviousPage = VisiblePage;
                VisiblePage = nextPage;
                BumpBackButtonVisibility();
            }
        }
        #endregion EnterSSIDPasswordVewModel

        #region WifiSetUpScanMachinesViewModel
        public ICommand WifiPasswordCompleted {
            get {
                return new Command(OnWifiPasswordCompleted);
            }
        }

        /// <summary>
        /// Strips trailing carriage returns, line feeds and U+2028 line separators; a null password
        /// stays null. Example: "pass\r\n" becomes "pass".
        /// </summary>
        void OnWifiPasswordCompleted() {
            // User hit return: this MUST be handled immediately because MacCatalyst crashes otherwise (otherwise it crashes: issue 33774).
            WiFiPassword = WiFiPassword?.TrimEnd('\r', '\n', '\u2028');
        }

        public ICommand MachineNameCompleted {
            get {
                return new Command(OnMachineNameCompleted);
            }
        }

        /// <summary>
        /// Same trimming for the save name.
        /// </summary>
        void OnMachineNameCompleted() {
            // issue 33774 ... the SaveMachineName is the alias, it is the name user entered or accept in Save machine page.
            // added this OnMachineNameCompleted to remove escape character at end of line.
            SaveMachineName = SaveMachineName?.TrimEnd('\r', '\n', '\u2028');
        }

        public ICommand MachineSelectCommand => new AsyncRelayCommand<MachineNameItem>(x => OnMachineSelect(x));

        /// <summary>
        /// Selecting a scanned machine stores it, prefills the name from MachineName or else
        /// AccessPointName, and moves on; since PreviousPage becomes the scan list page,
        /// SaveMachine is shown directly. A null item throws.
        /// </summary>
        async Task OnMachineSelect(MachineNameItem x) {
            _selectedMachineNameItem = x;
            SaveMachineName = x.MachineItem.MachineName ?? x.MachineItem.AccessPointName;
            await OnNextPage(NewConnectionPage.SaveMachine);
        }
        #endregion WifiSetUpScanMachinesViewModel

        #region PageVisible_WebView
        /// <summary>
        /// Declared async void: starts the zeroconf permission request, then queues two independent
        /// main-thread tasks without awaiting them, one choosing the start page and one settling
        /// IsUsbAvailable. On Mac Catalyst the start page is DesktopStart; elsewhere DesktopStart
        /// needs a factory that reports USB available, otherwise WifiStart. This start-page check
        /// has no time limit, unlike InitializeIsUsbAvailable.
        /// </summary>
        public async void InitializeAsync() {
            _zeroconf?.TriggerPermissionsRequest();
            _ = MainThread.InvokeOnMainThreadAsync(async () => {
                NewConnectionPage startPage = NewConnectionPage.DesktopStart;
                // we don't check for platform other than for windows because rule that for
                // any platform other than windows, the USB should always be true;
                // plus these platforms (other than windows) do not support USB communication anyway
                if (!DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst)) {
                    if (_usbFactory == null || !(await _usbFactory.IsAvailable()))
                        startPage = NewConnectionPage.WifiStart;
                }
                await OnNextPage(startPage);
            });

            _ = MainThread.InvokeOnMainThreadAsync(InitializeIsUsbAvailable);
        }
        #endregion PageVisible_WebView

        #region HelpModeFromBaseViewModelEx
        /// <summary>
        /// Leaving help mode restores the Cancel state saved on entry.
        /// </summary>
        protected override Task OnHelp(object helpViewID) {
            // We're leaving help mode ...
            CanCancel = CurrentCancelButtonEnabledStatusForHelp;
            return base.OnHelp(helpViewID);
        }

        protected override void OnHelpActivated() {
            // We are entering help mode: must be sure to allow Help back button to work, even on this page.  Do this by:
            //  - recording the current status of the back button so that we can restore it when existing help mode, then
            //  - enabling the back button.
            CurrentCancelButtonEnabledStatusForHelp = CanCancel;
            CanCancel = true;
        }

        #region IDE0044 disable warning: field cannot be made readonly (settable from help mode handler only)
#pragma warning disable IDE0044 // Field could be readonly
        /// <summary>
        /// Cancel state saved when help mode starts.
        /// </summary>
        private bool CurrentCancelButtonEnabledStatusForHelp;
        private bool CurrentBackButtonEnabledStatusForHelp;
#pragma warning restore IDE0044 // Field could be readonly
        #endregion IDE0044 disable warning: field cannot be made readonly (settable from help mode handler only)
        #endregion HelpModeFromBaseViewModelEx
        #endregion

        #region net8.0-map ConstructorHelpers
        /// <summary>
        /// True for 16- and 24-inch machines and also when the probe gets no answer; any other
        /// reported size gives false. The ConnectUsualWiFi step uses it to pick the encrypted
        /// credential exchange.
        /// </summary>
        private static async Task<bool> IsNewTypeCyreRaMachine(string host) {
            var findCyreRaMachineResult = await CyreRa.ReachableDevices.CheckHostIsCyreRaMachine(host);
            if (findCyreRaMachineResult != null) {
                return findCyreRaMachineResult.Value.MachineSize switch {
                    CraftingMachineSize._c16inch or CraftingMachineSize._c24inch => true,
                    _ => false
                };
            }
            return true;
        }

        /// <summary>
        /// Runs one mDNS discovery and returns the LastKnownIPAddress of the first result whose
        /// AccessPointName equals the given SSID, or an empty string when none match.
        /// </summary>
        private async Task<string> FindMatchingCutterBymDNSAsync(string machineAP_SSID) {
            var detectionResults = await CraftingMachineCanvasPageViewModel.FindCutters_mDNS(_zeroconf);

            foreach (var item in detectionResults)
                if (item.AccessPointName == machineAP_SSID)
                    return item.LastKnownIPAddress;
            return "";
        }

        private async Task<string> LocateMachineIpAddress_mDNS(string machineAP_SSID) {
            string result = "";

            // Returns an empty string at once where zeroconf is not supported.
            if (!_zeroconf.IsSupportedByDevice())
                return result;

            using (new ScopeGuard(
                () => { AdjustSpinnerCounterOnMainThread(SpinnerIncrement.plus1); },
                () => { AdjustSpinnerCounterOnMainThread(SpinnerIncrement.minus1); })) {

                // Up to ten discoveries, 2 ms apart, stopping at the first non-empty address.
                for (var attempt = 1; string.IsNullOrEmpty(result) && attempt <= 10; ++attempt) {
                    if (attempt > 1) {
                        await Task.Delay(2);
                    }

                    result = await FindMatchingCutterBymDNSAsync(machineAP_SSID);
                }

                return result;
            }
        }

        /// <summary>
        /// A full grant of both permissions passes directly; otherwise the platform-specific check
        /// decides, which on Android, iOS and Mac Catalyst requests permission and returns true.
        /// </summary>
        private async Task<bool> EnsureHavePermissionToLocation()  {
            if (!await HasPermissionToLocationAsync()) {
                if (!await CheckPermissionToLocationAsync()) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Updates the WifiC connection state on the phone or desktop to make sure that it is attached to the network
        /// using the current AP SSID, which default assumption that this is the name of the AP that remains mounted by
        /// the Cutter.
        /// </summary>
        public async Task<bool> SwitchDeviceToCutterIfNecessary(string machineAP_SSID, bool allowRepeat) {
            string defaultDevice_SSID = await FindCurrentNetworkSSIDAsync();
            if (defaultDevice_SSID == machineAP_SSID)
                return true;
            return await ConnectToCutterAsAccessPoint(machineAP_SSID, allowRepeat);
        }

        /// <summary>
        /// This logic is needed because the Android signal for WiFi SSID change is not prompt enough.
        /// </summary>
        async Task<string> ObtainDeviceCurrentNetworkSSID(int tryCountLimit = 10) {
            string defaultNetworkSSID = await FindCurrentNetworkSSIDAsync();

            for (var tryCount = 0; string.IsNullOrEmpty(defaultNetworkSSID); ++tryCount) {
                await Task.Delay(TimeSpan.FromSeconds(1));
                defaultNetworkSSID = await FindCurrentNetworkSSIDAsync(); // try again
                if (tryCount >= tryCountLimit) {
                    break; // give up and return the empty string
                }
            }
            return defaultNetworkSSID;
        }

        /// <summary>
        /// Unlike the SSID poll, even the first read waits a second: tryCount 0 to 10 gives up to
        /// eleven reads, so the call takes at least 1 s and at most about 11 s.
        /// </summary>
        async Task<string> ObtainDeviceCurrentIP(int tryCountLimit = 10) {
            string defaultNetworkIP = "";

            for (var tryCount = 0; string.IsNullOrEmpty(defaultNetworkIP); ++tryCount) {
                await Task.Delay(TimeSpan.FromSeconds(1));
                defaultNetworkIP = CyreRa.ReachableDevices.FindCurrentDeviceIP();
                if (tryCount >= tryCountLimit) {
                    break; // give up and return the empty IP
                }
            }
            return defaultNetworkIP;
        }

        /// <summary>
        /// So far Momento only uses the 2.4 GHz band
        /// </summary>
        /// <param name="machineAP_SSID"></param>
        /// <returns>The machine's IP address</returns>
        async Task<(string IP, ScanMachineIPStatus Status)> SwitchMachineToWiFiNetwork(string machineAP_SSID) {
            string failedToSendCommandToCutterToSwitchWifiNetwork_DescriptionMessage = "Failed to send command to cutter to switch WiFi network.";
            string failedToConnectDevice_DescriptionMessage1 = "Failed to connect device to the specified WiFi network";
            string failedToConnectDevice_DescriptionMessage2 = "Please verify the WiFi SSID and password, then try again.";

            try {
                // Wifi on the desktop may not be connected to anything, so a check is needed (determined this by testing)
                using (new ScopeGuard(
                    () => { AdjustSpinnerCounterOnMainThread(SpinnerIncrement.plus1); },
                    () => { AdjustSpinnerCounterOnMainThread(SpinnerIncrement.minus1); })) {
                    // Check if device is on machine AP (avoid sending command to machine if device is connected to internet)
                    bool dataIsValid = await ObtainDeviceCurrentNetworkSSID() == machineAP_SSID;
                    if (dataIsValid) {
                        dataIsValid = !string.IsNullOrEmpty(await ObtainDeviceCurrentIP());
                    }
                    if (!dataIsValid) {
                        return (IP: "", ScanMachineIPStatus.failedGiveup);
                    }

                    {
                        string machineAP_IP = CyreRa.CutterConstants.CutterDefaultAccessPointIP;
                        string apiRetStr = "0";
                        bool useEncryptedMethod = true;

                        var (switchCutterSucceeded, switchCutterMessage) = await SwitchCutterToLocalWiFi(WiFiSSID, WiFiPassword, apiRetStr, machineAP_IP, useEncryptedMethod, _i18n);
                        if (!switchCutterSucceeded) {
                            string msg = failedToSendCommandToCutterToSwitchWifiNetwork_DescriptionMessage;
                            await _pageDialogService.DisplayAlertAsync("", msg, "OK");
                            return (IP: "", ScanMachineIPStatus.failedGiveup);
                        }

                        // After this pause the device joins WiFiSSID; that call's result is not
                        // used, and the device IP check that follows decides instead.
                        await Task.Delay(2000);     // we always have to disassociate from current network before it can switch to the new WiFi network
                        // Connect the client WiFi
                        await ConnectDeviceToWiFiWithVerification(WiFiSSID, WiFiPassword);

                        // Make sure the device obtained an IP on the new WiFi network
                        if (string.IsNullOrEmpty(await ObtainDeviceCurrentIP())) {
                            string msg1 = failedToConnectDevice_DescriptionMessage1;
                            string msg2 = failedToConnectDevice_DescriptionMessage2;
                            await _pageDialogService.DisplayAlertAsync(msg1, msg2, "OK");

                            return (IP: "", ScanMachineIPStatus.failedTryAgain);
                        }

                        string machine_wifi_IP = await LocateMachineIpAddress_mDNS(machineAP_SSID);

                        if (!string.IsNullOrEmpty(machine_wifi_IP)) {
                            return (IP: machine_wifi_IP, ScanMachineIPStatus.success);
                        } else {
                            return (IP: "", ScanMachineIPStatus.failedGiveup);
                        }
                    }
                }
            } catch (Exception) {
                // Something went wrong
                return (IP: "", ScanMachineIPStatus.failedGiveup);
            }
        }

        /// <summary>
        /// Returns the first connected SSID with surrounding double quotes removed, or an empty
        /// string when none is connected. Example: Home wrapped in quote marks becomes plain Home.
        /// </summary>
        private static async Task<string> FindCurrentNetworkSSIDAsync() {
            string defaultNetworkSSID = "";
            var connectedSSIDs = (await GetConnectedWiFiSSIDsAsync()).ToArray();
            if (connectedSSIDs.Length != 0)
                defaultNetworkSSID = connectedSSIDs.First();
            return defaultNetworkSSID.TrimStart('"').TrimEnd('"');
        }

        private async Task<bool> AcceptWiFiCredentialAsync(string wiFiSSID, string wiFiPassword) {
            return true;
        }

        /// <summary>
        /// Sends SETWIFI=&lt;credentials&gt;; as plain ASCII with a 3000 ms limit. Returns code 2
        /// when the send reports failure and 6 on an exception; the connection is closed here in
        /// finally and again by the caller.
        /// </summary>
        private static async Task<(bool Succeeded, int ErrorCode)> ChangeWiFiWithCredentialNotEncrypted(ICutterConnection connection, string strSSIDPasswordIp) {
            try {
                string command = "SETWIFI=" + strSSIDPasswordIp + ";";
                if (!await connection.SendAsciiText(command, 3000))
                    return (false, 2);
                return (true, 0);
            } catch (Exception) {
                return (false, 6);
            } finally {
                connection?.Close();
            }
        }

        /// <summary>
        /// Announces the credential length plus 32 (a 20-character credential string sends
        /// SETWIFI=52;), then reads the machine's reply within 3000 ms. The key extracted from that
        /// reply and the app secret generated here feed the common key that encrypts the
        /// credentials; the encrypted bytes plus a value derived from the same app secret are sent
        /// within 5000 ms. Failure codes by step: 2 announce, 3 no reply, 4 empty key, 5 final
        /// send, 6 exception.
        /// </summary>
        private static async Task<(bool Succeeded, int ErrorCode)> ChangeWiFiWithCredentialEncrypted(ICutterConnection connection, string strSSIDPasswordIp) {
            try {
                byte[] TAB_b = SetWiFiEncrypted.GenerateAppSecret_b();
                int payloadLength = strSSIDPasswordIp.Length + 32;
                string command = $"SETWIFI={payloadLength};";
                if (!await connection.SendAsciiText(command, 3000))
                    return (false, 2);

                byte[] machineReply = await connection.RecvBytes(3000);
                if (machineReply == null)
                    return (false, 3);

                byte[] machineKey = SetWiFiEncrypted.ObtainAfromMachineReply(ref machineReply).Item2;
                if (machineKey == null || machineKey.Length == 0)
                    return (false, 4);

                byte[] commonKey = SetWiFiEncrypted.CalculateCommonEncryptKey_s(ref machineKey, ref TAB_b);
                byte[] encryptedCredentials = SetWiFiEncrypted.EncryptedSSIDPasswordIp(strSSIDPasswordIp, ref commonKey);
                byte[] appToMachineKey = SetWiFiEncrypted.GenerateAPPtoMachine_B(ref TAB_b);
                byte[] message = SetWiFiEncrypted.Combine(encryptedCredentials, appToMachineKey);
                if (!await connection.SendBytes(message, 5000))
                    return (false, 5);
                return (true, 0);
            } catch (Exception) {
                return (false, 6);
            } finally {
                connection?.Close();
            }
        }

        /// <summary>
        /// Connects over TCP to the machine address with a 2000 ms limit, requires a version reply
        /// before anything else, then sends the escaped credentials. The encrypted form is
        /// ssid,password,ip; the plain form inserts the security type. Example with Home, pw and 0:
        /// Home,pw,0 versus Home,wpa/wpa2_tkip,pw,0. Failure returns a localized message, including
        /// the step's error code when sending fails; success returns a null message.
        /// </summary>
        public static async Task<(bool Succeeded, string Message)> SwitchCutterToLocalWiFi(string EnterSSIDText, string EnterPasswordText, string EnterIpText, string EnterMachineAddressText, bool useEncryptedMethod, II18n i18n) {
            string ssid = GetEscapedSSID(EnterSSIDText);
            string password = GetEscapedPassword(EnterPasswordText);
            string lastIpSection = EnterIpText;

            ICutterConnection conn = await CutterConnectionFactory.MakeTCPIPConnection(EnterMachineAddressText, 2000);
            if (conn == null)
                return (false, i18n.GetString2(LanguageKeys.crafting_new_connection_couldnot_make_connection_momento, "Couldn't make connection to Momento"));

            conn.InstallDefaultLoggerIfDebug();
            try {
                var versionCommand = new CyreRaCommand_RSVER();
                if (!(await conn.SendRecvCmd(versionCommand, 2000, 2000)).Item1)
                    return (false, i18n.GetString2(LanguageKeys.crafting_new_connection_couldnot_get_version_momento, "Couldn't get version of Momento."));

                string credentials = useEncryptedMethod
                    ? string.Join(",", ssid, password, lastIpSection)
                    : string.Join(",", ssid, "wpa/wpa2_tkip", password, lastIpSection);

                var (succeeded, errorCode) = useEncryptedMethod
                    ? await ChangeWiFiWithCredentialEncrypted(conn, credentials)
                    : await ChangeWiFiWithCredentialNotEncrypted(conn, credentials);

                if (!succeeded)
                    return (false, i18n.GetStringFormat(LanguageKeys.crafting_new_connection_failed_send_wifi_data, "Failed to send the Wi-Fi credentials to the Momento {0}.", errorCode));
                return (true, null);
            } finally {
                conn?.Close();
            }
        }

        /// <summary>
        /// A failed join still counts as success when, polled for up to about 11 s, the device
        /// turns out to be on the target SSID.
        /// </summary>
        async Task<bool> ConnectDeviceToWiFiWithVerification(string targetWiFiSSID, string targetWiFiPassword) {
            bool result = await ConnectWifi(targetWiFiSSID, targetWiFiPassword);

            if (!result) {
                if ((await ObtainDeviceCurrentNetworkSSID(tryCountLimit: 10)) == targetWiFiSSID) {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Only the direct join result counts here, with no follow-up SSID poll.
        /// </summary>
        async Task<bool> ConnectAndVerifyWifiCredentials(string targetWiFiSSID, string targetWiFiPassword) {
            return await ConnectWifi(targetWiFiSSID, targetWiFiPassword);

        }

        /// <summary>
        /// Switch current device's WIFI network to machine AP network.
        /// </summary>
        async Task<bool> ConnectToCutterAsAccessPoint(string machineAP_SSID, bool allowRepeat) {
            string machineAP_Password = "12345678";

            using (new ScopeGuard(
                () => { AdjustSpinnerCounterOnMainThread(SpinnerIncrement.plus1); },
                () => { AdjustSpinnerCounterOnMainThread(SpinnerIncrement.minus1); })) {

                bool result = await ConnectDeviceToWiFiWithVerification(machineAP_SSID, machineAP_Password);
                while (allowRepeat && !result) {
                    // connect failed?

                    // Give the user a choice between Retry and Cancel
                    // User chose 'Try Again'?
                    if (await _pageDialogService.DisplayAlertAsync(
                            "",
                            _i18n.GetString2(LanguageKeys.crafting_new_connection_couldnot_connect_momento_machine_hotspot, "Couldn't connect to your Momento machine hotspot"),
                            _i18n.GetString2(LanguageKeys.common_label_try_again, "Try Again"),
                            _i18n.GetString2(LanguageKeys.emb_btn_cancel, "Cancel"))) {
                        result = await ConnectDeviceToWiFiWithVerification(machineAP_SSID, machineAP_Password);
                    } else {
                        return false;
                    }
                }
                return result;
            }
        }
        #endregion net8.0-map ConstructorHelpers
    }
}
