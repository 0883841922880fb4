#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices.ComTypes;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using CommunityToolkit.Maui.Core.Extensions;
using Microsoft.Maui;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Networking;
using Microsoft.Windows.AppNotifications;
using Microsoft.Windows.AppNotifications.Builder;
using Mopups.Interfaces;
using Mopups.Pages;
using quasaBex.App.Shared.Services;
using quasaBex.Crafting.Document;
using quasaBex.Logging;
using quasaBex.SewingAssistant;
using Svg;
using Svg.Transforms;
using Windows.ApplicationModel.Email;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.System.Profile;
using static System.Net.Mime.MediaTypeNames;
using static Svg.CoordinateUnits;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Input;
using System.Windows.Input;
using EmbroideryApp.Views;
using EmbroideryApp.Services;
using EmbroideryApp.Resources.Strings;
using EmbroideryApp.Models;
using System.Collections.ObjectModel;
using EmbroideryApp.Views.Controls.Crafting;
using Microsoft.Maui.ApplicationModel;
using static Svg.Skia.SKSvg;
using EmbroideryApp.Utility;
using SkiaSharp;
using System.Runtime;
using EmbroideryApp.ViewModels.EmbroideryCanvasPage;
using static HAL.Momento.Momento03;
using EmbroideryApp.Utility.DebounceAction;
using System.Runtime.ConstrainedExecution;
using System.Collections.Immutable;
using CraftingDocumentNS;
using System.Runtime.InteropServices;
using SkiaSharp.Views.Maui;
using EmbroideryApp.Views.Controls;
using Mopups.Services;
using EmbroideryApp.Services.Settings;
using static Microsoft.Maui.ApplicationModel.Permissions;
using quasaBex.Device.Embroidery.C323;
using EmbroideryApp.Embroidery;
using static EmbroideryApp.Views.Controls.Crafting.ComponentPopup;
using static quasaBex.Device.Embroidery.ResultEnum;
using static HalCC;
using static EmbroideryApp.Models.FontIcons;
using System.Numerics;
using static Microsoft.Maui.ApplicationModel.Permissions;
using static Microsoft.Maui.ApplicationModel.Permissions;
#if ANDROID
using Android;
using static Java.Util.Jar.Attributes;
#endif
#if WINDOWS

using static Microsoft.Maui.ApplicationModel.Permissions;
#endif

namespace EmbroideryApp.ViewModels
{
    public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, quasaBex.App.Shared.Services.INavigationParameterReceiver, quasaBex.App.Shared.Services.INavigatedFrom, IMultiplyPanelPageViewModel

    {
        public ICommand FillMatCommand =>
            new Command(() =>
            {
                FillMatCommandFunAsync(true);
            });


        public string MeasurementUnitsCrafting
        {
            get
            {
                var measurementUnits = _preferences.Get(CraftingUnitsKey, string.Empty);

                return string.IsNullOrEmpty(measurementUnits) ? "mm" : measurementUnits;
            }
            set
            {
                _preferences.Set(CraftingUnitsKey, value);
            }
        }

        public IRelayCommand UseMeasurementUnitsCommand => new RelayCommand<string>(

            unit =>
            {
                OnUseMeasurementUnits(unit);
            });

        private void OnUseMeasurementUnits(string units)
        {
            MeasurementUnitsCrafting = units; // Set as default for subsequent projects
            OnPropertyChanged(nameof(UseInch));
            OnPropertyChanged(nameof(UseMm));
            OnPropertyChanged(nameof(MeasurementUnitsCrafting));

            BumpMeasurementUnits();
        }

        public bool UseInch =>
            (MeasurementUnitsCrafting == "inch") ? true : false;

        public bool UseMm =>
            (MeasurementUnitsCrafting == "mm") ? true : false;

        private void FillMatCommandFunAsync(bool status)
        {
            if (FillMatSelected == status)
            {
                return;
            }

            FillMatSelected = status;
            if (FillMatSelected)
            {
                CalCulateNumberofItemsInMat();
            }
            else
            {
                FillMatWithNumberOfitems();
            }
            SaveState();
        }

        private async Task ShowMatSelectionPopup()
        {
            await _navigation.NavigateAsync("PrepareProjectPopup",
                           new Dictionary<string, object>() { { PrepareProjectViewModel.ForFillMatSelection, "" } });
        }

        public ICommand NumOfCopy =>
            new Command(() =>
           {
               FillMatCommandFunAsync(false);
           });

        public ICommand MatChanged =>
            new Command(() =>
            {
                ShowMatSelectionPopup();
            });


        /// <summary>
        /// SHow dot on Update button, this indicates whether there are changes not uploaded to machine
        /// </summary>
        public bool ShowRedDotUpdateButton
        {
            get
            {
                return _showRedDotUpdateButton;
            }
            set
            {
                SetProperty(ref _showRedDotUpdateButton, value);
            }
        }


        private void OnAlignSelected(AlignSelectedEnum alignmentType)
        {
            var selectedElements = _craftingDocument.SelectedObjects;
            var addUndo = _craftingDocument.MakeAddPreUndoFunction();

            CraftingDocument.CloneElementsBeforeMutation(); // So that undo/redo works

            switch (alignmentType)
            {
                // Horizontal alignment stuff
                case AlignSelectedEnum.HorizontalLeft:
                    _craftingDocument.AlignLeft();
                    break;
                case AlignSelectedEnum.HorizontalCenter:
                    _craftingDocument.AlignCenter();
                    break;
                case AlignSelectedEnum.HorizontalRight:
                    _craftingDocument.AlignRight();
                    break;
                case AlignSelectedEnum.HorizontalDistribute:
                    if (selectedElements.Count() >= 3)
                    {
                        _craftingDocument.DistributeHorizontally();
                        break;
                    }
                    return;

                // Vertical alignment stuff
                case AlignSelectedEnum.VerticalTop:
                    _craftingDocument.AlignTop();
                    break;
                case AlignSelectedEnum.VerticalCenter:
                    _craftingDocument.AlignMiddle();
                    break;
                case AlignSelectedEnum.VerticalBottom:
                    _craftingDocument.AlignBottom();
                    break;
                case AlignSelectedEnum.VerticalDistribute:
                    if (selectedElements.Count() >= 3)
                    {
                        _craftingDocument.DistributeVertically();
                        break;
                    }
                    return;
            }

            addUndo();

            SvgElementCounter += 1;
            SelectedSvgElementCounter += 1;

            Update_PopulateFilmstrip_SaveCCM();
        }

        public void SetFilmStripSource()
        {
            FilmStrip = new ObservableCollection<FilmStripCraftingItem>();
        }

        void SetPresetCanvasSizes()
        {

            // Add custom stuff
            CustomPresetCanvasSize = new MaterialSizeItem("custom", -1, -1, _i18n.GetString2(LanguageKeys.crafting_project_material_size_custom, "Custom"));

            // Set the preset canvas sizes
            PresetCanvasSizes = new MaterialSizeItem[] {
                CustomPresetCanvasSize,
                new MaterialSizeItem("12-inch-by-24-inch", 304.8f, 609.6f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_12_inch_by_24_inch, "12” x 24”")),
                new MaterialSizeItem("24-inch-by-12-inch", 609.6f, 304.8f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_24_inch_by_12_inch, "24” x 12”")),
                new MaterialSizeItem("12-inch-by-12-inch", 304.8f, 304.8f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_12_inch_by_12_inch, "12\" x 12\"")),
                new MaterialSizeItem("24-inch-by-24-inch", 609.6f, 609.6f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_24_inch_by_24_inch, "24” x 24”")),
                new MaterialSizeItem("18-inch-by-21-inch", 457.2f, 533.4f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_18_inch_by_21_inch, "18\" x 21\" (Fat Quarter)")),

                new MaterialSizeItem("letter-portrait", 279.4f, 215.9f,_i18n.GetString2(LanguageKeys.crafting_project_material_size_letter_portrait, "Letter - Portrait")),
                new MaterialSizeItem("letter-landscape", 215.9f, 279.4f,_i18n.GetString2(LanguageKeys.crafting_project_material_size_letter_landscape, "Letter - Landscape")),
                new MaterialSizeItem("legal-portrait", 355.6f, 215.9f,_i18n.GetString2(LanguageKeys.crafting_project_material_size_legal_portrait, "Legal - Portrait")),
                new MaterialSizeItem("legal-landscape",215.9f, 355.6f,_i18n.GetString2(LanguageKeys.crafting_project_material_size_legal_landscape, "Legal - Landscape")),
                new MaterialSizeItem("tabloid-portrait",  431.8f,  279.4f,_i18n.GetString2(LanguageKeys.crafting_project_material_size_tabloid_portrait, "Tabloid - Portrait")),
                new MaterialSizeItem("tabloid-landscape",  279.4f, 431.8f,_i18n.GetString2(LanguageKeys.crafting_project_material_size_tabloid_landscape, "Tabloid - Landscape")),
                new MaterialSizeItem("a3-portrait", 420f,  297f,_i18n.GetString2(LanguageKeys.crafting_project_material_size_a3_portrait, "A3 - Portrait")),
                new MaterialSizeItem("a3-landscape", 297f, 420f,_i18n.GetString2(LanguageKeys.crafting_project_material_size_a3_landscape, "A3 - Landscape")),
                new MaterialSizeItem("a4-portrait", 297f, 210f,_i18n.GetString2(LanguageKeys.crafting_project_material_size_a4_portrait, "A4 - Portrait")),
                new MaterialSizeItem("a4-landscape", 210f, 297f,_i18n.GetString2(LanguageKeys.crafting_project_material_size_a4_landscape, "A4 - Landscape")),

                new MaterialSizeItem("a5-portrait", 210f, 148f,_i18n.GetString2(LanguageKeys.crafting_project_material_size_a5_portrait, "A5 - Portrait")),
                new MaterialSizeItem("a5-landscape", 148f, 210f,_i18n.GetString2(LanguageKeys.crafting_project_material_size_a5_landscape, "A5 - Landscape"))

            };
         }

        public void FilmStripItemsHighlightAfterSelectionChange()
        {
            var selectedItems = CraftingDocument.SelectedObjectsAndGroups;
            // go thru FilmStripCraftingItem and mark anything in selectItems as IsSelected = true

            foreach (var filmstripItem in FilmStrip)
            {
                if (filmstripItem == null) continue;
                filmstripItem.IsSelected = (selectedItems.Contains(filmstripItem.CraftingElement));
            }
        }

        private void InitializeNewProject(float widthInMm, float heightInMm)
        { 
            try
            {
                CraftingDocument.SetupEmptyDocument(widthInMm, heightInMm); // Width and Height in Mm
                SvgCanvasWidth = widthInMm;
                SvgCanvasHeight = heightInMm;

                InitializeFinish();
            }
            catch (Exception)
            {
            }
        }

        public async Task InitializeAsync()
        {
            await Task.CompletedTask;
        }

        private void InitializeFinish()
        {
            try
            {
                CraftingDocument.MultiplyAction = CreateMultiplyAction();
                CraftingDocument.MultiplyProperties = new MultiplyProperties(); // Default is clean slate
                CleanupMultiply();

                // Set canvas size

                var selectableSizeItem = PresetCanvasSizes.FirstOrDefault(x => x.HeightInMm == SvgCanvasHeight && x.WidthInMm == SvgCanvasWidth);
                this.SelectedPresetCanvasSize = selectableSizeItem ?? CustomPresetCanvasSize;

                Analytics.TrackEvent("crafting_canvas_size", new Dictionary<string, object>()
                {
                    { "item_id", SelectedPresetCanvasSize.Text }
                });

                if (TopLeftBarItemSource != null)
                {
                    ToolbarItems multipleSelectItem = TopLeftBarItemSource.FirstOrDefault(x => x.ItemClassID == "SelectionToggle");
                    if (multipleSelectItem != null) multipleSelectItem.IsActive = this.IsMultipleSelection;
                }

                if (SelectionToolgroupItemSource != null)
                {
                    ToolbarItems multipleSelectItem = SelectionToolgroupItemSource.FirstOrDefault(x => x.ItemClassID == MenuBtn_MultipleSelect);
                    if (multipleSelectItem != null) multipleSelectItem.IsActive = this.IsMultipleSelection;
                }

                Update_PopulateFilmstrip_SaveCCM();
            }

            catch (Exception)
            {
            }
        }

        public bool DoesHelpInfoPopShownAlready()
        {
            return _preferences.Get<bool>("HelpInfoPopupShown", false);
        }

        [RelayCommand]
        private async void OnAddBorderClicked()
        {
            if (ClickHandler.Instance.IsDoubleClick()) { return; }

            var myParams = new Dictionary<string, object>()
            {
                {"CraftingDocument", CraftingDocument }
            };

            await _popupNavigation.PushAsync(new CraftingAddBorderPopup(myParams, ClosePopupActions), true);
        }

        private void OnAddBorder(bool value)
        {
            if (value == false) { return; }

            OnAddBorderClicked();
        }

        public async void ClosePopupActions((PopupOptions, Dictionary<string, object>) actionParams)
        {
            await _popupNavigation.PopAsync();

            if (actionParams.Item1.Equals(PopupOptions.Create))
            {
                var paramss = actionParams.Item2; 
                if (paramss != null)
                {
                    await OnNavigatedTo(paramss);
                }
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            try
            {
                base.OnPropertyChanged(args);

                if (_isUpdating)
                {
                    return;
                }

                if (args.PropertyName == "SelectedPresetCanvasSize"
                    && SelectedPresetCanvasSize != CustomPresetCanvasSize)
                {
                    _isUpdating = true;
                    SvgCanvasHeight = SelectedPresetCanvasSize.HeightInMm;
                    SvgCanvasWidth = SelectedPresetCanvasSize.WidthInMm;
                    _isUpdating = false;

                    UpdateCraftingDocumentSizeDebounced();

                    SvgElementCounter += 1;
                    SelectedSvgElementCounter += 1;
                }

                else if (args.PropertyName == "SvgCanvasHeight"
                    || args.PropertyName == "SvgCanvasWidth")
                {
                    _isUpdating = true;

                    MaterialSizeItem selectableSizeItem = PresetCanvasSizes.FirstOrDefault(x => x.HeightInMm == SvgCanvasHeight && x.WidthInMm == SvgCanvasWidth);
                    this.SelectedPresetCanvasSize = selectableSizeItem ?? CustomPresetCanvasSize;

                    _isUpdating = false;

                    UpdateCraftingDocumentSizeDebounced();

                    SvgElementCounter += 1;
                    SelectedSvgElementCounter += 1;
                }
                else if (args.PropertyName == "CraftingTouchMode")
                {
                    BumpActiveButtonsForTouchMode();
                }
                else if (args.PropertyName == "SelectedSvgElementCounter")
                {
                    var anySelected = CraftingDocument.SelectedObjects.Count() > 0;

                    this.HasSelection = anySelected;
                    OnPropertyChanged(nameof(this.HasSelection));
                    BumpEnabledButtons();

                    var boundsRect = CraftingDocument.SelectedObjects.CalculateTotalTransformedBounds();
                    SelectedElementWidth = boundsRect == null ? SvgCanvasWidth : MathsHelpers.RoundUp1dp(boundsRect.Value.Width);
                    SelectedElementHeight = boundsRect == null ? SvgCanvasHeight : MathsHelpers.RoundUp1dp(boundsRect.Value.Height);
                }
                _debounceCancellationTokenSource?.Cancel();
                _debounceCancellationTokenSource = new CancellationTokenSource();

                Task.Delay(300).ContinueWith(_ =>
                {
                    if (!_debounceCancellationTokenSource.Token.IsCancellationRequested)
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            WeakReferenceMessenger.Default.Send("attachTopMenu");
                        });
                    }
                }, _debounceCancellationTokenSource.Token);
            }

            catch (Exception)
            {
            }
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
            {
                WeakReferenceMessenger.Default.Send("attachTopMenu");
            }
        }

        [Obsolete]
        private void UpdateCraftingDocumentSizeDebounced() 
        {
            if (_pauseAddUndoRedo > 0) return;

            _changeCraftingDocumentSizeCounter += 1;
            var changeValue = _changeCraftingDocumentSizeCounter;
            var width = SvgCanvasWidth;
            var height = SvgCanvasHeight;
            Device.StartTimer(TimeSpan.FromMilliseconds(500), new Func<bool>(() =>
            {
                if (changeValue.Equals(_changeCraftingDocumentSizeCounter))
                {
                    UpdateCraftingDocumentSize(width, height);
                    ZoomToCanvas();
                }

                return false;
            })
            );
        }

        private void UpdateCraftingDocumentSize(float svgCanvasWidth, float svgCanvasHeight)
        {
            var values = new[]
                { CraftingDocument.WidthInMm, svgCanvasWidth, CraftingDocument.HeightInMm, svgCanvasHeight };
            for (var i = 0; i < values.Length; i++) // Round values to 1 decimal place
                values[i] = (float)Math.Round(values[i], 1); 

            var minBound = 1f;
            var maxBound = 4000f;
            for (var i = 1; i <= 3; i += 2)
            {
                if (!(minBound <= values[i] && values[i] <= maxBound)) return; // Don't allow obviously out-of-bound values
            }
            if (!(values[0] == values[1] && values[2] == values[3]))
            {
                CraftingDocument.MakeAddPreUndoFunction()();
                CraftingDocument.ChangeDocumentSize(values[1], values[3]); // In mm
            }
        }

        private Action CreateMultiplyAction()
        {
            return () =>
            {

                if (CraftingDocument.MultiplyProperties.MultiplyEnabled)
                {
                    switch (CraftingDocument.MultiplyProperties.MultiplyUndoAction)
                    {
                        case MultiplyActionEnum.HorizontalOnly:
                            undoEnabled = false;
                            HorizontalRepeats = CraftingDocument.MultiplyProperties.HorizontalRepeats;
                            HorizontalSize = CraftingDocument.MultiplyProperties.HorizontalSize;
                            HorizontalMirrorOn = CraftingDocument.MultiplyProperties.HorizontalMirrorOn;
                            GroupOn = CraftingDocument.MultiplyProperties.GroupOn;
                            undoEnabled = true;
                            var itemHorizontal = MultiplyPanelItemSource.FirstOrDefault(i => i.ItemClassID == "MultiplyHorizontal");
                            SelectMultiplyPanel(itemHorizontal);
                            break;

                        case MultiplyActionEnum.VerticalOnly:
                            undoEnabled = false;
                            VerticalRepeats = CraftingDocument.MultiplyProperties.VerticalRepeats;
                            VerticalSize = CraftingDocument.MultiplyProperties.VerticalSize;
                            VerticalMirrorOn = CraftingDocument.MultiplyProperties.VerticalMirrorOn;
                            GroupOn = CraftingDocument.MultiplyProperties.GroupOn;
                            undoEnabled = true;
                            var itemVertical = MultiplyPanelItemSource.FirstOrDefault(i => i.ItemClassID == "MultiplyVertical");
                            SelectMultiplyPanel(itemVertical);
                            break;

                        case MultiplyActionEnum.HorizVert:
                            undoEnabled = false;
                            HorizontalRepeats = CraftingDocument.MultiplyProperties.HorizontalRepeats;
                            VerticalRepeats = CraftingDocument.MultiplyProperties.VerticalRepeats;
                            HorizontalSize = CraftingDocument.MultiplyProperties.HorizontalSize;
                            VerticalSize = CraftingDocument.MultiplyProperties.VerticalSize;
                            HorizontalMirrorOn = CraftingDocument.MultiplyProperties.HorizontalMirrorOn;
                            VerticalMirrorOn = CraftingDocument.MultiplyProperties.VerticalMirrorOn;
                            GroupOn = CraftingDocument.MultiplyProperties.GroupOn;
                            undoEnabled = true;
                            var itemHorizVert = MultiplyPanelItemSource.FirstOrDefault(i => i.ItemClassID == "MultiplyTiles");
                            SelectMultiplyPanel(itemHorizVert);
                            break;

                        case MultiplyActionEnum.FillMat:
                            undoEnabled = false;
                            FillMatSelected = CraftingDocument.MultiplyProperties.FillMatOn;
                            FillMatHorizontalRepeats = CraftingDocument.MultiplyProperties.FillMatHorizontalRepeats;
                            FillMatVerticalRepeats = CraftingDocument.MultiplyProperties.FillMatVerticalRepeats;
                            UpdateSelectedMat(CraftingDocument.MultiplyProperties.SelectedMatItem);
                            FillMatOffset = CraftingDocument.MultiplyProperties.FillMatOffset;
                            BalanceItems = FillMatSelected ? 0 : CraftingDocument.MultiplyProperties.BalanceElements;
                            NumberOfItems = (FillMatHorizontalRepeats + 1) * (FillMatVerticalRepeats + 1) + BalanceItems;
                            undoEnabled = true;
                            var itemFillMat = MultiplyPanelItemSource.FirstOrDefault(i => i.ItemClassID == "MultiplyFillMat");
                            SelectMultiplyPanel(itemFillMat);
                            break;
                        case MultiplyActionEnum.Cancelled:
                            undoEnabled = true;
                            var multiplyProperties = CraftingDocument.MultiplyProperties;
                            multiplyProperties.MultiplyEnabled = false;
                            CraftingDocument.MultiplyProperties = multiplyProperties;
                            DisableMultiplyMode();
                            break;
                        case MultiplyActionEnum.Accepted:
                            undoEnabled = true;
                            var multiplyPropertiesAccepted = CraftingDocument.MultiplyProperties;
                            multiplyPropertiesAccepted.MultiplyEnabled = false;
                            CraftingDocument.MultiplyProperties = multiplyPropertiesAccepted;
                            DisableMultiplyMode();
                            break;
                        case MultiplyActionEnum.Disable:
                            DisableMultiplyMode();
                            break;
                    }
                }
                else
                {
                    DisableMultiplyMode();
                }

            };  

        }            
        
        public void DisableMultiplyMode()
        {
            if (MultiplySelectionState == MultiplySelectionEnum.FillMat)
            {
                if (moved && isEligibleForFillMat()) // if you press cancel after moving the object, we don't want it to go back to the top left corner.                                        
                {
                    foreach (var element in CraftingDocument.SelectedObjectsAndGroups)
                    {
                        if (!element.IsParentGroupType())
                        {
                            MoveElementToTopLeft(element);
                        }
                    }                    
                }
            }

            if (SelectedMultiplyPanelItem != null)
            {
                SelectedMultiplyPanelItem.ItemVisible = false;
                SelectedMultiplyPanelItem.IsActive = false;
            }

            SelectedMultiplyPanelItem = null;
            MultiplySelectionState = MultiplySelectionEnum.None;
            SelectedMatItem = new CraftingMatItem(CraftingMatItem.keyMat24InchBy12InchLandscape, 
                                                    304.8f, 609.6f, FontIcons.Label_mat_24x12_ls, "Mat_24x12_Ls",
                                                    _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_24_inch_landscape, "12\" x 24\" Landscape") + " " + _i18n.GetString2(LanguageKeys.crafting_project_canvas_label_mat, "Mat"));
            FillMatSelected = true;
            BalanceItems = 0;
            SvgElementCounter += 1;


        }

        void UpdateCuttableElements()
        {
            bool isCuttable = false;

            var selectedElements = CraftingDocument?.Elements.Where(x=>x is ICraftingElementLeaf).Select(x => x as ICraftingElementLeaf).Where(x=>x.Usage == CraftingUsage.EmbroideryCutting);

            if (selectedElements.Any()) 
                isCuttable = true;

            this.StartButtonEnabled = isCuttable && !IsGridElementOutside;
            OnPropertyChanged(nameof(CanSendtoMachine));
        }

        private async Task OnShowPLT()
        {
        }

        private async Task OnShowSVG()
        {
            var testSvgElem = CraftingDocument.SaveCCM();
            var confirm = await _pageDialogService.DisplayAlertAsync("CCM", testSvgElem, "OK");
        }

        [RelayCommand]
        private async void OnCuttingMachineButton()
        {
            
            if (ClickHandler.Instance.IsDoubleClick()) { return; }

            await _navigation.NavigateAsync("ManageMachines");
           
        }        

        private async Task OnConnectionSetupButton()
        {

            if (ClickHandler.Instance.IsDoubleClick()) { return; }

            await _navigation.NavigateAsync("NewConnection");

        }

        private async Task VisitQuasaBexCom()
        {
            try
            {
                await Browser.OpenAsync("https://help.example/en-US/articles/crafting-and-cutting-family", BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }        
    }
}
#pragma warning restore 1591
