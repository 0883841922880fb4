/*
 * Backs a popup that shows a crafting machine's details as one block of localized text, which the
 * user can copy with a time stamp. GeneratePopup starts InitializeAsync without awaiting it and
 * pushes the popup at once. InitializeAsync shows a please-wait text, runs the machine getter
 * passed under the "MachineGetter" key, and hands the machine to CollectInfo. CollectInfo stores
 * the service's status and info dictionary and rebuilds InformationText from them in a fixed
 * order. Once that text differs from the waiting text, copying is enabled. The help command sets
 * help mode while a help popup is awaited, and that mode recolors the help button.
 */
using System;
using System.Collections.Generic;
using Cyvarix.Crafting.Services;
using Microsoft.Maui.Storage;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using System.Threading.Tasks;
using Cyvarix.Crafting.Views;
using quasaBex.App.Shared.Services;
using Mopups.Pages;
using Mopups.PreBaked.Interfaces;
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.Utility;
using Mopups.Services;
using Mopups.PreBaked.Services;
using quasaBex.App.Shared.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Graphics;
namespace Cyvarix.Crafting.ViewModels;


public class CraftingMachineInformationPopupViewModel : ViewModelPopupBase
{
    private readonly INavigationService _navigation;
    private readonly IPageDialogService _dialog;

    private readonly II18n _i18n;
    private readonly IPreferences _preferences;
    private readonly ICraftingMachinesService _craftingMachinesService;


    #region Localization helpers

    /// <summary>
    /// Each label is read from _i18n again on every access, passing a language key and an English
    /// text.
    /// </summary>
    private string Label_HWV => _i18n.GetString2(LanguageKeys.crafting_machine_info_label_hardware_version, "Hardware Version");
    private string Label_SWV => _i18n.GetString2(LanguageKeys.crafting_machine_info_label_firmware_version_info, "Firmware Version");
    private string Label_WiFiV => _i18n.GetString2(LanguageKeys.crafting_machine_info_label_wifi_version_info, "Wi-Fi Board Version");
    private string Label_PleaseWait => _i18n.GetString2(LanguageKeys.crafting_machine_info_label_status_please_wait, "Please Wait");
    private string Label_NotConnected => _i18n.GetString2(LanguageKeys.crafting_machine_info_label_status_not_connected, "Not Connected");
    private string Label_FirmwareUpgradeID => _i18n.GetString2(LanguageKeys.crafting_machine_info_label_firmware_upgrade_id, "Firmware Upgrade ID");
    private string Label_IP => _i18n.GetString2(LanguageKeys.crafting_machine_info_label_ip_address_info, "IP Address");
    private string Label_MachinePID => _i18n.GetString2(LanguageKeys.crafting_machine_info_label_machine_pid, "Machine PID");
    private string Label_ConnectionMethod => _i18n.GetString2(LanguageKeys.crafting_machine_info_label_connection_method, "Connection Method");
    private string Label_IsWiFi => _i18n.GetString2(LanguageKeys.crafting_machine_info_label_connection_method_wifi, "Wi-Fi");
    private string Label_IsUSB => _i18n.GetString2(LanguageKeys.crafting_machine_info_label_connection_method_usb, "USB");
    private string Label_MachineName => _i18n.GetString2(LanguageKeys.crafting_machine_info_label_machine_name, "Machine Name");
    private string Label_MacAddress => _i18n.GetString2(LanguageKeys.crafting_machine_info_label_mac_address, "MAC Address");
    private string Label_Languages => _i18n.GetString2(LanguageKeys.crafting_machine_info_label_language, "Language");
    #endregion


    /// <summary>
    /// Dictionary key that InitializeAsync looks up to find the machine getter.
    /// </summary>
    public string MachineGetter => "MachineGetter";

    private bool _IsInHelpMode = false;

    public bool IsInHelpMd
    {
        get => _IsInHelpMode;
        set
        {
            // The two button colours are computed from this flag, so bindings must be told to
            // re-read them whenever it changes.
            SetProperty(ref _IsInHelpMode, value);
            RaisePropertyChanged(nameof(HelpButtonBgColor));
            RaisePropertyChanged(nameof(HelpButtonIconClr));
        }
    }
    private bool _isCopyToClipboardEnabled;
    public bool IsCopyToClipboardEnabled
    {
        get { return _isCopyToClipboardEnabled; }
        set
        {
            SetProperty(ref _isCopyToClipboardEnabled, value);
            // Raising a change for the command makes bindings fetch a fresh Command, whose
            // CanExecute then reads the new flag.
            RaisePropertyChanged(nameof(CopyToClipboardCommand));
        }
    }

    /// <summary>
    /// Stays null if the parameters carry no getter, and then the popup keeps showing the waiting
    /// text.
    /// </summary>
    Func<Task<CraftingMachinesItem>> _machineGetter;
    /// <summary>
    /// Null until CollectInfo stores the service result; FormInfoText returns an empty string while
    /// it is null.
    /// </summary>
    private (CraftingMachinesInfoStatus, Dictionary<CraftingMachinesInfoType, string>)? _collectedMachineInfo;

    /// <summary>
    /// Each of these command properties builds a new Command instance on every read.
    /// </summary>
    public ICommand MachineInfoOkCommaond => new Command(OnCloseMachineInformation);

    public ICommand HelpCmd => new Command<object>(async (helpViewID) => await OnHelpAction(helpViewID));

    public ICommand CopyToClipboardCommand => new Command(CopyToClipboard, () => IsCopyToClipboardEnabled);

    private string _informationText;

    /// <summary>
    /// The base class receives the popup service; the other services are kept for later calls.
    /// </summary>
    public CraftingMachineInformationPopupViewModel(INavigationService navigation, IPreferences preferences, IPageDialogService dialog, IAnalytics analytics, ICraftingMachinesService craftingMachinesService, II18n i18n, IPreBakedMopupService popupService) : base(popupService)
    {
        this._navigation = navigation;
        _dialog = dialog;
        _preferences = preferences;
        _i18n = i18n;
        _craftingMachinesService = craftingMachinesService;
    }

    /// <summary>
    /// The same localized text as Label_PleaseWait with an ellipsis appended; CollectInfo compares
    /// InformationText against it.
    /// </summary>
    private string PleaseWaitEllipsis 
    { 
        get 
        { 
            return $"{_i18n.GetString2(LanguageKeys.crafting_machine_info_label_status_please_wait, "Please Wait")}…"; 
        } 
    }

    public async void InitializeAsync(Dictionary<string, object> parameters)
    {
        if (parameters.TryGetValue(MachineGetter, out Func<Task<CraftingMachinesItem>> machineGetter))
        {
            this._machineGetter = machineGetter;
        }

        // Shows the waiting text before the fetch starts, so the popup is never blank while the
        // machine is queried.
        InformationText = PleaseWaitEllipsis;

        if (_machineGetter is not null)
        {
            // The getter and the info collection both run through the main-thread dispatcher, so
            // the property updates in CollectInfo are started on the main thread.
            await MainThread.InvokeOnMainThreadAsync(async () => {
                CraftingMachinesItem craftingMachine = await _machineGetter();
                await CollectInfo(craftingMachine);
            });
        }
    }

    private async void CopyToClipboard()
    {
        // Local time, with quoted separators so that culture settings cannot change the output;
        // the result has the shape year-month-day, then T, then hour:minute:second.
        string now = DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss");
        // The time stamp goes on its own line after the info text.
        await Clipboard.SetTextAsync($"{InformationText}{Environment.NewLine}{now}");
    }

    private async Task CollectInfo(CraftingMachinesItem item)
    {
        // Returns the connection status and a dictionary of info values; if the result is null,
        // FormInfoText yields an empty string.
        var info = await _craftingMachinesService.CollectMachineInfo(item);

        _collectedMachineInfo = info;
        InformationText = this.FormInfoText;
        // Compares the rebuilt text with the waiting text. An empty result also counts as
        // different, so copying is enabled even when no info came back.
        this.IsCopyToClipboardEnabled = !this.InformationText.Equals(this.PleaseWaitEllipsis);
    }

    private string FormInfoText
    {
        get
        {
            if (_collectedMachineInfo == null) return "";

            (CraftingMachinesInfoStatus infoStatus, Dictionary<CraftingMachinesInfoType, string> info) = (_collectedMachineInfo!.Value.Item1, _collectedMachineInfo!.Value.Item2);

            List<string> result = new();
            // Only errorCannotConnect adds a leading line; the entries that are present are still
            // listed after it.
            if (infoStatus == CraftingMachinesInfoStatus.errorCannotConnect)
            {
                result.Add(Label_NotConnected!);
            }

            // Sets the display order. Info types missing from this list are never shown, even if
            // the dictionary holds them.
            List<CraftingMachinesInfoType> ordering = new()
            {
                CraftingMachinesInfoType.softwareVersion,
                CraftingMachinesInfoType.machineLanguages,
                CraftingMachinesInfoType.best_ip_address,
                CraftingMachinesInfoType.hardwareVersion,
                CraftingMachinesInfoType.wifiFirmwareVersion,
                CraftingMachinesInfoType.machinePID,
                CraftingMachinesInfoType.machineName,
                CraftingMachinesInfoType.firmwareUpgradeID,
                CraftingMachinesInfoType.is_usb,
                CraftingMachinesInfoType.is_wifi,
                CraftingMachinesInfoType.macAddress,
            };

            foreach (CraftingMachinesInfoType type in ordering)
            {
                // A null dictionary is treated as having no entries.
                if (info?.ContainsKey(type) == true)
                {
                    // is_usb and is_wifi share the Connection Method label, so if both keys are
                    // present the output gets two Connection Method lines, USB first.
                    string label = type switch
                    {
                        CraftingMachinesInfoType.softwareVersion => Label_SWV,
                        CraftingMachinesInfoType.machineLanguages => Label_Languages,
                        CraftingMachinesInfoType.best_ip_address => Label_IP,
                        CraftingMachinesInfoType.hardwareVersion => Label_HWV,
                        CraftingMachinesInfoType.wifiFirmwareVersion => Label_WiFiV,
                        CraftingMachinesInfoType.machinePID => Label_MachinePID,
                        CraftingMachinesInfoType.machineName => Label_MachineName,
                        CraftingMachinesInfoType.firmwareUpgradeID => Label_FirmwareUpgradeID,
                        CraftingMachinesInfoType.is_usb => Label_ConnectionMethod,
                        CraftingMachinesInfoType.is_wifi => Label_ConnectionMethod,
                        CraftingMachinesInfoType.macAddress => Label_MacAddress,
                        _ => "?",
                    };

                    // For the two connection flags, the stored value is ignored and the presence
                    // of the key alone selects the text. For example, softwareVersion "1.2" plus
                    // is_wifi gives "Firmware Version: 1.2" and, later, "Connection Method:
                    // Wi-Fi".
                    string value = type switch
                    {
                        CraftingMachinesInfoType.is_wifi => Label_IsWiFi!,
                        CraftingMachinesInfoType.is_usb => Label_IsUSB!,
                        _ => info![type]
                    };

                    result.Add($"{label}: {value}");
                }
            }

            // Joined with the platform newline. With errorCannotConnect and no entries, the result
            // is just the not-connected label.
            return string.Join(Environment.NewLine, result);
        }
    }

    public string InformationText
    {
        get => _informationText;
        // SetProperty raises the change notification that the popup's text binding relies on.
        set => SetProperty(ref _informationText, value);
    }



    void OnCloseMachineInformation()
    {
        SafeCloseModal<CraftingMachineInformationPopup>();
    }

    public Color HelpButtonBgColor
    {
        get
        {
            // The help button uses the menu's icon colour as its background while help mode is on,
            // and the panel background otherwise.
            return IsInHelpMd ? AppColors.EmbroideryMenuButtonIconColor : AppColors.GetColor("PanelBackground");
        }
    }

    public Color HelpButtonIconClr
    {
        get
        {
            return IsInHelpMd ? AppColors.EmbroideryMenuButtonActiveIconColor : AppColors.PrimaryTextColor;
        }
    }

    async Task OnHelpAction(object helpViewID)
    {
        // A repeated tap returns early and leaves help mode unchanged.
        if (ClickHandler.Instance.IsDoubleClick()) return;

        IsInHelpMd = true;

        // The ":g" format turns the enum member into its name, which is sent as the help view's
        // id.
        string helpViewIDValue = $"{HelpView.ID.helpid_crafting_machine_crafting_machine_info_popup:g}";
        string helpViewKey = HelpButtonDialogViewModel.IdUrlKey;

        // IsInHelpMd is set back to false only after the GeneratePopup task completes; if that
        // task throws, help mode stays on.
        await HelpButtonPopupViewModel
            .GenerateVM(Application.Current.Handler.MauiContext.Services.GetService<IPreferences>())
            .GeneratePopup(
                new() { { helpViewKey, helpViewIDValue } });

        IsInHelpMd = false;
    }


    /// <summary>
    /// Builds the view model from the app's MAUI service container. GetService returns null for any
    /// service that is not registered, and that null is passed on to the constructor.
    /// </summary>
    public static CraftingMachineInformationPopupViewModel GenerateVM()
    {
        return new CraftingMachineInformationPopupViewModel(Application.Current.Handler.MauiContext.Services.GetService<INavigationService>(),
            Application.Current.Handler.MauiContext.Services.GetService<IPreferences>(),
            Application.Current.Handler.MauiContext.Services.GetService<IPageDialogService>(),
            Application.Current.Handler.MauiContext.Services.GetService<IAnalytics>(),
            Application.Current.Handler.MauiContext.Services.GetService<ICraftingMachinesService>(),
            Application.Current.Handler.MauiContext.Services.GetService<II18n>(),
            PreBakedMopupService.GetInstance());
    }

    // Convenience methods
    public async Task<Dictionary<string, object>> GeneratePopup(Dictionary<string, object> propertyDictionary)
    {
        // Uses CraftingMachineInformationPopup as the page type.
        return await GeneratePopup<CraftingMachineInformationPopup>(propertyDictionary);
    }

    public async Task<Dictionary<string, object>> GeneratePopup<TPopupPage>(Dictionary<string, object> optionalProperties)
        where TPopupPage : PopupPage, IGenericViewModel<CraftingMachineInformationPopupViewModel>, new()
    {
        // InitializeAsync is async void and is not awaited, so the popup is pushed while the
        // machine info is still being fetched and first shows the waiting text.
        InitializeAsync(optionalProperties);
        // The page type needs a parameterless constructor and must implement IGenericViewModel for
        // this view model; the dictionary returned by the push is passed back to the caller.
        return await PreBakedMopupService.GetInstance().PushAsync<CraftingMachineInformationPopupViewModel, TPopupPage, Dictionary<string, object>>(this);
    }
}
