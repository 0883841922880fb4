/*
 * Handles the canvas page's home-menu and sub-menu actions for a crafting project: update checks,
 * the firmware, language and machine-information popups, leaving the canvas for the home page, and
 * dispatching sub-menu items to editing commands. The three machine popups share one pattern: a
 * double-click guard, then a deferred getter that yields the selected Bluetooth machine or asks
 * VerifyCraftingProjectSendMachine for one. Leaving the page runs OnHomeButtonClickCommand. When
 * an autosave file exists, it awaits ShowClosePopup for the user's choice, then ExitPage to save,
 * save as or discard, and goes on only if the result is not None. GoBackToHome navigates first and
 * then resets the multiply settings and the project name, while the _isBusy and _isPopupShown
 * flags keep overlapping close attempts out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using SkiaSharp;
using quasaBex.App.Shared.Services;
using EmbroideryApp.Extensions;
using EmbroideryApp.Models;
using EmbroideryApp.Services;
using EmbroideryApp.Utility;
using EmbroideryApp.ViewModels.Modals;
using EmbroideryApp.Views;

namespace EmbroideryApp.ViewModels
{
    public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
    {

        /// <summary>
        /// Only WinUI does anything here. The current version is sent to the update API: OK means
        /// an update exists and offers its download link, NoContent means the app is up to date,
        /// and any other status shows nothing. Every exception is caught and dropped, so the
        /// command never throws.
        /// </summary>
        private async Task OnCheckForUpdatesClicked()
        {
            try
            {
                if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
                {
                    var currentVersion = VersionTracking.CurrentVersion;
                    var checkVersionResponse = await _api.CheckUwpAppUpdate(currentVersion);
                    if (checkVersionResponse.StatusCode.Equals(System.Net.HttpStatusCode.OK))
                    {
                        var resultAction = await _pageDialogService.DisplayActionSheetAsync(_i18n.GetString2(LanguageKeys.version_update_message, "An update is visible. Please click below to download it."), _i18n.GetString2(LanguageKeys.crafting_download_question_title, "Download"), _i18n.GetString2(LanguageKeys.emb_btn_cancel, "Cancel"));
                        // The action sheet result is null when dismissed, and the choice is
                        // matched by comparing against the same localized "Download" string used
                        // for the button, so both must keep the same key and fallback.
                        if (resultAction != null && resultAction.Equals((_i18n.GetString2(LanguageKeys.crafting_download_question_title, "Download"))))
                        {
                            await Browser.OpenAsync(new Uri(checkVersionResponse.DownloadUrl), BrowserLaunchMode.SystemPreferred);
                        }
                    }
                    else if (checkVersionResponse.StatusCode.Equals(System.Net.HttpStatusCode.NoContent))
                    {
                        await _pageDialogService.DisplayAlertAsync("", _i18n.GetString2(LanguageKeys.version_no_update_message, "No update was found. Your software is up-to-date."), _i18n.GetString2(LanguageKeys.ok_button, "OK"));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private string TitleForScanForMachine
        {
            get
            {
                return "Scanning for your Cutting Machine";
            }
        }

        /// <summary>
        /// Undoes the draw matrix first and then removes the centering offset. Example:
        /// DrawBounds.Width 1000 and SvgCanvasWidth 600 give xoffset 500 - 300 = 200, so with an
        /// identity _drawMatrix a view x of 250 maps to document x 50; y works the same with the
        /// heights.
        /// </summary>
        public SKPoint CanvasViewDrawCoordToDocument(SKPoint ptCanvasViewDraw)
        {
            var xoffset = DrawBounds.Width / 2 - SvgCanvasWidth * 0.50F;
            var yoffset = DrawBounds.Height / 2 - SvgCanvasHeight * 0.50F;
            SKMatrix mapTransform = _drawMatrix.Invert();
            mapTransform = mapTransform.PostConcat(SKMatrix.CreateTranslation(-xoffset, -yoffset));
            return mapTransform.MapPoint(ptCanvasViewDraw);
        }

        public async Task FirmwareUpdateClicked()
        {
            if(ClickHandler.Instance.IsDoubleClick())
            {
                return;
            }

            // The getter is a delegate so the machine lookup runs only when the popup invokes it.
            // In the Bluetooth case the machine is captured at click time, so later changes to
            // SelectedCraftingMachine do not affect an open popup.
            Func<Task<CraftingMachinesItem>> getMachine;
            if (SelectedCraftingMachine != null && SelectedCraftingMachine.ConnectionType == CuttingMachineConnectionType.BLUETOOTH)
            {
                var item = SelectedCraftingMachine;
                getMachine = () => Task.FromResult(item);
            }
            else
            {
                getMachine = () => VerifyCraftingProjectSendMachine(false);
            }
            var parameter = new Dictionary<string, object>
            {
                { "MachineGetter",  getMachine}
            };

            await _popupNavigation.PushAsync(new CraftingFirmwareUpdatePopup(parameter, CloseFirmwarePopupActions), true);
        }

        public async Task SelectLanguageClicked()
        {
            if (ClickHandler.Instance.IsDoubleClick())
            {
                return;
            }

            Func<Task<CraftingMachinesItem>> getMachine;
            if (SelectedCraftingMachine != null && SelectedCraftingMachine.ConnectionType == CuttingMachineConnectionType.BLUETOOTH)
            {
                var item = SelectedCraftingMachine;
                getMachine = () => Task.FromResult(item);
            }
            else
            {
                getMachine = () => VerifyCraftingProjectSendMachine(false);
            }
            // Same getter pattern as the firmware popup, plus a "FirmwareLanguageKey" entry with
            // the value "Language" passed through to the language popup.
            var parameter = new Dictionary<string, object>
            {
                { "MachineGetter",  getMachine},
                { "FirmwareLanguageKey", "Language"}
            };

            await _popupNavigation.PushAsync(new CraftingMachineLanguagePopup(parameter, CloseFirmwarePopupActions), true);
        }

        public async Task MachineInformationClicked()
        {
            if (ClickHandler.Instance.IsDoubleClick())
            {
                return;
            }

            Func<Task<CraftingMachinesItem>> getMachine;
            if (SelectedCraftingMachine != null && SelectedCraftingMachine.ConnectionType == CuttingMachineConnectionType.BLUETOOTH)
            {
                var item = SelectedCraftingMachine;
                getMachine = () => Task.FromResult(item);
            }
            else
            {
                getMachine = () => VerifyCraftingProjectSendMachine(false);
            }

            // Unlike the other two popups, this one is built through GenerateVM/GeneratePopup and
            // awaited until it returns, rather than pushed with CloseFirmwarePopupActions as its
            // close callback.
            var parameter = new Dictionary<string, object>
            {
                { "MachineGetter",  getMachine}
            };
            var ret = await CraftingMachineInformationPopupViewModel.GenerateVM().GeneratePopup(parameter);
        }
        /// <summary>
        /// Close callback handed to the firmware and language popups; it pops the top popup with
        /// animation, and every action, OK or otherwise, ends the same way after that.
        /// </summary>
        public async void CloseFirmwarePopupActions((AppEnums.FirmwarePopupOtions Action, Dictionary<string, object> parameters) actionParams)
        {
            await _popupNavigation.PopAsync(true);
            var action = actionParams.Action;
            switch (action)
            {
                case AppEnums.FirmwarePopupOtions.OK:
                    break;
                default:
                    break;
            }
        }

        public async Task OnHomeButtonClickCommand(bool isUWPExitClicked)
        {
            // The top-right panel reset is posted to the main thread after a fixed 1500 ms wait
            // and is not awaited, so the close flow below can continue before the panel is hidden.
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
            // In help mode the home button shows its help topic instead of leaving; either way
            // help mode is switched off at the end of the method.
            if (IsHelpModeActivated)
            {
                OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_home_button);

            }
            else
            {
                // status starts as Close, so with no autosave file the page leaves without asking.
                // CraftingDocuments and IsFromCanvasPage are cleared before the prompt, so they
                // stay cleared even if the user then cancels.
                SelectedActionForCloseProject status = SelectedActionForCloseProject.Close;
                var fileID = CraftingProjectID;
                CraftingDocuments = null;
                IsFromCanvasPage = false;
                if (_recentFiles.HasAutoSaveFile(fileID))
                {
                    status = await ShowClosePopup();
                    // _isBusy is set after the choice is made, so ShowClosePopup refuses a second
                    // popup while ExitPage runs; ExitPage clears the flag on both its success and
                    // its exception paths.
                    _isBusy = true;
                    await Task.Delay(PathThicknessChangedDelayInMilliseconds);
                    status = await ExitPage(status, fileID);
                }
                if (status != SelectedActionForCloseProject.None)
                {
                    // With isUWPExitClicked the process is killed on a background task instead of
                    // navigating home; OnHomeAction always passes true, so that path ends the app
                    // whenever the close choice is not None.
                    if (isUWPExitClicked)
                    {
                        await Task.Run(() => {
                            var currentProcess = Process.GetCurrentProcess();
                            currentProcess.Kill();
                        });
                        return;
                    }
                    await GoBackToHome();
                }
            }
                IsHelpModeActivated = false;
        }
        internal void OnHomeAction() => OnHomeButtonClickCommand(true).FireAndForgetSafeAsync();
        /// <summary>
        /// On iOS IsSaving is raised before navigation. IsGoBackPressed is set and the page waits
        /// the same delay used after the close popup before navigating to the absolute home route.
        /// </summary>
        private async Task GoBackToHome()
        {
            if (DeviceInfo.Current.Platform.Equals(DevicePlatform.iOS))
            {
                IsSaving = true;
            }
            IsGoBackPressed = true;
            await Task.Delay(PathThicknessChangedDelayInMilliseconds);
            var targetNavigationUrl = $"/{nameof(SewnetHomePage)}/{nameof(CraftingMachineHomePage)}";
            await _navigation.NavigateAsync(targetNavigationUrl);

            // The cleanups run only after navigation has completed, so the canvas keeps its state
            // until the home page is shown.
            CleanupInnerObjects();
            CleanupMultiply();
            CleanupProjectName();

            // On WinUI and Mac Catalyst the window title is cleared through the toolbar title
            // service from the MAUI container; the null-conditional call skips this when the
            // service is not registered.
            if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI) || DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
            {
                Application.Current.Handler.MauiContext.Services.GetService<IWindowsToolbarTitleService>()?.SetTitle("");
            }
        }

        /// <summary>
        /// The work runs on the main thread through a task that is not awaited, and the result
        /// reaches the caller through the TaskCompletionSource. A failed Save or Save As becomes
        /// None, which keeps the caller on the page, and CloseWithoutSaving deletes the autosave
        /// file. Close is not handled in the switch, so it passes through unchanged.
        /// </summary>
        public Task<SelectedActionForCloseProject> ExitPage(SelectedActionForCloseProject selectedAction, string fileID)
        {
            var tcs = new TaskCompletionSource<SelectedActionForCloseProject>();
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var action = selectedAction;
                try
                {

                    switch (selectedAction)
                    {
                        case SelectedActionForCloseProject.Save:
                            var isSaved = await OnFileSave();
                            if (!isSaved)
                            {
                                action = SelectedActionForCloseProject.None;
                            }
                            break;
                        case SelectedActionForCloseProject.CloseWithoutSaving:
                            _recentFiles.DeleteAutoSaveFile(fileID);
                            break;
                        case SelectedActionForCloseProject.SaveWithNewName:
                            isSaved = await OnFileSaveAs();
                            if (!isSaved)
                            {
                                action = SelectedActionForCloseProject.None;
                            }
                            break;
                        case SelectedActionForCloseProject.None:
                            //nothing to do
                            break;
                    }
                    _isBusy = false;
                }
                catch (Exception)
                {
                    _isBusy = false;
                    await SaveError(null);
                    action = SelectedActionForCloseProject.None;

                }
                tcs.SetResult(action);
            });
            return tcs.Task;
        }

        /// <summary>
        /// Returns None at once when the tap is a double click, a close popup is already open, or
        /// an exit is in progress; None makes OnHomeButtonClickCommand stay on the page.
        /// </summary>
        public Task<SelectedActionForCloseProject> ShowClosePopup()
        {
            var tcs = new TaskCompletionSource<SelectedActionForCloseProject>();

            if (ClickHandler.Instance.IsDoubleClick() || _isPopupShown || _isBusy)
            {
                tcs.SetResult(SelectedActionForCloseProject.None);
                return tcs.Task;
            }
            _isPopupShown = true;
            // The popup is awaited on a background task so this method can return its
            // TaskCompletionSource task at once. If the popup returns null or fails, the task
            // completes with None.
            Task.Factory.StartNew(async () =>
            {
                var action = SelectedActionForCloseProject.None;
                try
                {
                    var parameters = new Dictionary<string, object>();
                    var ret = await CloseDocumentModalViewModel.GenerateVM().GeneratePopup(parameters);
                    if (ret != null)
                    {
                        // The popup's result carries the chosen close action under the
                        // "CloseDocument" key.
                        action = ret.GetValue<SelectedActionForCloseProject>("CloseDocument");
                    }
                }
                catch (Exception)
                {
                    action = SelectedActionForCloseProject.None;
                }
                // The flag is cleared before the result is published, so a caller reacting to the
                // result can open the popup again.
                _isPopupShown = false;
                tcs.SetResult(action);
            });
            return tcs.Task;
        }

        private void CleanupProjectName()
        {
            // Resets the stored project name to the localized "Untitled" and raises ProjectName so
            // bindings read the new preference value.
            _preferences.Set("ProjectName", _i18n.GetString2(LanguageKeys.common_filename_untitled, "Untitled"));
            OnPropertyChanged("ProjectName");
        }

        private void CleanupInnerObjects()
        {
            foreach (var item in ZoomToolbarItemSource)
            {
            }
        }
        private void CleanupMultiply()
        {
            // Restores the multiply panel defaults: single repeats, no mirroring or grouping, and
            // fill mat on. 25.4 is one inch in millimetres, and the mat's 304.8 and 609.6 are 12
            // and 24 times that, matching its 12" x 24" label.
            HorizontalRepeats = 1;
            HorizontalSize = 25.4F;
            VerticalRepeats = 1;
            VerticalSize = 25.4F;
            FillMatSelected = true;
            BalanceItems = 0;
            HorizontalMirrorOn = false;
            VerticalMirrorOn = false;
            GroupOn = false;
            FillMatHorizontalRepeats = 1;
            FillMatVerticalRepeats = 1;
            FillMatOffset = 1.0f;
            SelectedMatItem = new CraftingMatItem(CraftingMatItem.keyMat24InchBy12InchLandscape, 304.8F, 609.6F, FontIcons.Label_mat_24x12_ls, "Mat_24x12_Ls", _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_24_inch_landscape, "12\" x 24\" Landscape") + " " + _i18n.GetString2(LanguageKeys.crafting_project_canvas_label_mat, "Mat"));
        }

        public async Task NotImplementedYet(string title)
        {
            // Falls back to "Crafting Action" as the alert title when title is null or empty.
            await _pageDialogService.DisplayAlertOnMainThreadAsync(!string.IsNullOrEmpty(title) ? title : "Crafting Action", "Not Implemented Yet.", "OK");
        }

        /// <summary>
        /// Sub-menu items carry these values as integers in ItemClassID, so the member order fixes
        /// each number (selectAll is 0, selectNone is 1, and so on). Inserting a member in the
        /// middle renumbers every later one.
        /// </summary>
        private enum ESubMenuItemID
        {
            selectAll,
            selectNone,
            boxSelect,
            cut,
            copy,
            paste,
            duplicate,
            delete,
            insertFromDevice,
            insertFromLibrary,
            zoomToCanvas,
            zoomToSelection,
            insertHorizontalLine,
            insertVerticalLine,
            addLettering,
            attach,
            detach,
            weld,
            group,
            ungroup,
            make_holes,
            break_out_holes,
            insertBasicShape,
            insertSampleDesign,
            file_save,
            file_save_as,
            file_rename,
            file_changeQuantity,
            align_left,
            align_center,
            align_right,
            distribute_horizontally,
            align_top,
            align_middle,
            align_bottom,
            distribute_vertically,
            add_border,
            insertFromVault,
            settings,
            manage_machines
        }

        /// <summary>
        /// Disabled items and double clicks are ignored, and the toolbar selection is cleared
        /// before any action runs.
        /// </summary>
        private async Task OnSubMenuItemCommandAsync(SubMenuItem item)
        {
            if (ClickHandler.Instance.IsDoubleClick() || !(item.ItemEnabled))
            {
                return;
            }
            SelectedToolbarItem = null;

            var id = (ESubMenuItemID)item.ItemClassID;
            (Func<Task>, Action) asyncMethod = id switch
            {
                ESubMenuItemID.selectNone => (null, OnSelectNone),
                ESubMenuItemID.selectAll => (null, OnSelectAll),
                ESubMenuItemID.boxSelect => (null, OnBoxSelect),
                ESubMenuItemID.cut => (null, OnCutSelected),
                ESubMenuItemID.copy => (null, OnCopySelected),
                ESubMenuItemID.paste => (null, OnPasteSelected),
                ESubMenuItemID.duplicate => (null, OnDuplicateSelected),
                ESubMenuItemID.delete => (null, OnDeleteSelected),
                ESubMenuItemID.group => (null, OnGroupSelected),
                ESubMenuItemID.ungroup => (null, OnUngroupSelected),
                ESubMenuItemID.insertFromDevice => ((Func<Task>)OnInsertFromDeviceAsync, null),
                ESubMenuItemID.insertFromVault => ((Func<Task>)OnInsertFromVaultAsync, null),
                ESubMenuItemID.insertFromLibrary => ((Func<Task>)OnInsertFromLibraryAsync, null),
                ESubMenuItemID.zoomToCanvas => (null, _canvasPage.ZoomToCanvas),
                ESubMenuItemID.zoomToSelection => (null, _canvasPage.ZoomToSelection),
                ESubMenuItemID.insertBasicShape => ((Func<Task>)OnInsertShape, null),
                ESubMenuItemID.insertSampleDesign => ((Func<Task>)OnInsertSampleDesign, null),
                ESubMenuItemID.insertHorizontalLine => (null, () => OnInsertLine(true)),
                ESubMenuItemID.insertVerticalLine => (null, () => OnInsertLine(false)),
                ESubMenuItemID.addLettering => (null, OnAddLettering),
                ESubMenuItemID.attach => (null, OnAttachSelected),
                ESubMenuItemID.detach => (null, OnDetachSelected),
                ESubMenuItemID.weld => (null, OnWeldSelectedPaths),
                ESubMenuItemID.make_holes => (null, OnCombineSelected),
                ESubMenuItemID.break_out_holes => (null, OnUncombineSelected),
                ESubMenuItemID.align_left => (null, () => OnAlignSelected(AlignSelectedEnum.HorizontalLeft)),
                ESubMenuItemID.align_center => (null, () => OnAlignSelected(AlignSelectedEnum.HorizontalCenter)),
                ESubMenuItemID.align_right => (null, () => OnAlignSelected(AlignSelectedEnum.HorizontalRight)),
                ESubMenuItemID.distribute_horizontally => (null, () => OnAlignSelected(AlignSelectedEnum.HorizontalDistribute)),
                ESubMenuItemID.align_top => (null, () => OnAlignSelected(AlignSelectedEnum.VerticalTop)),
                ESubMenuItemID.align_middle => (null, () => OnAlignSelected(AlignSelectedEnum.VerticalCenter)),
                ESubMenuItemID.align_bottom => (null, () => OnAlignSelected(AlignSelectedEnum.VerticalBottom)),
                ESubMenuItemID.distribute_vertically => (null, () => OnAlignSelected(AlignSelectedEnum.VerticalDistribute)),
                ESubMenuItemID.add_border => ((Func<Task>)OnAddBorders, null),
                ESubMenuItemID.file_save => ((Func<Task>)(() => ExecuteIfNotBusy(OnFileSave)), null),
                ESubMenuItemID.file_save_as => ((Func<Task>)(() => ExecuteIfNotBusy(OnFileSaveAs)), null),
                ESubMenuItemID.file_rename => ((Func<Task>)(() => ExecuteIfNotBusy(OnFileRename)), null),
                ESubMenuItemID.settings => (null, OnSettings),
                ESubMenuItemID.manage_machines => (null, OnManageMachines),
                _ => (null, null),
            };
            // Sync actions are checked first and are not awaited. When neither action exists, only
            // Mac Catalyst shows a "Not yet implemented" alert; other platforms do nothing.
            if (asyncMethod.Item2 is not null)
            {
                asyncMethod.Item2();
            }
            else if (asyncMethod.Item1 is not null)
            {
                await asyncMethod.Item1();
            }
            else if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
            {
                await _pageDialogService?.DisplayAlertAsync(item.ItemText ?? "", "Not yet implemented", "Ok");
            }
        }

        /// <summary>
        /// Set false before opening the designs-and-shapes popup and true before opening the
        /// common-shapes popup; only the former passes the value as its "InsertShapeClicked"
        /// navigation parameter.
        /// </summary>
        public bool IsInsertShapeClicked { get => _isInsertShapeClicked; set => SetProperty(ref _isInsertShapeClicked, value); }

        private async Task OnInsertSampleDesign()
        {
            IsInsertShapeClicked = false;
            await _navigation.NavigateAsync(WorkspaceViewModel.PopupName.DesignsAndShapesPopUp.ToString(), new Dictionary<string, object> { { "InsertShapeClicked", IsInsertShapeClicked } });
        }
        /// <summary>
        /// Opens the common-shapes popup with an empty parameter dictionary, so the popup learns of
        /// the shape insert only through IsInsertShapeClicked.
        /// </summary>
        private async Task OnInsertShape()
        {
            IsInsertShapeClicked = true;
            await _navigation.NavigateAsync(WorkspaceViewModel.PopupName.CommonShapes.ToString(), new Dictionary<string, object> { });
        }
    }
}
