using Mopups.Interfaces;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Camera.MAUI;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Views;
using Cyvarix.Crafting.Views.Modals;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Graphics.Text;
using SkiaSharp.Views.Maui;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using static Cyvarix.Crafting.Views.HelpView;
using quasaBex.SewingAssistant;
using quasaBex.SewingAssistant.Services;
using MR.Gestures;
using Point = Microsoft.Maui.Graphics.Point;
using quasaBex.App.Shared.Services;
using Microsoft.Maui;
using Microsoft.Maui.Controls.PlatformConfiguration;
using CraftingDocumentNS;
using Plugin.Maui.AppRating;
using CommunityToolkit.Maui.Alerts;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.ApplicationModel;
using quasaBex.App.Shared;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using System.Collections;
using System.Timers;
using CommunityToolkit.Maui.Extensions;
using Application = Microsoft.Maui.Controls.Application;
using Microsoft.Maui.Devices;
using System.Net;
#if WINDOWS
using Convert = System.Convert;
using MediaAttachment = CommunityToolkit.Maui.Core.MediaAttachment;
using IDispatcher = Microsoft.Maui.Dispatching.IDispatcher;
using Colors = Microsoft.Maui.Graphics.Colors;
#endif

namespace Cyvarix.Crafting.ViewModels
{
    public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
    {
        public bool IsGoBackPressed
        {
            get => _IsGoBackPressed;
            set
            {
                SetProperty(ref _IsGoBackPressed, value);
            }
        }

        public bool IsPDF
        {
            get => _IsPDF;
            set
            {
                SetProperty(ref _IsPDF, value);
            }
        }
        public bool IsRedirectedtoImageWizard
        {
            get => _IsRedirectedtoImageWizard;
            set
            {
                SetProperty(ref _IsRedirectedtoImageWizard, value);
            }
        }

        public SKRectI DrawBounds { get; set; }

        public SKMatrix DrawMatrix
        {
            get => _drawMatrix;
            set => SetProperty(ref _drawMatrix, value);
        }

        public float ZoomByPercentage
        {
            get => _zoomByPercentage;
            private set
            {
                _zoomByPercentage = value;
                OnPropertyChanged();
            }
        }

        ICollection<ToolbarItems> IToolbarViewModel.TopLeftToolbarItemSource => TopLeftBarItemSource;

        public ICollection<ToolbarItems> ZoomToolbarItemSource { get; set; }
        public ICollection<ToolbarItems> TopRightBarItemSource { get; set; }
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
            if (decimal.TryParse(versionString, NumberStyles.Any, CultureInfo.InvariantCulture, out var versionNumber) && decimal.TryParse(compareVersionString, NumberStyles.Any, CultureInfo.InvariantCulture, out var compareNumber))
            {
                return versionNumber > compareNumber;
            }
            return false;
        }
        private async Task CollectInfo(CraftingMachinesItem item)
        {
            _preferences.Set(IsCommandsRequired, false);
            (CraftingMachinesInfoStatus, Dictionary<CraftingMachinesInfoType, string>)? machinesInfo = await _craftingMachinesService.CollectMachineInfo(item);
            if (machinesInfo == null)
            {
                return;
            }
            var (status, info) = machinesInfo.Value;
            if (status == CraftingMachinesInfoStatus.errorCannotConnect)
            {
                return;
            }
            _preferences.Set(Software_Version, info[CraftingMachinesInfoType.softwareVersion]);
            if (IsVersionGreaterThan(info[CraftingMachinesInfoType.softwareVersion]))
            {
                _preferences.Set(IsCommandsRequired, true);
            }
            IAsyncEnumerable<CraftingDownloaderStage> results = CheckForUpdates(info[CraftingMachinesInfoType.softwareVersion], info[CraftingMachinesInfoType.hardwareVersion], info[CraftingMachinesInfoType.wifiFirmwareVersion]);
            await foreach (var result in results)
            {
                switch (result)
                {
                    case CraftingDownloaderStage.downloadNotNeeded:
                        TopRightBarItemSource = MakeTopRightBarItemSource(false);
                        ShowRedDotUpdateButton = false;
                        break;
                    case CraftingDownloaderStage.downloadNeeded:
                        ShowRedDotUpdateButton = true;
                        TopRightBarItemSource = MakeTopRightBarItemSource(true);

                        MessagingCenter.Subscribe<object, bool>(this, "UpgradeComplete", (sender, args) =>
                        {
                            if (args)
                            {
                                TopRightBarItemSource = MakeTopRightBarItemSource(false);
                                ShowRedDotUpdateButton = false;
                                FirmwareUpdateflag = true;
                               string UpdatedVersion = _preferences.Get(Software_Version, "0");
                                if (!IsVersionGreaterThan(UpdatedVersion) && UpdatedVersion != "0")
                                {
                                    _preferences.Set(Software_Version, "0");
                                }
                            }
                        });
                        break;
                    case CraftingDownloaderStage.errorCannotConnectToUrl:
                        break;
                }
            }
        }

        public void SubscribeForDeviceListUpdate()
        {
            MessagingCenter.Subscribe<object, bool>(this, "DeviceListUpdated", (sender, args) =>
            {
                if (args)
                {
                    CollectInfo(SelectedCraftingMachine);
                }
            });
        }
        async IAsyncEnumerable<CraftingDownloaderStage> CheckForUpdates(string? softwareVersion, string? hardwareVersion, string? wifiVersion)
        {
            if (_preferences.Get(BlockInternet, true))
            {
                yield break;
            }
            if (string.IsNullOrEmpty(_preferences.Get(CraftingMachineToBeConnected, "")))
            {
                yield return CraftingDownloaderStage.downloadNotNeeded;
                yield break;
            }
            if (_preferences.Get(CraftingDownloaderUpdateFound, false))
            {
                yield return CraftingDownloaderStage.downloadNeeded;
                yield break;
            }

            _preferences.Set(CraftingDownloaderUpdateStatus, CraftingDownloaderUpdateCheck);

            yield return CraftingDownloaderStage.inProgress;

            SetCrafterDownloadState(CraftingDownloaderStage.inProgress);

            var result = await DownloadURLIntoMemoryAsync(FormUrlForDownloadCheck(softwareVersion, hardwareVersion, wifiVersion));

            if (!result.downloadStatusCode.HasValue)
            {
                yield return CraftingDownloaderStage.errorCannotConnectToUrl;
                yield break;
            }

            if (result.downloadStatusCode.Value != HttpStatusCode.OK)
            {
                yield return CraftingDownloaderStage.errorCannotConnectToUrl;
                yield break;
            }

            SetCrafterDownloadState(CraftingDownloaderStage.downloadNeeded);

            yield return CraftingDownloaderStage.downloadNeeded;
        }
        string? FormUrlForDownloadCheck(string? softwareVersion = null, string? hardwareVersion = null, string? wifiVersion = null)
        {
            string url = quasaBex.App.Shared.Utility.ServerAddress.Apply(DownloadQAService.DownloadQA ? "https://download.quasabex.example/qa/updatecheck/momento2/" : "https://download.quasabex.example/updatecheck/momento2/");

            if (softwareVersion != null)
            {
                url += "?SVER=" + softwareVersion;
            }
            if (hardwareVersion != null)
            {
                url += "&HVER=" + hardwareVersion;
            }
            if (wifiVersion != null)
            {
                url += "&WVER=" + wifiVersion;
            }
            if (_preferences.Get("language_dev_default_display", false))
            {
                url += "&mode=dev";
            }

            return url;
        }
        private void SetupCraftingMachinesListening()
        {
            WeakReference<CraftingMachineCanvasPageViewModel> weakVmRef = new(this);
            WeakReference<ICraftingMachinesService> weakServiceRef = new(_craftingMachinesService);
            _craftingMachinesService.OnMachinesListChanged += (obj, args) =>
            {
                if (weakVmRef.TryGetTarget(out var vm) && weakServiceRef.TryGetTarget(out var service))
                {
                    vm.OnPropertyChanged(nameof(CraftingMachineItems));
                    vm.OnPropertyChanged(nameof(CraftingMachinesListIsEmpty));
                    vm.OnPropertyChanged(nameof(SelectedCraftingMachine));
                }
            };
        }
        public ICollection<MaterialSizeItem> PresetCanvasSizes { get; set; }
        public ICollection<ToolbarItems> MultiplyPanelItemSource { get; set; }
        public ICollection<ToolbarItems> MakeZoomToolbarItemSource()
        {
            return [
                new ToolbarItems { ItemIcon = FontIcons.Pan, ItemClassID = Zoom_Button_Pan, IsActive = false, TooltipText = _i18n.GetString2(LanguageKeys.common_tooltip_file_pan, "Pan")},
                new ToolbarItems { ItemIcon=FontIcons.Zoom_to_rectangle, ItemClassID=Zoom_To_Rectangle, TooltipText=_i18n.GetString2(LanguageKeys.common_tooltip_zoom_to_rectangle, "Zoom to Rectangle")},
                new ToolbarItems { ItemIcon=FontIcons.Zoom_to_canvas, ItemClassID=Zoom_To_Canvas, TooltipText=_i18n.GetString2(LanguageKeys.common_label_zoom_to_canvas, "Zoom to Canvas")},
                new ToolbarItems { ItemIcon=FontIcons.Zoom_to_selection, ItemClassID=Zoom_To_Selection, IsEnabled=false, TooltipText=_i18n.GetString2(LanguageKeys.common_label_zoom_to_selection, "Zoom to Selection")},
                new ToolbarItems { ItemIcon=FontIcons.Zoom_in, ItemClassID=Zoom_In, IsEnabled=true, TooltipText=_i18n.GetString2(LanguageKeys.common_tooltip_zoom_in, "Zoom In")},
                new ToolbarItems { ItemIcon=FontIcons.Zoom_out, ItemClassID=Zoom_Out, IsEnabled=true, TooltipText=_i18n.GetString2(LanguageKeys.common_tooltip_zoom_out, "Zoom Out")}
                ];
        }
        public ICollection<ToolbarItems> MakeTopRightBarItemSource(bool downloadNeeded)
        {
            string updateIcon = FontIcons.Manage_machines;
            _toolbarItems ??= new ToolbarItems() { ItemIcon = updateIcon, ItemClassID = "OutputButton", TooltipText = _i18n.GetString2(LanguageKeys.common_label_menu_group_output, "Output") };
            if (downloadNeeded)
            {
                _toolbarItems.ShowRedDot = true;
                WeakReferenceMessenger.Default.Send("showUpdateIcon");
                Preferences.Set("IsUpdateAvailable", true);
            }
            else
            {
                _toolbarItems.ShowRedDot = false;
                WeakReferenceMessenger.Default.Send("hideUpdateIcon");
                Preferences.Set("IsUpdateAvailable", false);
            }
            return [
               
                new ToolbarItems { ItemIcon=FontIcons.Tab_edit, ItemClassID="EditButton", TooltipText=_i18n.GetString2(LanguageKeys.common_label_menu_group_edit, "Edit")},
                new ToolbarItems { ItemIcon=FontIcons.Tab_encore, ItemClassID="MultiplyButton", TooltipText=_i18n.GetString2(LanguageKeys.common_label_multiply, "Multiply")},
                new ToolbarItems { ItemIcon=FontIcons.Tab_view, ItemClassID="ViewButton", TooltipText=_i18n.GetString2(LanguageKeys.common_label_menu_group_view, "View")},
                _toolbarItems
                ];
        }
        public ICollection<CraftingMatItem> CraftingMatItems { get; set; }

        public CraftingMatItem SelectedMatItem
        {
            get => _selectedMatItems;
            set => SetProperty(ref _selectedMatItems, value);
        }

        public ToolbarItems? SelectedTopRightItem
        {
            get => _selectedTopRightItem;
            private set => SetProperty(ref _selectedTopRightItem, value);
        }

        public MaterialSizeItem SelectedPresetCanvasSize
        {
            get => _selectedPresetCanvasSize;
            set => SetProperty(ref _selectedPresetCanvasSize, value);
        }

        public ICollection<ToolbarItems> MakeMultiplyToolbarSource()
        {
            return [new ToolbarItems{ItemIcon = FontIcons.Tab_multiply_horizontal, TooltipText = _i18n.GetString2(LanguageKeys.crafting_multiply_horizontal, "Horizontal"), ItemClassID = "MultiplyHorizontal", HelpId = HelpView.ID.helpid_crafting_machine_multiply_panel_multiply_horizonatal_tab_icon},
                new ToolbarItems{ItemIcon = FontIcons.Tab_multiply_vertical, TooltipText = _i18n.GetString2(LanguageKeys.crafting_multiply_vertical, "Vertical"), ItemClassID = "MultiplyVertical", HelpId = HelpView.ID.helpid_crafting_machine_multiply_panel_multiply_vertical_tab_icon},
                new ToolbarItems{ItemIcon = FontIcons.Tab_multiply_grid, TooltipText = _i18n.GetString2(LanguageKeys.crafting_multiply_tiles, "Tiles"), ItemClassID = "MultiplyTiles", HelpId = HelpView.ID.helpid_crafting_machine_multiply_panel_multiply_tiles_tab_icon},
                new ToolbarItems{ItemIcon = FontIcons.Fill_a_mat, TooltipText = _i18n.GetString2(LanguageKeys.crafting_multiply_fill_canvas, "Fill canvas"), ItemClassID = "MultiplyFillMat", HelpId = HelpView.ID.helpid_craft_multiply_fill_canvas_tab}];
        }

        public ToolbarItems? SelectedToolbarItem
        {
            get => _selectedToolbarItem;
            private set => SetProperty(ref _selectedToolbarItem, value);
        }
        public bool ShowFilmStrip
        {
            get => _showFilmStrip;
            private set
            {
                SetProperty(ref _showFilmStrip, value);
                OnPropertyChanged(nameof(IsFilmstripSpinnerVisible));
            }
        }
        public bool RightToolbarItemVisible
        {
            get => _rightToolbarItemVisible;
            private set
            {
                SetProperty(ref _rightToolbarItemVisible, value);
                OnPropertyChanged(nameof(_rightToolbarItemVisible));
            }
        }

        public bool HorizontalLinesVisible => false;

        public bool VerticalLinesVisible => false;

        public bool TilesVisible => false;

        public ICollection<SubMenuItem>? SubMenuItemSource
        {
            get => _subMenuItemSource;
            private set => SetProperty(ref _subMenuItemSource, value);
        }

        public Microsoft.Maui.Graphics.Color? BackgroundColor
        {
            get { return Microsoft.Maui.Graphics.Color.FromArgb(_preferences.Get("BackgroundColor", Colors.White.ToHex())); }
            set
            {
                _preferences.Set("BackgroundColor", value.ToHex());
                OnPropertyChanged(nameof(BackgroundColor));
            }
        }
        public bool CanAlignDesign => CanAlign;
        public bool CanvasHasElements => hasElements;
        public bool CanWeldDesign => canWeld;
        public bool CanCombineDesign => CanCombine;
        public bool CanUnCombineDesign => CanUnCombine;
        public bool CanPasteDesign => CanPaste;

        public bool CanDetachDesign => CanDetach;
        public bool IsMachineListAvailabe => !CraftingMachinesListIsEmpty;
        public bool CanSendtoMachine => !CraftingMachinesListIsEmpty && StartButtonEnabled && CanvasHasElements;
        public string HideGridText => _i18n.GetString(_i18n.GetString2(IsGridVisible ? LanguageKeys.emb_view_panel_view_label_hide_grid : LanguageKeys.emb_view_panel_view_label_display_grid, IsGridVisible ? "Hide Grid" : "Display Grid"));
        public bool IsGridVisible
        {
            get => _preferences.Get("IsGridVisible", true);
            set
            {
                _preferences.Set("IsGridVisible", value);
                OnPropertyChanged(nameof(IsGridVisible));
                OnPropertyChanged(nameof(HideGridText));
            }
        }
        public string HideRulerText => _i18n.GetString(_i18n.GetString2(IsRulerVisible ? LanguageKeys.crafting_project_view_panel_label_hide_ruler : LanguageKeys.crafting_project_view_panel_label_display_ruler, IsRulerVisible ? "Hide Ruler" : "Display Ruler"));
        public bool IsRulerVisible
        {
            get => _preferences.Get("IsRulerVisible", true);
            set
            {
                _preferences.Set("IsRulerVisible", value);
                OnPropertyChanged(nameof(IsRulerVisible));
                OnPropertyChanged(nameof(HideRulerText));
            }
        }
        public bool ZoomToolBarIsVisible
        {
            get => _zoomToolBarIsVisible;
            set => SetProperty(ref _zoomToolBarIsVisible, value);
        }

        public MeasurementUnitsEnum MeasurementUnits => _preferences.Get(CraftingUnitsKey, "mm") == "mm" ? MeasurementUnitsEnum.Metric : MeasurementUnitsEnum.Imperial;
        public float GridSizeInMm
        {
            get => _preferences.Get("GridSizeInMm", _preferences.Get(CraftingUnitsKey, "mm") == "mm" ? 10f : 12.7f);
            set
            {
                _preferences.Set("GridSizeInMm", value);
                OnPropertyChanged(nameof(GridSizeInMm));
            }
        }
        public Microsoft.Maui.Graphics.Color? InvalidGridColor => Microsoft.Maui.Graphics.Color.FromArgb("#FF0000");
        public Microsoft.Maui.Graphics.Color? GridColor
        {
            get { return Microsoft.Maui.Graphics.Color.FromArgb(_preferences.Get("GridColor", DefaultGridColor)); }
            set
            {
                _preferences.Set("GridColor", value.ToHex());
                OnPropertyChanged(nameof(GridColor));
            }
        }
        public string ProjectName
        {
            get => _preferences.Get("ProjectName", _i18n.GetString2(LanguageKeys.common_filename_untitled, "Untitled"));
            set
            {
                _preferences.Set("ProjectName", value);
                OnPropertyChanged(nameof(ProjectName));

                if (Microsoft.Maui.Devices.DevicePlatform.WinUI.Equals(DeviceInfo.Platform) ||
                        Microsoft.Maui.Devices.DevicePlatform.MacCatalyst.Equals(DeviceInfo.Platform))
                {
                    var windowTitle = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetService<IWindowsToolbarTitleService>(Application.Current.Handler.MauiContext.Services);

                    windowTitle?.SetTitle(value);
                }
            }
        }
        public bool IsGridElementOutside
        {
            get => _isGridElementOutside;
            set => SetProperty(ref _isGridElementOutside, value);
        }
        public float SvgCanvasHeight
        {
            get => _svgCanvasHeight;
            set => SetProperty(ref _svgCanvasHeight, value);
        }
        public float SvgCanvasWidth
        {
            get => _svgCanvasWidth;
            set => SetProperty(ref _svgCanvasWidth, value);
        }
        public float SelectedElementHeight
        {
            get => _selectedElementHeight;
            set => SetProperty(ref _selectedElementHeight, value);
        }
        public float SelectedElementWidth
        {
            get => _selectedElementWidth;
            set => SetProperty(ref _selectedElementWidth, value);
        }

        public ICommand ToggleShowFilmStrip => new Command(OnToggleShowFilmStrip);

        public ICommand TogglePltMode =>
            new Command(() => {
                _pltMode = (EPltMode)((((int)_pltMode) + 1) % 3);
                OnPropertyChanged(nameof(PltMode));
                });

        public string PltMode =>
            _pltMode switch
            {
                EPltMode.cyreRa => "PLT: CyreRa",
                EPltMode.hpgl => "PLT: hpgl",
                EPltMode.hpglMm => "PLT: hpgl-mm",
                _ => "???",
            };

        public ICommand ZoomToolbarSelectedItemCommand => new Command<ToolbarItems>(OnZoomToolbarSelectedItemCommand);

        public ICommand TopRightBarSelectedCommand => new Command<ToolbarItems>(OnTopRightBarSelectedCommand);
        public ICommand SubMenuItemCommand => new AsyncRelayCommand<SubMenuItem>(OnSubMenuItemCommandAsync);
        public ICommand SwapHeightAndWidth => new Command(OnSwapHeightAndWidth, () => IsCaptureMatGuideNotAvailable);
        public ICommand BreakApartCommand => new AsyncRelayCommand(() => OnBreakApart());
        public AsyncRelayCommand HomeButtonClickCommand => new (() => OnHomeButtonClickCommand(false));
        public ICommand SaveClickCommand => new AsyncRelayCommand(() => ExecuteIfNotBusy(() => OnFileSave()));
        public ICommand SaveAsClickCommand => new AsyncRelayCommand(() => ExecuteIfNotBusy(() => OnFileSaveAs()));
        public ICommand MachineInformationCommand => new AsyncRelayCommand(() => MachineInformationClicked());
        public ICommand UpdateFirmwareCommand => new AsyncRelayCommand(() => FirmwareUpdateClicked());
        public ICommand SelectLanguageCommand => new AsyncRelayCommand(() => SelectLanguageClicked());
        public ICommand showPltCommand => new AsyncRelayCommand(() => OnShowPLT());
        public ICommand showSvgCommand => new AsyncRelayCommand(() => OnShowSVG());
        public ICommand UngroupCommand => new Command(() => OnUngroupSelected());
        public ICommand GroupCommand => new Command(() => OnGroupSelected());
        public ICommand AttachCommand => new Command(() => OnAttachSelected());
        public ICommand CuttingMachineButton => new Command(() => OnCuttingMachineButton());
        public IAsyncRelayCommand ConnectionSetupButton => new AsyncRelayCommand(OnConnectionSetupButton);
    }
}
