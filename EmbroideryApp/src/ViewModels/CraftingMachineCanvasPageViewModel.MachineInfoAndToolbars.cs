/*
 * Gathers details from the selected crafting machine, checks for firmware updates, and holds the
 * bindable state behind the canvas page's toolbars, grid, ruler and canvas. When a true
 * DeviceListUpdated message arrives, CollectInfo queries the machine through the crafting machines
 * service and stores the reported software version in preferences. It then sets the commands flag
 * from a version comparison and handles each stage yielded by CheckForUpdates, rebuilding the
 * top-right bar with or without its red dot. Many properties read and write straight through the
 * preferences store, and their setters also notify the text properties derived from them. Toolbar
 * collections come from Make* methods that build new arrays with localized tooltips, and each
 * command property creates a new command object every time it is read.
 */
using System.Collections.Generic;
using System.Windows.Input;
using CraftingDocumentNS;
using EmbroideryApp.Models;
using EmbroideryApp.Services;
using EmbroideryApp.Views;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Services;
using SkiaSharp;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Devices;
using Microsoft.Extensions.DependencyInjection;

namespace EmbroideryApp.ViewModels;

    public partial class CraftingMachineCanvasPageViewModel : ViewModelBase,
        ISubMenuViewModel,
        IHelpViewModel,
        IToolbarViewModel,
        ITopLeftBarViewModel, ITopRightBarViewModel,
        IZoomToolBarViewModel,
        INavigationParameterReceiver, INavigatedFrom,
        IMultiplyPanelPageViewModel
    {

    /// <summary>
    /// Queries one machine and records its version and update state. Each step that follows depends
    /// on the earlier step having succeeded.
    /// </summary>
    private async Task CollectInfo(CraftingMachinesItem item)
    {
        // The flag is cleared first. A null result or a failed connection therefore leaves it
        // false instead of keeping a value from an earlier machine.
        _preferences.Set(IsCommandsRequired, false);
        (CraftingMachinesInfoStatus, Dictionary<CraftingMachinesInfoType, string>)? result = await _craftingMachinesService.CollectMachineInfo(item);
        // A null result ends the method. The stored version and the top-right bar keep whatever
        // they held before.
        if (result == null)
        {
            return;
        }
        else
        {
            var (info, fields) = result.Value;

            // An unreachable machine also ends the method here, before the stored version or the
            // update indicator can change.
            if (info == CraftingMachinesInfoStatus.errorCannotConnect)
            {
                return;
            }

            // The dictionary must contain the software, hardware and wifi firmware keys. A missing
            // key makes the indexer throw KeyNotFoundException.
            _preferences.Set(Software_Version, fields[CraftingMachinesInfoType.softwareVersion]);

            // The flag is set only when IsVersionGreaterThan reports the machine's version above
            // 2.372. Otherwise it keeps the false written at the start.
            if (IsVersionGreaterThan(fields[CraftingMachinesInfoType.softwareVersion], "2.372"))
            {
                _preferences.Set(IsCommandsRequired, true);
            }

            // CheckForUpdates is an async stream, so each stage is handled as soon as it is
            // yielded. The bar can be rebuilt more than once, and the last stage decides what
            // stays visible.
            await foreach (var status in CheckForUpdates(
                               fields[CraftingMachinesInfoType.softwareVersion],
                               fields[CraftingMachinesInfoType.hardwareVersion],
                               fields[CraftingMachinesInfoType.wifiFirmwareVersion]))
            {
                switch (status)
                {
                    // Rebuilding without the red dot also sends hideUpdateIcon and writes false to
                    // the IsUpdateAvailable preference through MakeTopRightBarItemSource.
                    case CraftingDownloaderStage.downloadNotNeeded:
                        TopRightBarItemSource = MakeTopRightBarItemSource(false);
                        ShowRedDotUpdateButton = false;
                        break;

                    case CraftingDownloaderStage.downloadNeeded:
                        //we cannot return nothing if sw update is not used in that machine. 
                        //Because it very possible that other firmware components can have updates
                        ShowRedDotUpdateButton = true;
                        // Rebuilding with the red dot sends showUpdateIcon and writes true to the
                        // IsUpdateAvailable preference.
                        TopRightBarItemSource = MakeTopRightBarItemSource(true);
                        // A true UpgradeComplete message clears the red dot and sets
                        // FirmwareUpdateflag. A false message changes nothing.
                        MessagingCenter.Subscribe<Object, bool>(this, "UpgradeComplete", (sender, args) =>
                        {
                            if (args == true)
                            {
                                TopRightBarItemSource = MakeTopRightBarItemSource(false);
                                ShowRedDotUpdateButton = false; FirmwareUpdateflag = true;

                                
                                string softwareVersion = _preferences.Get(Software_Version, "0");
                                // Only a real stored version that does not compare above 2.372 is
                                // reset to "0". A stored "0" is left alone, and a version that
                                // compares above 2.372 is kept.
                                if (!IsVersionGreaterThan(softwareVersion, "2.372") && softwareVersion != "0")
                                {
                                    _preferences.Set(Software_Version, "0");
                                }

                            }
                            return;
                        });
                        break;

                    // When the update server cannot be reached, the bar and the red dot keep their
                    // previous state.
                    case CraftingDownloaderStage.errorCannotConnectToUrl:
                        break;
                }
            }
        }
    }

        /// <summary>
        /// A true message starts CollectInfo for the current SelectedCraftingMachine without
        /// awaiting it, and the returned task is discarded. A false message is ignored.
        /// </summary>
        public void SubscribeForDeviceListUpdate()
        {
            var vm = this;
            MessagingCenter.Subscribe<Object, bool>(vm, "DeviceListUpdated", (sender, args) =>
            {
                if (args == true) _ = CollectInfo(SelectedCraftingMachine);
                return;
            });

        }

        /// <summary>
        /// Builds the update-check address. DownloadQAService.DownloadQA chooses between the two
        /// base addresses, and query parameters are then appended in a fixed order.
        /// </summary>
        private string FormUrlForDownloadCheck(string? softwareVersion = null, string? hardwareVersion = null, string? wifiVersion = null)
        {
            var url = DownloadQAService.DownloadQA? "https://download.example/qa/updatecheck/momento2/":"https://download.example/updatecheck/momento2/";
            // Only the software version parameter opens the query with '?'; the hardware and wifi
            // parameters add '&'. For example, software "2.400", hardware "3" and no wifi version
            // give the base address plus "?SVER=2.400&HVER=3". Values are appended without
            // encoding.
            if (softwareVersion != null) url += $"?SVER={softwareVersion}";
            if (hardwareVersion != null) url += $"&HVER={hardwareVersion}";
            if (wifiVersion != null) url += $"&WVER={wifiVersion}";

            // check if in dev mode, then add dev to the url
            if (_preferences.Get("language_dev_default_display", false))
            {
                url += "&mode=dev";
            }

            return url;
        }

        /// <summary>
        /// The service's event handler holds this view model and the service only through weak
        /// references. As a result the subscription does not keep the page's view model alive.
        /// </summary>
        private void SetupCraftingMachinesListening()
        {
            // Weak references to avoid holding the ViewModel/Page alive after navigation.
            var weakVm = new WeakReference<CraftingMachineCanvasPageViewModel>(this);
            var weakService = new WeakReference<ICraftingMachinesService>(_craftingMachinesService);

            // Subscribe to device list changes from the service.
            _craftingMachinesService.OnMachinesListChanged += (obj, args) =>
            {
                // Once either target has been collected, the handler does nothing. The handler
                // itself stays attached to the event.
                if (weakVm.TryGetTarget(out var vm) && weakService.TryGetTarget(out var service))
                {
                    // Notifying these three properties makes bindings re-read the machine list,
                    // its emptiness and the selection after the service's list changes.
                    vm.OnPropertyChanged(nameof(CraftingMachineItems));
                    vm.OnPropertyChanged(nameof(CraftingMachinesListIsEmpty));
                    vm.OnPropertyChanged(nameof(SelectedCraftingMachine));
                }
            };


        }

        public bool IsGoBackPressed
        {
            get => _IsGoBackPressed;
            set => SetProperty(ref _IsGoBackPressed, value);
        }

        public bool IsPDF
        {
            get => _IsPDF;
            set => SetProperty(ref _IsPDF, value);
        }

        public bool IsRedirectedtoImageWizard
        {
            get => _IsRedirectedtoImageWizard;
            set => SetProperty(ref _IsRedirectedtoImageWizard, value);
        }

        public ICollection<ToolbarItems> ZoomToolbarItemSource { get; set; } = null!;

        /// <summary>
        /// Returns a new array of six items on every call, in this order: pan, zoom to rectangle,
        /// zoom to canvas, zoom to selection, zoom in, zoom out. Zoom to Selection starts disabled,
        /// and each item is identified by its ItemClassID.
        /// </summary>
        public ICollection<ToolbarItems> MakeZoomToolbarItemSource() => new[]
        {
            new ToolbarItems
            {
                ItemIcon = FontIcons.Pan,
                ItemClassID = Zoom_Button_Pan,
                IsActive = false,
                TooltipText = _i18n.GetString2(LanguageKeys.common_tooltip_file_pan, "Pan")
            },
            new ToolbarItems
            {
                ItemIcon = FontIcons.Zoom_to_rectangle,
                ItemClassID = Zoom_To_Rectangle,
                TooltipText = _i18n.GetString2(LanguageKeys.common_tooltip_zoom_to_rectangle, "Zoom to Rectangle")
            },
            new ToolbarItems
            {
                ItemIcon = FontIcons.Zoom_to_canvas,
                ItemClassID = Zoom_To_Canvas,
                TooltipText = _i18n.GetString2(LanguageKeys.common_label_zoom_to_canvas, "Zoom to Canvas")
            },
            new ToolbarItems
            {
                ItemIcon = FontIcons.Zoom_to_selection,
                ItemClassID = Zoom_To_Selection,
                IsEnabled = false,
                TooltipText = _i18n.GetString2(LanguageKeys.common_label_zoom_to_selection, "Zoom to Selection")
            } ,

            new ToolbarItems
            {
                ItemIcon = FontIcons.Zoom_in,
                ItemClassID = Zoom_In,
                IsEnabled = true,
                TooltipText = _i18n.GetString2(LanguageKeys.common_tooltip_zoom_in, "Zoom In")
            },

            new ToolbarItems
            {
                ItemIcon = FontIcons.Zoom_out,
                ItemClassID = Zoom_Out,
                IsEnabled = true,
                TooltipText = _i18n.GetString2(LanguageKeys.common_tooltip_zoom_out, "Zoom Out")
            },
        };

        public ICollection<ToolbarItems> TopRightBarItemSource { get; set; } = null!;

        /// <summary>
        /// The output button is created once and stored in _toolbarItems, and that same object ends
        /// every returned array. Only its red dot changes between calls, while the Edit, Multiply
        /// and View items are rebuilt each time.
        /// </summary>
        public ICollection<ToolbarItems> MakeTopRightBarItemSource(bool downloadNeeded)
        {
            var toolbarInfo =  FontIcons.Manage_machines;
            // The output button is created lazily on the first call, so its tooltip is localized
            // only once, when the object is created.
            if (_toolbarItems is null)
            {
                _toolbarItems = new ToolbarItems()
                {
                    ItemIcon = toolbarInfo,
                    ItemClassID = "OutputButton",
                    TooltipText = _i18n.GetString2(LanguageKeys.common_label_menu_group_output, "Output")
                };
            }

            if (downloadNeeded)
            {
                _toolbarItems.ShowRedDot = true;
                // The update indicator is signalled two ways: a plain string message through
                // WeakReferenceMessenger, and the static Preferences store, which is separate from
                // the injected _preferences.
                WeakReferenceMessenger.Default.Send("showUpdateIcon");
                Preferences.Set("IsUpdateAvailable", true);
            }
            else
            {
                _toolbarItems.ShowRedDot = false;
                WeakReferenceMessenger.Default.Send("hideUpdateIcon");
                Preferences.Set("IsUpdateAvailable", false);
            }

            return new[]
                           {
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Tab_edit,
                    ItemClassID = "EditButton",
                    TooltipText = _i18n.GetString2(LanguageKeys.common_label_menu_group_edit, "Edit")
                },
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Tab_encore,
                    ItemClassID = "MultiplyButton",
                    TooltipText = _i18n.GetString2(LanguageKeys.common_label_multiply, "Multiply")
                },
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Tab_view,
                    ItemClassID = "ViewButton",
                    TooltipText = _i18n.GetString2(LanguageKeys.common_label_menu_group_view, "View")
                },
                 

                _toolbarItems
            };
        }

    public ICollection<MaterialSizeItem> PresetCanvasSizes { get; set; } = null!;

    public ICollection<ToolbarItems> MultiplyPanelItemSource { get; set; } = null!;

        /// <summary>
        /// Builds the four multiply tabs: horizontal, vertical, tiles and fill canvas. Each tab
        /// carries a HelpId that links it to its help entry.
        /// </summary>
        public ICollection<ToolbarItems> MakeMultiplyToolbarSource() => new[] {
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Tab_multiply_horizontal,
                    TooltipText = _i18n.GetString2(LanguageKeys.crafting_multiply_horizontal, "Horizontal"),
                    ItemClassID = "MultiplyHorizontal",
                    HelpId = HelpView.ID.helpid_crafting_machine_multiply_panel_multiply_horizonatal_tab_icon
                },
                new ToolbarItems
                {
                    ItemIcon =  FontIcons.Tab_multiply_vertical,
                    TooltipText = _i18n.GetString2(LanguageKeys.crafting_multiply_vertical, "Vertical"),
                    ItemClassID = "MultiplyVertical",
                    HelpId = HelpView.ID.helpid_crafting_machine_multiply_panel_multiply_vertical_tab_icon
                },
                new ToolbarItems
                {
                    ItemIcon = FontIcons.Tab_multiply_grid,
                    TooltipText = _i18n.GetString2(LanguageKeys.crafting_multiply_tiles, "Tiles"),
                    ItemClassID = "MultiplyTiles",
                    HelpId = HelpView.ID.helpid_crafting_machine_multiply_panel_multiply_tiles_tab_icon
                },

                new ToolbarItems
                {
                    ItemIcon =  FontIcons.Fill_a_mat,
                    TooltipText = _i18n.GetString2(LanguageKeys.crafting_multiply_fill_canvas, "Fill canvas"),
                    ItemClassID = "MultiplyFillMat",
                    HelpId = HelpView.ID.helpid_craft_multiply_fill_canvas_tab
                }
        };

        public ICollection<CraftingMatItem> CraftingMatItems { get; set; } = null!;

        public CraftingMatItem SelectedMatItem
        {
            get => _selectedMatItems;
            set => SetProperty(ref _selectedMatItems, value);
        }

        public ToolbarItems SelectedTopRightItem
        {
            get => _selectedTopRightItem;
            private set => SetProperty(ref _selectedTopRightItem, value);
        }

        public MaterialSizeItem SelectedPresetCanvasSize
        {
            get => _selectedPresetCanvasSize;
            set => SetProperty(ref _selectedPresetCanvasSize, value);
        }

        public ToolbarItems SelectedToolbarItem
        {
            get => _selectedToolbarItem;
            private set => SetProperty(ref _selectedToolbarItem, value);
        }

        /// <summary>
        /// The setter also notifies IsFilmstripSpinnerVisible, so bindings to the spinner re-read
        /// it whenever the filmstrip is shown or hidden.
        /// </summary>
        public bool ShowFilmStrip
        {
            get => _showFilmStrip;
            private set { SetProperty(ref _showFilmStrip, value); OnPropertyChanged(nameof(IsFilmstripSpinnerVisible)); }
        }

        public bool RightToolbarItemVisible
        {
            get => _rightToolbarItemVisible;
            private set { SetProperty(ref _rightToolbarItemVisible , value); OnPropertyChanged(nameof(_rightToolbarItemVisible)); }
        }

        /// <summary>
        /// These three getters always return false, so anything bound to them never becomes
        /// visible.
        /// </summary>
        public bool HorizontalLinesVisible
        {
            get
            {
                return false;
            }
        }

        public bool VerticalLinesVisible
        {
            get
            {
                return false;
            }
        }

        public bool TilesVisible
        {
            get
            {
                return false;
            }
        }

        public ICollection<SubMenuItem> SubMenuItemSource
        {
            get => _subMenuItemSource;
            private set => SetProperty(ref _subMenuItemSource, value);
        }

    /// <summary>
    /// The IToolbarViewModel interface member is implemented explicitly and returns the
    /// TopLeftBarItemSource collection.
    /// </summary>
    ICollection<ToolbarItems> IToolbarViewModel.TopLeftToolbarItemSource => TopLeftBarItemSource;

    /// <summary>
    /// The colour is stored as a hex string with white as the default, and it is parsed again on
    /// every read.
    /// </summary>
    public Color BackgroundColor 
        { 
            get => Color.FromArgb(_preferences.Get("BackgroundColor", Colors.White.ToHex()  )); 
            set
            { 
                _preferences.Set("BackgroundColor", value.ToHex());
                OnPropertyChanged("BackgroundColor");
            } 
        }

        /// <summary>
        /// These getters only expose fields that are set elsewhere. Because they have no setter,
        /// bindings update only when a change notification for these names is raised.
        /// </summary>
        public bool CanAlignDesign
        {
            get
            {
                return CanAlign;
            }

        }

        public bool CanvasHasElements
        {
            get
            {
                return hasElements;
            }
        }

        public bool CanWeldDesign
        {
            get
            {
                    return canWeld;

            }
        }

        public bool CanCombineDesign
        {
            get
            {
                return CanCombine;
            }
        }

        public bool CanUnCombineDesign
        {
            get
            {
                return CanUnCombine;
            }
        }

        public bool CanPasteDesign
        {
            get
            {
                return CanPaste;
               
            }
        }

        public bool CanDetachDesign
        {
            get
            {
                return CanDetach;
            }
        }

        public bool IsMachineListAvailabe
        {
            get
            {
                 return !CraftingMachinesListIsEmpty;
            }
        }

        /// <summary>
        /// All three conditions must hold. For example, a listed machine with the start button
        /// enabled but an empty canvas still gives false.
        /// </summary>
        public bool CanSendtoMachine
        {
            get
            {
                 return ((!CraftingMachinesListIsEmpty) && StartButtonEnabled && CanvasHasElements);
            }
        }
   
        public string HideGridText
        {
            get
            {
                // The label follows IsGridVisible: a visible grid shows the Hide Grid text and a
                // hidden grid shows Display Grid. The second argument is the fallback text.
                return _i18n.GetString(_i18n.GetString2(IsGridVisible ? LanguageKeys.common_label_Hide_Grid : LanguageKeys.common_label_Display_Grid, IsGridVisible ? "Hide Grid" : "Display Grid"), null);
            }
        }

        /// <summary>
        /// The grid is visible by default. The setter also notifies HideGridText, so the menu label
        /// switches together with the grid.
        /// </summary>
        public bool IsGridVisible
        {
            get
            {
                return _preferences.Get("IsGridVisible", true);
            }
            set
            {
                _preferences.Set("IsGridVisible", value);
                OnPropertyChanged("IsGridVisible");
                OnPropertyChanged("HideGridText");
            }
        }

        public string HideRulerText
        {
            get
            {
                return _i18n.GetString(_i18n.GetString2(IsRulerVisible ? LanguageKeys.common_label_Hide_Ruler : LanguageKeys.common_label_Display_Ruler, IsRulerVisible ? "Hide Ruler" : "Display Ruler"), null);
            }
        }

        /// <summary>
        /// The ruler uses the same pattern as the grid. It is visible by default, and its setter
        /// also refreshes HideRulerText.
        /// </summary>
        public bool IsRulerVisible
        {
            get
            {
                return _preferences.Get("IsRulerVisible", true);
            }
            set
            {
                _preferences.Set("IsRulerVisible", value);
                OnPropertyChanged("IsRulerVisible");
                OnPropertyChanged("HideRulerText");
            }
        }

        public SKRectI DrawBounds { get; set; }

        public SKMatrix DrawMatrix
        {
            get => _drawMatrix;
            set => SetProperty(ref _drawMatrix, value);
        }

    public Boolean ZoomToolBarIsVisible
    {
        get { return _zoomToolBarIsVisible; }
        set { SetProperty(ref _zoomToolBarIsVisible, value); }

    }

    /// <summary>
    /// Only the exact stored value "mm" means Metric. Any other string, including an unexpected
    /// one, is treated as Imperial.
    /// </summary>
    public MeasurementUnitsEnum MeasurementUnits
    {
        get
        {
            var units = _preferences.Get<string>(CraftingUnitsKey, "mm");
            return units == "mm" ? MeasurementUnitsEnum.Metric : MeasurementUnitsEnum.Imperial;
        }
    }

    public float GridSizeInMm
    {
        get
        {
            // The default grid spacing is 10 mm for metric and 12.7 mm, which is half an inch, for
            // imperial. Once a size has been stored, it is returned even if the units change
            // later.
            var defaultValue = _preferences.Get<string>(CraftingUnitsKey, "mm") == "mm" ? 10f : 12.7f;
            return _preferences.Get("GridSizeInMm", defaultValue);
        }
        set
        {
            _preferences.Set("GridSizeInMm", value);
            OnPropertyChanged(nameof(GridSizeInMm));
        }
    }

    /// <summary>
    /// The setter raises a notification on every assignment, even when the value has not changed,
    /// unlike the SetProperty-based properties.
    /// </summary>
    public float ZoomByPercentage {
            get=> _zoomByPercentage;
            private set
            {
                _zoomByPercentage = value;
                OnPropertyChanged(nameof(ZoomByPercentage));
            }
       }

        public Color InvalidGridColor
        {
            get
            {
                return Color.FromArgb("#FF0000");
            }
        }

    /// <summary>
    /// The colour is stored as a hex string, and DefaultGridColor is used until a colour has been
    /// saved.
    /// </summary>
    public Color GridColor
    {
        get
        {
            return Color.FromArgb(_preferences.Get("GridColor", DefaultGridColor));
        }
        set
        {
            _preferences.Set("GridColor", value.ToHex());
            OnPropertyChanged("GridColor");
        }
    }

    /// <summary>
    /// The name falls back to the localized Untitled text until one has been stored.
    /// </summary>
    public String ProjectName
    {
        get
        {
            return _preferences.Get("ProjectName", _i18n.GetString2(LanguageKeys.common_filename_untitled, "Untitled"));
        }
        set
        {
            _preferences.Set("ProjectName", value);
            OnPropertyChanged("ProjectName");
            // On Windows and Mac the window title is updated through IWindowsToolbarTitleService,
            // which is resolved from the app's service container. If the service is not
            // registered, this step is skipped.
            if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI) || DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst)
            )
            {

                if (Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<IWindowsToolbarTitleService>() is { } titleService)
                {
                    titleService.SetTitle(value);
                }
            }
        }
    }

    public bool IsGridElementOutside
    {
        set
        {
            SetProperty(ref _isGridElementOutside, value);
        }
        get { return _isGridElementOutside;  }
    }

    public float SvgCanvasHeight
    {
        set
        {
            SetProperty(ref _svgCanvasHeight, value);
        }
        get { return _svgCanvasHeight; }
    }

    public float SvgCanvasWidth
    {
        set
        {
            SetProperty(ref _svgCanvasWidth, value);
        }
        get { return _svgCanvasWidth; }
    }

    public float SelectedElementHeight
    {
        set
        {
            SetProperty(ref _selectedElementHeight, value);
        }
        get { return _selectedElementHeight; }
    }

    public float SelectedElementWidth
    {
        set
        {
            SetProperty(ref _selectedElementWidth, value);
        }
        get { return _selectedElementWidth; }
    }

    /// <summary>
    /// Each read of a command property creates a new Command instance, so two reads never return
    /// the same object.
    /// </summary>
    public ICommand ToggleShowFilmStrip => new Command(OnToggleShowFilmStrip);

    public ICommand TogglePltMode => new Command(() =>
    {
        // Steps through the three modes and wraps back to the first, assuming the modes are
        // numbered 0 to 2. For example, 2 becomes (2 + 1) % 3 = 0.
        _pltMode = (EPltMode) (((int) _pltMode + 1) % 3);
        OnPropertyChanged(nameof(PltMode));
    });

    /// <summary>
    /// Gives the label for the current mode. A value outside the three listed modes shows "???".
    /// </summary>
    public string PltMode => _pltMode switch
    {
        CraftingDocumentNS.EPltMode.cyrera => "PLT: CyreRa",
        CraftingDocumentNS.EPltMode.hpgl => "PLT: hpgl",
        CraftingDocumentNS.EPltMode.hpgl_mm => "PLT: hpgl-mm",
        _ => "???"
    };

        public ICommand ZoomToolbarSelectedItemCommand => new Command<ToolbarItems>(OnZoomToolbarSelectedItemCommand);

        public ICommand TopRightBarSelectedCommand => new Command<ToolbarItems>(OnTopRightBarSelectedCommand);

        public ICommand SubMenuItemCommand => new AsyncRelayCommand<SubMenuItem>(OnSubMenuItemCommandAsync);

        public ICommand SwapHeightAndWidth => new Command(OnSwapHeightAndWidth);

        public ICommand BreakApartCommand => new AsyncRelayCommand(() => { return OnBreakApart(); });

        /// <summary>
        /// The home command always passes false to OnHomeButtonClickCommand.
        /// </summary>
        public AsyncRelayCommand HomeButtonClickCommand => new AsyncRelayCommand(() => { return OnHomeButtonClickCommand(false); });

        /// <summary>
        /// Save and Save As run through ExecuteIfNotBusy, while the other commands here call their
        /// handlers directly.
        /// </summary>
        public ICommand SaveClickCommand => new AsyncRelayCommand(() => {   return  ExecuteIfNotBusy(()=> OnFileSave()); });

        public ICommand SaveAsClickCommand =>  new AsyncRelayCommand(async () => { await ExecuteIfNotBusy(()=>OnFileSaveAs()); });

        public ICommand MachineInformationCommand => new AsyncRelayCommand(() => { return MachineInformationClicked(); });

        public ICommand UpdateFirmwareCommand => new AsyncRelayCommand(() => { return FirmwareUpdateClicked(); });

        public ICommand SelectLanguageCommand => new AsyncRelayCommand(() => { return SelectLanguageClicked(); });

        public ICommand showPltCommand => new AsyncRelayCommand(() => { return OnShowPLT(); });

        public ICommand showSvgCommand => new AsyncRelayCommand(() => { return OnShowSVG(); });

        public ICommand UngroupCommand => new Command(() => {OnUngroupSelected();});
        public ICommand GroupCommand => new Command(() => { OnGroupSelected(); });

        public ICommand AttachCommand => new Command(() => { OnAttachSelected(); });

        public ICommand CuttingMachineButton => new Command(() => { OnCuttingMachineButton(); });

        public IAsyncRelayCommand ConnectionSetupButton => new AsyncRelayCommand(() => { return  OnConnectionSetupButton(); });

        /// <summary>
        /// The alignment type comes from the command parameter and is passed unchanged to
        /// OnAlignSelected.
        /// </summary>
        public ICommand AlignSelectedCommand => new Command<AlignSelectedEnum>((AlignSelectedEnum alignmentType) => { OnAlignSelected(alignmentType); });

        public ICommand NavigateAddBorder => new Command(() => { OnAddBorderClicked(); });

    /// <summary>
    /// The bool command parameter is forwarded unchanged to OnAddBorder.
    /// </summary>
    public ICommand NavigateAddBorderInPathAndImage => new Command<bool>(value => { OnAddBorder(value); });
}
