/*
 * Runs a wizard that adds a cutting machine to the saved machine list. The machine is found by
 * mDNS on the current network, by a typed IP address, over USB on desktop, or by joining the
 * machine's own access point and sending it the home Wi-Fi credentials.
 * OnNextPage(NewConnectionPage) is the main forward transition, and handlers that set VisiblePage
 * themselves follow it with BumpBackButtonVisibility. Every VisiblePage assignment is appended to
 * a visit history, which OnApplyNewConnection reads to pick how to save. WiFiSSID, WiFiPassword,
 * ChosenCutterAP, MachineNameItems and the selected or probed machine carry across pages, and long
 * steps hold spinner guards on one shared counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using EmbroideryApp.Models;
using EmbroideryApp.Services;
using EmbroideryApp.Cutter;
using EmbroideryApp.Extensions;
using NetworkConnection;
using EmbroideryApp.Views;
using EmbroideryApp.Utility;

using quasaBex.App.Shared.Services;

namespace EmbroideryApp.ViewModels
{
    /// <summary>
    /// View model behind the new-connection pages; _navigation, IsInHelpMode and the help hooks
    /// overridden below come from the base class. Each command property builds a new command object
    /// on every read.
    /// </summary>
    public class NewConnectionViewModel : ViewModelBaseEx
    {
        #region Data Member

        /// <summary>
        /// Dictionary key under which each apply method passes the saved CraftingMachinesItem back
        /// when navigating away.
        /// </summary>
        public const string NewMachineResultKey = "NewMachineResultKey";

        private NewConnectionPage _visiblePage;
        private bool _forceGoBackIsDisabled;
        private string _ipAddressPartOne;
        private string _ipAddressPartTwo;
        private string _ipAddressPartThree;
        private string _ipAddressPartFour;
        /// <summary>
        /// MAC address, size and address from the latest manual IP probe.
        /// ValidateIPAddressAndContinue sets it, to null when no machine answered, and
        /// OnApplyNewConnection_ByIP builds the saved item from it.
        /// </summary>
        private (string MacAddress, CraftingMachineSize Size, string IPAddress)? _lastManualIPAddressScanResult;
        /// <summary>
        /// Number of open busy scopes. It changes only through Interlocked calls posted to the main
        /// thread, and the scanning spinner stays visible while it is above zero.
        /// </summary>
        private int _spinnerCounter;
        private string _ChosenCuterAP;
        private bool _CanSearchForSSIDNetworks;
        /// <summary>
        /// _pageDialogService and _dialog come from two separate constructor parameters, and the
        /// methods below use one or the other for their alerts.
        /// </summary>
        private readonly IPageDialogService _pageDialogService;
        private readonly IZeroconf _zeroconf;
        private readonly IPageDialogService _dialog;
        private readonly II18n _i18n;
        private readonly ICraftingMachinesService _craftingMachinesService;
        /// <summary>
        /// Assigned only on MacCatalyst and WinUI; on phones it stays null, which InitializeAsync
        /// and InitializeIsUsbAvailable read as no USB.
        /// </summary>
        private readonly IMomentoUsbFactory _usbFactory;
        private ICollection<MachineNameItem> _machineNameItems;
        /// <summary>
        /// Holds CanCancel while help mode is active, so OnHelp can restore it.
        /// </summary>
        private bool CurrentCancelButtonEnabledStatusForHelp;
        private bool CurrentBackButtonEnabledStatusForHelp;
        private string _saveMachineName;
        private MachineNameItem _selectedMachineNameItem;
        private bool _isBusy;
        private string _WiFiSSID;
        private string _WiFiPassword;
        /// <summary>
        /// Every page shown, newest last. Each VisiblePage assignment adds an entry, repeats
        /// included, and nothing in the class removes entries, so MostRecentPageOf sees the whole
        /// session.
        /// </summary>
        private List<NewConnectionPage> _pageVisitOrder = new List<NewConnectionPage>();
        private bool _canCancel = true;
        private bool _shouldObscurePassword = true;
        private List<SSIDEntry> _SSIDs = new List<SSIDEntry>();
        /// <summary>
        /// Platform-based first guess, shown until InitializeIsUsbAvailable replaces it with a
        /// probed value.
        /// </summary>
        private bool _isUsbAvailable = InitialIsUsbAvailableState();

        public NewConnectionViewModel(
            IAnalytics analytics,
            INavigationService navigation,
            IPageDialogService pageDialog,
            ICraftingMachinesService craftingMachinesService,
            IZeroconf zeroconf,
            II18n i18n,
            IPageDialogService dialog,
            IMomentoUsbFactory usbFactory) : base(analytics, navigation)
        {
            _pageDialogService = pageDialog;
            _craftingMachinesService = craftingMachinesService;
            _zeroconf = zeroconf;
            _i18n = i18n;
            _dialog = dialog;
            // USB access is kept only on the desktop platforms; elsewhere the injected factory is
            // dropped.
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) ||
                DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
            {
                _usbFactory = usbFactory;
            }
        }

        private bool _isShowingScanningSpinner = false;
        /// <summary>
        /// Bound to the spinner. Only AdjustSpinnerCounterOnMainThread sets it, from the counter
        /// value.
        /// </summary>
        public bool IsShowingScanningSpinner
        {
            get { return _isShowingScanningSpinner; }
            set { SetProperty(ref _isShowingScanningSpinner, value); }
        }

        /// <summary>
        /// Both answers to the Wi-Fi setup question lead to the same mDNS scan and result page.
        /// </summary>
        public IAsyncRelayCommand WifiSetupConnectedYesCommand =>
            new AsyncRelayCommand(() => OnWifiSetupScanForMachines());

        public IAsyncRelayCommand WifiSetupConnectedDontKnowCommand =>
            new AsyncRelayCommand(() => OnWifiSetupScanForMachines());

        /// <summary>
        /// Retry from a scan-result page reruns the whole scan-and-route step.
        /// </summary>
        public IAsyncRelayCommand ScanPageTrySearchingAgainCmd =>
            new AsyncRelayCommand(() => OnScanTrySearchingAgain());

        async Task OnScanTrySearchingAgain()
        {
            await OnWifiSetupScanForMachines();
        }

        void AskForLocationPermission()
        {
        }
        /// <summary>
        /// Runs mDNS discovery with the spinner counter raised for its duration. The guard pairs
        /// the increment with a decrement when the scope ends.
        /// </summary>
        async Task ScanDevices_mDNS()
        {
            // scope guard for spinner
            using var spinnerScope = new ScopeGuard(
                () => AdjustSpinnerCounterOnMainThread(SpinnerIncrement.plus1),
                () => AdjustSpinnerCounterOnMainThread(SpinnerIncrement.minus1));

            await InitializeMachines_mDNS();
        }

        /// <summary>
        /// After the scan, MachineNameItems is always set, to an empty array at worst. At least one
        /// machine picks ScanSuccessful; none picks ScanUnsuccesful.
        /// </summary>
        async Task OnWifiSetupScanForMachines()
        {
            await ScanDevices_mDNS();
            NewConnectionPage page = MachineNameItems.Count > 0 ?
                NewConnectionPage.ScanSuccessful :
                NewConnectionPage.ScanUnsuccesful;
            await OnNextPage(page);
        }

        /// <summary>
        /// False on every platform other than iOS. Only the major version is compared: iOS 16.4
        /// gives true for majorVersion 15 or 16 and false for 17.
        /// </summary>
        public bool IsIOSVersionAtLeast(int majorVersion)
        {
            return DeviceInfo.Platform == DevicePlatform.iOS &&
                DeviceInfo.Version.Major >= majorVersion;
        }
        /// <summary>
        /// Turns each discovered machine into an unselected list item, labelled with its access
        /// point name. Any exception during discovery yields an empty array, which callers read as
        /// no machines found.
        /// </summary>
        async Task InitializeMachines_mDNS()
        {
            try
            {
                var machines = await CraftingMachineCanvasPageViewModel.FindCutters_mDNS(_zeroconf);

                MachineNameItems = machines.Select(
                    (item) =>
                        new MachineNameItem()
                        {
                            Name = item.AccessPointName,
                            IsSelected = false,
                            MachineItem = item
                        }).ToArray();
            }
            catch (Exception)
            {
                MachineNameItems = Array.Empty<MachineNameItem>();
            }
        }

        /// <summary>
        /// Walks the visit history from newest to oldest and returns the first entry that is one of
        /// the given pages, or null when none was ever shown. Example: for history WifiStart,
        /// WifiSetup, ScanSuccessful, SaveMachine, asking for EnterIPManually or ScanSuccessful
        /// returns ScanSuccessful.
        /// </summary>
        NewConnectionPage? MostRecentPageOf(params NewConnectionPage[] pages)
        {
            for (int i = _pageVisitOrder.Count(); i >= 1; --i)
            {
                var page = _pageVisitOrder[i - 1];
                if (pages.Contains(page))
                {
                    return page;
                }
            }
            return null;
        }

        /// <summary>
        /// Setting this makes a page visible. The history entry is added even when the value equals
        /// the current page, while notification is left to SetProperty; properties computed from
        /// the page need BumpBackButtonVisibility.
        /// </summary>
        public NewConnectionPage VisiblePage
        {
            get { return _visiblePage; }
            set { SetProperty(ref _visiblePage, value); _pageVisitOrder.Add(value); }
        }

        /// <summary>
        /// Page shown before the latest forward move. OnNextPage(page) sets it before switching,
        /// even when the move is then refused, and several branches and continue handlers choose
        /// their route from it.
        /// </summary>
        NewConnectionPage PreviousPage { get; set; }

        public bool CanCancel { get { return _canCancel; } set { SetProperty(ref _canCancel, value); } }

        public bool CancelButtonVisible => VisiblePage != NewConnectionPage.SaveMachine;
        public bool BackButtonVisible => VisiblePage != NewConnectionPage.SaveMachine;

        /// <summary>
        /// Eye icon follows ShouldObscurePassword. That setter raises the change for this property
        /// too, because a computed property gets no notification of its own.
        /// </summary>
        public string GlyphForShowPassword => ShouldObscurePassword ? FontIcons.Hide_pw : FontIcons.Show_pw;
        public bool ShouldObscurePassword { get { return _shouldObscurePassword; } set { SetProperty(ref _shouldObscurePassword, value); RaisePropertyChanged(nameof(GlyphForShowPassword)); } }

        /// <summary>
        /// Accepts blank text or anything int.TryParse can read, so values like 300 or -1 pass, as
        /// no range is applied here. Rejected text keeps the old value, but the change notification
        /// is still raised so the bound entry shows the stored value again.
        /// </summary>
        public string IpAddressPartOne
        {
            get { return _ipAddressPartOne; }
            set
            {
                if (_ipAddressPartOne != value)
                {
                    if (string.IsNullOrWhiteSpace(value) || int.TryParse(value, out int _))
                    {
                        _ipAddressPartOne = value;
                    }
                }
                RaisePropertyChanged(nameof(IpAddressPartOne));
            }
        }

        /// <summary>
        /// Help topic for the Continue button on the current page. Pages not listed use the wizard
        /// header topic.
        /// </summary>
        public HelpView.ID ContinueHelpID
        {
            get
            {
                if (VisiblePage == NewConnectionPage.WifiStart)
                {
                    return HelpView.ID.helpid_new_connection_button_continue_to_wifisetup;
                }
                else if (VisiblePage == NewConnectionPage.ResetMachine)
                {
                    return HelpView.ID.helpid_new_connection_button_continue_reset_machine;
                }
                else if (VisiblePage == NewConnectionPage.EnterSSIDAndPassword)
                {
                    return HelpView.ID.helpid_new_connection_button_continue_save_entered_ssid_password;
                }
                else if (VisiblePage == NewConnectionPage.OtherWiFiNetwork)
                {
                    return HelpView.ID.helpid_new_connection_other_networks_button_continue;
                }
                else if (VisiblePage == NewConnectionPage.ConnectUsualWiFi)
                {
                    return HelpView.ID.helpid_new_connection_NewConnectionConnectToUsualWiFi_button_continue;
                }
                else if (VisiblePage == NewConnectionPage.ConnectMachineWiFi)
                {
                    return HelpView.ID.helpid_new_connection_connect_machine_wifi_continiue_button;
                }
                else if (VisiblePage == NewConnectionPage.PlugInUSBCable)
                {
                    return HelpView.ID.helpid_new_connection_button_continue_in_plug_in_usb;
                }
                else if (VisiblePage == NewConnectionPage.EnterIPManually)
                {
                    return HelpView.ID.helpid_new_connection_button_continue_save_manual_ip;

                }
                else if (VisiblePage == NewConnectionPage.UseMachineScreen)
                {
                    return HelpView.ID.helpid_new_connection_button_continue_to_scansuccesful;
                }
                return HelpView.ID.helpid_new_connection_header_setup_connection;
            }
        }

        /// <summary>
        /// Target page for a plain Continue, used by OnNextPage() on pages without their own
        /// handler. Unlisted pages fall back to WifiStart. For example, ConnectMachineWiFi goes to
        /// ConnectUsualWiFi, and ConnectUsualWiFi goes to SaveMachine.
        /// </summary>
        public NewConnectionPage ContinueParameter
        {
            get
            {
                if (VisiblePage == NewConnectionPage.WifiStart)
                {
                    return NewConnectionPage.WifiSetup;
                }
                else if (VisiblePage == NewConnectionPage.WifiSetup)
                {
                    return NewConnectionPage.WifiSetUpMenu;
                }
                else if (VisiblePage == NewConnectionPage.EnterIPManually)
                {
                    return NewConnectionPage.SaveMachine;
                }
                else if (VisiblePage == NewConnectionPage.ResetMachine)
                {
                    return NewConnectionPage.EnterSSIDAndPassword;
                }
                else if (VisiblePage == NewConnectionPage.ConnectMachineWiFi)
                {
                    return NewConnectionPage.ConnectUsualWiFi;
                }
                else if (VisiblePage == NewConnectionPage.ConnectUsualWiFi)
                {
                    return NewConnectionPage.SaveMachine;
                }
                else if (VisiblePage == NewConnectionPage.UseMachineScreen)
                {
                    return NewConnectionPage.ScanSuccessful;
                }
                return NewConnectionPage.WifiStart;
            }
        }

        /// <summary>
        /// Parts two to four repeat the filtering and notification rules of IpAddressPartOne.
        /// </summary>
        public string IpAddressPartTwo
        {
            get { return _ipAddressPartTwo; }
            set
            {
                if (_ipAddressPartTwo != value)
                {
                    if (string.IsNullOrWhiteSpace(value) || int.TryParse(value, out int _))
                    {
                        _ipAddressPartTwo = value;
                    }
                }
                RaisePropertyChanged(nameof(IpAddressPartTwo));
            }
        }

        public string IpAddressPartThree
        {
            get { return _ipAddressPartThree; }
            set
            {
                if (_ipAddressPartThree != value)
                {
                    if (string.IsNullOrWhiteSpace(value) || int.TryParse(value, out int _))
                    {
                        _ipAddressPartThree = value;
                    }
                }
                RaisePropertyChanged(nameof(IpAddressPartThree));
            }
        }

        public string IpAddressPartFour
        {
            get { return _ipAddressPartFour; }
            set
            {
                if (_ipAddressPartFour != value)
                {
                    if (string.IsNullOrWhiteSpace(value) || int.TryParse(value, out int _))
                    {
                        _ipAddressPartFour = value;
                    }
                }
                RaisePropertyChanged(nameof(IpAddressPartFour));
            }
        }

        /// <summary>
        /// Write-only switch that makes CanGoBack false outside help mode. It raises CanGoBack
        /// itself, because that property is computed.
        /// </summary>
        private bool ForceGoBackIsDisabled { set { _forceGoBackIsDisabled = value; RaisePropertyChanged(nameof(CanGoBack)); } }

        /// <summary>
        /// Help mode always allows back, and after that the forced flag wins. On WifiStart, back
        /// leads to DesktopStart, so it is offered only when USB is available. DesktopStart,
        /// SaveMachine, ConnectUsualWiFi and Unknown return false.
        /// </summary>
        public bool CanGoBack
        {
            get
            {
                if (IsInHelpMode)
                {
                    return true;
                }
                else if (_forceGoBackIsDisabled)
                {
                    return false;
                }
                if (VisiblePage == NewConnectionPage.WifiStart)
                {
                    return IsUsbAvailable;
                }
                else if (VisiblePage == NewConnectionPage.WifiSetup)
                {
                    return true;
                }
                else if (VisiblePage == NewConnectionPage.ScanSuccessful)
                {
                    return true;
                }
                if (VisiblePage == NewConnectionPage.WifiSetUpMenu)
                {
                    return true;
                }
                else if (VisiblePage == NewConnectionPage.ResetMachine)
                {
                    return true;
                }
                else if (VisiblePage == NewConnectionPage.EnterSSIDAndPassword)
                {
                    return true;
                }
                else if (VisiblePage == NewConnectionPage.OtherWiFiNetwork)
                {
                    return true;
                }
                else if (VisiblePage == NewConnectionPage.ConnectMachineWiFi)
                {
                    return true;
                }
                else if (VisiblePage == NewConnectionPage.PlugInUSBCable)
                {
                    return true;
                }
                else if (VisiblePage == NewConnectionPage.ScanUnsuccesful)
                {
                    return true;
                }
                else if (VisiblePage == NewConnectionPage.EnterIPManually)
                {
                    return true;
                }
                else if (VisiblePage == NewConnectionPage.UseMachineScreen)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Continue is enabled on the nine pages listed. It is disabled elsewhere, including
        /// WifiSetup, WifiSetUpMenu, both scan-result pages, DesktopStart and SaveMachine.
        /// </summary>
        public bool CanContinue
        {
            get
            {
                if (VisiblePage == NewConnectionPage.WifiStart)
                {
                    return true;
                }
                else if (VisiblePage == NewConnectionPage.PlugInUSBCable)
                {
                    return true;
                }
                else if (VisiblePage == NewConnectionPage.EnterIPManually)
                {
                    return true;
                }
                else if (VisiblePage == NewConnectionPage.ResetMachine)
                {
                    return true;
                }
                else if (VisiblePage == NewConnectionPage.EnterSSIDAndPassword)
                {
                    return true;
                }
                else if (VisiblePage == NewConnectionPage.OtherWiFiNetwork)
                {
                    return true;
                }
                else if (VisiblePage == NewConnectionPage.ConnectMachineWiFi)
                {
                    return true;
                }
                else if (VisiblePage == NewConnectionPage.ConnectUsualWiFi)
                {
                    return true;
                }
                else if (VisiblePage == NewConnectionPage.UseMachineScreen)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Finish is offered only on SaveMachine, where ApplyNewConnectionCommand stores the
        /// machine.
        /// </summary>
        public bool CanFinish
        {
            get
            {
                if (VisiblePage == NewConnectionPage.SaveMachine)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Leaves the wizard without saving anything.
        /// </summary>
        public ICommand CloseNewConnectionCommand
        {
            get { return new Command(() => OnCloseNewConnection()); }
        }

        public ICommand BackPageCommand
        {
            get { return new Command(() => OnBackPage()); }
        }

        /// <summary>
        /// Takes the target page as the command parameter and runs the full transition logic for
        /// it.
        /// </summary>
        public ICommand NextPageCommand
        {
            get { return new AsyncRelayCommand<NewConnectionPage>((page) => OnNextPage(page)); }
        }

        /// <summary>
        /// Plain Continue. OnNextPage() sends form pages to their own handlers and all other pages
        /// to ContinueParameter.
        /// </summary>
        public ICommand ContinueCommand
        {
            get { return new AsyncRelayCommand(() => OnNextPage()); }
        }

        public ICommand PlugInUSBCableContinueCommand
        {
            get { return new AsyncRelayCommand(() => OnPlugInUSBCableContinue()); }
        }

        public ICommand EnterSSIDAndPasswordContinueCommand
        {
            get { return new AsyncRelayCommand(() => OnEnterSSIDAndPasswordContinueAsync()); }
        }

        public ICommand ApplyNewConnectionCommand
        {
            get { return new Command(() => OnApplyNewConnection()); }
        }

        public ICommand TogglePasswordVisibleCmd
        {
            // The bound password Entry arrives as the parameter, so it can be refocused after the
            // toggle.
            get { return new Command((object passwordEntryCtrl) => OnTogglePasswordVisible(passwordEntryCtrl)); }
        }

        public ICommand WifiPasswordCompleted
        {
            get { return new Command(OnWifiPasswordCompleted); }
        }

        public ICommand MachineNameCompleted
        {
            get { return new Command(OnMachineNameCompleted); }
        }

        public ICommand MachineSelectCommand
        {
            get { return new AsyncRelayCommand<MachineNameItem>((x) => OnMachineSelect(x)); }
        }

        #endregion Data Member

        #region Actions

        /// <summary>
        /// Removes trailing carriage returns, line feeds and U+2028 line separators, so the
        /// password carries no line break; a null password stays null.
        /// </summary>
        void OnWifiPasswordCompleted()
        {
            WiFiPassword = WiFiPassword?.TrimEnd('\r', '\n', '\u2028');
        }

        /// <summary>
        /// Same trimming for the name the machine will be saved under.
        /// </summary>
        void OnMachineNameCompleted()
        {
            SaveMachineName = SaveMachineName?.TrimEnd('\r', '\n', '\u2028');
        }

        /// <summary>
        /// Records the tapped machine for OnApplyNewConnection_mDNS and proposes its stored name,
        /// or its access point name when it has none. VisiblePage is ScanSuccessful at this point,
        /// so the SaveMachine branch of OnNextPage shows the page directly.
        /// </summary>
        async Task OnMachineSelect(MachineNameItem x)
        {
            _selectedMachineNameItem = x;
            SaveMachineName = x.MachineItem.MachineName ?? x.MachineItem.AccessPointName;
            await OnNextPage(NewConnectionPage.SaveMachine);
        }

        /// <summary>
        /// Posts two main-thread jobs without awaiting them: choosing the start page and probing
        /// USB. MacCatalyst always starts on DesktopStart. Other platforms start there only when a
        /// USB factory exists and reports a device, and on WifiStart otherwise. Example: Android
        /// has no factory, so it starts on WifiStart; WinUI with nothing plugged in does the same.
        /// </summary>
        public async void InitializeAsync()
        {
            _zeroconf?.TriggerPermissionsRequest();
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var startPage = NewConnectionPage.DesktopStart;
                if (!DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
                {
                    if (_usbFactory == null || !await _usbFactory.IsAvailable())
                    {
                        startPage = NewConnectionPage.WifiStart;
                    }
                }
                await OnNextPage(startPage);
            });
            MainThread.InvokeOnMainThreadAsync(InitializeIsUsbAvailable);
        }

        /// <summary>
        /// Restores the CanCancel value saved by OnHelpActivated before the base help handling
        /// runs.
        /// </summary>
        protected override Task OnHelp(object helpViewID)
        {
            CanCancel = CurrentCancelButtonEnabledStatusForHelp;
            return base.OnHelp(helpViewID);
        }

        /// <summary>
        /// Saves the cancel state, then enables cancel while help is active.
        /// </summary>
        protected override void OnHelpActivated()
        {
            CurrentCancelButtonEnabledStatusForHelp = CanCancel;
            CanCancel = true;
        }

        void OnCloseNewConnection()
        {
            _navigation.NavigateBackAsync();
        }

        /// <summary>
        /// Back follows a fixed parent map, not the visit history. It sets VisiblePage directly, so
        /// none of the checks in OnNextPage run. Pages without an entry, such as DesktopStart and
        /// ConnectUsualWiFi, stay where they are. SaveMachine always returns to ScanSuccessful,
        /// whichever route reached it.
        /// </summary>
        public void OnBackPage()
        {
            switch (VisiblePage)
            {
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
                    // Also resets PreviousPage. The next Continue on EnterSSIDAndPassword then
                    // follows the ResetMachine route, reaching ConnectMachineWiFi when no cutter
                    // access point is chosen.
                    PreviousPage = NewConnectionPage.ResetMachine;
                    VisiblePage = NewConnectionPage.EnterSSIDAndPassword;
                    break;
                case NewConnectionPage.UseMachineScreen:
                    VisiblePage = NewConnectionPage.WifiSetUpMenu;
                    break;
            }
            // Properties computed from VisiblePage do not notify on their own.
            BumpBackButtonVisibility();
        }

        /// <summary>
        /// Pages holding form data run their own validation handlers; all others move to the
        /// ContinueParameter target.
        /// </summary>
        Task OnNextPage()
        {
            switch (VisiblePage)
            {
                case NewConnectionPage.PlugInUSBCable:
                    return OnPlugInUSBCableContinue();
                case NewConnectionPage.EnterSSIDAndPassword:
                    return OnEnterSSIDAndPasswordContinueAsync();
                case NewConnectionPage.OtherWiFiNetwork:
                    return OnOtherNetworksContinue();
                default:
                    {
                        var page = ContinueParameter;
                        return OnNextPage(page);
                    }
            }
        }


        /// <summary>
        /// Checks the when-in-use location grant and requests it only if missing. Returns true only
        /// when the final status is Granted.
        /// </summary>
        public static async Task<bool> RequestPermissions()
        {
            if (await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() != PermissionStatus.Granted)
            {
                var status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                if (status != PermissionStatus.Granted)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Central forward transition. PreviousPage is captured before the switch, so each branch
        /// can test where the user came from, and it is updated even when a branch refuses to move.
        /// Most branches end with a VisiblePage assignment and the shared button refresh below.
        /// Early returns in the SaveMachine and ConnectUsualWiFi branches skip that refresh.
        /// </summary>
        async Task OnNextPage(NewConnectionPage page)
        {
            PreviousPage = VisiblePage;
            switch (page)
            {
                case NewConnectionPage.Unknown:
                        UnknownPage();
                    break;

                case NewConnectionPage.DesktopStart:
                    {
                        VisiblePage = NewConnectionPage.DesktopStart;
                        break;
                    }

                case NewConnectionPage.WifiStart:
                    {
                        if (DeviceInfo.Platform.Equals(DevicePlatform.iOS))
                        {
                            AskForLocationPermission();
                        }

                        VisiblePage = NewConnectionPage.WifiStart;
                        break;
                    }

                case NewConnectionPage.WifiSetup:
                    {
                        VisiblePage = NewConnectionPage.WifiSetup;
                        break;
                    }

                // Coming from UseMachineScreen, a fresh mDNS scan runs first, and an empty result
                // diverts to ScanUnsuccesful. From any other page the current list is shown as it
                // is.
                case NewConnectionPage.ScanSuccessful:
                    {
                        if (PreviousPage == NewConnectionPage.UseMachineScreen)
                        {
                            await ScanDevices_mDNS();
                            if (MachineNameItems.Count == 0)
                            {
                                VisiblePage = NewConnectionPage.ScanUnsuccesful;
                                break;
                            }
                        }
                        VisiblePage = NewConnectionPage.ScanSuccessful;
                        break;
                    }

                // How the save page opens depends on the origin. From ScanSuccessful it shows
                // directly, and from EnterIPManually the probe in ValidateIPAddressAndContinue
                // decides. From ConnectUsualWiFi the device must be back on the home network and
                // the chosen cutter must be found there. Any other origin shows the page.
                case NewConnectionPage.SaveMachine:
                    {
                        if (PreviousPage == NewConnectionPage.ScanSuccessful)
                        {
                            VisiblePage = NewConnectionPage.SaveMachine;
                        }
                        else if (PreviousPage == NewConnectionPage.EnterIPManually)
                        {
                            await ValidateIPAddressAndContinue();
                        }
                        else if (PreviousPage == NewConnectionPage.ConnectUsualWiFi)
                        {
                            // On MacCatalyst the machine is not looked up by mDNS here; the user
                            // goes on to type its address.
                            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
                            {
                                await OnNextPage(NewConnectionPage.EnterIPManually);
                                break;
                            }

                            // If the device is not yet on WiFiSSID, nothing changes and the user
                            // stays on ConnectUsualWiFi.
                            var ssid = await FindCurrentNetworkSSIDAsync();
                            if(ssid != WiFiSSID)
                            {
                                break;
                            }
                            // connected to default network
                            if (!string.IsNullOrEmpty(ChosenCutterAP))
                            {
                                var cutter_ssid = ChosenCutterAP;
                                var cyrera_machine_ip = await LocateMachineIpAddress_mDNS(cutter_ssid);
                                if (!string.IsNullOrEmpty(cyrera_machine_ip))
                                {
                                    var items = new List<MachineNameItem>();
                                    try
                                    {
                                        // The probe returns the MAC address and size, or null.
                                        // With null, the item gets an empty MAC and the size
                                        // enum's zero value.
                                        var macto_ip = await ReachableDevices.CheckHostIsCyreRaMachine(cyrera_machine_ip, true);
                                        var item = new CraftingMachinesItem() { mDNSName = "", LastKnownIPAddress = cyrera_machine_ip, MacAddress = macto_ip?.Item1 ?? "", AccessPointName = ChosenCutterAP, ConnectionType = CraftingMachineConnectionType.wifi, MachineSize = (CraftingMachineSize)(macto_ip?.Item2 ?? 0) };
                                        items.Add(new MachineNameItem()
                                        {
                                            Name = item.AccessPointName,
                                            IsSelected = false,
                                            MachineItem = item
                                        });
                                    }
                                    finally
                                    {
                                        // The finally publishes the one-item list and selects its
                                        // entry, which OnApplyNewConnection_mDNS later reads as
                                        // _selectedMachineNameItem.
                                        MachineNameItems = items.ToArray();
                                        var first = MachineNameItems.First();
                                        _selectedMachineNameItem = first;
                                        SaveMachineName = first.MachineItem.MachineName ?? first.MachineItem.AccessPointName;
                                    }
                                }
                                else
                                {
                                    // Cutter not found on the home network: an alert, then
                                    // ScanUnsuccesful, returning before the button refresh at the
                                    // end.
                                    await _pageDialogService?.DisplayAlertAsync(
                                           _i18n.GetString2(LanguageKeys.common_label_alert, "alert"),
                                           _i18n.GetString2(LanguageKeys.crafting_new_connection_cant_find_cutter_info, "Can't find the cutter within the network"),
                                           _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                                    VisiblePage = NewConnectionPage.ScanUnsuccesful;
                                    return;
                                }
                            }
                            VisiblePage = NewConnectionPage.SaveMachine;
                        }
                        else
                        {
                            VisiblePage = NewConnectionPage.SaveMachine;
                        }
                        break;
                    }

                case NewConnectionPage.WifiSetUpMenu:
                    {
                        VisiblePage = NewConnectionPage.WifiSetUpMenu;
                        break;
                    }

                // On Apple platforms, the Wi-Fi connector from the app's service provider is asked
                // for location permission as soon as the reset page shows, ahead of the SSID reads
                // in later steps.
                case NewConnectionPage.ResetMachine:
                    {
                        VisiblePage = NewConnectionPage.ResetMachine;
                        if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) ||
                            DeviceInfo.Platform.Equals(DevicePlatform.iOS))
                        {
                            var wifiConnector = Application.Current.Handler.MauiContext.Services.GetService<NetworkConnection.IWifiConnector>();
                            wifiConnector.ObtainPermissionToLocationIfNeeded();
                        }
                        break;
                    }

                // Only reachable from ResetMachine or OtherWiFiNetwork; any other origin throws.
                // With permission, iOS and MacCatalyst go to manual entry on OtherWiFiNetwork, iOS
                // prefilled with the current SSID. Android and WinUI scan for 2.4 GHz networks and
                // let ScanWiFiForEnterSSIDPage pick the page. Without permission, WinUI, iOS and
                // Android show an error and stay; every other case falls through to
                // OtherWiFiNetwork.
                case NewConnectionPage.EnterSSIDAndPassword:
                    if (PreviousPage == NewConnectionPage.ResetMachine || PreviousPage == NewConnectionPage.OtherWiFiNetwork)
                    {
                        if (await CheckPermissionToLocationAsync())
                        {
                            if (DeviceInfo.Platform.Equals(DevicePlatform.iOS))
                            {
                                // An empty SSID means the current network could not be read; this
                                // branch then shows the location-permission error.
                                var updated_defaultNetworkSSID = await FindCurrentNetworkSSIDAsync();

                                if (!string.IsNullOrEmpty(updated_defaultNetworkSSID))
                                {
                                    WiFiSSID = updated_defaultNetworkSSID;
                                }

                                try
                                {
                                    if (updated_defaultNetworkSSID != null &&
                                        updated_defaultNetworkSSID.Length > 0 &&
                                        !string.IsNullOrWhiteSpace(updated_defaultNetworkSSID))
                                    {
                                        WiFiSSID = updated_defaultNetworkSSID;
                                        VisiblePage = NewConnectionPage.OtherWiFiNetwork;
                                    }
                                    else
                                    {
                                        await _dialog.DisplayAlertAsync(
                                            _i18n.GetString2(LanguageKeys.dialog_error_title, "Error"),
                                            _i18n.GetString2(LanguageKeys.location_and_wifi_error, "Make sure the app has the permission to access your location"),
                                            _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                                    }
                                    break;
                                }
                                catch (Exception tEx)
                                {
                                    // An exception skips the break, so control falls out of the
                                    // platform chain to the OtherWiFiNetwork assignment after it.
                                    Console.WriteLine("Exception: " + tEx.Message);
                                }
                            }
                            else if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
                            {
                                try
                                {
                                    VisiblePage = NewConnectionPage.OtherWiFiNetwork;
                                    break;
                                }
                                catch (Exception tEx)
                                {
                                    Console.WriteLine("Exception: " + tEx.Message);
                                }
                            }
                            else if (DeviceInfo.Platform.Equals(DevicePlatform.Android))
                            {
                                var updated_defaultNetworkSSID = await FindCurrentNetworkSSIDAsync();
                                try
                                {
                                    // Besides empty values, the placeholder Android reports when
                                    // the SSID cannot be read is rejected.
                                    if (updated_defaultNetworkSSID != null &&
                                        updated_defaultNetworkSSID.Length > 0 &&
                                        !string.IsNullOrWhiteSpace(updated_defaultNetworkSSID) &&
                                        updated_defaultNetworkSSID != "<unknown ssid>")
                                    {
                                        // Found the default network
                                        WiFiSSID = updated_defaultNetworkSSID;
                                        VisiblePage = await ScanWiFiForEnterSSIDPage();
                                    }
                                    else
                                    {
                                        await _dialog.DisplayAlertAsync(
                                            _i18n.GetString2(LanguageKeys.dialog_error_title, "Error"),
                                            _i18n.GetString2(LanguageKeys.location_and_wifi_error, "Make sure the app has the permission to access your location"),
                                            _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                                    }
                                    break;
                                }
                                catch (Exception tEx)
                                {
                                    Console.WriteLine("Exception: " + tEx.Message);
                                }
                            }
                            else if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
                            {
                                var updated_defaultNetworkSSID = await FindCurrentNetworkSSIDAsync();
                                try
                                {
                                    if (updated_defaultNetworkSSID != null &&
                                        updated_defaultNetworkSSID.Length > 0 &&
                                        !string.IsNullOrWhiteSpace(updated_defaultNetworkSSID))
                                    {
                                        // Found the default network
                                        WiFiSSID = updated_defaultNetworkSSID;
                                        var page = await ScanWiFiForEnterSSIDPage();
                                        VisiblePage = page;
                                    }
                                    else
                                    {
                                        await _dialog.DisplayAlertAsync(
                                            _i18n.GetString2(LanguageKeys.dialog_error_title, "Error"),
                                            _i18n.GetString2(LanguageKeys.location_and_wifi_error, "Make sure the app has the permission to access your location"),
                                            _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                                    }
                                    break;
                                }
                                catch (Exception tEx)
                                {
                                    Console.WriteLine("Exception: " + tEx.Message);
                                }
                            }
                        }
                        else if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI) ||
                            DeviceInfo.Platform.Equals(DevicePlatform.iOS) ||
                            DeviceInfo.Platform.Equals(DevicePlatform.Android))
                        {
                            await _dialog.DisplayAlertAsync(
                                _i18n.GetString2(LanguageKeys.dialog_error_title, "Error"),
                                _i18n.GetString2(LanguageKeys.location_and_wifi_error, "Make sure the app has the permission to access your location"),
                                _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                            break;
                        }
                        VisiblePage = NewConnectionPage.OtherWiFiNetwork;
                    }
                    else
                    {
                        throw new NotImplementedException("Unexpected EnterSSIDAndPassword case.");
                    }
                    break;

                // Arriving from EnterSSIDAndPassword, the current network's SSID is copied into
                // WiFiSSID as a starting value. It is empty when the device is on no Wi-Fi.
                case NewConnectionPage.OtherWiFiNetwork:
                    {
                        if (PreviousPage == NewConnectionPage.EnterSSIDAndPassword)
                        {
                            var updated_defaultNetworkSSID = await FindCurrentNetworkSSIDAsync();

                            WiFiSSID = updated_defaultNetworkSSID;
                        }
                        VisiblePage = NewConnectionPage.OtherWiFiNetwork;
                    }
                    break;
                // Provisioning step, run while the device is on the machine's access point. It
                // needs location permission, a machine answering at the default access point
                // address and, when WiFiSSID is set, a successful credential push. Any failure
                // returns with the page unchanged; only the push failure shows a message.
                case NewConnectionPage.ConnectUsualWiFi:
                    {
                        // check permission
                        if (!await CheckPermissionToLocationAsync())
                            return;

                        bool isConnectedToCutterAP = false;
                        int allowance = 5;
                        // The loop runs attempt 1 to 4, so there are at most four probes, back to
                        // back with no pause between them.
                        for (int attempt = 1; attempt < allowance; ++attempt)
                        {
                            var macto_ip = await ReachableDevices.CheckHostIsCyreRaMachine(CutterConstants.CutterDefaultAccessPointIP, false);
                            if (macto_ip != null)
                            {
                                isConnectedToCutterAP = true;
                                break;
                            }
                        }
                        if (!isConnectedToCutterAP)
                        {
                            return;
                        }

                        // Since the default address answered, the network the device is on is
                        // taken as the cutter access point and remembered for the save step.
                        var cutter_ssid = await FindCurrentNetworkSSIDAsync();
                        ChosenCutterAP = cutter_ssid;

                        // Without a home SSID the credential push is skipped and the page is shown
                        // directly.
                        if (!string.IsNullOrEmpty(WiFiSSID))
                        {
                            // Switch connectivity 
                            var EnterMachineAddressText = CutterConstants.CutterDefaultAccessPointIP; // Machine address
                            var lastIpSection = "0";
                            var cyrera_machine_ip = EnterMachineAddressText;
                            // The credential format is chosen from the probed size. 20- and
                            // 24-inch machines, and machines that give no probe answer, use the
                            // encrypted exchange.
                            var useEncryptedMethod = await IsNewTypeCyreRaMachine(cyrera_machine_ip);
                            var (ok, errorMessage) = await SwitchCutterToLocalWiFi(WiFiSSID, WiFiPassword, lastIpSection, cyrera_machine_ip, useEncryptedMethod, _i18n);
                            if (!ok)
                            {
                                await _pageDialogService?.DisplayAlertAsync(
                                    _i18n.GetString2(LanguageKeys.common_label_alert, "alert"),
                                    errorMessage,
                                    _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                                return;
                            }

                            await Task.Delay(2000);
                        }

                        VisiblePage = NewConnectionPage.ConnectUsualWiFi;
                    }
                    break;
                case NewConnectionPage.ConnectMachineWiFi:
                    {
                        VisiblePage = NewConnectionPage.ConnectMachineWiFi;
                        break;
                    }
                case NewConnectionPage.PlugInUSBCable:
                    VisiblePage = NewConnectionPage.PlugInUSBCable;
                    break;
                case NewConnectionPage.ScanUnsuccesful:
                    VisiblePage = NewConnectionPage.ScanUnsuccesful;
                    break;
                case NewConnectionPage.EnterIPManually:
                    {
                        VisiblePage = NewConnectionPage.EnterIPManually;
                        break;
                    }
                case NewConnectionPage.UseMachineScreen:
                    VisiblePage = NewConnectionPage.UseMachineScreen;
                    break;
            }
            BumpBackButtonVisibility();
        }

        /// <summary>
        /// Lists nearby 2.4 GHz networks, repeating the collection for as long as the user answers
        /// try again; cancel returns WifiSetUpMenu. The SSID list is filled and
        /// EnterSSIDAndPassword returned when the current network was seen or at least one
        /// non-cutter network exists. Otherwise the user types the network on OtherWiFiNetwork.
        /// Example: ssids are Home and one cutter, and apNames holds that cutter, so 2 − 1 = 1 &gt;
        /// 0 gives EnterSSIDAndPassword.
        /// </summary>
        async Task<NewConnectionPage> ScanWiFiForEnterSSIDPage()
        {
            string defaultNetworkSSID = await FindCurrentNetworkSSIDAsync();

            var (ssids, apNames, joinResult) = await CollectWiFi2GHzNetworkSSIDs();
            while (joinResult == CollectWiFiResult.tryAgain)
            {
                (ssids, apNames, joinResult) = await CollectWiFi2GHzNetworkSSIDs();
            }
            if (joinResult == CollectWiFiResult.cancel)
            {
                return NewConnectionPage.WifiSetUpMenu;
            }

            if (ssids.Contains(defaultNetworkSSID))
            {
                // Found the default network

                var ret = await PopulateSSIDsInEnterSSIDPasswordPage(ssids, defaultNetworkSSID);
                return NewConnectionPage.EnterSSIDAndPassword;
            }
            else if ((ssids.Length - apNames.Length) > 0)
            {
                var ret = await PopulateSSIDsInEnterSSIDPasswordPage(ssids, defaultNetworkSSID);
                return NewConnectionPage.EnterSSIDAndPassword;
            }
            else
            {
                return NewConnectionPage.OtherWiFiNetwork;
            }
        }

        /// <summary>
        /// All four parts must be non-blank, else an alert and no move. The parts are joined as
        /// typed, so 192, 168, 1 and 20 give 192.168.1.20. The host check then runs under the
        /// spinner, and its result is kept for OnApplyNewConnection_ByIP.
        /// </summary>
        async Task ValidateIPAddressAndContinue()
        {
            if (string.IsNullOrWhiteSpace(IpAddressPartOne) ||
                string.IsNullOrWhiteSpace(IpAddressPartTwo) ||
                string.IsNullOrWhiteSpace(IpAddressPartThree) ||
                string.IsNullOrWhiteSpace(IpAddressPartFour))
            {
                await _pageDialogService?.DisplayAlertAsync(
                    _i18n.GetString2(LanguageKeys.common_label_alert, "alert"),
                    _i18n.GetString2(LanguageKeys.crafting_new_connection_enter_valid_ip_info, "Please enter valid ip address "),
                    _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                return;
            }


            var ipAddress = $"{IpAddressPartOne}.{IpAddressPartTwo}.{IpAddressPartThree}.{IpAddressPartFour}";
            if (ipAddress != null)
            {
                (string, CraftingMachineSize)? MachineID = null;
                using (new ScopeGuard(
                    () => AdjustSpinnerCounterOnMainThread(SpinnerIncrement.plus1),
                    () => AdjustSpinnerCounterOnMainThread(SpinnerIncrement.minus1)))
                {
                    MachineID = await ReachableDevices.CheckHostIsCyreRaMachine(ipAddress, true);

                    // The default of a nullable tuple is null, so a failed probe clears the
                    // previous result.
                    _lastManualIPAddressScanResult = MachineID.HasValue ? (MachineID.Value.Item1, MachineID.Value.Item2, ipAddress) : default;
                }
                // A machine answered. The proposed name comes from its MAC address when known,
                // else a fixed name for 16-inch machines, else the current SaveMachineName stays.
                if (MachineID != null)
                {
                    if (MachineID.Value.Item1 != null)
                    {
                        var item = new CraftingMachinesItem() { MacAddress = MachineID.Value.Item1 };
                        item.SetAccessPointNameFromMacAddress();
                        SaveMachineName = item.AccessPointName;
                    }
                    else if (MachineID.Value.Item2 == CraftingMachineSize._c16inch)
                    {
                        SaveMachineName = "CyreRa_C16";
                    }
                    VisiblePage = NewConnectionPage.SaveMachine;
                }
                else
                {
                    var ipAddressString = _i18n.GetStringFormat(LanguageKeys.crafting_new_connection_Momento_machine_found_info, "No Momento machine was found using this IP Address {0}", ipAddress);
                    var tryAgainString = _i18n.GetString2(LanguageKeys.common_label_try_again, "Try again");
                    var connectWifiString = _i18n.GetString2(LanguageKeys.crafting_new_connection_connect_to_wifi_machine, "connect to wifi machine");
                    // The first button, try again, keeps the user on EnterIPManually; the second
                    // moves to WifiSetUpMenu.
                    if (!await _pageDialogService.DisplayAlertAsync(
                        "",
                        ipAddressString,
                        tryAgainString, connectWifiString))
                    {
                        VisiblePage = NewConnectionPage.WifiSetUpMenu;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a guard that adds the counter's current value n once more as its scope opens and
        /// removes n again as it closes; at zero or below it does nothing. Example: a counter of 1
        /// becomes 2 inside the scope and returns to 1 after it. Each step is posted to the main
        /// thread, so the counter changes shortly after the calls, not at once.
        /// </summary>
        private ScopeGuard MakeScopeGuardToUnhideAndRevertSpinner()
        {
            var oldValue = _spinnerCounter;
            if (oldValue <= 0)
            {
                return new ScopeGuard(
                    () => { },
                    () => { });
            }
            return new ScopeGuard(
                () =>
                {
                    for (int i = 0; i < oldValue; i++)
                    {
                        AdjustSpinnerCounterOnMainThread(SpinnerIncrement.plus1);
                    }
                },
                () =>
                {
                    for (int i = 0; i < oldValue; i++)
                    {
                        AdjustSpinnerCounterOnMainThread(SpinnerIncrement.minus1);
                    }
                });
        }

        /// <summary>
        /// Posts the change to the main thread and returns at once. Interlocked keeps each step
        /// atomic, and its returned value decides visibility, so overlapping operations nest.
        /// Example: two running scans take the counter to 2, and the spinner hides only after both
        /// finish. Any other enum value throws on the main thread.
        /// </summary>
        private void AdjustSpinnerCounterOnMainThread(SpinnerIncrement operation)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                int newValue;
                switch (operation)
                {
                    case SpinnerIncrement.plus1:
                        newValue = Interlocked.Increment(ref _spinnerCounter);
                        break;
                    case SpinnerIncrement.minus1:
                        newValue = Interlocked.Decrement(ref _spinnerCounter);
                        break;
                    default:
                        throw new NotSupportedException();
                }
                IsShowingScanningSpinner = newValue > 0;
            });
        }

        /// <summary>
        /// Choices on the SSID page. PopulateSSIDsInEnterSSIDPasswordPage replaces the list, and
        /// taps flip IsSelected on its entries in place.
        /// </summary>
        public List<SSIDEntry> SSIDs
        {
            get { return _SSIDs; }
            set { SetProperty(ref _SSIDs, value); }
        }

        public ICommand SSIDEntryTappedCommand
        {
            get { return new Command((item) => OnSSIDEntryTappedCommand(item)); }
        }

        /// <summary>
        /// Single selection: the tapped entry, matched by reference, is selected and every other
        /// entry cleared. Parameters that are not SSIDEntry are ignored.
        /// </summary>
        void OnSSIDEntryTappedCommand(object item)
        {
            if (item is SSIDEntry ssidEntry)
            {
                foreach (var ssid in SSIDs)
                {
                    ssid.IsSelected = ssid == ssidEntry;
                }
            }
        }
        /// <summary>
        /// SSID of the cutter access point being set up. PopulateSSIDsInEnterSSIDPasswordPage picks
        /// it from a scan, and the ConnectUsualWiFi step records it. Null or empty means none, and
        /// the continue handlers then skip the automatic switch.
        /// </summary>
        public string ChosenCutterAP
        {
            get { return _ChosenCuterAP; }
            set { SetProperty(ref _ChosenCuterAP, value); }
        }

        /// <summary>
        /// Full automatic move of one machine onto the home network. Missing permission, or failing
        /// to join its access point, returns ConnectMachineWiFi. Otherwise
        /// SwitchMachineToWiFiNetwork runs, and its status maps to SaveMachine, ResetMachine or
        /// ScanUnsuccesful. The network binding is released on every exit, before the spinner guard
        /// is disposed.
        /// </summary>
        async Task<NewConnectionPage> ProcessSwitchMachineToWiFiNetwork(string machineAP_SSID)
        {
            using var spinnerScope = new ScopeGuard(
                () => AdjustSpinnerCounterOnMainThread(SpinnerIncrement.plus1),
                () => AdjustSpinnerCounterOnMainThread(SpinnerIncrement.minus1));

            using var networkBindingScope = new ScopeGuard(
                () => { },
                () => { NetworkUtilities.ReleaseNetworkBinding(); });

            var nextPage = NewConnectionPage.Unknown;
            // Check if we have permission to get the current SSIDs
            if (!await EnsureHavePermissionToLocation())
            {
                return NewConnectionPage.ConnectMachineWiFi;
            }

            if (!await SwitchDeviceToCutterIfNecessary(machineAP_SSID, true))
            {
                return NewConnectionPage.ConnectMachineWiFi;
            }

            (string cyrera_machine_ip, ScanMachineIPStatus status) = await SwitchMachineToWiFiNetwork(machineAP_SSID);

            switch (status)
            {
                case ScanMachineIPStatus.success:
                    {
                        var items = new List<MachineNameItem>();
                        try
                        {
                            // On success a one-item list is built from the located address and
                            // labelled with ChosenCutterAP. The finally publishes it and selects
                            // its entry for the save step.
                            var macto_ip = await ReachableDevices.CheckHostIsCyreRaMachine(cyrera_machine_ip, true);
                            var item = new CraftingMachinesItem() { mDNSName = "", LastKnownIPAddress = cyrera_machine_ip, MacAddress = macto_ip?.Item1 ?? "", AccessPointName = ChosenCutterAP, ConnectionType = CraftingMachineConnectionType.wifi, MachineSize = (CraftingMachineSize)(macto_ip?.Item2 ?? 0) };
                            items.Add(new MachineNameItem()
                            {
                                Name = item.AccessPointName,
                                IsSelected = false,
                                MachineItem = item
                            });
                        }
                        finally
                        {
                            MachineNameItems = items.ToArray();
                            var first = MachineNameItems.First();
                            _selectedMachineNameItem = first;
                            SaveMachineName = first.MachineItem.MachineName ?? first.MachineItem.AccessPointName;
                        }

                        nextPage = NewConnectionPage.SaveMachine;
                        break;
                    }
                case ScanMachineIPStatus.failedTryAgain:
                    nextPage = NewConnectionPage.ResetMachine;
                    break;
                case ScanMachineIPStatus.failedGiveup:
                    nextPage = NewConnectionPage.ScanUnsuccesful;
                    break;
            }
            return nextPage;
        }

        public ICommand OtherNetworksContinueCmd =>
            new AsyncRelayCommand(() => OnOtherNetworksContinue());

        /// <summary>
        /// Handles manual network entry; SSID and password must both be non-blank. Outside iOS and
        /// MacCatalyst, the device first joins that network to test the credentials, waiting 5 s
        /// before and 10 s after, all under the spinner; Apple platforms skip the test. With no
        /// cutter access point chosen it moves to ConnectMachineWiFi; otherwise the automatic
        /// switch runs and its page is shown.
        /// </summary>
        async Task OnOtherNetworksContinue()
        {
            // Whitespace-only values count as empty.
            if (string.IsNullOrEmpty(WiFiSSID) || WiFiSSID.Trim().Equals(""))
            {
                await _pageDialogService?.DisplayAlertAsync(
                    _i18n.GetString2(LanguageKeys.common_label_alert, "alert"),
                    _i18n.GetString2(LanguageKeys.crafting_machine_wifi_network_name_empty_message, "Network name (SSID) cannot be empty. Please enter a network name"),
                    _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                return;
            }

            if (string.IsNullOrEmpty(WiFiPassword) || WiFiPassword.Trim().Equals(""))
            {
                await _pageDialogService?.DisplayAlertAsync(
                    _i18n.GetString2(LanguageKeys.common_label_alert, "alert"),
                    _i18n.GetString2(LanguageKeys.crafting_machine_wifi_password_empty_message, "Wi-Fi password cannot be empty. Please enter a password"),
                    _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                return;
            }

            if (
                !(DeviceInfo.Platform.Equals(DevicePlatform.iOS) ||
                DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst)))
            {
                // Test the wifi SID and its password
                using var spinnerScope = new ScopeGuard(
                    () => AdjustSpinnerCounterOnMainThread(SpinnerIncrement.plus1),
                    () => AdjustSpinnerCounterOnMainThread(SpinnerIncrement.minus1));

                await Task.Delay(5000);
                if (!await ConnectAndVerifyWifiCredentials(WiFiSSID, WiFiPassword))
                {
                    await _pageDialogService?.DisplayAlertAsync(
                        _i18n.GetString2(LanguageKeys.common_label_alert, "alert"),
                        _i18n.GetString2(LanguageKeys.wifi_ssid_password_incorrect_message, "The Wi-Fi SSID or password is incorrect. Please check and try again."),
                        _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK")
                    );
                    return;
                }
                await Task.Delay(10000);
            }

            if (string.IsNullOrEmpty(ChosenCutterAP))
            {
                VisiblePage = NewConnectionPage.ConnectMachineWiFi;
                BumpBackButtonVisibility();
                return;
            }

            var result = await ProcessSwitchMachineToWiFiNetwork(ChosenCutterAP);
            if (result != NewConnectionPage.Unknown)
            {
                VisiblePage = result;
                BumpBackButtonVisibility();
                return;
            }

            VisiblePage = NewConnectionPage.OtherWiFiNetwork;
            BumpBackButtonVisibility();
        }

        /// <summary>
        /// Continue on the SSID list. The first selected entry becomes WiFiSSID, and with none
        /// selected the method returns silently. After the password check, the credentials are
        /// tested under the spinner with 5 s and 10 s waits. With a chosen cutter access point the
        /// automatic switch picks the page. Otherwise PreviousPage decides: PlugInUSBCable leads to
        /// SaveMachine, ResetMachine to ConnectMachineWiFi, and any other origin stays put.
        /// </summary>
        async Task OnEnterSSIDAndPasswordContinueAsync()
        {
            var nextPage = NewConnectionPage.Unknown;
            // Cleared first, so a list with nothing selected cannot reuse an earlier SSID.
            WiFiSSID = null;
            foreach (var ssid in SSIDs)
            {
                if (ssid.IsSelected)
                {
                    WiFiSSID = ssid.Name;
                    break;
                }
            }
            if (string.IsNullOrEmpty(WiFiSSID))
            {
                return;
            }

            if (string.IsNullOrEmpty(WiFiPassword) || WiFiPassword.Trim().Equals(""))
            {
                await _pageDialogService?.DisplayAlertAsync(
                    _i18n.GetString2(LanguageKeys.common_label_alert, "alert"),
                    _i18n.GetString2(LanguageKeys.crafting_machine_wifi_password_empty_message, "Wi-Fi password cannot be empty. Please enter a password"),
                    _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                return;
            }

            using (var spinnerScope = new ScopeGuard(
                () => AdjustSpinnerCounterOnMainThread(SpinnerIncrement.plus1),
                () => AdjustSpinnerCounterOnMainThread(SpinnerIncrement.minus1)))
            {
                await Task.Delay(5000);
                if (!await ConnectAndVerifyWifiCredentials(WiFiSSID, WiFiPassword))
                {
                    await _pageDialogService?.DisplayAlertAsync(
                        _i18n.GetString2(LanguageKeys.common_label_alert, "alert"),
                        _i18n.GetString2(LanguageKeys.wifi_ssid_password_incorrect_message, "The Wi-Fi SSID or password is incorrect. Please check and try again."),
                        _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK")
                    );
                    return;
                }
                await Task.Delay(10000);

                if (!string.IsNullOrEmpty(ChosenCutterAP))
                {
                    nextPage = await ProcessSwitchMachineToWiFiNetwork(ChosenCutterAP);
                }
                else
                {
                    switch (PreviousPage)
                    {
                        case NewConnectionPage.PlugInUSBCable:
                            nextPage = NewConnectionPage.SaveMachine;
                            break;
                        case NewConnectionPage.ResetMachine:
                            {
                                nextPage = NewConnectionPage.ConnectMachineWiFi;
                                break;
                            }
                    }
                }

                if (nextPage == NewConnectionPage.Unknown)
                    return;

                // This path bypasses OnNextPage, so PreviousPage and the button refresh are
                // handled here.
                PreviousPage = VisiblePage;
                VisiblePage = nextPage;
                BumpBackButtonVisibility();
            }
        }

        async void UnknownPage()
        {
            await _pageDialogService?.DisplayAlertAsync(
                _i18n.GetString2(LanguageKeys.common_label_alert, "alert"),
                "Not yet implemented",
                _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
        }

        /// <summary>
        /// Flips the password mask and refocuses the control passed as parameter when it is a
        /// VisualElement.
        /// </summary>
        void OnTogglePasswordVisible(object passwordEntryControl)
        {
            ShouldObscurePassword = !ShouldObscurePassword;
            if (passwordEntryControl is VisualElement ctrl)
            {
                ctrl.Focus();
            }
        }

        /// <summary>
        /// Chooses how to save from the most recent origin page in the history. The scan and Wi-Fi
        /// routes, which leave a selected MachineNameItem, use the mDNS path. EnterIPManually uses
        /// the stored probe result, and PlugInUSBCable makes a USB entry. Example: a history with
        /// ScanSuccessful and later EnterIPManually, then SaveMachine, takes the IP path. With none
        /// of these pages visited, nothing happens.
        /// </summary>
        void OnApplyNewConnection()
        {
            var from = MostRecentPageOf(
                NewConnectionPage.ScanSuccessful,
                NewConnectionPage.EnterSSIDAndPassword,
                NewConnectionPage.EnterIPManually,
                NewConnectionPage.ConnectUsualWiFi,
                NewConnectionPage.PlugInUSBCable
            );
            if (from != null)
            {
                switch (from.Value)
                {
                    case NewConnectionPage.ScanSuccessful:
                    case NewConnectionPage.EnterSSIDAndPassword:
                    case NewConnectionPage.ConnectUsualWiFi:
                        {
                            OnApplyNewConnection_mDNS();
                            break;
                        }
                    case NewConnectionPage.EnterIPManually:
                        {
                            OnApplyNewConnection_ByIP();
                            break;
                        }
                    case NewConnectionPage.PlugInUSBCable:
                        {
                            OnApplyNewConnection_USB();
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Saves the selected machine. A Clone of its item takes the typed name when one is given.
        /// The value AddOrMergeMachine returns becomes the default machine and is passed back under
        /// NewMachineResultKey. Failures are shown with the exception message.
        /// </summary>
        void OnApplyNewConnection_mDNS()
        {
            try
            {
                CraftingMachinesItem newItem = _selectedMachineNameItem.MachineItem.Clone();
                if (!string.IsNullOrEmpty(SaveMachineName))
                {
                    newItem.MachineName = SaveMachineName;
                }
                newItem = _craftingMachinesService.AddOrMergeMachine(newItem);
                _craftingMachinesService.SetDefaultMachine(newItem);
                _navigation.GoBackAsync(new Dictionary<string, object>
                {
                    [NewMachineResultKey] = newItem
                });
            }
            catch (Exception ex)
            {
                _ = _pageDialogService?.DisplayAlertAsync(
                    _i18n.GetString2(LanguageKeys.dialog_error_title, "Error"),
                    ex.Message,
                    _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
            }
        }

        /// <summary>
        /// Builds a Wi-Fi entry from the last manual probe, using its MAC, size and address. The
        /// access point name is derived from the MAC, and the typed name is applied when present.
        /// The entry is then stored, made default and passed back like the other apply paths.
        /// </summary>
        void OnApplyNewConnection_ByIP()
        {
            try
            {
                // This is used by the older method by adding a new connection with manual IP entry.
                var macaddress = _lastManualIPAddressScanResult.Value.MacAddress;
                var size = _lastManualIPAddressScanResult.Value.Size;
                var ipAddress = _lastManualIPAddressScanResult.Value.IPAddress;
                CraftingMachinesItem newItem = new CraftingMachinesItem()
                {
                    MacAddress = macaddress,
                    MachineSize = size,
                    ConnectionType = CraftingMachineConnectionType.wifi,
                    LastKnownIPAddress = ipAddress
                };
                newItem.SetAccessPointNameFromMacAddress();
                if (!string.IsNullOrEmpty(SaveMachineName))
                {
                    newItem.MachineName = SaveMachineName;
                }
                newItem = _craftingMachinesService.AddOrMergeMachine(newItem);
                _craftingMachinesService.SetDefaultMachine(newItem);
                _navigation.NavigateBackAsync(new Dictionary<string, object>
                {
                    [NewMachineResultKey] = newItem
                });
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Raises change for every button-bound property computed from VisiblePage. Call it after
        /// each direct VisiblePage change, or the buttons keep their old state. ContinueHelpID and
        /// ContinueParameter are not raised here.
        /// </summary>
        private void BumpBackButtonVisibility()
        {
            RaisePropertyChanged(nameof(CanGoBack));
            RaisePropertyChanged(nameof(BackButtonVisible));
            RaisePropertyChanged(nameof(CancelButtonVisible));
            RaisePropertyChanged(nameof(CanContinue));
            RaisePropertyChanged(nameof(CanFinish));
        }

        /// <summary>
        /// Matches the lowercase platform name. MacCatalyst and WinUI start as available; Android,
        /// iOS and any other platform start as unavailable.
        /// </summary>
        private static bool InitialIsUsbAvailableState()
        {
            switch (DeviceInfo.Platform.ToString().ToLower())
            {
                case "maccatalyst":
                    return true;
                case "winui":
                    return true;
                case "android":
                case "ios":
                    return false;
            }
            return false;
        }

        string DialogWarningTitle => _i18n.GetString2(LanguageKeys.common_dialog_title_warning, "Warning");

        public bool IsUsbAvailable { get { return _isUsbAvailable; } set { SetProperty(ref _isUsbAvailable, value); } }

        /// <summary>
        /// MacCatalyst is treated as available without probing, and platforms other than WinUI as
        /// unavailable. On WinUI the factory's check races a 3-second delay. If the delay finishes
        /// first the answer is no, so a check taking 5 s yields false. The winning check has
        /// already completed, so reading its result does not block.
        /// </summary>
        async Task InitializeIsUsbAvailable()
        {
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
            {
                IsUsbAvailable = true;
                return;
            }
            else if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
            {
                if (_usbFactory == null)
                {
                    IsUsbAvailable = false;
                    return;
                }
            }
            else
            {
                IsUsbAvailable = false;
                return;
            }

            var delayTask = Task.Delay(TimeSpan.FromSeconds(3));
            var isAvailableTask = _usbFactory.IsAvailable();
            var first = await Task.WhenAny(delayTask, isAvailableTask);
            if (first == delayTask)
            {
                IsUsbAvailable = false;
            }
            else if (first == isAvailableTask)
            {
                IsUsbAvailable = isAvailableTask.GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Continue on the USB page. When PlugInUSBCable is more recent than WifiStart in the
        /// history, a USB connection is opened and asked for its software version. No device or no
        /// reply shows an alert and stays, and an opened device is always closed. On a reply, the
        /// proposed name becomes the localized direct-cable label. The next page follows
        /// PreviousPage: DesktopStart leads to SaveMachine, WifiSetUpMenu to EnterSSIDAndPassword,
        /// anything else stays.
        /// </summary>
        async Task OnPlugInUSBCableContinue()
        {
            var from = MostRecentPageOf(
                NewConnectionPage.PlugInUSBCable,
                NewConnectionPage.WifiStart
            );
            if (from == NewConnectionPage.PlugInUSBCable)
            {
                var device = await _usbFactory.CreateConnection();
                if (device != null)
                {
                    try
                    {
                        // The version request is the reachability check; a null reply counts as no
                        // connection.
                        var response = await device.SendCommandWithResponseAsync(NetworkUtilities.CyreRaCommandWithReply.SoftwareVersion, 0);
                        if (response == null)
                        {
                            await DisplayNoUSBConnectionAlertDialogAsync();
                            return;
                        }
                        SaveMachineName = _i18n.GetString2(LanguageKeys.crafting_machine_canvas_connection_method_direct_usb_cable, "Direct USB Cable");
                    }
                    finally
                    {
                        device.Close();
                    }
                }
                else
                {
                    await DisplayNoUSBConnectionAlertDialogAsync();
                    return;
                }
            }

            var nextPage = NewConnectionPage.Unknown;
            switch (PreviousPage)
            {
                case NewConnectionPage.DesktopStart:
                    {
                        nextPage = NewConnectionPage.SaveMachine;
                        break;
                    }
                case NewConnectionPage.WifiSetUpMenu:
                    {
                        nextPage = NewConnectionPage.EnterSSIDAndPassword;
                        break;
                    }
            }
            if (nextPage == NewConnectionPage.Unknown)
                return;

            PreviousPage = VisiblePage;
            VisiblePage = nextPage;
            BumpBackButtonVisibility();
        }

        /// <summary>
        /// Warning alert for a failed USB check, shown through _dialog with an untranslated OK
        /// button.
        /// </summary>
        async Task DisplayNoUSBConnectionAlertDialogAsync()
        {
            await _dialog.DisplayAlertAsync(
                DialogWarningTitle,
                _i18n.GetString2(LanguageKeys.crafting_machine_usb_connect_to_cutter_popup_display_no_connection_error_message, "Cannot connect with the machine. Please check the USB connection and try again."),
                "OK");
        }

        /// <summary>
        /// Saves a USB machine, ignoring double clicks. IsBusy is raised, followed by a 250 ms
        /// pause, before the entry is built with empty MAC and address and unknown size.
        /// SaveMachineName, when set, replaces the localized direct-cable name. The entry is then
        /// stored, made default and passed back like the other paths.
        /// </summary>
        async void OnApplyNewConnection_USB()
        {
            if (ClickHandler.Instance.IsDoubleClick())
            {
                return;
            }
            try
            {
                IsBusy = true;
                await Task.Delay(250);
                CraftingMachinesItem newItem = new CraftingMachinesItem()
                {
                    MacAddress = "",
                    MachineSize = CraftingMachineSize.unknown,
                    ConnectionType = CraftingMachineConnectionType.usb,
                    LastKnownIPAddress = "",
                    MachineName = _i18n.GetString2(LanguageKeys.crafting_machine_canvas_connection_method_direct_usb_cable, "Direct USB Cable")
                };
                if (!string.IsNullOrEmpty(SaveMachineName))
                {
                    newItem.MachineName = SaveMachineName;
                }
                newItem = _craftingMachinesService.AddOrMergeMachine(newItem);
                _craftingMachinesService.SetDefaultMachine(newItem);
                _navigation.NavigateBackAsync(new Dictionary<string, object>
                {
                    [NewMachineResultKey] = newItem
                });
                IsBusy = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Lazily yields the SSIDs that start with the cutter access point prefix; a null array
        /// yields nothing. Callers enumerate the result more than once, and each pass reruns the
        /// filter.
        /// </summary>
        static IEnumerable<string> FindCutterAP(string[] SSIDs)
        {
            foreach (var ssid in SSIDs ?? new string[] { })
            {
                if (ssid.StartsWith("momento_"))
                    yield return ssid;
            }
        }

        /// <summary>
        /// Outcome of one collection run: success with cutter access points, or the user's answer
        /// after the time limit.
        /// </summary>
        private enum CollectWiFiResult
        {
            cancel,
            tryAgain,
            success
        }

        /// <summary>
        /// Scans repeatedly, 2 s apart after the first try, until a cutter access point appears,
        /// then returns all SSIDs and the cutter ones. Once more than maximumScanTimeInSeconds has
        /// passed without a cutter, the user picks try again or cancel, and both return an empty
        /// cutter list. Ignoring scan time, the default 10 s puts checks at 0, 2, …, 12 s, and the
        /// seventh is the first past the limit.
        /// </summary>
        async Task<(string[], string[], CollectWiFiResult)> CollectWiFi2GHzNetworkSSIDs(double maximumScanTimeInSeconds = 10)
        {
            // scope guard for spinner
            using var spinnerScope = new ScopeGuard(
                () => { AdjustSpinnerCounterOnMainThread(SpinnerIncrement.plus1); },
                () => { AdjustSpinnerCounterOnMainThread(SpinnerIncrement.minus1); });

            await Task.Delay(100);

            // Get the date/time as the start of the scanning
            var startTime = DateTime.Now;

            int attempt = 1;
            while (true)
            {
                if (attempt > 1)
                {
                    await Task.Delay(2000); // pause for 2s, unit in ms
                }
                var ssids = await DetectAvailable2GHzWiFiListAsync(); // This function requires App having permissions.
                ssids = ssids ?? new string[0];

                {
                    // Sorting before and after Distinct leaves a sorted list of unique, non-empty
                    // names.
                    var distinctSSIDs = ssids
                        .OrderBy(x => x)
                        .Distinct()
                        .Where(x => !string.IsNullOrEmpty(x))
                        .OrderBy(x => x)
                        .ToArray();
                    ssids = distinctSSIDs;
                }
                // The error is shown on every empty scan, and the loop keeps going toward the time
                // limit.
                if (ssids.Length == 0)
                {
                    await SSIDScanError(
                        _i18n.GetString2(LanguageKeys.crafting_wificonnect_ssid_scan_error_nothing_found,
                            "The app couldn't find any Wi-Fi routers (SSIDs)"));
                }
                var cutterAPs = FindCutterAP(ssids);
                // Any cutter access point ends the scan at once with success, returning the full
                // list alongside.
                if (cutterAPs.Count() > 0)
                {
                    return (ssids, cutterAPs.ToArray(), CollectWiFiResult.success);
                }
                else
                {
                    var seconds = (DateTime.Now - startTime).TotalSeconds;
                    if (seconds > maximumScanTimeInSeconds)
                    {
                        // While the question is open, the spinner counter is raised by its current
                        // value and restored afterwards.
                        using (MakeScopeGuardToUnhideAndRevertSpinner())
                        {
                            // warning dialog to see if they want to try again
                            var answer = await _pageDialogService.DisplayAlertAsync(
                                "",
                                _i18n.GetString2(LanguageKeys.crafting_new_connection_Momento_machine_hotspot_not_found,
                                    "Your Momento machine hotspot was not found"),
                                _i18n.GetString2(LanguageKeys.common_label_try_again,
                                    "Try again"),
                                _i18n.GetString2(LanguageKeys.emb_btn_cancel,
                                    "cancel")
                              );
                            if (!answer)
                            {
                                return (ssids, Array.Empty<string>().ToArray(), CollectWiFiResult.cancel);
                            }
                            else
                            {
                                return (ssids, Array.Empty<string>().ToArray(), CollectWiFiResult.tryAgain);
                            }
                        }

                    }
                }
                ++attempt;
            }
        }

        /// <summary>
        /// Checks the network-state and when-in-use location grants together, without prompting.
        /// True only when both are Granted.
        /// </summary>
        async Task<bool> HasPermissionToLocationAsync()
        {
            // This function doesn't bring any permission dialog
            var status1 = Permissions.CheckStatusAsync<Permissions.NetworkState>();
            var status2 = Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            await Task.WhenAll(status1, status2);

            var all = new[] { status1.Result, status2.Result};
            bool result = all.All(x => x == PermissionStatus.Granted);
            if (!result)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Blocking form of the same check, waiting on both status tasks.
        /// </summary>
        bool HasPermissionToLocation()
        {
            // This function doesn't bring any permission dialog
            var status1 = Permissions.CheckStatusAsync<Permissions.NetworkState>();
            var status2 = Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            Task.WaitAll(status1, status2);

            var all = new[] { status1.Result, status2.Result};
            bool result = all.All(x => x == PermissionStatus.Granted);
            if (!result)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reflects the outcome of the latest CheckPermissionToLocationAsync call.
        /// </summary>
        public bool CanSearchForSSIDNetworks
        {
            get { return _CanSearchForSSIDNetworks; }

            set { SetProperty(ref _CanSearchForSSIDNetworks, value); }
        }

        /// <summary>
        /// Runs the permission request and publishes its result to CanSearchForSSIDNetworks.
        /// </summary>
        async Task<bool> CheckPermissionToLocationAsync()
        {
            //PermissionStatus can be Unknown, Denied, Disabled, Granted, Restricted
            // Android wipes away the access permission once the app is removed
            bool check = await AskPermissionForWiFiAccessAndPipeAsync();
            CanSearchForSSIDNetworks = check;
            return check;
        }

        /// <summary>
        /// On MacCatalyst, Android and iOS, the Wi-Fi connector is asked to obtain location
        /// permission if needed, and true is returned unconditionally after that call. Other
        /// platforms, WinUI among them, never prompt here and return whether both grants already
        /// exist.
        /// </summary>
        private async Task<bool> AskPermissionForWiFiAccessAndPipeAsync()
        {
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) ||
                    DeviceInfo.Platform.Equals(DevicePlatform.Android) ||
                    DeviceInfo.Platform.Equals(DevicePlatform.iOS))
            {
                var wifiConnector = Application.Current.Handler.MauiContext.Services.GetService<NetworkConnection.IWifiConnector>();
                wifiConnector.ObtainPermissionToLocationIfNeeded();
                return true;
            }
            if (await HasPermissionToLocationAsync())
            {
                return true;
            }

            if (!await HasPermissionToLocationAsync())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the 2.4 GHz SSIDs from NetworkUtilities, or null when the list is empty; the
        /// caller turns null into an empty array.
        /// </summary>
        async Task<string[]> DetectAvailable2GHzWiFiListAsync()
        {
            var availableSSIDlist = await NetworkUtilities.GetAvailableWiFiNetworksAsync2GHzOnly();
            var scanSsidList = availableSSIDlist.ToArray() ?? new string[0];
            if (scanSsidList.Length > 0)
            {
                return scanSsidList.ToArray();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Shows a scan error under a localized title through the dialog service's main-thread
        /// alert.
        /// </summary>
        async Task SSIDScanError(string message)
        {
            await _dialog.DisplayAlertOnMainThreadAsync(
                _i18n.GetString2(LanguageKeys.crafting_wificonnect_ssid_scan_error_title,
                    "Cannot Detect SSID"),
                message,
                _i18n.GetString2(LanguageKeys.emb_btn_ok,
                    "OK"));
        }

        /// <summary>
        /// Variant of SSIDScanError carrying the missing-permission message.
        /// </summary>
        async Task SSIDScanErrorPermissions()
        {
            await SSIDScanError(
                _i18n.GetString2(LanguageKeys.crafting_wificonnect_ssid_scan_error_permissions,
                    "The app doesn't have the required location and/or network permissions"));
        }

        /// <summary>
        /// Splits a scan into home-network choices and cutter access points. Non-cutter SSIDs keep
        /// scan order, except the current network, which goes first and starts selected.
        /// ChosenCutterAP is reset, then a single cutter is taken as is. Several are offered in an
        /// action sheet on Android and iOS, or asked one by one elsewhere, where declining all
        /// leaves null. Example: A, Home, cutterX with Home current gives Home (selected), A, and
        /// chooses cutterX. Always returns true.
        /// </summary>
        async Task<bool> PopulateSSIDsInEnterSSIDPasswordPage(string[] ssids, string defaultNetworkSSID)
        {
            var lists = new List<SSIDEntry>();
            var cutterSSIDList = new List<String>();
            foreach (var ssid in ssids)
            {
                if (!ssid.StartsWith("momento_"))
                {
                    if (ssid == defaultNetworkSSID)
                    {
                        lists.Insert(0, new SSIDEntry() { Name = ssid, IsSelected = true });
                    }
                    else
                    {
                        lists.Add(new SSIDEntry() { Name = ssid, IsSelected = false });
                    }
                }
                else
                {
                    cutterSSIDList.Add(ssid);
                }
            }
            SSIDs = lists;
            ChosenCutterAP = null;
            if (cutterSSIDList.Count == 1)
            {
                ChosenCutterAP = cutterSSIDList.First();
            }
            else if (cutterSSIDList.Count > 1)
            {
                if (DeviceInfo.Platform.Equals(DevicePlatform.Android) || DeviceInfo.Platform.Equals(DevicePlatform.iOS))
                {
                    // The sheet has no cancel or destroy button, and the returned text becomes the
                    // choice as is.
                    var select = await _pageDialogService.DisplayActionSheetAsync($"Multiple cutters detected. Please choose one to set up:",
                    null, null, cutterSSIDList.ToArray());
                    ChosenCutterAP = select;
                }
                else
                {
                    foreach (var cutterAP in cutterSSIDList)
                    {
                        var wantToContinue = await _pageDialogService.DisplayAlertAsync($"Choose among multiple Cutter Access Points", "Use detected Cutter Access Point " + cutterAP.ToString() + " ?",
                               _i18n.GetString2(LanguageKeys.cyvarix_onboarding_continue, "Continue"),
                               _i18n.GetString2(LanguageKeys.common_label_ignore, "Ignore"));
                        if (wantToContinue)
                        {
                            ChosenCutterAP = cutterAP;
                            break;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the first connected SSID, or an empty string when none, and strips surrounding
        /// double quotes, so a quoted "Home" becomes Home.
        /// </summary>
        private static async Task<string> FindCurrentNetworkSSIDAsync()
        {
            string defaultNetworkSSID = "";

            var connectedSSIDList = await NetworkUtilities.GetConnectedWiFiSSIDsAsync();
            var currentSSIDs = connectedSSIDList.ToArray();
            if (currentSSIDs.Length > 0)
            {
                defaultNetworkSSID = currentSSIDs.First();
            }
            return defaultNetworkSSID.TrimStart('\"').TrimEnd('\"');
        }

        async Task<bool> AcceptWiFiCredentialAsync(string wiFiSSID, string wiFiPassword)
        {
            return true;
        }

        /// <summary>
        /// Plain form: the whole comma-separated payload goes out in one SETWIFI text command with
        /// a 3 s timeout. Returns (true, 0) on success, (false, 2) when sending fails and (false,
        /// 6) on an exception. The connection is closed in every case.
        /// </summary>
        private static async Task<(bool, int)> ChangeWiFiWithCredentialNotEncrypted(ICutterConnection connection, string strSSIDPasswordIp)
        {
            try
            {
                string text = $"SETWIFI={strSSIDPasswordIp};";
                if (!await connection.SendAsciiText(text, 3000))
                {
                    return (false, 2);
                }
                return (true, 0);
            }
            catch (Exception ex)
            {
                return (false, 6); // Error connecting to Momento.
            }
            finally
            {
                connection?.Close();
            }
        }
        /// <summary>
        /// Exchange form. It announces the size, then reads the machine's reply and extracts TAB_a
        /// from it. CalculateCommonEncryptKey_s combines TAB_a with the fresh TAB_b into the key
        /// for the payload, and the encrypted payload is sent combined with TAB_B. The announced
        /// size is the payload length plus 32, so a 20-character payload sends SETWIFI=52;. Codes:
        /// 2 announce failed, 3 no reply within 3 s, 4 empty TAB_a, 5 final send failed, 6
        /// exception. The connection is always closed.
        /// </summary>
        private static async Task<(bool, int)> ChangeWiFiWithCredentialEncrypted(ICutterConnection connection, string strSSIDPasswordIp)
        {
            try
            {
                byte[] TAB_b = SetWiFiEncrypted.GenerateAppSecret_b();

                var len = strSSIDPasswordIp.Length + 32;
                string text = $"SETWIFI={len};";
                if (!await connection.SendAsciiText(text, 3000))
                {
                    return (false, 2);
                }

                var bTAB_a = await connection.RecvBytes(3000);
                if (bTAB_a == null)
                {
                    return (false, 3);
                }

                var TAB_a = SetWiFiEncrypted.ObtainAfromMachineReply(ref bTAB_a).Item2;
                if (TAB_a == null || TAB_a.Length == 0)
                {
                    return (false, 4);
                }

                byte[] commonEryptKey = SetWiFiEncrypted.CalculateCommonEncryptKey_s(ref TAB_a, ref TAB_b);

                var encryptedSSIDPasswordIp = SetWiFiEncrypted.EncryptedSSIDPasswordIp(strSSIDPasswordIp, ref commonEryptKey);

                var TAB_B = SetWiFiEncrypted.GenerateAPPtoMachine_B(ref TAB_b);
                var TAB_b_to_machine = SetWiFiEncrypted.Combine(encryptedSSIDPasswordIp, TAB_B);

                if (!await connection.SendBytes(TAB_b_to_machine, 5000))
                {
                    return (false, 5);
                }
                return (true, 0);
            }
            catch(Exception ex)
            {
                return (false, 6); // Error connecting to Momento.
            }
            finally
            {
                connection?.Close();
            }
        }

        /// <summary>
        /// Sends the home Wi-Fi credentials to the machine at the given address. A TCP connection
        /// (2 s timeout) and an RSVER version query must both succeed first. SSID and password are
        /// escaped, then joined as ssid,password,last for the encrypted form or
        /// ssid,wpa/wpa2_tkip,password,last for the plain one. Example: Home, pw and 0 give
        /// Home,pw,0 or Home,wpa/wpa2_tkip,pw,0 when nothing needs escaping. Returns (true, null),
        /// or false with a localized message carrying the helper's error code.
        /// </summary>
        public static async Task<(bool, string)> SwitchCutterToLocalWiFi(
            string EnterSSIDText, 
            string EnterPasswordText, 
            string EnterIpText,
            string EnterMachineAddressText,
            bool useEncryptedMethod,
            II18n i18n)
        {
            string ssid = NetworkUtilities.GetEscapedSSID(EnterSSIDText);
            string password = NetworkUtilities.GetEscapedPassword(EnterPasswordText);
            string lastIpSection = EnterIpText;

            var conn = await CutterConnectionFactory.MakeTCPIPConnection(EnterMachineAddressText, 2000);
            if (conn == null)
            {
                return (false, i18n.GetString2(LanguageKeys.crafting_new_connection_couldnot_make_connection_momento, "Couldn't make connection to Momento"));
            }
            conn.InstallDefaultLoggerIfDebug();
            try
            {
                var cmd_rsver = new CyreRaCommand_RSVER();
                var rsver_result = await conn.SendRecvCmd(cmd_rsver, 2000, 2000);
                if (!rsver_result.Item1)
                {
                    return (false, i18n.GetString2(LanguageKeys.crafting_new_connection_couldnot_get_version_momento, "Couldn't get version of Momento."));
                }
                //ssid, password, ip
                var strSSIDPasswordIp = useEncryptedMethod? $"{ssid},{password},{lastIpSection}" : $"{ssid},wpa/wpa2_tkip,{password},{lastIpSection}";
                (bool commandSuccessful, int errorCode) result;
                if (useEncryptedMethod)
                    result = await ChangeWiFiWithCredentialEncrypted(conn, strSSIDPasswordIp);
                else
                    result = await ChangeWiFiWithCredentialNotEncrypted(conn, strSSIDPasswordIp);
                if (result.commandSuccessful == false)
                {
                    return (false, i18n.GetStringFormat(LanguageKeys.crafting_new_connection_failed_send_wifi_data, "Failed to send the Wi-Fi credentials to the Momento {0}.", result.errorCode));
                }
                return (true, null);
            }
            finally
            {
                // The helpers close the connection too; this finally also covers the early returns
                // above.
                conn?.Close();
            }
        }

        /// <summary>
        /// Joins the network, and if the join is reported as failed, still counts it as success
        /// when the device's SSID, polled for up to about 11 s, already equals the target.
        /// </summary>
        async Task<bool> ConnectDeviceToWiFiWithVerification(string targetWiFiSSID, string targetWiFiPassword)
        {
            var connected = await NetworkUtilities.ConnectWifi(targetWiFiSSID, targetWiFiPassword);

            if (!connected)
            {
                // Check if currently connected to the target network
                if (await ObtainDeviceCurrentNetworkSSID() == targetWiFiSSID)
                {
                    connected = true;
                }
            }
            return connected;
        }

        // Returns true if successful.
        async Task<bool> ConnectAndVerifyWifiCredentials(string targetWiFiSSID, string targetWiFiPassword)
        {
            // Success is only what NetworkUtilities.ConnectWifi reports; unlike
            // ConnectDeviceToWiFiWithVerification, no SSID check follows.
            var connected = await NetworkUtilities.ConnectWifi(targetWiFiSSID, targetWiFiPassword);

            return connected;
        }

        // Returns true if successful.
        async Task<bool> ConnectToCutterAsAccessPoint(string machineAP_SSID, bool allowRepeat)
        {
            var machineAP_Password = "12345678";

            // scope guard for spinner
            using var spinnerScope = new ScopeGuard(
                () => { AdjustSpinnerCounterOnMainThread(SpinnerIncrement.plus1); },
                () => { AdjustSpinnerCounterOnMainThread(SpinnerIncrement.minus1); });

            // One join attempt under the spinner. With allowRepeat, a failure asks Try Again or
            // Cancel and repeats until a join succeeds, or the user cancels, which returns false.
            // Without allowRepeat the single result is returned.
            var result = await ConnectDeviceToWiFiWithVerification(machineAP_SSID, machineAP_Password);

            while (allowRepeat && !result)
            {
                if (await _pageDialogService.DisplayAlertAsync(
                    "",
                    _i18n.GetString2(LanguageKeys.crafting_new_connection_couldnot_connect_momento_machine_hotspot,
                        "Couldn't connect to your Momento machine hotspot"),
                    _i18n.GetString2(LanguageKeys.common_label_try_again,
                        "Try Again"),
                    _i18n.GetString2(LanguageKeys.emb_btn_cancel,
                        "Cancel")
                  ))
                {
                    result = await ConnectDeviceToWiFiWithVerification(machineAP_SSID, machineAP_Password);
                }
                else
                {
                    return false;
                }
            }

            return result;
        }

        /// <summary>
        /// Picks the credential format from the probed size: true for 20- and 24-inch machines,
        /// false for any other size, and true when the probe gets no answer.
        /// </summary>
        private static async Task<bool> IsNewTypeCyreRaMachine(string host)
        {
            var ipchk = await ReachableDevices.CheckHostIsCyreRaMachine(host, true);
            if (ipchk != null)
            {
                var size = ipchk.Value.Item2;
                if (size == CraftingMachineSize._20inch || size == CraftingMachineSize._24inch)
                {
                    return true;
                }
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// One mDNS discovery round. Returns the last known address of the first machine whose
        /// access point name equals the given SSID, or an empty string.
        /// </summary>
        async Task<string> FindMatchingCutterBymDNSAsync(string machineAP_SSID)
        {
            var machines = await CraftingMachineCanvasPageViewModel.FindCutters_mDNS(_zeroconf); // Returns list of all available cutter machines
            foreach (var item in machines)
            {
                if (item.AccessPointName == machineAP_SSID)
                {
                    return item.LastKnownIPAddress;
                }
            }

            return "";
        }

        /// <summary>
        /// Empty when the device lacks zeroconf support. Otherwise up to ten discovery rounds run
        /// under the spinner until one finds the machine, with a 2 ms pause between rounds.
        /// </summary>
        async Task<string> LocateMachineIpAddress_mDNS(string machineAP_SSID)
        {
            var machineIpAddress_mDNS = "";
            if (!_zeroconf.IsSupportedByDevice())
            {
                return machineIpAddress_mDNS;
            }

            using (var spinnerScope = new ScopeGuard(
                () => { AdjustSpinnerCounterOnMainThread(SpinnerIncrement.plus1); },
                () => { AdjustSpinnerCounterOnMainThread(SpinnerIncrement.minus1); }))
            {
                // try up to 10 times
                for (int attempt = 1; string.IsNullOrEmpty(machineIpAddress_mDNS) && attempt <= 10; ++attempt)
                {
                    if (attempt > 1)
                    {
                        await Task.Delay(2);
                    }
                    machineIpAddress_mDNS = await FindMatchingCutterBymDNSAsync(machineAP_SSID);
                }
            }

            return machineIpAddress_mDNS;
        }

        /// <summary>
        /// Prompts only when the grants are missing. The result then comes from
        /// CheckPermissionToLocationAsync, which is true on MacCatalyst, Android and iOS.
        /// </summary>
        async Task<bool> EnsureHavePermissionToLocation()
        {
            if (!await HasPermissionToLocationAsync())
            {
                if (!await CheckPermissionToLocationAsync())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Skips the join when the device is already on that access point.
        /// </summary>
        public async Task<bool> SwitchDeviceToCutterIfNecessary(string machineAP_SSID, bool allowRepeat)
        {
            var defaultNetworkSSID = await FindCurrentNetworkSSIDAsync();
            if (defaultNetworkSSID == machineAP_SSID)
            {
                return true;
            }

            return await ConnectToCutterAsAccessPoint(machineAP_SSID, allowRepeat);
        }

        /// <summary>
        /// Polls the SSID once a second while it is empty. With the default limit of 10 the loop
        /// breaks on its eleventh read, so it gives up after about 11 s and returns an empty
        /// string.
        /// </summary>
        private async Task<string> ObtainDeviceCurrentNetworkSSID(int tryCountLimit = 10)
        {
            var updated_defaultNetworkSSID = await FindCurrentNetworkSSIDAsync();
            int tryCount = 0;
            while (string.IsNullOrEmpty(updated_defaultNetworkSSID))
            {
                await Task.Delay(TimeSpan.FromSeconds(1));
                updated_defaultNetworkSSID = await FindCurrentNetworkSSIDAsync();
                //TimeOut for check fail
                if (++tryCount > tryCountLimit)
                {
                    break;
                }
            }
            return updated_defaultNetworkSSID;
        }

        /// <summary>
        /// Waits one second before every read, so even an immediate answer takes 1 s. Reads
        /// continue while the address is empty, up to 11 reads with the default limit of 10, and
        /// the method returns an empty string if none appears.
        /// </summary>
        private async Task<string> ObtainDeviceCurrentIP(int tryCountLimit = 10)
        {
            string deviceIPAddress = "";
            int tryCount = 0;
            do
            {
                await Task.Delay(TimeSpan.FromSeconds(1));
                deviceIPAddress = ReachableDevices.FindCurrentDeviceIP();
                //TimeOut for check fail
            } while ((++tryCount <= tryCountLimit) && string.IsNullOrEmpty(deviceIPAddress));
            return deviceIPAddress;
        }

        /// <summary>
        /// Moves the machine from its access point onto the home network and finds it there. The
        /// device must still be on machineAP_SSID with an IP address, else failedGiveup.
        /// Credentials go encrypted to the default access point address, and a failure alerts and
        /// gives up. After 2 s the device rejoins WiFiSSID, and having no IP then alerts and
        /// returns failedTryAgain. The machine is then looked up by mDNS under its access point
        /// name; not found, or any exception, gives failedGiveup.
        /// </summary>
        private async Task<(string, ScanMachineIPStatus)> SwitchMachineToWiFiNetwork(string machineAP_SSID)
        {
            try
            {
                using (var spinnerScope = new ScopeGuard(
                    () => { AdjustSpinnerCounterOnMainThread(SpinnerIncrement.plus1); },
                    () => { AdjustSpinnerCounterOnMainThread(SpinnerIncrement.minus1); }))
                {
                    // Check it connected to the middle device
                    var updated_defaultNetworkSSID = await ObtainDeviceCurrentNetworkSSID();

                    if ((updated_defaultNetworkSSID != machineAP_SSID) || string.IsNullOrEmpty(await ObtainDeviceCurrentIP()))
                    {
                        return ("", ScanMachineIPStatus.failedGiveup);
                    }

                    // Form the command list
                    var EnterMachineAddressText = CutterConstants.CutterDefaultAccessPointIP; // Machine address
                    var lastIpSection = "0";
                    var cyrera_machine_ip = EnterMachineAddressText;
                    var useEncryptedMethod = true;
                    var (ok, errorMessage) = await SwitchCutterToLocalWiFi(WiFiSSID, WiFiPassword, lastIpSection, cyrera_machine_ip, useEncryptedMethod, _i18n);
                    if (!ok)
                    {
                        var message1 = "Failed to send command to cutter to switch WiFi network.";
                        await _pageDialogService.DisplayAlertAsync(
                            "",
                            message1,
                            "OK");
                        return ("", ScanMachineIPStatus.failedGiveup);
                    }
                    await Task.Delay(2000);
                    // Whether the device got back onto the network is judged by obtaining an IP
                    // address, not by this call's result.
                    var deviceSSID = await ConnectDeviceToWiFiWithVerification(WiFiSSID, WiFiPassword);
                    if(string.IsNullOrEmpty(await ObtainDeviceCurrentIP()))
                    {
                        var message1 = "Failed to connect device to the specified WiFi network";
                        var message2 = "Please verify the WiFi SSID and password, then try again.";
                        await _pageDialogService.DisplayAlertAsync(
                            message1,
                            message2,
                            "OK");
                        return ("", ScanMachineIPStatus.failedTryAgain);
                    }

                    var cyrera_machine_ip_final = await LocateMachineIpAddress_mDNS(machineAP_SSID);
                    if (!string.IsNullOrEmpty(cyrera_machine_ip_final))
                    {
                        return (cyrera_machine_ip_final, ScanMachineIPStatus.success);
                    }

                }
            }
            catch (Exception)
            {
            }
            return ("", ScanMachineIPStatus.failedGiveup);
        }

        /// <summary>
        /// Null until the first scan or located machine; scans always set an array, possibly empty.
        /// </summary>
        public ICollection<MachineNameItem> MachineNameItems
        {
            get { return _machineNameItems; }
            set { SetProperty(ref _machineNameItems, value); }
        }

        /// <summary>
        /// Proposed by a selection, probe or USB check, then edited by the user. Apply paths use it
        /// when non-empty.
        /// </summary>
        public string SaveMachineName
        {
            get { return _saveMachineName; }
            set { SetProperty(ref _saveMachineName, value); }
        }

        /// <summary>
        /// Raised while the USB entry is being saved.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        /// <summary>
        /// Home network SSID, picked from the list or typed. It is sent to the machine, joined by
        /// the device and compared with the current SSID before the save lookup.
        /// </summary>
        public string WiFiSSID
        {
            get { return _WiFiSSID; }
            set { SetProperty(ref _WiFiSSID, value); }
        }

        public string WiFiPassword
        {
            get { return _WiFiPassword; }
            set { SetProperty(ref _WiFiPassword, value); }
        }

        /// <summary>
        /// Direction passed to AdjustSpinnerCounterOnMainThread.
        /// </summary>
        private enum SpinnerIncrement
        {
            plus1,
            minus1,
        }

        /// <summary>
        /// Result of SwitchMachineToWiFiNetwork. ProcessSwitchMachineToWiFiNetwork maps success to
        /// SaveMachine, failedTryAgain to ResetMachine and failedGiveup to ScanUnsuccesful.
        /// </summary>
        private enum ScanMachineIPStatus
        {
            success,
            failedTryAgain,
            failedGiveup,
        }
        #endregion Actions
    }
}
