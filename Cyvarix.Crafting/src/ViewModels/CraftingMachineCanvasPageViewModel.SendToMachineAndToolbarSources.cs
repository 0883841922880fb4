using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows.Input;

using CommunityToolkit.Mvvm.Input;

using Cyvarix.Crafting.Cutter;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels.Extensions;
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.Views;
using Cyvarix.Crafting.Views.Modals;

using CraftingDocumentNS;



using quasaBex.App.Shared.Services;

using Newtonsoft.Json;

using UglyToad.PdfPig.Fonts.Type1;





#if DEBUG


#endif

#if WINDOWS
using Cyvarix.Crafting.UWP;
#endif





namespace Cyvarix.Crafting.ViewModels;

public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
    {

    public ICommand SelectedCraftingMachineChanged => new Command((control) =>
    {
        OnSelectedCraftingMachine(control);
    });
    private void OnExportPlt() { }
    private void StoreLocalCCMFile()
        {
        string? localCCMFilename = CraftingProjectID;
        if (string.IsNullOrEmpty(localCCMFilename))
            {
            return;
            }
        if (!CraftingDocument.Elements.Any())
            {
            _recentFiles.DeleteAutoSaveFile(localCCMFilename);
            return;
            }
        string ccmFolder = FileSystem.AppDataDirectory;
        string ccmFilePath = Path.Combine(ccmFolder, localCCMFilename + ".ccm");
        CraftingDocument.EncryptProtectedElements(EncryptionHelper);
        string ccm = CraftingDocument.SaveCCM();
        using (FileStream fileStream = File.Create(ccmFilePath))
            {
            byte[] bytes = Encoding.UTF8.GetBytes(ccm);
            fileStream.Write(bytes, 0, bytes.Length);
            }
        string projectInformationJson = JsonConvert.SerializeObject(new ProjectInformation()
            {
            FileUploadId = FileUploadId,
            Name = string.IsNullOrEmpty(ProjectName) ? _i18n.GetString(LanguageKeys.common_filename_untitled) : ProjectName,
            FolderPath = FolderPath,
            modifiedDate = DateTime.Now,
            Type = "ccm",
            }, Newtonsoft.Json.Formatting.Indented);
        File.WriteAllText(Path.Combine(ccmFolder, localCCMFilename + ".json"), projectInformationJson);
        }
    public void StoreLocalCCMFileDebounced()
        {
        if (!UndoIsAvailable && !RedoIsAvailable)
            {
            return;
            }
        _storeLocalCCMFile++;
        int counter = _storeLocalCCMFile;
        _ = Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
        {
            await Task.Delay(PathThicknessChangedDelayInMilliseconds);
            if (counter.Equals(_storeLocalCCMFile))
                {
                StoreLocalCCMFile();
                if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
                    {
                    UpdatePreferencesAndSendMessage();
                    }
                if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
                    {
                    MessagingCenter.Send(this, "EnableTopMenu", (true, 1));
                    if (CraftingDocument.Elements.Any())
                        {
                        Cyvarix.Crafting.Services.IQuitConfirmationService? quitConfimationSerivce = Microsoft.Maui.Controls.Application.Current?.Handler?.MauiContext?.Services.GetService<Cyvarix.Crafting.Services.IQuitConfirmationService>();
                        if (quitConfimationSerivce != null)
                            {
                            quitConfimationSerivce.HasUnsavedChanges = true;
                            quitConfimationSerivce.CheckIfUserPressedCloseButton = false;
                            }
                        }
                    }
                }
        return false;
        }
        );
        }
    public void UpdatePreferencesAndSendMessage()
        {
        bool hasElements = CraftingDocument.Elements.Any();
        Microsoft.Maui.Storage.Preferences.Set("HasElements", hasElements);
        bool canGroup = CraftingDocument.CanGroup();
        Microsoft.Maui.Storage.Preferences.Set("CanGroup", canGroup);
        bool canUnGroup = CraftingDocument.CanUngroup();
        Microsoft.Maui.Storage.Preferences.Set("CanUngroup", canUnGroup);
        bool canDetach = CraftingDocument.CanDetach();
        Microsoft.Maui.Storage.Preferences.Set("CanDetach", canDetach);
        }


    #region Crafting Machines


    private void OnSelectedCraftingMachine(object control)
        {
        if (control is not PickerEx { } picker)
            {
            return;
            }
        var item = picker.SelectedItem as CraftingMachinesItem;
        if (item != null)
            {
            _craftingMachinesService.SetDefaultMachine(item);
            _ = CheckForFirmwareUpdatesAsync();
            }


        }

    public CraftingMachinesItem? SelectedCraftingMachine
        {
        get
            {
            if (!CraftingMachineItems.Any())
                {
                return null;
                }
            return CraftingMachineItems.FirstOrDefault(x => x.IsDefault) ?? CraftingMachineItems.First();
            }
        }

    #endregion
    #region CraftingProject
    public IAsyncRelayCommand CraftingProject => new AsyncRelayCommand(() => OnCraftingProject());
    #endregion
    #region Head


    private void InitCyreRaSettings()
        {
        }

    public int Head
        {
        get { return _Head; }
        set
            {
            SetProperty(ref _Head, value, nameof(Head));
            }
        }

    public int HeadToolType
        {
        get { return _HeadToolType; }
        set
            {
            SetProperty(ref _HeadToolType, value, nameof(HeadToolType));
            }

        }

    #endregion


    private void SetCraftingMachineItems()
        {
        OnPropertyChanged("CraftingMachineItems");
        OnPropertyChanged("CraftingMachinesListIsEmpty");
        OnPropertyChanged("SelectedCraftingMachine");

        }
    private async Task<CraftingMachinesItem?> VerifyCraftingProjectSendMachine(bool returnNullIfCannotConnect)
        {
        CraftingMachinesItem? machine = SelectedCraftingMachine;
        if (machine == null)
            {
            return null;
            }

        (string machineMacAddress, CraftingMachineSize size)? result = await ReachableDevices.CheckHostIsCyreRaMachine(machine.LastKnownIPAddress, true);
        bool machineIDFound = result.HasValue && result.GetValueOrDefault().machineMacAddress == machine.MacAddress;
        if (machineIDFound)
            {
            return machine;
            }
        CraftingMachinesItem? discoveredOne = await ResolveMachine_mDNS(machine);
        if (returnNullIfCannotConnect)
            {
            return discoveredOne;
            }

        return discoveredOne ?? machine;
        }
    private async Task ForceUpdateFirmwarePopup()
        {
        QuickNotifyViewModel viewModel = new(_navigation, "firmwareupdatealert");
        await _navigation.PushModalAsync(new QuickNotifyModal(viewModel));
        }
    private async Task<CraftingMachinesItem?> GetVerifiedSendMachineAsync(int attempt = 1, int maxAttempts = 2)
        {
        CraftingMachinesItem? first = await VerifyCraftingProjectSendMachine(returnNullIfCannotConnect: true);
        if (first != null)
            {
            return first;
            }

        if (attempt >= maxAttempts)
            {
            return null;
            }
        await Task.Delay(200);
        return await GetVerifiedSendMachineAsync(attempt + 1, maxAttempts);
        }


    private async Task<string> GetValidSoftwareVersionAsync(int attempt = 1, int maxAttempts = 2)
        {
        string raw = _preferences.Get(Software_Version, "0");

        if (raw != "0")
            {
            return raw;
            }
        if (attempt >= maxAttempts)
            {
            return "0";
            }
        await Task.Delay(200);
        return await GetValidSoftwareVersionAsync(attempt + 1, maxAttempts);
        }



    private async Task OnCraftingProject()
        {
        if (!StartButtonEnabled)
            {
            return;
            }

        Analytics.TrackEvent("crafting_send_project");
        StartButtonEnabled = false;
        _craftingProjectMachine = null;
        VerifyUSBStatus verified;
        if (SelectedCraftingMachine is { } usbMachine && usbMachine.ConnectionType == CraftingMachineConnectionType.usb)
            {
            _craftingProjectMachine = usbMachine.Clone();
            verified = await VerifyUSBIsConnected();
            switch (verified)
                {
                case VerifyUSBStatus.failedErrorWasShown:
                    {
                    StartButtonEnabled = true;
                    return;
                    }
                case VerifyUSBStatus.failedShouldShowError:
                    {
                    await ShowConnectError();
                    StartButtonEnabled = true;
                    return;
                    }
                default:
                    break;
                }
            }
        else
            {
            if (SelectedCraftingMachine == null)
                {
                StartButtonEnabled = true;
                return;
                }
            CraftingMachinesItem? machine = await GetVerifiedSendMachineAsync();
            if (machine == null)
                {
                await ShowConnectError();
                StartButtonEnabled = true;
                return;
                }
            _craftingProjectMachine = machine.Clone();
            }
        string softwareVersion = await GetValidSoftwareVersionAsync(); ;
        if (softwareVersion == "0")
            {
            await ShowConnectError();
            StartButtonEnabled = true;
            _ = CheckForFirmwareUpdatesAsync();
            return;
            }
        if (FirmwareUpdateflag && IsVersionGreaterThan(softwareVersion, "2.372"))
            {
            if (FirmwareUpdateflag)
                {
                FirmwareUpdateflag = false;
                }
            _ = CheckForFirmwareUpdatesAsync();
            }
        else
            {
            if (!IsVersionGreaterThan(softwareVersion, "2.372"))
                {
                StartButtonEnabled = true;
                await ForceUpdateFirmwarePopup();
                return;
                }
            }

        bool forPrinting = false;
        CraftingMaterialColorSettings craftingMaterialColorSettings = new CraftingMaterialColorSettings("12-inch-by-12-inch")
            {
            MaterialSize = SelectedPresetCanvasSize.Key,
            MaterialSizeWidthInMm = SvgCanvasWidth,
            MaterialSizeHeightInMm = SvgCanvasHeight
            };
        craftingMaterialColorSettings.SetDefaultCraftingMatForMachineSize(_craftingProjectMachine.MachineSize.GetValueOrDefault());
        bool hasCaptureMat;
            {
            hasCaptureMat = CraftingDocument.Elements.OfType<CraftingDocumentNS.ICraftingDocumentImageElement>()
                .Any((CraftingDocumentNS.ICraftingDocumentImageElement item) => item.ContainedUsage == CraftingUsage.capturematguide);
            }
            await _navigation.NavigateAsync("PrepareProjectPopup", new Dictionary<string, object>
            {
                { "ForPrintingKey", forPrinting },
                { "CraftingMaterialColorSettings", craftingMaterialColorSettings },
                { "CraftingMachineKey", _craftingProjectMachine },
                { PrepareProjectViewModel.HasCaptureMat, hasCaptureMat },
            });
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
                {
                await Task.Delay(1000);
                }



        StartButtonEnabled = true;

        }
    private async Task ShowConnectError()
        {
        await _pageDialogService.DisplayAlertAsync("", _i18n.GetString(LanguageKeys.crafting_machine_send_to_cutter_popup_display_no_connection_error_message), _i18n.GetString(LanguageKeys.emb_btn_ok));
        }
    private async Task<VerifyUSBStatus> VerifyUSBIsConnected()
        {
        IMomentoUsbFactory? usbFactory = null;
        try
            {
            usbFactory = Microsoft.Maui.Controls.Application.Current?.Handler.MauiContext.Services.GetService<IMomentoUsbFactory>();
            }
        catch { }
        if (usbFactory == null)
            {
            await _pageDialogService.DisplayAlertAsync("", "Unexpected internal error with USB.", "OK");
            return VerifyUSBStatus.failedErrorWasShown;
            }
        ICutterConnection? connection = null;
        try
            {
            connection = await usbFactory?.CreateConnection();
            if (connection?.IsValidAndOpen != true)
                {
                return VerifyUSBStatus.failedShouldShowError;
                }
            }
        finally
            {
            connection?.Close();
            }
        return VerifyUSBStatus.ok;
        }
    #region Toolbar
    public ICollection<ToolbarItems> TopLeftBarItemSource
        {
        get;
        set;
        }
    public ICollection<ToolbarItems> ToolbarItemSource
        {
        get;
        set;
        }

    public ICollection<ToolbarItems> SelectionToolgroupItemSource
        {
        get;
        set;
        }

    public ICollection<ToolbarItems> ClipboardToolgroupItemSource
        {
        get;
        set;
        }

    public ICollection<ToolbarItems> FinalToolgroupItemSource
        {
        get;
        set;
        }

    public ICollection<ToolbarItems> TopLeftBarItemSourceNonUWP => MakeTopLeftBarItemSourceNonUWP();

    public ICollection<ToolbarItems> TopLeftBarItemSourceUWP => MakeTopLeftBarItemSourceUWP();


    public ICollection<ToolbarItems>? MakeTopLeftBarItemSourceNonUWP()
        {
        if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
            {
            return null;
            }
        var data = new List<ToolbarItems>
            {
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Undo,
                    ItemClassID = TopLeftBarCID_UndoButton,
                    IsActive = false,
                    IsEnabled = true
                },
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Redo,
                    ItemClassID = TopLeftBarCID_RedoButton,
                    IsActive = false,
                    IsEnabled = true
                },
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Save_flyout,
                    ItemClassID = "SaveButton"
                },
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Delete,
                    ItemClassID = "DeleteButton"
                },
                 new ToolbarItems
                {
                    ItemIcon = FontIcons.Multiple_select,
                    ItemClassID = "SelectionToggle",
                    IsActive = false
                },
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Help,
                    ItemClassID = "HelpButton"
                },
            };

        return data;
        }

    public ICollection<ToolbarItems>? MakeTopLeftBarItemSourceUWP()
        {

        var data = new List<ToolbarItems>
            {
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Undo,
                    ItemClassID = TopLeftBarCID_UndoButton,
                    IsActive = false,
                    IsEnabled = true,
                    TooltipText = _i18n.GetString(LanguageKeys.common_label_menu_group_item_undo)
                },
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Redo,
                    ItemClassID = TopLeftBarCID_RedoButton,
                    IsActive = false,
                    IsEnabled = true,
                    TooltipText = _i18n.GetString(LanguageKeys.common_tooltip_redo)
                },
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Save_flyout,
                    ItemClassID = "SaveButton",
                    TooltipText = _i18n.GetString(LanguageKeys.common_tooltip_file_options)
                },
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Help,
                    ItemClassID = "HelpButton",
                    TooltipText = _i18n.GetString(LanguageKeys.common_label_menu_group_help)
                },
            };

        return data;
        }

    public ICollection<ToolbarItems>? ToolbarItemListSource()
        {
        if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
            {
            return null;
            }
        var data = new List<ToolbarItems>
            {
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Select,
                    ItemClassID = MenuBtn_Select,
                    HasSubMenu = true,
                    IsActive = false
                },
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Paste,
                    ItemClassID = MenuBtn_Clipboard,
                    HasSubMenu = true,
                    IsActive = false
                },
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Group,
                    ItemClassID = MenuBtn_Group,
                    HasSubMenu = true,
                    IsActive = false
                },
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Insert_CCMS,
                    ItemClassID = MenuBtn_InsertEmbroidery,
                    HasSubMenu = true,
                    IsActive = false
                },
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Add_element_CCMS,
                    ItemClassID = MenuBtn_AddElement,
                    HasSubMenu = true,
                    IsActive = false
                },
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Zoom,
                ItemClassID = MenuBtn_Zoom,
                    HasSubMenu = true,
                    IsActive = false
                },
            };

        return data;



        }

    private ICollection<ToolbarItems>? SelectionToolbarItemSource()
        {
        if (DeviceInfo.Platform.Equals(DevicePlatform.Android)
            || DeviceInfo.Platform.Equals(DevicePlatform.iOS))
            {
            if (DeviceInfo.Idiom.Equals(DeviceIdiom.Tablet)
                || DeviceInfo.Platform.Equals(DevicePlatform.Android))
                {
                return null;
                }
            }
        var data = new List<ToolbarItems>
            {
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Multiple_select,
                    ItemClassID = MenuBtn_MultipleSelect,
                    IsActive = false,
                    TooltipText = _i18n.GetString(LanguageKeys.common_tooltip_multiple_select)
                },
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Select_box,
                    ItemClassID = MenuBtn_BoxSelect,
                    IsActive = false,
                    TooltipText = _i18n.GetString(LanguageKeys.common_label_select_box_select)
                },
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Select_all,
                    ItemClassID = MenuBtn_SelectAll,
                    IsActive = false,
                    TooltipText = _i18n.GetString(LanguageKeys.common_label_select_all)
                },
                 new ToolbarItems
                {
                    ItemIcon = FontIcons.Select_none,
                    ItemClassID = MenuBtn_SelectNone,
                    IsActive = false,
                    TooltipText = _i18n.GetString(LanguageKeys.common_label_select_none)
                },
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Alignments,
                    ItemClassID = MenuBtn_Align,
                    IsActive = false,
                    HasSubMenu = true,
                    TooltipText = _i18n.GetString(LanguageKeys.common_label_menu_group_item_align)
                }
            };
        return data;
        }
    private ICollection<ToolbarItems>? ClipboardToolbarItemSource()
        {
        if (DeviceInfo.Platform.Equals(DevicePlatform.Android)
            || DeviceInfo.Platform.Equals(DevicePlatform.iOS))
            {
            if (DeviceInfo.Idiom.Equals(DeviceIdiom.Tablet)
                || DeviceInfo.Platform.Equals(DevicePlatform.Android))
                {
                return null;
                }
            }
        var data = new List<ToolbarItems>
            {
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Cut,
                    ItemClassID = MenuBtn_Cut,
                    IsActive = false,
                    TooltipText = _i18n.GetString2(LanguageKeys.common_label_cut, MenuBtn_Cut)
                },
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Copy,
                    ItemClassID = MenuBtn_Copy,
                    IsActive = false,
                    TooltipText = _i18n.GetString2(LanguageKeys.common_label_copy, MenuBtn_Copy)
                },
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Paste,
                    ItemClassID = MenuBtn_Paste,
                    IsActive = false,
                    TooltipText = _i18n.GetString2(LanguageKeys.common_label_paste, MenuBtn_Paste)
                },
                 new ToolbarItems
                {
                    ItemIcon = FontIcons.Duplicate,
                    ItemClassID = MenuBtn_Duplicate,
                    IsActive = false,
                    TooltipText = _i18n.GetString2(LanguageKeys.common_lable_duplicate, MenuBtn_Duplicate)
                },
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Delete,
                    ItemClassID = MenuBtn_Delete,
                    IsActive = false,
                    TooltipText = _i18n.GetString2(LanguageKeys.common_label_delete, MenuBtn_Delete)
                },
            };
        return data;



        }

    private ICollection<ToolbarItems>? FinalToolbarItemSource()
        {
        if (DeviceInfo.Platform.Equals(DevicePlatform.Android)
            || DeviceInfo.Platform.Equals(DevicePlatform.iOS))
            {
            if (DeviceInfo.Idiom.Equals(DeviceIdiom.Tablet)
                || DeviceInfo.Platform.Equals(DevicePlatform.Android))
                {
                return null;
                }
            }
        var data = new List<ToolbarItems>
            {
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Group,
                    ItemClassID = MenuBtn_Group,
                    IsActive = false,
                    HasSubMenu = true,
                    TooltipText = _i18n.GetString(LanguageKeys.common_tooltip_grouping)
                },
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Insert_CCMS,
                    ItemClassID = MenuBtn_InsertEmbroidery,
                    IsActive = false,
                    HasSubMenu = true,
                    TooltipText = _i18n.GetString(LanguageKeys.common_label_menu_group_item_insert)
                },
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Add_element_CCMS,
                    ItemClassID = MenuBtn_AddElement,
                    IsActive = false,
                    HasSubMenu = true,
                    TooltipText = _i18n.GetString(LanguageKeys.common_label_menu_group_item_add)
                },
            };

        return data;


        }

    private ICollection<SubMenuItem> SettingsSubMenu()
        {
        var data = new List<SubMenuItem>
            {

                DefaultItem(LanguageKeys.settings_title, FontIcons.Settings
                    , HelpView.ID.helpid_crafting_machine_canvas_toolbar_settings
                    , ESubMenuItemID.settings).IsEnabled(true),
                DefaultItem(LanguageKeys.crafting_output_panel_manage_machines, FontIcons.Manage_machines
                    , HelpView.ID.helpid_crafting_machine_header_manage_machines
                    , ESubMenuItemID.manage_machines).IsEnabled(true),
            };

        return data;
        }

    #endregion
    }
