using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Services;
using Mopups.Pages;
using Mopups.PreBaked.PopupPages;
using Mopups.PreBaked.Popups;
using Mopups.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using quasaBex.App.Shared.Services;
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.Views;
using SkiaSharp;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using Cyvarix.Crafting.Extensions;
using static Cyvarix.Crafting.Views.HelpView;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using Cyvarix.Crafting.Utility;
using Microsoft.Extensions.DependencyInjection;
using System.Web;
using quasaBex.App.Shared.Utility;
using SizeF = Microsoft.Maui.Graphics.SizeF;
using quasaBex.SewingAssistant;
using System.Text.Json.Serialization;
using System.Text.Json;
using SharpHook.Reacting;
#if ANDROID || MACCATALYST || IOS
using PlatformImage = Microsoft.Maui.Graphics.Platform.PlatformImage;
#endif

namespace Cyvarix.Crafting.ViewModels
{
    public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
    {
        async Task VisitQuasaBexCom()
        {
            try
            {
                await Browser.OpenAsync("https://help.example/en-US/articles/our-crafting-and-cutting-family-112580");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        
        async Task OnCheckForUpdatesClicked()
        {
            try
            {
                if (DeviceInfo.Current.Platform.Equals(DevicePlatform.WinUI))
                {
                    var version = VersionTracking.Default.CurrentVersion;

                    UpdateCheckResponse checkVersionResponse = await _api.CheckUwpAppUpdate(version);

                    if (checkVersionResponse.StatusCode.Equals(HttpStatusCode.OK))
                    {
                        var result = await _pageDialogService.DisplayActionSheetAsync(_i18n.GetString2(LanguageKeys.version_update_message, "An update is visible. Please click below to download it."), _i18n.GetString2(LanguageKeys.crafting_download_question_title, "Download"), _i18n.GetString2(LanguageKeys.emb_btn_cancel, "Cancel"));
                        if (result != null && result.Equals(_i18n.GetString2(LanguageKeys.crafting_download_question_title, "Download")))
                        {
                            await Browser.OpenAsync(new Uri(checkVersionResponse.DownloadUrl), BrowserLaunchMode.SystemPreferred);
                        }
                    }
                    else if (checkVersionResponse.StatusCode.Equals(HttpStatusCode.NoContent))
                    {
                        await _pageDialogService.DisplayAlertAsync("", _i18n.GetString2(LanguageKeys.version_no_update_message, "No update was found. Your software is up-to-date."), _i18n.GetString2(LanguageKeys.ok_button, "OK"));
                    }

                }
            }
            catch (Exception)
            {

            }
        }

        #region Firmware Update and Language Change

        private string TitleForScanForMachine { get { return "Scanning for your Cutting Machine";} }

        // uses the current draw offset and scale to convert a point on the canvasview to a point on the document
        public SKPoint CanvasViewDrawCoordToDocument(SKPoint ptCanvasViewDraw)
        {
            float x = DrawBounds.Width / 2 - SvgCanvasWidth * 0.5f;
            float y = (float)DrawBounds.Height / 2 - SvgCanvasHeight * 0.5f;

            SKMatrix reverseDrawTransformMatrix = _drawMatrix.Invert();
            reverseDrawTransformMatrix = reverseDrawTransformMatrix.PostConcat(SKMatrix.CreateTranslation(-x, -y));
            return reverseDrawTransformMatrix.MapPoint(ptCanvasViewDraw);
        }

        public async Task FirmwareUpdateClicked()
        {
            if (ClickHandler.Instance.IsDoubleClick())
                return;

            Func<Task<CraftingMachinesItem>> machineGetter;
            if (SelectedCraftingMachine != null && SelectedCraftingMachine.ConnectionType == CraftingMachineConnectionType.wifi)
            {
                var item = SelectedCraftingMachine;
                machineGetter = () => Task.FromResult(item);
            }
            else
            {
                machineGetter = () => VerifyCraftingProjectSendMachine(false);
            }

            var popupParams = new Dictionary<string, object>
            {
                {"MachineGetter", machineGetter}
            };

            await _popupNavigation.PushAsync(new CraftingFirmwareUpdatePopup(popupParams, CloseFirmwarePopupActions));
        }

        public async Task SelectLanguageClicked()
        {
            if (ClickHandler.Instance.IsDoubleClick())
                return;

            Func<Task<CraftingMachinesItem>> machineGetter;
            if (SelectedCraftingMachine != null && SelectedCraftingMachine.ConnectionType == CraftingMachineConnectionType.wifi)
            {
                var item = SelectedCraftingMachine;
                machineGetter = () => Task.FromResult(item);
            }
            else
            {
                machineGetter = () => VerifyCraftingProjectSendMachine(false);
            }
            var popupParams = new Dictionary<string, object>
            {
                {"MachineGetter", machineGetter},
                {"FirmwareLanguageKey", "Language"}
            };

            await _popupNavigation.PushAsync(new CraftingMachineLanguagePopup(popupParams, CloseFirmwarePopupActions));
        }

        public async Task MachineInformationClicked()
        {
            if (ClickHandler.Instance.IsDoubleClick())
                return;

            Func<Task<CraftingMachinesItem>> machineGetter;
            if (SelectedCraftingMachine != null && SelectedCraftingMachine.ConnectionType == CraftingMachineConnectionType.wifi)
            {
                var item = SelectedCraftingMachine;
                machineGetter = () => Task.FromResult(item);
            }
            else
            {
                machineGetter = () => VerifyCraftingProjectSendMachine(false);
            }

            var popupParams = new Dictionary<string, object>
            {
                {"MachineGetter", machineGetter},
            };

            await CraftingMachineInformationPopupViewModel.GenerateVM().GeneratePopup(popupParams);
        }

        public async void CloseFirmwarePopupActions((AppEnums.FirmwarePopupOtions Option, Dictionary<string, object> Parameters) actionParams)
        {
            await _popupNavigation.PopAsync(true);
        }

        #endregion

        #region UI Events
        public async Task OnHomeButtonClickCommand(bool isUWPExitClicked)
        {
            await Task.Delay(1500);
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (SelectedTopRightItem != null)
                {
                    SelectedTopRightItem.ItemVisible = false;
                    SelectedTopRightItem.IsActive = false;
                    RightToolbarItemVisible = false;
                    SelectedTopRightItem = null;
                }
            });
            if (IsHelpModeActivated)
            {
                OnHelpSelectCommand(ID.helpid_crafting_machine_canvas_home_button);
            }
            else
            {
                SelectedActionForCloseProject selectedAction =  SelectedActionForCloseProject.Close;
                string fileID = CraftingProjectID;
                CraftingDocuments = null;
                IsFromCanvasPage = false;
                if (_recentFiles.HasAutoSaveFile(fileID))
                {
                    selectedAction = await ShowClosePopup();
                    _isBusy = true;
                    await Task.Delay(PathThicknessChangedDelayInMilliseconds);
                    selectedAction = await ExitPage(selectedAction, fileID);
                }

                if (selectedAction != SelectedActionForCloseProject.None)
                {
                    if (isUWPExitClicked)
                        await Task.Run(() => Process.GetCurrentProcess().Kill());
                    else
                        await GoBackToHome();
                }
            }

            IsHelpModeActivated = false;
        }

        internal void OnHomeAction()
        {
            OnHomeButtonClickCommand(true).FireAndForgetSafeAsync();
        }

        async Task GoBackToHome()
        {
            if (DeviceInfo.Current.Platform.Equals(DevicePlatform.iOS))
            {
                IsSaving = true;
            }
            IsGoBackPressed = true;
            await Task.Delay(PathThicknessChangedDelayInMilliseconds);

			string sPage = $"/SewnetHomePage/CraftingMachineHomePage";
			
            await _navigation.NavigateAsync(sPage);
            CleanupInnerObjects();
            CleanupMultiply();
            CleanupProjectName();
            if (DeviceInfo.Current.Platform.Equals(DevicePlatform.WinUI) ||
                DeviceInfo.Current.Platform.Equals(DevicePlatform.MacCatalyst))
            {
                var titleService = Application.Current.Handler.MauiContext.Services.GetService<IWindowsToolbarTitleService>();
                titleService?.SetTitle(string.Empty);
            }
        }

        public Task<SelectedActionForCloseProject> ExitPage(SelectedActionForCloseProject selectedAction, string fileID)
        {
            var tcs = new TaskCompletionSource<SelectedActionForCloseProject>();

            MainThread.InvokeOnMainThreadAsync(
                async () =>
                {
                    SelectedActionForCloseProject action = selectedAction;
                    try
                    {
                        switch (selectedAction)
                        {
                            case SelectedActionForCloseProject.Save:
                                if (!(await OnFileSave()))
                                {
                                    action = SelectedActionForCloseProject.None;
                                }
                                break;
                            case SelectedActionForCloseProject.CloseWithoutSaving:
                                _recentFiles.DeleteAutoSaveFile(fileID);
                                break;
                            case SelectedActionForCloseProject.SaveWithNewName:
                                if (!(await OnFileSaveAs()))
                                {
                                    action = SelectedActionForCloseProject.None;
                                }
                                break;
                            case SelectedActionForCloseProject.None:
                                break;
                        }
                        _isBusy = false;
                    }
                    catch (Exception ex)
                    {
                        _isBusy = false;
                        await SaveError(null);
                        action = SelectedActionForCloseProject.None;
                    }
                    tcs.SetResult(action);
                });
            return tcs.Task;
        }

        public Task<SelectedActionForCloseProject> ShowClosePopup()
        {
            var tcs = new TaskCompletionSource<SelectedActionForCloseProject>();

            if (ClickHandler.Instance.IsDoubleClick() || _isPopupShown || _isBusy)
            {
                tcs.SetResult(SelectedActionForCloseProject.None);
                return tcs.Task;
            }

            _isPopupShown = true;

            Task.Factory.StartNew(
                async () =>
                {
                    try
                    {
                        var vm = CloseDocumentModalViewModel.GenerateVM();

                        var popupParams = new Dictionary<string, object>();

                        var rtnValue = await vm.GeneratePopup(popupParams);

                        if (rtnValue != null)
                        {
                            SelectedActionForCloseProject action = rtnValue.GetValue<SelectedActionForCloseProject>("CloseDocument");
                            _isPopupShown = false;
                            tcs.SetResult(action);
                        }
                    }
                    finally
                    {
                        _isPopupShown = false;
                        tcs.TrySetResult(SelectedActionForCloseProject.None);
                    }
                });
            return tcs.Task;
        }

        private void CleanupProjectName()
        {
            _preferences.Set("ProjectName",
                    _i18n.GetString2(LanguageKeys.common_filename_untitled, "Untitled"));
            OnPropertyChanged("ProjectName");
        }

        private void CleanupInnerObjects()
        {
            foreach (var item in this.ZoomToolbarItemSource)
            {
            }
        }

        private void CleanupMultiply()
        {
            HorizontalRepeats = DefaultHorizontalRepeats;
            HorizontalSize = DefaultHorizontalSize;
            VerticalRepeats = DefaultVerticalRepeats;
            VerticalSize = DefaultVerticalSize;
            FillMatSelected = true;
            BalanceItems = 0;
            HorizontalMirrorOn = false;
            VerticalMirrorOn = false;
            GroupOn = false;
            FillMatHorizontalRepeats = 1;
            FillMatVerticalRepeats = 1;
            FillMatOffset = 1.0f;
            SelectedMatItem = new CraftingMatItem(CraftingMatItem.keyMat24InchBy12InchLandscape, 304.8f, 609.6f, FontIcons.Label_mat_24x12_ls, "Mat_24x12_Ls",
                _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_24_inch_landscape, "12\" x 24\" Landscape") + " " + _i18n.GetString2(LanguageKeys.crafting_project_canvas_label_mat, "Mat"));
        }

        public async Task NotImplementedYet(string title)
        {
            await _pageDialogService.DisplayAlertOnMainThreadAsync(!string.IsNullOrEmpty(title) ? title : "Crafting Action", "Not Implemented Yet.", "OK");
        }

        private async Task OnSubMenuItemCommandAsync(SubMenuItem item)
        {
            if (ClickHandler.Instance.IsDoubleClick() || !item.ItemEnabled)
            {
                return;
            }

            SelectedToolbarItem = null;

            var actionEnum = (CraftingMachineCanvasPageViewModel.ESubMenuItemID)item.ItemClassID;

            var action = actionEnum switch
            {
                ESubMenuItemID.selectNone => (action: (Func<Task>?)null, syncAction: (Action?)OnSelectNone),
                ESubMenuItemID.selectAll => (action: (Func<Task>?)null, syncAction: (Action?)OnSelectAll),
                ESubMenuItemID.boxSelect => (action: (Func<Task>?)null, syncAction: (Action?)OnBoxSelect),
                ESubMenuItemID.cut => (action: (Func<Task>?)null, syncAction: (Action?)OnCutSelected),
                ESubMenuItemID.copy => (action: (Func<Task>?)null, syncAction: (Action?)OnCopySelected),
                ESubMenuItemID.paste => (action: (Func<Task>?)null, syncAction: (Action?)OnPasteSelected),
                ESubMenuItemID.duplicate => (action: (Func<Task>?)null, syncAction: (Action?)OnDuplicateSelected),
                ESubMenuItemID.delete => (action: (Func<Task>?)null, syncAction: (Action?)OnDeleteSelected),
                ESubMenuItemID.group => (action: (Func<Task>?)null, syncAction: (Action?)OnGroupSelected),
                ESubMenuItemID.ungroup => (action: (Func<Task>?)null, syncAction: (Action?)OnUngroupSelected),
                ESubMenuItemID.insertFromDevice => (action: (Func<Task>?)(() => OnInsertFromDeviceAsync()), syncAction: (Action?)null),
                ESubMenuItemID.insertFromVault => (action: (Func<Task>?)(() => OnInsertFromVaultAsync()), syncAction: (Action?)null),
                ESubMenuItemID.insertFromLibrary => (action: (Func<Task>?)(() => OnInsertFromLibraryAsync()), syncAction: (Action?)null),
                ESubMenuItemID.zoomToCanvas => (action: (Func<Task>?)null, syncAction: (Action?)_canvasPage.ZoomToCanvas),
                ESubMenuItemID.zoomToSelection => (action: (Func<Task>?)null, syncAction: (Action?)_canvasPage.ZoomToSelection),
                ESubMenuItemID.insertBasicShape => (action: (Func<Task>?)(() => OnInsertShape()), syncAction: (Action?)null),
                ESubMenuItemID.insertSampleDesign => (action: (Func<Task>?)(() => OnInsertSampleDesign()), syncAction: (Action?)null),
                ESubMenuItemID.insertHorizontalLine => (action: (Func<Task>?)null, syncAction: (Action?)(() => OnInsertLine(true))),
                ESubMenuItemID.insertVerticalLine => (action: (Func<Task>?)null, syncAction: (Action?)(() => OnInsertLine(false))),
                ESubMenuItemID.addLettering => (action: (Func<Task>?)null, syncAction: (Action?)OnAddLettering),
                ESubMenuItemID.attach => (action: (Func<Task>?)null, syncAction: (Action?)OnAttachSelected),
                ESubMenuItemID.detach => (action: (Func<Task>?)null, syncAction: (Action?)OnDetachSelected),
                ESubMenuItemID.weld => (action: (Func<Task>?)null, syncAction: (Action?)OnWeldSelectedPaths),
                ESubMenuItemID.make_holes => (action: (Func<Task>?)null, syncAction: (Action?)OnCombineSelected),
                ESubMenuItemID.break_out_holes => (action: (Func<Task>?)null, syncAction: (Action?)OnUncombineSelected),
                ESubMenuItemID.align_left => (action: (Func<Task>?)null, syncAction: (Action?)(() => OnAlignSelected(AlignSelectedEnum.HorizontalLeft))),
                ESubMenuItemID.align_center => (action: (Func<Task>?)null, syncAction: (Action?)(() => OnAlignSelected(AlignSelectedEnum.HorizontalCenter))),
                ESubMenuItemID.align_right => (action: (Func<Task>?)null, syncAction: (Action?)(() => OnAlignSelected(AlignSelectedEnum.HorizontalRight))),
                ESubMenuItemID.distribute_horizontally => (action: (Func<Task>?)null, syncAction: (Action?)(() => OnAlignSelected(AlignSelectedEnum.HorizontalDistribute))),
                ESubMenuItemID.align_top => (action: (Func<Task>?)null, syncAction: (Action?)(() => OnAlignSelected(AlignSelectedEnum.VerticalTop))),
                ESubMenuItemID.align_middle => (action: (Func<Task>?)null, syncAction: (Action?)(() => OnAlignSelected(AlignSelectedEnum.VerticalCenter))),
                ESubMenuItemID.align_bottom => (action: (Func<Task>?)null, syncAction: (Action?)(() => OnAlignSelected(AlignSelectedEnum.VerticalBottom))),
                ESubMenuItemID.distribute_vertically => (action: (Func<Task>?)null, syncAction: (Action?)(() => OnAlignSelected(AlignSelectedEnum.VerticalDistribute))),
                ESubMenuItemID.add_border => (action: (Func<Task>?)(() => OnAddBorders()), syncAction: (Action?)null),
                ESubMenuItemID.file_save => (action: (Func<Task>?)(() => ExecuteIfNotBusy(() => OnFileSave())), syncAction: (Action?)null),
                ESubMenuItemID.file_save_as => (action: (Func<Task>?)(() => ExecuteIfNotBusy(() => OnFileSaveAs())), syncAction: (Action?)null),
                ESubMenuItemID.file_rename => (action: (Func<Task>?)(() => ExecuteIfNotBusy(() => OnFileRename())), syncAction: (Action?)null),
                ESubMenuItemID.settings => (action: (Func<Task>?)null, syncAction: (Action?)OnSettings),

                ESubMenuItemID.manage_machines => (action: (Func<Task>?)null, syncAction: (Action?)OnManageMachines),

                _ => (action: (Func<Task>?)null, syncAction: (Action?)null)
            };

            if (action.syncAction != null)
            {
                action.syncAction();
            }
            else if (action.action != null)
            {
                await action.action();
            }
            else if (DeviceInfo.Current.Platform.Equals(DevicePlatform.MacCatalyst))
            {
                await _pageDialogService?.DisplayAlertAsync(item.ItemText ?? "", "Not yet implemented", "Ok");

            }
        }

        public bool IsInsertShapeClicked
        {
            get
            {
                return _isInsertShapeClicked;
            }
            set
            {
                SetProperty(ref _isInsertShapeClicked, value);
            }
        }

        private async Task OnInsertSampleDesign()
        {
            IsInsertShapeClicked = false;
            await _navigation.NavigateAsync("DesignsAndShapesPopUp", new Dictionary<string, object>() { { "InsertShapeClicked", IsInsertShapeClicked } });
        }

        private async Task OnInsertShape()
        {
            IsInsertShapeClicked = true;
            await _navigation.NavigateAsync("CommonShapes", new Dictionary<string, object>());
        }

        #endregion
    }
}
