/*
 * Drives a step-by-step wizard that moves a cutting machine from its own Wi-Fi onto a local
 * network and then finds it again there. Each Previous or Next command hands a target page to
 * OnChangePage, which runs the check tied to that forward step and sets VisiblePage only when no
 * check returns early. The checks are the address lookup, the credential upload, the network match
 * and the reachability test. The entered SSID, password and last address section are escaped,
 * joined and sent over TCP inside an encrypted key-exchange message built by
 * ChangeWiFiWithCredentialEncrypted. The final machine address is kept in preferences across
 * sessions, and an Android-only SSID scan fills the network name through a picker popup.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Maui.Core.Handlers;
using EmbroideryApp.Cutter;
using EmbroideryApp.Extensions;
using EmbroideryApp.Services;
using EmbroideryApp.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Services;
using NetworkConnection;
using ShimSkiaSharp;
using System.Net;
using System.Windows.Input;
using Color = Microsoft.Maui.Graphics.Color;

namespace EmbroideryApp.ViewModels.WIFIConnection;

public class WifiConnectionViewModel : ViewModelBase
{
    private readonly INavigationService _navigation;

    private readonly IPreferences _preferences;

    private readonly IPageDialogService _dialog;
    private readonly II18n _i18n;

    /// <summary>
    /// Localized title shared by the warning alerts, with "Warning" passed as the default text for
    /// the lookup.
    /// </summary>
    private string DialogWarningTitle => _i18n.GetString2(LanguageKeys.common_dialog_title_warning, "Warning");

    /// <summary>
    /// Restores the last saved final machine address from preferences, or the built-in default when
    /// none is saved, and opens the wizard on its first page; with null preferences the field stays
    /// null.
    /// </summary>
    public WifiConnectionViewModel(INavigationService navigation, IPreferences preferences, IPageDialogService dialog, IAnalytics analytics, II18n i18n)
        : base(analytics)
    {
        _navigation = navigation;
        _dialog = dialog;
        _preferences = preferences;
        _i18n = i18n;
        _finalMachineIPAddress = _preferences?.Get("FinalMachineIPAddress", "192.168.16.254");
        VisiblePage = WIFIConnectionPage.InitiateMachineScreen;
    }

    public void InitializeVM()
    {
    }

    /// <summary>
    /// Each read of these command properties builds a new command object that only forwards to its
    /// handler.
    /// </summary>
    public ICommand InitiateMachineCancelButtonClick => new Command(delegate
    {
        OnInitiateMachineCancelButtonClick();
    });

    public ICommand InitiateMachineNextButtonClick => new AsyncRelayCommand(delegate
    {
        return OnInitiateMachineNextButtonClick();
    });

    public ICommand ConnectMachineWifiPreviousButtonClick => new Command(delegate
    {
        OnConnectMachineWifiPreviousButtonClick();
    });

    public ICommand ConnectMachineWifiNextButtonClick => new Command(delegate
    {
        OnConnectMachineWifiNextButtonClick();
    });

    public ICommand EnterMachineAddressPreviousButtonClick => new Command(delegate
    {
        OnEnterMachineAddressPreviousButtonClick();
    });

    public ICommand EnterMachineAddressNextButtonClick => new Command(delegate
    {
        OnEnterMachineAddressNextButtonClick();
    });

    /// <summary>
    /// Flips whether the password entry masks its text.
    /// </summary>
    public ICommand ToggleNetworkPasswordIsHiddenCmd => new Command(ToggleNetworkPasswordIsHidden);
    private void ToggleNetworkPasswordIsHidden()
    {
        NetworkPasswordIsHidden = !NetworkPasswordIsHidden;
    }

    public ICommand EnterNetworkInfoPreviousButtonClick => new Command(delegate
    {
        OnEnterNetworkInfoPreviousButtonClick();
    });

    public ICommand EnterNetworkInfoNextButtonClick => new Command(delegate
    {
        OnEnterNetworkInfoNextButtonClick();
    });

    public ICommand ReconnectNetworkPreviousButtonClick => new Command(delegate
    {
        OnReconnectNetworkPreviousButtonClick();
    });

    public ICommand ReconnectNetworkNextButtonClick => new Command(delegate
    {
        OnReconnectNetworkNextButtonClick();
    });
    /// <summary>
    /// True only while the port scan in SearchForAutoDNSMachine runs, so bindings can show a
    /// scanning state.
    /// </summary>
    private bool _reconnectIsScanning;
    public bool ReconnectIsScanning
    {
        get => _reconnectIsScanning;
        set => SetProperty(ref _reconnectIsScanning, value);
    }

    public ICommand EnterFinalMachineAddressPreviousButtonClick => new Command(delegate
    {
        OnEnterFinalMachineAddressPreviousButtonClick();
    });

    public ICommand EnterFinalMachineAddressNextButtonClick => new Command(delegate
    {
        OnEnterFinalMachineAddressNextButtonClick();
    });

    public ICommand EnterFinalMachineAddressRefreshButtonClick => new Command(delegate
    {
        OnEnterFinalMachineAddressRefreshButtonClick();
    });

    public ICommand DoneButtonClick => new Command(delegate
    {
        OnDoneButtonClick();
    });

    /// <summary>
    /// Done and Cancel both pop the wizard off the navigation stack without awaiting it.
    /// </summary>
    private void OnDoneButtonClick()
    {
        _navigation.GoBackAsync();
    }

    public ICommand EnterMachineAddressRefreshButtonClick => new Command(delegate
    {
        OnEnterMachineAddressRefreshButtonClick();
    });

    private string _enterMachineAddressText;

    private WIFIConnectionPage _visiblePage;

    private string _finalMachineIPAddress;

    public WIFIConnectionPage VisiblePage
    {
        get
        {
            return _visiblePage;
        }
        set
        {
            SetProperty(ref _visiblePage, value);
        }
    }
    
    /// <summary>
    /// Starts true, so the password is masked until toggled.
    /// </summary>
    private bool _NetworkPasswordIsHidden = true;
    public bool NetworkPasswordIsHidden
    {
        get => _NetworkPasswordIsHidden;
        set => SetProperty(ref _NetworkPasswordIsHidden, value);
    }


    /// <summary>
    /// The setter raises change notification and also writes the same preferences key the
    /// constructor reads, so even an empty value from a failed search is what the next session
    /// restores.
    /// </summary>
    public string FinalMachineIPAddress
    {
        get
        {
            return _finalMachineIPAddress;
        }
        set
        {
            SetProperty(ref _finalMachineIPAddress, value);
            _preferences?.Set("FinalMachineIPAddress", value);
        }
    }

    public void OnInitiateMachineCancelButtonClick()
    {
        _navigation.GoBackAsync();
    }


    /// <summary>
    /// The page order is InitiateMachineScreen, ConnectMachineWifi, EnterMachineAddress,
    /// EnterNetworkInfo, ReconnectNetwork, EnterFinalMachineAddress, ConnectionSuccessful. These
    /// handlers only pick the target page and run OnChangePage on a thread-pool task; all
    /// transition rules live in OnChangePage.
    /// </summary>
    private async Task OnInitiateMachineNextButtonClick()
    {
        await Task.Run(delegate
        {
            OnChangePage(WIFIConnectionPage.ConnectMachineWifi);
        });
    }
    private async void OnConnectMachineWifiPreviousButtonClick()
    {
        await Task.Run(delegate
        {
            OnChangePage(WIFIConnectionPage.InitiateMachineScreen);
        });
    }

    private async void OnConnectMachineWifiNextButtonClick()
    {
        await Task.Run(delegate
        {
            OnChangePage(WIFIConnectionPage.EnterMachineAddress);
        });
    }

    private async void OnEnterMachineAddressPreviousButtonClick()
    {
        await Task.Run(delegate
        {
            OnChangePage(WIFIConnectionPage.ConnectMachineWifi);
        });
    }

    private async void OnEnterMachineAddressNextButtonClick()
    {
        await Task.Run(delegate
        {
            OnChangePage(WIFIConnectionPage.EnterNetworkInfo);
        });
    }

    private async void OnEnterNetworkInfoPreviousButtonClick()
    {
        await Task.Run(delegate
        {
            OnChangePage(WIFIConnectionPage.EnterMachineAddress);
        });
    }

    private async void OnEnterNetworkInfoNextButtonClick()
    {
        await Task.Run(delegate
        {
            OnChangePage(WIFIConnectionPage.ReconnectNetwork);
        });

    }

    private async void OnReconnectNetworkPreviousButtonClick()
    {
        await Task.Run(delegate
        {
            OnChangePage(WIFIConnectionPage.EnterNetworkInfo);
        });
    }

    private async void OnReconnectNetworkNextButtonClick()
    {
        await Task.Run(delegate
        {
            OnChangePage(WIFIConnectionPage.EnterFinalMachineAddress);
        });
    }

    private async void OnEnterFinalMachineAddressPreviousButtonClick()
    {
        await Task.Run(delegate
        {
            OnChangePage(WIFIConnectionPage.ReconnectNetwork);
        });
    }

    private async void OnEnterFinalMachineAddressNextButtonClick()
    {
        await Task.Run(delegate
        {
            OnChangePage(WIFIConnectionPage.ConnectionSuccessful);
        });
    }

    /// <summary>
    /// The refresh buttons start the lookup without waiting; the bound address property updates
    /// when the lookup completes.
    /// </summary>
    private void OnEnterFinalMachineAddressRefreshButtonClick()
    {
        EnterFinalMachineAddressRefreshAsync();
    }

    private void OnEnterMachineAddressRefreshButtonClick()
    {
        EnterMachineAddressRefreshAsync();
    }

    public string EnterMachineAddressText
    {
        get => _enterMachineAddressText;
        set => SetProperty(ref _enterMachineAddressText, value);
    }

    /// <summary>
    /// SSID and password start empty and are filled by typing or, for the SSID, by the scan picker.
    /// </summary>
    private string _enterSSIDText = "";
    public string EnterSSIDText
    {
        get => _enterSSIDText;
        set => SetProperty(ref _enterSSIDText, value);
    }

    private string _enterPasswordText = "";
    public string EnterPasswordText
    {
        get => _enterPasswordText;
        set => SetProperty(ref _enterPasswordText, value);
    }

    public ICommand EnterIpAutoToggleCmd => new Command(ToggleEnterIpAuto);
    private void ToggleEnterIpAuto()
    {
        EnterIpAuto = !EnterIpAuto;
    }

    /// <summary>
    /// The setter also raises a change for EnterIpText because that getter's result depends on this
    /// flag.
    /// </summary>
    private bool _enterIpAuto;
    public bool EnterIpAuto
    {
        get => _enterIpAuto;
        set
        {
            SetProperty(ref _enterIpAuto, value);
            OnPropertyChanged(nameof(EnterIpText));
        }
    }

    /// <summary>
    /// In auto mode the getter reports "0" and writes are ignored. For example, with auto off and
    /// "37" typed it returns "37"; switching auto on returns "0"; switching it off again returns
    /// the stored "37". OnChangePage treats "0" as the request to scan for the machine.
    /// </summary>
    private string _enterIpText = "200";
    public string EnterIpText
    {
        get
        {
            if (EnterIpAuto)
            {
                return "0";
            }
            else
            {
                return _enterIpText;
            }
        }
        set
        {
            if (!EnterIpAuto)
            {
                SetProperty(ref _enterIpText, value);
            }
        }
    }

    /// <summary>
    /// Treats any device type other than Physical, including unknown, as an emulator.
    /// </summary>
    private static bool IsEmulator()
    {
        if (DeviceInfo.DeviceType == DeviceType.Physical)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Checks only run when prevPage is the page just before newPage, so backward moves skip them.
    /// For example, going from EnterNetworkInfo back to EnterMachineAddress matches that case, but
    /// prevPage is not ConnectMachineWifi, so no lookup runs. A return keeps the current page; a
    /// break falls through to the page change.
    /// </summary>
    private async void OnChangePage(WIFIConnectionPage newPage)
    {
        WIFIConnectionPage prevPage = VisiblePage;

        switch (newPage)
        {
            case WIFIConnectionPage.EnterMachineAddress:
                if (prevPage == WIFIConnectionPage.ConnectMachineWifi)
                {
                    // Coming forward from ConnectMachineWifi, the cutter is looked up at its
                    // default address to prefill the entry.
                    EnterMachineAddressRefreshAsync();
                }
                break;

            case WIFIConnectionPage.EnterNetworkInfo:
                if (prevPage == WIFIConnectionPage.EnterMachineAddress)
                {
                    // An empty address means the lookup found nothing and nothing was typed, so
                    // the wizard stays on the address page.
                    if (this.EnterMachineAddressText == "")
                    {
                        await _dialog.DisplayAlertOnMainThreadAsync(DialogWarningTitle, "Failed to connect to the cutting machine. You should enter its IP manually.", _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                        return;
                    }
                    // A null result only raises a warning; the case breaks and the page still
                    // advances.
                    var machineIpAndIsKnown = await ReachableDevices.CheckHostIsCyreRaMachine(this.EnterMachineAddressText, false);
                    if (machineIpAndIsKnown == null)
                    {
                        await _dialog.DisplayAlertOnMainThreadAsync(DialogWarningTitle, "Failed to connect to the cutting machine.", _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                    }
                }
                break;

            case WIFIConnectionPage.ReconnectNetwork:
                // The credentials are sent to the cutter at this step; on failure the error text
                // is shown and the page does not change.
                if (prevPage == WIFIConnectionPage.EnterNetworkInfo)
                {
                    (bool success, string errorMessage) = await SwitchCutterToALocalWiFi(_i18n);
                    if (!success)
                    {
                        await _dialog.DisplayAlertOnMainThreadAsync("Wi-Fi connection error", "Unable to connect Wi-Fi - error " + errorMessage, "OK");
                        return;
                    }
                }
                break;

            case WIFIConnectionPage.EnterFinalMachineAddress:
                if (prevPage == WIFIConnectionPage.ReconnectNetwork)
                {
                    // The device must report being on the SSID the cutter was sent to before the
                    // search for the cutter starts.
                    bool isOnNetwork = await NetworkConnection.NetworkUtilities.IsDeviceOnDesiredNetworkAsync(EnterSSIDText);
                    if (!isOnNetwork)
                    {
                        await _dialog.DisplayAlertOnMainThreadAsync(DialogWarningTitle, "Cannot locate the device - the current device is not on the same network or we may not have permissions to check the network.", _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                        return;
                    }
                    // "0" comes from auto mode or a typed zero and triggers a network scan; any
                    // other value is used as the last address section for a direct lookup.
                    if (this.EnterIpText == "0")
                    {
                        await SearchForAutoDNSMachine();
                    }
                    else
                    {
                        this.EnterFinalMachineAddressRefreshAsync();
                        if (this.FinalMachineIPAddress == "")
                        {
                            return;
                        }
                    }
                }
                break;
            case WIFIConnectionPage.ConnectionSuccessful:
                if (prevPage == WIFIConnectionPage.EnterFinalMachineAddress)
                {
                    // Final reachability test at the chosen address; on failure the wizard stays
                    // on the final-address page.
                    var machineIpAndIsKnown = await ReachableDevices.CheckHostIsCyreRaMachine(this.FinalMachineIPAddress, false);
                    if (machineIpAndIsKnown == null)
                    {
                        await _dialog.DisplayAlertOnMainThreadAsync(DialogWarningTitle, "Connection Failed", _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                        return;
                    }
                }
                break;
        }

        // Reached only when no case returned early.
        VisiblePage = newPage;
    }

    /// <summary>
    /// Shows an info alert first, then runs the port scan. Exceptions from the scan are swallowed,
    /// so the list stays empty and the failure alert is shown. The finally block clears
    /// ReconnectIsScanning even when the scan throws.
    /// </summary>
    private async Task SearchForAutoDNSMachine()
    {
        await _dialog.DisplayAlertOnMainThreadAsync(DialogWarningTitle, "Locating the cutter on the local network and verifying connection - this may take a few seconds.", _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
        var CyreRaMachineIPs = new List<(string ipv4, string name)>();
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
            // Takes the first cutter found and uses its last address byte as the section text; for
            // example, a found address ending in 37 yields "37".
            this.FinalMachineIPAddress = CyreRaMachineIPs[0].ipv4;
            var localIpBytes = System.Net.IPAddress.Parse(this.FinalMachineIPAddress).GetAddressBytes();
            this.EnterIpText = localIpBytes[3].ToString();

        }
        else
        {
            await _dialog.DisplayAlertOnMainThreadAsync(DialogWarningTitle, "Failed to communicate to the cutter on the local network.", _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
            // Clearing the address through the property also clears the saved preference.
            this.FinalMachineIPAddress = "";
        }
    }

    /// <summary>
    /// Shows a localized send-to-machine error with a close button.
    /// </summary>
    private async Task HandleSendPltSocketError()
    {
        await _dialog.DisplayAlertOnMainThreadAsync(_i18n.GetString2(LanguageKeys.crafting_project_send_machine_error, "Send to Machine error"),
            _i18n.GetString2(LanguageKeys.crafting_project_send_check_machine_connection, "Please check your machine connection settings and Wi-Fi connectivity and try again later."),
            _i18n.GetString2(LanguageKeys.close_button, "Close"));
    }

    /// <summary>
    /// Fills the address entry from a lookup at the default address; the caller is not told when
    /// this finishes.
    /// </summary>
    private async void EnterMachineAddressRefreshAsync()
    {
        this.EnterMachineAddressText = await ReachableDevices.FindSkyCutterAtDefaultAddress();
    }

    private async void EnterFinalMachineAddressRefreshAsync()
    {
        // Passes the current EnterIpText, so in auto mode the lookup receives "0".
        this.FinalMachineIPAddress = await ReachableDevices.FindSkyCutterAtDesiredAddress(this.EnterIpText);
    }

    /// <summary>
    /// Returns 0 on success, 2 when the header can't be sent, 3 on no reply, 4 when the reply
    /// carries no machine value, 5 when the encrypted message can't be sent and 6 on any exception.
    /// The connection is closed in the finally block on every path, including success.
    /// </summary>
    private async Task<(bool success, int error)> ChangeWiFiWithCredentialEncrypted(ICutterConnection connection, string strSSIDPasswordIp)
    {
        try
        {
            byte[] TAB_b = SetWiFiEncrypted.GenerateAppSecret_b();
            // The header announces the payload length plus 32; for example, a 20-character payload
            // gives "SETWIFI=52;".
            int msgLength = strSSIDPasswordIp.Length + 32;
            string msgChangeWiFi = $"SETWIFI={msgLength};";

            if (!await connection.SendAsciiText(msgChangeWiFi, 3000))
            {
                return (false, 2);
            }

            // The reply must arrive within 3000 ms; no reply ends the exchange before any
            // credentials are sent.
            var recv_b = await connection.RecvBytes(3000);
            if (recv_b == null)
            {
                return (false, 3);
            }

            // Pulls the machine's value out of the reply; a missing or empty value aborts with
            // code 4.
            var (respondID, TAB) = SetWiFiEncrypted.ObtainAfromMachineReply(ref recv_b);
            if (TAB == null || TAB.Length == 0)
            {
                return (false, 4);
            }

            // The shared key is computed from the machine's value and the app secret. The payload
            // is encrypted with that key, and the app-to-machine value derived from the same
            // secret is appended after the ciphertext.
            byte[] KEY_s = SetWiFiEncrypted.CalculateCommonEncryptKey_s(ref TAB, ref TAB_b);
            byte[] ENC_strSSIDPasswordIp = SetWiFiEncrypted.EncryptedSSIDPasswordIp(strSSIDPasswordIp, ref KEY_s);
            byte[] Mark_B = SetWiFiEncrypted.GenerateAPPtoMachine_B(ref TAB_b);
            byte[] fullMessage = SetWiFiEncrypted.Combine(ENC_strSSIDPasswordIp, Mark_B);

            if (!await connection.SendBytes(fullMessage, 5000))
            {
                return (false, 5);
            }

            return (true, 0);
        }
        catch (Exception)
        {
            return (false, 6);
        }
        finally
        {
            connection?.Close();
        }
    }

    /// <summary>
    /// Connects over TCP to EnterMachineAddressText with a 2000 ms timeout. It returns a null
    /// message on success and a localized message on failure.
    /// </summary>
    public async Task<(bool success, string errorMessage)> SwitchCutterToALocalWiFi(II18n i18n)
    {
        // Escaping happens before the comma join; for plain values, SSID "Home", password "pw" and
        // section "200" give "Home,pw,200".
        string ssid = NetworkUtilities.GetEscapedSSID(EnterSSIDText);
        string password = NetworkUtilities.GetEscapedPassword(EnterPasswordText);
        string lastIpSection = EnterIpText;

        ICutterConnection conn = await CutterConnectionFactory.MakeTCPIPConnection(EnterMachineAddressText, 2000);
        if (conn == null)
        {
            return (false, i18n.GetString2(LanguageKeys.crafting_new_connection_couldnot_make_connection_momento, "Couldn't make connection to Momento"));
        }

        conn.InstallDefaultLoggerIfDebug();

        try
        {
            // The version query serves as a probe, so a cutter that doesn't answer fails before
            // any credentials are sent.
            CyreRaCommand_RSVER rsver = new CyreRaCommand_RSVER();
            var rsverResult = await conn.SendRecvCmd(rsver, 1000, 1000);
            if (!rsverResult.Item1)
            {
                return (false, i18n.GetString2(LanguageKeys.crafting_new_connection_couldnot_get_version_momento, "Couldn't get version of Momento."));
            }

            string strSSID_PW = string.Join(",", new[] { ssid, password, lastIpSection });
            var (success, error) = await ChangeWiFiWithCredentialEncrypted(conn, strSSID_PW);
            if (!success)
            {
                // The numeric code from ChangeWiFiWithCredentialEncrypted is passed as the format
                // argument.
                return (false, i18n.GetStringFormat(LanguageKeys.crafting_new_connection_failed_send_wifi_data, "Failed to send the Wi-Fi credentials to the Momento.", error));
            }

            return (true, null);
        }
        finally
        {
            // Covers the early returns; ChangeWiFiWithCredentialEncrypted also closes the
            // connection in its own finally.
            conn?.Close();
        }
    }

    /// <summary>
    /// Joins this device to the entered network using the raw, unescaped SSID and password.
    /// </summary>
    public async Task ConnectDeviceToWiFi()
    {
        string ssid = EnterSSIDText;
        string password = EnterPasswordText;
        await NetworkUtilities.ConnectWifi(ssid, password);
    }

    /// <summary>
    /// Lists only 2.4 GHz networks, and an empty list becomes null so callers test a single
    /// condition.
    /// </summary>
    public async Task<string[]?> DetectAvailableWiFiListAsync()
    {
        string[] ssids = (await NetworkConnection.NetworkUtilities.GetAvailableWiFiNetworksAsync2GHzOnly()).ToArray();
        var ssidsToReturn = ssids?.Length > 0 ? ssids.ToArray() : null;
        return ssidsToReturn;
    }
    public ICommand EnterNetworkInfoScanSSID => new AsyncRelayCommand(delegate
    {
        return OnEnterNetworkInfoScanSSID();
    });

    /// <summary>
    /// True only when the button hasn't been disabled and the platform is Android.
    /// </summary>
    private bool ScanWifiButtonIsEnableWithPlatformCheck
    {
        get
        {
            if (!_scanWifiButtonIsEnabled)
            {
                return false;
            }
            return DeviceInfo.Platform.Equals(DevicePlatform.Android);
        }
    }

    private bool _scanWifiButtonIsEnabled = true;
    /// <summary>
    /// The getter returns the platform-checked value, so bindings see false on non-Android
    /// platforms even after the setter stores true.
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
    /// Stays above zero while a scan runs, so a second tap returns at once.
    /// </summary>
    private int _enterNetworkInfoReentryCounter;
    private async Task OnEnterNetworkInfoScanSSID()
    {
        if (!ScanWifiButtonIsEnableWithPlatformCheck) { return; }
        if (_enterNetworkInfoReentryCounter > 0) { return; }

        // On Android, when-in-use location is requested once and the scan stops if permissions are
        // still missing; other platforms show the permissions error without asking.
        if (!AllNetworkRequirementsGranted())
        {                                                      //Can't be requested or requested but wasn't granted.
            if (DeviceInfo.Platform.Equals(DevicePlatform.Android))
            {
                await Permissions.RequestAsync<Permissions.LocationWhenInUse>(); //Don't use background, "While using" is the implied reasonable level of location access
                if (!AllNetworkRequirementsGranted())
                {
                    return;
                }

            }
            else
            {
                await ShowPermissionsScanError();
                return;
            }
        }
        try
        {
            // The button is disabled and the counter raised before the first await; the finally
            // block undoes both on return or exception.
            SetScanWifiButtonIsEnabled(false);
            _enterNetworkInfoReentryCounter++;

            string[]? ssids = await DetectAvailableWiFiListAsync();
            if (SelectNonEmptyTrimmed() == 0)
            {
                await SSIDScanError(_i18n.GetString2(LanguageKeys.crafting_wificonnect_ssid_scan_error_nothing_found, "The app couldn't find any Wi-Fi routers (SSIDs)"));
                return;
            }

            PickNetworkSSID(ssids);

            // Reassigns the captured ssids to a sorted, de-duplicated list without null or empty
            // names, so PickNetworkSSID receives the filtered list. For example, {"B","","A","B"}
            // becomes {"A","B"} and returns 2; a null list returns 0.
            int SelectNonEmptyTrimmed()
            {
                if (ssids == null)
                {
                    return 0;
                }
                ssids = ssids.OrderBy(x => x)
                    .Distinct()
                    .Where(x => !string.IsNullOrEmpty(x))
                    .OrderBy(x => x)
                    .ToArray();
                return ssids.Length;
            }
        }
        catch (Exception)
        {
            // Any exception from the scan or the picker is reported as the permissions error.
            await ShowPermissionsScanError();
        }
        finally
        {
            _enterNetworkInfoReentryCounter--;
            SetScanWifiButtonIsEnabled(true);
        }
    }

    private async Task SSIDScanError(string message)
    {
        await _dialog.DisplayAlertOnMainThreadAsync(_i18n.GetString2(LanguageKeys.crafting_wificonnect_ssid_scan_error_title, "Cannot Detect SSID"),
            message,
            _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
    }

    private async Task ShowPermissionsScanError()
    {
        await SSIDScanError(_i18n.GetString2(LanguageKeys.crafting_wificonnect_ssid_scan_error_permissions, "The app doesn't have the required location and/or network permissions"));
    }

    /// <summary>
    /// Applies the value at once on the main thread, and otherwise posts the update to the main
    /// thread.
    /// </summary>
    private void SetScanWifiButtonIsEnabled(bool newValue)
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
    /// Each SSID becomes a PickerItem under the Items key. Only a dictionary result holding a
    /// PickerItem under "Selected" changes EnterSSIDText; any other result leaves it unchanged.
    /// </summary>
    private void PickNetworkSSID(string[] ssids)
    {
        var popupService = Application.Current.Handler.MauiContext.Services.GetService<IPopupService>();
        //Just parameters
        var inputVMParamters = new Dictionary<string, object>
        {
            { nameof(PickerDialogViewModel.Items), ssids.Select(x => new PickerItem(){Text = x}).ToArray() }
        };
        //Show SSID picker dialog with the provided supported SSIDs to pick from
        var generatedDialogResult = PickerDialogViewModel.GenerateVM().GeneratePopup(inputVMParamters);
        if (generatedDialogResult is IDictionary<string, object> dialogResultDictionary &&
            dialogResultDictionary.TryGetValue("Selected", out PickerItem selected))
        {
            EnterSSIDText = selected.Text;
        }
    }
    /// <summary>
    /// Both the network-state and when-in-use location permissions must be Granted. The two checks
    /// are waited on synchronously, so the result is a plain bool.
    /// </summary>
    internal static bool AllNetworkRequirementsGranted()
    {
        var netStateStatus = Permissions.CheckStatusAsync<Permissions.NetworkState>();
        var fineLocStatus = Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

        Task.WaitAll(netStateStatus, fineLocStatus);
        if (new[] { netStateStatus.Result, fineLocStatus.Result }.All(x => x == PermissionStatus.Granted))
        {
            return true;
        }
        return false;
    }
}
