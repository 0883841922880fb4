/*
 * Runs a multi-page Wi-Fi setup wizard for a cutting machine. The button commands call
 * OnChangePage, which runs a check or network step tied to the move and then sets VisiblePage.
 * Forward moves do the real work: probing the machine's default address, confirming the entered
 * address answers as a machine, sending the SSID, password and IP section to the machine over an
 * encrypted exchange, confirming the phone is on the chosen network, and locating the machine's
 * new address. Bound properties carry the state between pages, and FinalMachineIPAddress is also
 * stored in preferences. A separate scan command lists nearby networks on Android and lets the
 * user pick one.
 */
using quasaBex.App.Shared.ViewModels;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Cutter;
using NetworkConnection;
using Microsoft.Maui.ApplicationModel;
using System.Net;
using Cyvarix.Crafting.Extensions;
using Microsoft.Maui.Graphics;
using System.Collections.Concurrent;
using System.Net.Sockets;
using CommunityToolkit.Maui.Core;
using System;
using Microsoft.Extensions.DependencyInjection;
using Cyvarix.Crafting.Services;

namespace Cyvarix.Crafting.ViewModels.WIFIConnection
{
    public class WifiConnectionViewModel : ViewModelBase
    {
        private readonly INavigationService _navigation;
        /// <summary>
        /// Only _preferences is accessed with the null-conditional operator. If no preferences
        /// service is supplied, FinalMachineIPAddress is neither loaded nor persisted, while the
        /// other services are used without null checks.
        /// </summary>
        private readonly IPreferences _preferences;
        private readonly IPageDialogService _dialog;
        private readonly II18n _i18n;

        /// <summary>
        /// Evaluated on every access, so each warning dialog fetches its localized title anew.
        /// </summary>
        private string DialogWarningTitle => _i18n.GetString2(LanguageKeys.common_dialog_title_warning, "Warning");

        #region Page Change IU State Machine
        /// <summary>
        /// Set true only around the port scan in SearchForAutoDNSMachine, and reset in that
        /// method's finally block even when the scan throws.
        /// </summary>
        private bool _reconnectIsScanning;

        /// <summary>
        /// If we are currently scanning for the SkyCutter during wi-fi reconnection.
        /// </summary>
        public bool ReconnectIsScanning
        {
            get { return _reconnectIsScanning; }
            set { SetProperty(ref _reconnectIsScanning, value); }
        }
        /// <summary>
        /// The wizard's current page. OnChangePage reads it as the page being left and writes it
        /// only after the move's checks pass.
        /// </summary>
        private WIFIConnectionPage _visiblePage;

        /// <summary>
        /// Each command getter builds a new command instance on every read. The commands hold no
        /// state of their own and only forward to the matching handler.
        /// </summary>
        public ICommand InitiateMachineCancelButtonClick
        {
            get
            {
                return new Command(() => OnInitiateMachineCancelButtonClick());
            }
        }
        public ICommand InitiateMachineNextButtonClick
        {
            get
            {
                // Unlike the other buttons, this one wraps a Task-returning handler in
                // AsyncRelayCommand, which awaits it.
                return new AsyncRelayCommand(() => OnInitiateMachineNextButtonClick());
            }
        }
        public ICommand ConnectMachineWifiPreviousButtonClick
        {
            get
            {
                return new Command(() => OnConnectMachineWifiPreviousButtonClick());
            }
        }
        public ICommand ConnectMachineWifiNextButtonClick
        {
            get
            {
                return new Command(() => OnConnectMachineWifiNextButtonClick());
            }
        }

        public ICommand EnterMachineAddressPreviousButtonClick
        {
            get
            {
                return new Command(() => OnEnterMachineAddressPreviousButtonClick());
            }
        }

        public ICommand EnterMachineAddressNextButtonClick
        {
            get
            {
                return new Command(() => OnEnterMachineAddressNextButtonClick());
            }
        }

        public ICommand EnterNetworkInfoPreviousButtonClick
        {
            get
            {
                return new Command(() => OnEnterNetworkInfoPreviousButtonClick());
            }
        }
        public ICommand EnterNetworkInfoNextButtonClick
        {
            get
            {
                return new Command(() => OnEnterNetworkInfoNextButtonClick());
            }
        }

        public ICommand ReconnectNetworkPreviousButtonClick
        {
            get
            {
                return new Command(() => OnReconnectNetworkPreviousButtonClick());
            }
        }
        public ICommand ReconnectNetworkNextButtonClick
        {
            get
            {
                return new Command(() => OnReconnectNetworkNextButtonClick());
            }
        }

        public ICommand EnterFinalMachineAddressPreviousButtonClick
        {
            get
            {
                return new Command(() => OnEnterFinalMachineAddressPreviousButtonClick());
            }
        }
        public ICommand EnterFinalMachineAddressNextButtonClick
        {
            get
            {
                return new Command(() => OnEnterFinalMachineAddressNextButtonClick());
            }
        }

        /// <summary>
        /// Re-runs the lookup for the machine at the section in EnterIpText and replaces
        /// FinalMachineIPAddress with the result.
        /// </summary>
        public ICommand EnterFinalMachineAddressRefreshButtonClick
        {
            get
            {
                return new Command(() => OnEnterFinalMachineAddressRefreshButtonClick());
            }
        }

        public ICommand DoneButtonClick
        {
            get
            {
                return new Command(() => OnDoneButtonClick());
            }
        }
        public ICommand EnterMachineAddressRefreshButtonClick
        {
            get
            {
                return new Command(() => OnEnterMachineAddressRefreshButtonClick());
            }
        }
        /// <summary>
        /// SetProperty raises a change notification only when the page actually differs from the
        /// current one.
        /// </summary>
        public WIFIConnectionPage VisiblePage
        {
            get { return _visiblePage; }
            set
            {
                SetProperty(ref _visiblePage, value);
            }
        }
        #endregion

        #region Page Change Events
        /// <summary>
        /// All button interactions and any animations must be handled here.
        /// </summary>
        private void OnDoneButtonClick()
        {
            // GoBackAsync is not awaited, so the handler returns before the navigation completes.
            _navigation.GoBackAsync();
        }
        public void OnInitiateMachineCancelButtonClick()
        {
            //Go back to home page
            _navigation.GoBackAsync();
        }

        /// <summary>
        /// Every Next and Previous handler runs OnChangePage on the thread pool. Because
        /// OnChangePage returns void, the awaited task finishes when OnChangePage first yields at
        /// an await, not when the page has switched.
        /// </summary>
        private async Task OnInitiateMachineNextButtonClick()
        {
            await Task.Run(async () =>
            {
                OnChangePage(WIFIConnectionPage.ConnectMachineWifi);
            });
        }

        /// <summary>
        /// Previous handlers target the earlier page. OnChangePage skips its checks for these
        /// moves, because each check requires the current page to be the one just before the
        /// target.
        /// </summary>
        private async void OnConnectMachineWifiPreviousButtonClick()
        {
            await Task.Run(async () =>
            {
                OnChangePage(WIFIConnectionPage.InitiateMachineScreen);
            });
        }

        private async void OnConnectMachineWifiNextButtonClick()
        {
            await Task.Run(async () =>
            {
                OnChangePage(WIFIConnectionPage.EnterMachineAddress);
            });
        }

        private async void OnEnterMachineAddressPreviousButtonClick()
        {
            await Task.Run(async () =>
            {
                OnChangePage(WIFIConnectionPage.ConnectMachineWifi);
            });
        }

        private async void OnEnterMachineAddressNextButtonClick()
        {
            await Task.Run(async () =>
            {
                OnChangePage(WIFIConnectionPage.EnterNetworkInfo);
            });
        }

        private async void OnEnterNetworkInfoPreviousButtonClick()
        {
            await Task.Run(async () =>
            {
                OnChangePage(WIFIConnectionPage.EnterMachineAddress);
            });
        }

        private async void OnEnterNetworkInfoNextButtonClick()
        {
            await Task.Run(async () =>
            {
                OnChangePage(WIFIConnectionPage.ReconnectNetwork);
            });
        }

        private async void OnReconnectNetworkPreviousButtonClick()
        {
            await Task.Run(async () =>
            {
                OnChangePage(WIFIConnectionPage.EnterNetworkInfo);
            });
        }

        private async void OnReconnectNetworkNextButtonClick()
        {
            await Task.Run(async () =>
            {
                OnChangePage(WIFIConnectionPage.EnterFinalMachineAddress);
            });
        }

        private async void OnEnterFinalMachineAddressPreviousButtonClick()
        {
            await Task.Run(async () =>
            {
                OnChangePage(WIFIConnectionPage.ReconnectNetwork);
            });
        }

        private async void OnEnterFinalMachineAddressNextButtonClick()
        {
            await Task.Run(async () =>
            {
                OnChangePage(WIFIConnectionPage.ConnectionSuccessful);
            });
        }

        /// <summary>
        /// Fire and forget: FinalMachineIPAddress is replaced whenever the search completes.
        /// </summary>
        private void OnEnterFinalMachineAddressRefreshButtonClick()
        {
            EnterFinalMachineAddressRefreshAsync();
        }

        #endregion

        #region Binding Values
        /// <summary>
        /// Set to false to display the network password. Togglable via the display tag.
        /// </summary>
        private bool _NetworkPasswordIsHidden = true;
        public ICommand ToggleNetworkPasswordIsHiddenCmd
        {
            get { return new Command(ToggleNetworkPasswordIsHidden); }
        }
        /// <summary>
        /// Flips the flag through the property, so bound views are notified each time.
        /// </summary>
        private void ToggleNetworkPasswordIsHidden()
        {
            NetworkPasswordIsHidden = !NetworkPasswordIsHidden;
        }
        public bool NetworkPasswordIsHidden
        {
            get { return _NetworkPasswordIsHidden; }
            set { SetProperty(ref _NetworkPasswordIsHidden, value); }
        }

        private string _enterMachineAddressText;
        /// <summary>
        /// Holds the address found at the machine's default location, or the one the user typed.
        /// The EnterNetworkInfo check and SwitchCutterToALocalWiFi both use it as the machine's
        /// address.
        /// </summary>
        public string EnterMachineAddressText
        {
            get { return _enterMachineAddressText; }
            set { SetProperty(ref _enterMachineAddressText, value); }
        }


        private string _enterSSIDText = "";
        private string _enterPasswordText = "";
        /// <summary>
        /// The stored last IP section. It starts at 200 and is kept even while EnterIpAuto hides
        /// it.
        /// </summary>
        private string _enterIpText = "200";
        private bool _enterIpAuto = false;

        /// <summary>
        /// If we are currently running a network search for the 'Enter SSID'.
        /// </summary>
        private int _enterNetworkInfoReentryCounter = 0;
        /// <summary>
        /// Raw enable flag for the SSID scan button. It is cleared during a scan, and the public
        /// getter also requires Android.
        /// </summary>
        private bool _scanWifiButtonIsEnabled = true;

        public string EnterSSIDText
        {
            get { return _enterSSIDText; }
            set { SetProperty(ref _enterSSIDText, value); }
        }

        public string EnterPasswordText
        {
            get { return _enterPasswordText; }
            set { SetProperty(ref _enterPasswordText, value); }
        }




        public ICommand EnterIpAutoToggleCmd
        {
            get { return new Command(ToggleEnterIpAuto); }
        }
        private void ToggleEnterIpAuto()
        {
            EnterIpAuto = !EnterIpAuto;
        }
        public bool EnterIpAuto
        {
            get { return _enterIpAuto; }
            set
            {
                // EnterIpText's getter depends on this flag, so its change is raised here too.
                SetProperty(ref _enterIpAuto, value);

                OnPropertyChanged(nameof(EnterIpText));
            }
        }
        /// <summary>
        /// With auto on, the getter returns "0" whatever is stored, and the setter ignores writes.
        /// For example, with "200" stored, turning auto on shows "0" and turning it off shows "200"
        /// again. OnChangePage treats "0" as a request to auto-search, so a manually typed "0" has
        /// the same effect.
        /// </summary>
        public string EnterIpText
        {
            get
            {
                if (_enterIpAuto)
                    return "0";
                return _enterIpText;
            }
            set
            {
                if (EnterIpAuto == false)
                    SetProperty(ref _enterIpText, value);
            }
        }

        private string _finalMachineIPAddress;
        /// <summary>
        /// Every assignment is written to preferences under the same key. This includes the empty
        /// string set after a failed search.
        /// </summary>
        public string FinalMachineIPAddress
        {
            get { return _finalMachineIPAddress; }
            set
            {
                SetProperty(ref _finalMachineIPAddress, value);
                _preferences?.Set("FinalMachineIPAddress", value);
            }
        }
        #endregion

        #region Constructor and VM Intialization
        public WifiConnectionViewModel(INavigationService navigation, IPreferences preferences, IPageDialogService dialog, IAnalytics analytics, II18n i18n) : base(analytics)
        {
            _navigation = navigation;
            _dialog = dialog;

            // we might not have it, in AppShell?
            _preferences = preferences;
            _i18n = i18n;

            string defaultFinalAddress = "192.168.16.254";
            // Restores the last saved address, or uses the default when none is saved. A null
            // preferences service leaves the field null.
            _finalMachineIPAddress = _preferences?.Get("FinalMachineIPAddress", defaultFinalAddress);

            // Set through the property so the first page raises a change notification.
            VisiblePage = WIFIConnectionPage.InitiateMachineScreen;
        }

        public void InitializeVM()
        {

        }
        #endregion

        #region EnterIPMachineHelpers

        /// <summary>
        /// Any device type other than Physical, including an unknown type, counts as an emulator.
        /// </summary>
        private static bool IsEmulator()
        {
            switch (DeviceInfo.DeviceType)
            {
                case DeviceType.Physical:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// If leaving the connect machine screen and going back to the 'Enter Network Info' then switch wifi connection to the selected network, so can reconnect properly later.
        /// Cannot do reconnect to the default cutter IP before changing the network connectivity. Must do a roundtrip connection, since the skycutter will respond with the new SSID connectivity
        /// </summary>
        private async void OnChangePage(WIFIConnectionPage newPage)
        {
            // Captured before any await, so every check compares against the page being left.
            WIFIConnectionPage currentPage = VisiblePage;

            // The target page selects the check. Each check acts only when currentPage is the page
            // immediately before the target, so backward moves go straight to the assignment at
            // the end. Any return inside a case keeps the current page.
            switch (newPage)
            {
                case WIFIConnectionPage.EnterMachineAddress:
                    if (currentPage == WIFIConnectionPage.ConnectMachineWifi)
                    {
                        // Not awaited: the page switches at once, and EnterMachineAddressText
                        // fills in when the probe finishes.
                        EnterMachineAddressRefreshAsync();
                    }
                    break;
                case WIFIConnectionPage.EnterNetworkInfo:
                    if (currentPage == WIFIConnectionPage.EnterMachineAddress)
                    {
                        // Only an exactly empty string is blocked here. A null address is not
                        // equal to "" and goes on to the host check.
                        if (EnterMachineAddressText == "")
                        {
                            // inform user the auto detection of address didn't work
                            await _dialog.DisplayAlertOnMainThreadAsync(DialogWarningTitle,
                                "Failed to connect to the cutting machine. You should enter its IP manually.",
                                _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                            return;
                        }

                        var machineResult = await ReachableDevices.CheckHostIsCyreRaMachine(EnterMachineAddressText, false);
                        // A null result means the address did not answer as a machine. This alert
                        // has no return, so the move to EnterNetworkInfo still happens after it.
                        if (machineResult == null)
                        {
                            await _dialog.DisplayAlertOnMainThreadAsync(DialogWarningTitle,
                                "Failed to connect to the cutting machine.",
                                _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                        }
                    }
                    break;
                case WIFIConnectionPage.ReconnectNetwork:
                    // Action: need to actually switch them to the home network ID for their device, or nothing will work
                    if (currentPage == WIFIConnectionPage.EnterNetworkInfo)
                    {
                        // errString is the localized message from SwitchCutterToALocalWiFi. On
                        // failure the wizard stays on EnterNetworkInfo.
                        var (success, errString) = await SwitchCutterToALocalWiFi(_i18n);
                        if (!success)
                        {
                            await _dialog.DisplayAlertOnMainThreadAsync("Wi-Fi connection error",
                                "Unable to connect Wi-Fi - error " + errString, "OK");
                            return;
                        }
                    }
                    break;
                // Forward from ReconnectNetwork, the phone must first be on EnterSSIDText's
                // network. Then an EnterIpText of "0" starts the port scan in
                // SearchForAutoDNSMachine, and any other value asks FindSkyCutterAtDesiredAddress
                // for a machine at that section. Only an empty result from that lookup blocks the
                // move.
                case WIFIConnectionPage.EnterFinalMachineAddress:
                    // Check skycutter is working before showing this page
                    if (currentPage == WIFIConnectionPage.ReconnectNetwork)
                    {
                        if (!await NetworkUtilities.IsDeviceOnDesiredNetworkAsync(EnterSSIDText))
                        {
                            // inform user hey, try again
                            await _dialog.DisplayAlertOnMainThreadAsync(DialogWarningTitle,
                                "Cannot locate the device - the current device is not on the same network or we may not have permissions to check the network.",
                                _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                            return;
                        }
                        // Action: IP detection
                        if (EnterIpText == "0")
                        {
                            // Only search IPs on this network
                            await SearchForAutoDNSMachine();
                        }
                        else
                        {
                            // they want manual IP?
                            FinalMachineIPAddress = await ReachableDevices.FindSkyCutterAtDesiredAddress(EnterIpText);
                            // This is read after the lookup just above has finished, so it holds
                            // the address that was found.
                            if (FinalMachineIPAddress == "")
                            {
                                // don't take the next step if we can't communicate at all
                                return;
                            }
                        }
                    }
                    break;
                case WIFIConnectionPage.ConnectionSuccessful:
                    if (currentPage == WIFIConnectionPage.EnterFinalMachineAddress)
                    {
                        // Confirms the chosen final address answers as a machine before showing
                        // the success page. A null result keeps the user on the address page.
                        var machineResult = await ReachableDevices.CheckHostIsCyreRaMachine(FinalMachineIPAddress, false);
                        if (machineResult == null)
                        {
                            await _dialog.DisplayAlertOnMainThreadAsync(DialogWarningTitle,
                                "Connection Failed",
                                _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                            return;
                        }
                    }
                    break;
            }
            // Reached only when no case returned early.
            VisiblePage = newPage;
        }

        /// <summary>
        /// Shows an informational dialog, then port-scans for machines while ReconnectIsScanning is
        /// true. On success it takes the first hit as FinalMachineIPAddress; otherwise it alerts
        /// the user and clears the address.
        /// </summary>
        private async Task SearchForAutoDNSMachine()
        {
            await _dialog.DisplayAlertOnMainThreadAsync(DialogWarningTitle,
                "Locating the cutter on the local network and verifying connection - this may take a few seconds.",
                _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));

            // Starts empty, so a scan that throws leaves Count at zero and falls through to the
            // failure alert.
            var CyreRaMachineIPs = new List<(string, string)>();
            try
            {
                ReconnectIsScanning = true;
                CyreRaMachineIPs = await ReachableDevices.FindCutters_PortScan();
            }
            catch (Exception)
            {
            }
            finally
            {
                ReconnectIsScanning = false;
            }

            if (CyreRaMachineIPs.Count() > 0)
            {
                // Only the first pair's Item1 is used, and any other machines found are ignored.
                FinalMachineIPAddress = CyreRaMachineIPs[0].Item1;
                // GetAddressBytes yields four bytes for IPv4, so index 3 is the final section. The
                // setter below stores it only while EnterIpAuto is off. Parse throws if Item1 is
                // not an IP address.
                byte[] IPAbytes = IPAddress.Parse(FinalMachineIPAddress!).GetAddressBytes();
                EnterIpText = IPAbytes[3].ToString();                   // Make sure we have the last part of the new IP.
            }
            else
            {
                // Action: dont move on to the next page and not allow them to proceed until they have the IP address
                //  (Or, unless they manually set the value in the entry box)
                await _dialog.DisplayAlertOnMainThreadAsync(DialogWarningTitle,
                    "Failed to communicate to the cutter on the local network.",
                    _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));

                // The empty value is also written to preferences by the property setter.
                FinalMachineIPAddress = "";
            }
        }

        private void OnEnterMachineAddressRefreshButtonClick()
        {
            EnterMachineAddressRefreshAsync();
        }

        /// <summary>
        /// Replaces EnterMachineAddressText with whatever the default-address probe returns,
        /// including an empty string, once it completes.
        /// </summary>
        private async void EnterMachineAddressRefreshAsync()
        {
            EnterMachineAddressText = await ReachableDevices.FindSkyCutterAtDefaultAddress();
        }

        /// <summary>
        /// Search at the suggested IP address field
        /// </summary>
        private async void EnterFinalMachineAddressRefreshAsync()
        {
            // EnterIpText is "0" while EnterIpAuto is on, so that value is what the lookup
            // receives then.
            FinalMachineIPAddress = await ReachableDevices.FindSkyCutterAtDesiredAddress(EnterIpText);
        }


        /// <summary>
        /// Shows a localized send-error dialog advising the user to check the machine connection
        /// and Wi-Fi.
        /// </summary>
        private async Task HandleSendPltSocketError()
        {
            await _dialog.DisplayAlertOnMainThreadAsync(_i18n.GetString2(LanguageKeys.crafting_project_send_machine_error, "Send to Machine error"),
                _i18n.GetString2(LanguageKeys.crafting_project_send_check_machine_connection, "Please check your machine connection settings and Wi-Fi connectivity and try again later."),
                _i18n.GetString2(LanguageKeys.close_button, "Close"));
        }
        #endregion

        /// <summary>
        /// Runs the encrypted credential exchange on an open connection and returns a status code.
        /// The codes are 0 for success, 2 if the announce fails, 3 for no reply, 4 for an empty
        /// machine value, 5 if the encrypted send fails and 6 for any exception.
        /// </summary>
        private async Task<(bool, int)> ChangeWiFiWithCredentialEncrypted(ICutterConnection connection, string strSSIDPasswordIp)
        {
            try
            {
                // Generated once per call and used twice: for the shared key and for
                // GenerateAPPtoMachine_B.
                byte[] TAB_b = SetWiFiEncrypted.GenerateAppSecret_b();
                // The announced size is the credential length plus 32. For example, "net,pw,200"
                // (10 characters) gives "SETWIFI=42;".
                int SIZE = strSSIDPasswordIp.Length + 32;

                string cmd = $"SETWIFI={SIZE};";

                var send_to_machine = await connection.SendAsciiText(cmd, 3000);
                if (!send_to_machine)
                {
                    return (false, 2);
                }

                // Waits up to 3000 ms for the machine's reply. A null reply ends with code 3.
                var a_TAB_A = await connection.RecvBytes(3000);

                if (null == a_TAB_A)
                {
                    return (false, 3);
                }

                // Only the second part, TAB_A, is used below. A null or empty value ends with code
                // 4.
                var (CmdUp, TAB_A) = SetWiFiEncrypted.ObtainAfromMachineReply(ref a_TAB_A);

                if (null == TAB_A || TAB_A.Length == 0)
                {
                    return (false, 4);
                }

                // The key is derived from the machine's value and the local secret together, so
                // both must come from this same exchange.
                byte[] _KEY = SetWiFiEncrypted.CalculateCommonEncryptKey_s(ref TAB_A, ref TAB_b);

                byte[] TAB_D = SetWiFiEncrypted.EncryptedSSIDPasswordIp(strSSIDPasswordIp, ref _KEY);

                byte[] TAB__B = SetWiFiEncrypted.GenerateAPPtoMachine_B(ref TAB_b);

                // The encrypted credentials come first and the GenerateAPPtoMachine_B output
                // second, sent as one buffer with a 5000 ms timeout.
                byte[] TAB__D = SetWiFiEncrypted.Combine(TAB_D, TAB__B);

                var send_encrypted_data = await connection.SendBytes(TAB__D, 5000);

                if (!send_encrypted_data)
                {
                    return (false, 5);
                }

            }
            catch (Exception)
            {
                // Covers exceptions from the connection and from every SetWiFiEncrypted helper.
                return (false, 6);
            }
            finally
            {
                // Closes the connection it was given on every path, so the caller cannot reuse it
                // after this call.
                connection?.Close();
            }

            // Reached only when every send and receive step succeeded.
            return (true, 0);
        }


        /// <summary>
        /// Sends the entered SSID, password and IP section to the cutter so it joins the local Wi-Fi network.
        /// </summary>
        public async Task<(bool, string)> SwitchCutterToALocalWiFi(II18n i18n)
        {
            // The machine receives escaped SSID and password text, while ConnectDeviceToWiFi uses
            // the raw entries.
            var ssid = NetworkUtilities.GetEscapedSSID(EnterSSIDText);
            var password = NetworkUtilities.GetEscapedPassword(EnterPasswordText);
            // This is "0" when EnterIpAuto is on.
            var lastIpSection = EnterIpText;

            // Connects to the address found or typed on the EnterMachineAddress page, with a 2000
            // ms timeout.
            var conn = await CutterConnectionFactory.MakeTCPIPConnection(EnterMachineAddressText, 2000);

            if (conn == null)
            {
                return (false, i18n.GetString2(LanguageKeys.crafting_new_connection_couldnot_make_connection_momento, "Couldn't make connection to Momento"));
            }
            conn.InstallDefaultLoggerIfDebug();

            try
            {
                var set_cmd = new CyreRaCommand_RSVER();        // Get version command

                // A version exchange must succeed, with 1000 ms timeouts, before any credentials
                // are sent.
                var (result, _) = await conn.SendRecvCmd(set_cmd, 1000, 1000);

                if (!result)
                {
                    return (false, i18n.GetString2(LanguageKeys.crafting_new_connection_couldnot_get_version_momento, "Couldn't get version of Momento."));
                }


                // Wi-Fi encryption portion:
                // 1. Produce byte array and seralize SSID, password, and IP
                // 2. Send to machine so it can decode it
                string strSSIDPasswordIp = String.Join(",", new string[] { ssid, password, lastIpSection });
                // The credential string is comma-joined, so SSID net, password pw and auto IP give
                // "net,pw,0". The numeric error code is passed to GetStringFormat with the failure
                // message.
                var (encryptResult, err) = await ChangeWiFiWithCredentialEncrypted(conn, strSSIDPasswordIp);

                if (!encryptResult)
                {
                    return (false, i18n.GetStringFormat(LanguageKeys.crafting_new_connection_failed_send_wifi_data, "Failed to send the Wi-Fi credentials to the Momento.", err));
                }
            }
            finally
            {
                // Runs on every exit, including the early returns above.
                conn?.Close();
            }

            // A null message signals success.
            return (true, null);
        }

        /// <summary>
        /// Connect the device that's running Crafting to the Wi-Fi network.
        /// </summary>
        public async Task ConnectDeviceToWiFi()
        {
            // Uses the unescaped SSID and password as typed.
            string ssid = EnterSSIDText;
            string password = EnterPasswordText;

            await NetworkUtilities.ConnectWifi(ssid, password);
        }

        /// <summary>
        /// Search for all WiFi networks on the device and return the list of available networks
        /// </summary>
        public async Task<string[]> DetectAvailableWiFiListAsync()
        {
            // An empty result becomes null, so callers must handle null. TrimAndCleanSSIDS treats
            // null as zero networks.
            var ssids = (await NetworkUtilities.GetAvailableWiFiNetworksAsync2GHzOnly()).ToArray();
            if (ssids.Length == 0)
                return null;

            return ssids.ToArray();
        }

        #region EnterNetworkInfoScanSSID
        public ICommand EnterNetworkInfoScanSSID
        {
            // The cast selects the Func<Task> overload, so the command awaits the scan.
            get { return new AsyncRelayCommand((Func<Task>)OnEnterNetworkInfoScanSSID); }
        }
        /// <summary>
        /// True only when the raw flag is set and the app runs on Android.
        /// </summary>
        bool ScanWifiButtonIsEnableWithPlatformCheck
        {
            get
            {
                // Restricted only to Android for now, as not every device supports this functionality. We will need to enable it on a per-device basis in the future.
                if (_scanWifiButtonIsEnabled && DeviceInfo.Platform.Equals(DevicePlatform.Android))
                    return true;
                return false;
            }
        }
        /// <summary>
        /// The getter returns the combined value, so it is always false off Android. The setter
        /// writes only the raw flag.
        /// </summary>
        public bool ScanWifiButtonIsEnabled
        {
            get
            {
                return ScanWifiButtonIsEnableWithPlatformCheck;
            }
            set
            {
                SetProperty(ref _scanWifiButtonIsEnabled, value);
            }
        }
        /// <summary>
        /// Order matters: the platform check, the reentry guard and the permission check run before
        /// the button is disabled and the counter raised. The finally block undoes both, even on
        /// the early return after an empty scan.
        /// </summary>
        private async Task OnEnterNetworkInfoScanSSID()
        {
            if (!ScanWifiButtonIsEnableWithPlatformCheck) return;

            // avoid reentry
            if (_enterNetworkInfoReentryCounter > 0)
                return;

            // Both the network-state and location permissions must be granted. Android requests
            // only location, so if network state is still missing the method returns without a
            // message.
            if (!CheckHasPermissions())
            {
                // we'll have to request them first, and then
                if (DeviceInfo.Platform.Equals(DevicePlatform.Android))
                {
                    await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                    if (!CheckHasPermissions())
                        return;
                }
                else
                {
                    // not sure other platforms even need this, but just assume that's it and you can't connect to any SSID?
                    await DisplaySSIDScanError();
                    return;
                }
            }

            try
            {
                DisableScanner(false);
                _enterNetworkInfoReentryCounter++;
                var ssids = await DetectAvailableWiFiListAsync();
                // Replaces ssids with the sorted, de-duplicated, non-empty list before it is
                // shown.
                if (TrimAndCleanSSIDS(ref ssids) == 0)
                {
                    await SSIDScanError(_i18n.GetString2(LanguageKeys.crafting_wificonnect_ssid_scan_error_nothing_found, "The app couldn't find any Wi-Fi routers (SSIDs)"));
                    return;
                }

                PickNetworkSSID(ssids);
            }
            catch (Exception)
            {
                // Any exception during the scan is reported with the permissions message.
                await DisplaySSIDScanError();
            }
            finally
            {
                _enterNetworkInfoReentryCounter--;
                DisableScanner(true);
            }
        }

        private async Task SSIDScanError(string message)
        {
            await _dialog.DisplayAlertOnMainThreadAsync(_i18n.GetString2(LanguageKeys.crafting_wificonnect_ssid_scan_error_title, "Cannot Detect SSID"),
            message,
            _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
        }

        /// <summary>
        /// Wraps each SSID as a PickerItem under "Items" for the picker popup. If the result holds
        /// a "Selected" item, its Text becomes EnterSSIDText; otherwise the SSID is unchanged.
        /// </summary>
        private void PickNetworkSSID(string[] ssids)
        {
            var popupService = Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<IPopupService>();

            var mapping = new Dictionary<string, object>
            {
                { "Items", ssids.Select(x => new PickerItem(){Text=x}).ToArray() }
            };
            var result = PickerDialogViewModel.GenerateVM().GeneratePopup(mapping) as IDictionary<string, object>;
            if (result != null && result.TryGetValue("Selected", out PickerItem selected))
            {
                EnterSSIDText = selected.Text;
            }
        }

        private async Task DisplaySSIDScanError()
        {
            await SSIDScanError(_i18n.GetString2(LanguageKeys.crafting_wificonnect_ssid_scan_error_permissions, "The app doesn't have the required location and/or network permissions"));
        }

        /// <summary>
        /// Waits synchronously for both status checks and returns true only when both are Granted.
        /// </summary>
        internal static bool CheckHasPermissions()
        {
            var cpNetworkUtils = Permissions.CheckStatusAsync<Permissions.NetworkState>();
            var cpLocation = Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

            Task.WaitAll(cpNetworkUtils, cpLocation);

            if (!(new[] { cpNetworkUtils.Result, cpLocation.Result }).All(x => x == PermissionStatus.Granted))
                return false;

            return true;
        }

        /// <summary>
        /// The value goes straight to ScanWifiButtonIsEnabled, so false disables the button and
        /// true enables it. It is set directly on the main thread and posted there from any other
        /// thread.
        /// </summary>
        void DisableScanner(bool newValue)
        {
            if (MainThread.IsMainThread)
            {
                ScanWifiButtonIsEnabled = newValue;
                return;
            }
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ScanWifiButtonIsEnabled = newValue;
            });
        }

        /// <summary>
        /// Replaces the caller's array with a sorted, distinct, non-empty copy and returns its
        /// length. For example, {"b","","a","b"} becomes {"a","b"} and returns 2.
        /// </summary>
        private static int TrimAndCleanSSIDS(ref string[] ssids)
        {
            if (ssids == null) return 0;
            ssids = ssids.OrderBy(x => x).Distinct().OrderBy(x => x).Where(x => !string.IsNullOrEmpty(x)).OrderBy(x => x).ToArray();
            return ssids.Length;
        }
        #endregion
    }
}
