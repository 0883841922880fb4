/*
 * Runs the canvas page's editing commands (borders, weld, combine, uncombine, lettering, break
 * apart), inserts content picked from the device, library or vault, and drives help mode and
 * toolbar selection. Most path edits follow one sequence: build the pre-undo action and the clone
 * tuple, run the document operation, invoke the tuple's first callback and stop on failure,
 * otherwise store the undo step, bump both element counters and call
 * Update_PopulateFilmstrip_SaveCCM. Device inserts branch on extension first and then on detected
 * content, ending in an import wizard or a direct merge through HandleInsertCCMorECCM. While help
 * mode is on, toolbar taps open a help dialog instead of acting, and OnHelpSelectCommand switches
 * help mode off through ActivateHelpButton once that dialog returns.
 */
using Cyvarix.Crafting.Views.InsertImageWizard;
using Cyvarix.Crafting.Views.Modals;
using Cyvarix.Crafting.Models;
using CraftingDocumentNS;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.Views;
using Cyvarix.Crafting.Views.Controls.Crafting;
using MPowerKit.ProgressRing;
using quasaBex.App.Shared.Services;
using SkiaSharp;
using System.IO;
using System.Windows.Input;
using static Cyvarix.Crafting.Views.HelpView;

namespace Cyvarix.Crafting.ViewModels
{
    public partial class CraftingMachineCanvasPageViewModel
    {
        /// <summary>
        /// Opens the border popup for the current selection, passing the document under the key
        /// nameof(CraftingDocument) together with ClosePopupActions.
        /// </summary>
        private async Task OnAddBorders()
        {
            // Count() cannot be negative, so this only stops the popup when nothing is selected.
            if (_craftingDocument.SelectedObjects.Count() <= 0)
            {
                return;
            }

            Dictionary<string, object> viewModelParams = new()
            {
                { nameof(CraftingDocument), CraftingDocument },
            };

            await _popupNavigation.PushAsync(new CraftingAddBorderPopup(viewModelParams, ClosePopupActions), true);
        }

        /// <summary>
        /// The pre-undo action and the clone are both captured before WeldSelectedPaths runs. The
        /// undo step is stored only after a successful weld. On failure, the clone's first callback
        /// runs instead and no undo entry is added.
        /// </summary>
        private void OnWeldSelectedPaths()
        {
            Action storePreUndo = CraftingDocument.MakeAddPreUndoFunction();
            var clone = CraftingDocument.CloneElementsBeforeMutation();
            if (!CraftingDocument.WeldSelectedPaths())
            {
                clone.Item1();
                return;
            }
            storePreUndo();
            // The counters are incremented rather than assigned, so every successful edit yields a
            // new value for anything watching them.
            SvgElementCounter += 1;
            SelectedSvgElementCounter += 1;
            Update_PopulateFilmstrip_SaveCCM();
        }
        /// <summary>
        /// Uses the same capture, mutate, then store-or-rollback sequence as welding, with
        /// CombineSelectedPaths as the operation.
        /// </summary>
        private void OnCombineSelected()
        {
            Action storePreUndo = CraftingDocument.MakeAddPreUndoFunction();
            var clone = CraftingDocument.CloneElementsBeforeMutation();
            if (!CraftingDocument.CombineSelectedPaths())
            {
                clone.Item1();
                return;
            }
            storePreUndo();
            SvgElementCounter += 1;
            SelectedSvgElementCounter += 1;
            Update_PopulateFilmstrip_SaveCCM();
        }
        /// <summary>
        /// Same sequence with Uncombine. A false result runs the clone callback and leaves the
        /// counters and filmstrip untouched.
        /// </summary>
        private void OnUncombineSelected()
        {
            Action storePreUndo = CraftingDocument.MakeAddPreUndoFunction();
            var clone = CraftingDocument.CloneElementsBeforeMutation();
            if (!CraftingDocument.Uncombine())
            {
                clone.Item1();
                return;
            }
            storePreUndo();
            SvgElementCounter += 1;
            SelectedSvgElementCounter += 1;
            Update_PopulateFilmstrip_SaveCCM();
        }

        /// <summary>
        /// AddLettering has no success result here, so the undo step is always stored and the clone
        /// callback is never invoked. The default text comes from the localized string, falling
        /// back to "TEXT".
        /// </summary>
        private void OnAddLettering()
        {
            var storePreUndo = CraftingDocument.MakeAddPreUndoFunction();
            var clone = CraftingDocument.CloneElementsBeforeMutation();
            CraftingDocument.AddLettering(_i18n.GetString2(LanguageKeys.crafting_lettering_default_text, "TEXT"), SelectedLetteringProperties, SelectedLetteringPathProperties, SelectedLetteringMaterialColor);
            storePreUndo();
            SvgElementCounter += 1;
            SelectedSvgElementCounter += 1;
            // Adding lettering while the multiply state is FillMat turns multiply mode off before
            // the view refreshes.
            if (MultiplySelectionState == MultiplySelectionEnum.FillMat)
            {
                DisableMultiplyMode();
            }

            Update_PopulateFilmstrip_SaveCCM();
        }

        /// <summary>
        /// Starts the async device insert without awaiting it, so it can be called from a
        /// synchronous handler.
        /// </summary>
        internal void OnInsertSelected()
        {
            OnInsertFromDeviceAsync().FireAndForgetSafeAsync();
        }

        private async Task OnInsertFromDeviceAsync()
        {
            Analytics.TrackEvent("crafting_canvas_from_device_open");

            // Built before the picker opens but only used by the eccm branch.
            var eccmUtilities = new ECCMUtilities(_pageDialogService, _i18n, _libSodium, _msnCryptKeys, _lastUsedColors);

            // Any exception from the picker or from opening the stream reaches the outer catch and
            // is dropped without a message.
            try
            {
                FileResult? file = null;
                // MacCatalyst and WinUI are limited to the listed extensions. iOS and Android are
                // given null entries.
                var customFileType = new FilePickerFileType(
                    new Dictionary<DevicePlatform, IEnumerable<string>>
                    {
                        { DevicePlatform.MacCatalyst, new[] { "ccm", "png", "pdf", "svg", "jpg", "jpeg", "jfif", "jpe", "jif" , "eccm"} },  // or UTType values
                        { DevicePlatform.iOS, null },
                        { DevicePlatform.Android, null },
                        { DevicePlatform.WinUI, new[] { "ccm", "png", "svg", "pdf", "jpg", "jpeg", "jfif", "jpe", "jif", "eccm" } },
                    });

                file = await Microsoft.Maui.Storage.FilePicker.Default.PickAsync(new PickOptions
                {
                    FileTypes = customFileType,
                });

                // PickAsync yields null when the user dismisses the picker, and nothing else
                // happens in that case.
                if (file == null)
                {
                    return;
                }
                
                using var stm = await file.OpenReadAsync();
                {
                    // Reset on every pick so a previous PDF choice does not carry over into a
                    // non-PDF insert.
                    IsPDF = false;
                    try
                    {
                        // The extension test lowercases the full path. For example, "Logo.PNG"
                        // ends with ".png" and takes this branch. The svg, ccm and eccm extensions
                        // are not in this list, so those files are classified by content in the
                        // else branch.
                        if (new List<string> { ".png", ".jpg", ".jpeg", ".pdf", ".jfif", ".jpe", ".jif" }.Any(ext => file.FullPath.ToLower().EndsWith(ext)))
                        {
                            IsPDF = file.FullPath.ToLower().EndsWith(".pdf");

                            var fileName = file.FileName;
                            // For example, "Logo.PNG" becomes "Logo", which the wizard receives as
                            // FileName.
                            fileName = Path.GetFileNameWithoutExtension(fileName);

                            using (var ms = new MemoryStream())
                            {
                                // The whole file is read into memory because the wizards receive
                                // the contents as a byte array rather than a stream.
                                stm.CopyTo(ms);
                                var filebytes = ms.ToArray();

                                // PDFs go to the "InsertPDFWizard" route with type PDF. Every
                                // other matched raster extension, PNG included, goes to
                                // InsertImageWizardPage with type JPG.
                                if (IsPDF)
                                {
                                    await _navigation.NavigateAsync("InsertPDFWizard", new Dictionary<string, object>
                                    {
                                        { nameof(InsertImagePageViewModel.FileName), fileName },
                                        { nameof(InsertImagePageViewModel.FilePath), file.FullPath },
                                        { nameof(InsertImagePageViewModel.FileBytes), filebytes },
                                        { nameof(InsertImagePageViewModel.Type), InsertImageFileType.PDF }
                                    });
                                }
                                else
                                {
                                    await _navigation.NavigateAsync(nameof(InsertImageWizardPage), new Dictionary<string, object>
                                    {
                                        { nameof(InsertImagePageViewModel.FileName), fileName },
                                        { nameof(InsertImagePageViewModel.FilePath), file.FullPath },
                                        { nameof(InsertImagePageViewModel.FileBytes), filebytes },
                                        { nameof(InsertImagePageViewModel.Type), InsertImageFileType.JPG }
                                    });
                                }
                            }
                        }
                        else
                        {
                            // Here the file name keeps its extension, and the format is decided by
                            // reading the stream with the tar validator rather than trusting the
                            // extension.
                            var fileName = file.FileName;
                            var contentType = DrawingFileDetection.DetectVectorFormat(stm, ECCMUtilities.CreateTarValidator());
                            switch (contentType)
                            {
                                // Unrecognised content shows the incompatibility alert and returns
                                // before the counters are bumped.
                                case EVectorFormat.none:
                                    await _pageDialogService.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.crafting_insert_error, "Error Inserting File"), _i18n.GetString2(LanguageKeys.crafting_file_is_not_ccm_or_svg, "The selected file is not a compatible file format"), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                                    return;
                                case EVectorFormat.svg:
                                    // Unlike the raster branch, the SVG hand-off passes no
                                    // FilePath, only the name without extension and the bytes.
                                    fileName = Path.GetFileNameWithoutExtension(fileName);
                                    using (var ms = new MemoryStream())
                                    {
                                        stm.CopyTo(ms);
                                        var filebytes = ms.ToArray();
                                        await _navigation.NavigateAsync(nameof(InsertImageWizardPage), new Dictionary<string, object>
                                        {
                                            { nameof(InsertImagePageViewModel.FileName), fileName },
                                            { nameof(InsertImagePageViewModel.FileBytes), filebytes  },
                                            { nameof(InsertImagePageViewModel.Type), InsertImageFileType.SVG }
                                        });
                                    }
                                    break;
                                case EVectorFormat.eccm:
                                    {
                                        // The ECCM is loaded into a separate new document first.
                                        // Any result other than ok ends the insert silently at
                                        // this point.
                                        var doc = CraftingDocumentNS.CraftingDocument.Create();
                                        if (await eccmUtilities.HandleOpenECCM(stm, fileName, doc) != ECCMUtilities.HandleOpenECCMResult.ok)
                                        {
                                            return;
                                        }
                                        // The ECCM's elements are all marked protected before
                                        // being merged, so they enter the canvas already
                                        // protected.
                                        doc.SetAllElementsProtected();
                                        HandleInsertCCMorECCM(CraftingDocument, doc);
                                    }
                                    break;
                                case EVectorFormat.ccm:
                                    var ccmDocument = CraftingDocumentNS.CraftingDocument.Create();
                                    // A CCM is parsed synchronously into its own document. If
                                    // DecryptProtectedElements reports failure, a warning is shown
                                    // but the insert still goes ahead.
                                    ccmDocument.OpenCCM(stm);
                                    if (!ccmDocument.DecryptProtectedElements(EncryptionHelper))
                                    {
                                        // This overload is async void and not awaited, so the
                                        // merge below runs while the warning dialog is still
                                        // showing.
                                        ShowEncryptionWarning();
                                    }
                                    HandleInsertCCMorECCM(CraftingDocument, ccmDocument);
                                    break;
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is discarded. Any failure while reading, detecting,
                        // parsing or navigating produces the same incompatible-format alert and
                        // skips the refresh below.
                        _ = ex;

                        await _pageDialogService.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.crafting_insert_error, "Error Inserting File"), _i18n.GetString2(LanguageKeys.crafting_file_is_not_ccm_or_svg, "The selected file is not a compatible file format"), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                        return;
                    }

                    // Reached after every branch that did not return, including after the wizard
                    // navigations have been awaited.
                    SvgElementCounter += 1;
                    SelectedSvgElementCounter += 1;
                    Update_PopulateFilmstrip_SaveCCM();
                }

            }
            catch (Exception ex)
            {
                // The user canceled or something went wrong
            }
        }

        internal void OnInsertFromLibrary()
        {
            OnInsertFromLibraryAsync().FireAndForgetSafeAsync();
        }

        /// <summary>
        /// Stores the current document in CraftingDocuments and sets IsFromCanvasPage before
        /// navigating, so both are in place when the library page is shown.
        /// </summary>
        private async Task OnInsertFromLibraryAsync()
        {
            Analytics.TrackEvent("crafting_canvas_library_open");
            CraftingDocuments = CraftingDocument;
            IsFromCanvasPage = true;
            await _navigation.NavigateAsync(nameof(Views.Controls.Vault_Library.CraftingMachineLibraryPage));
        }

        internal void OnInsertFromVault()
        {
            OnInsertFromVaultAsync().FireAndForgetSafeAsync();
        }

        /// <summary>
        /// Same preparation as the library insert, but it navigates to the vault page.
        /// </summary>
        private async Task OnInsertFromVaultAsync()
        {
            Analytics.TrackEvent("crafting_canvas_vault_open");
            CraftingDocuments = CraftingDocument;
            IsFromCanvasPage = true;
            await _navigation.NavigateAsync(nameof(Views.Controls.Vault_Library.CraftingMachineVaultPage));
        }

        /// <summary>
        /// The first parameter shadows the CraftingDocument property and is the target; doc is the
        /// source. Here the undo step is stored before the insert rather than after, and the clone
        /// callback is never invoked. The insert point is the centre of the source page: a 300 ×
        /// 200 mm source inserts at (150, 100).
        /// </summary>
        private void HandleInsertCCMorECCM(ICraftingDocument CraftingDocument, ICraftingDocument doc)
        {
            Action storePreUndo = CraftingDocument.MakeAddPreUndoFunction();
            storePreUndo();
            var clone = CraftingDocument.CloneElementsBeforeMutation();
            if (doc.RootElement.Children.Any())
            {
                CraftingDocument.Insert(doc.RootElement.Children, new(doc.WidthInMm * 0.5f, doc.HeightInMm * 0.5f));
            }
            // Every path element in the current selection has the r, g and b of its MaterialColor
            // passed to the last-used colors list.
            foreach (var c in CraftingDocument.SelectedObjects.Where(x => x is ICraftingDocumentPathElement).Select(x => x as ICraftingDocumentPathElement).Select(x => x.MaterialColor))
            {
                _lastUsedColors.AddColor((c.r, c.g, c.b));
            }
        }

        /// <summary>
        /// Fire-and-forget wrapper so instance code can show the warning with its own dialog and
        /// localization services.
        /// </summary>
        private async void ShowEncryptionWarning()
        {
            await ShowEncryptionWarning(_pageDialogService, _i18n);
        }

        /// <summary>
        /// Static so callers outside this view model can show the same warning by passing in their
        /// own dialog and localization services.
        /// </summary>
        public static async Task ShowEncryptionWarning(IPageDialogService _pageDialogService, II18n _i18n)
        {
            await _pageDialogService.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.common_dialog_title_warning, "Warning"), _i18n.GetString2(LanguageKeys.crafting_project_decrypt_content_lost, "Unable to decrypt certain content. Encrypted content will not be imported."), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
        }

        /// <summary>
        /// Same store-or-rollback sequence as the path commands, except the operation is awaited
        /// and reports success as a bool.
        /// </summary>
        private async Task OnBreakApart()
        {
            Action storePreUndo = CraftingDocument.MakeAddPreUndoFunction();
            var clone = CraftingDocument.CloneElementsBeforeMutation();
            if (!await ConvertSelectedEmbeddedSvgsToPrints())
            {
                clone.Item1();
                return;
            }
            storePreUndo();
            SvgElementCounter += 1;
            SelectedSvgElementCounter += 1;
            Update_PopulateFilmstrip_SaveCCM();
        }

        /// <summary>
        /// The swap only runs when IsCaptureMatGuideNotAvailable is true. A temporary holds the old
        /// width, so 300 × 200 becomes 200 × 300.
        /// </summary>
        private void OnSwapHeightAndWidth()
        {
            if (!IsCaptureMatGuideNotAvailable)
            {
                return;
            }
            var width = SvgCanvasWidth;
            SvgCanvasWidth = SvgCanvasHeight;
            SvgCanvasHeight = width;
        }

        /// <summary>
        /// Returns false for a null item so callers can stop early. Otherwise it sets IsActive and
        /// returns true.
        /// </summary>
        private bool ActivateToolbarItem(Models.ToolbarItems toolbarItem, bool isActive)
        {

            if (toolbarItem == null)
            {
                return false;
            }
            toolbarItem.IsActive = isActive;
            return true;
        }

        /// <summary>
        /// Same null contract as ActivateToolbarItem, but it toggles ItemVisible instead of
        /// IsActive.
        /// </summary>
        private bool ActivateRightToolbarItem(Models.ToolbarItems toolbarItem, bool isActive)
        {
            if (toolbarItem == null)
            {
                return false;
            }
            toolbarItem.ItemVisible = isActive;
            return true;
        }

        public bool IsMultipleSelection
        {
            get => _isMultipleSelection;
            set
            {
                SetProperty(ref _isMultipleSelection, value);
            }
        }

        public bool IsManuallyToggledMultipleSelection
        {
            get => _isManuallyToggledMultipleSelection;
            set
            {
                SetProperty(ref _isManuallyToggledMultipleSelection, value);
            }
        }

        public bool IsHelpModeActivated
        {
            get => _isInHelpMode;
            set
            {
                SetProperty(ref _isInHelpMode, value);
            }
        }

        public bool IsSaving
        {
            get => _isSaving;
            set
            {
                SetProperty(ref _isSaving, value);
            }
        }

        /// <summary>
        /// Stops if the button is null. On entry into help mode, the undo and redo buttons are
        /// enabled regardless of what is available, and four feature flags are saved and then
        /// forced true so their buttons can be tapped for help. On exit, the saved values are
        /// restored. The saved values are only meaningful if a true call is followed by a false
        /// call.
        /// </summary>
        private void ActivateHelpButton(Models.ToolbarItems helpButton, bool isHelpActivated)
        {
            if (!ActivateToolbarItem(helpButton, isHelpActivated)) return;

            IsHelpModeActivated = isHelpActivated;


            // Without an undo manager, the undo and redo buttons are left as they are. With one,
            // First() requires both buttons to exist in TopLeftBarItemSource.
            if (_craftingDocument.UndoRedoManager != null)
            {
                TopLeftBarItemSource.First(x => x.ItemClassID == TopLeftBarCID_UndoButton).IsEnabled = IsHelpModeActivated || _craftingDocument.UndoRedoManager.UndoAvailable;
                TopLeftBarItemSource.First(x => x.ItemClassID == TopLeftBarCID_RedoButton).IsEnabled = IsHelpModeActivated || _craftingDocument.UndoRedoManager.RedoAvailable;
            }
            if (IsHelpModeActivated)
            {
                // The current values must be stored before they are overwritten with true on the
                // following lines.
                BreakOutHolesFlagStoredValue = IsBreakOutHolesAvailable;
                AddBorderFlagStoredValue = IsAddBorderPathElementEnabled;
                HasAttachedElementsFlagStoredValue = HasAttachedElements;
                HasGroupedElementsFlagStoredValue = HasGroupedElements;
                IsBreakOutHolesAvailable = true;
                IsAddBorderPathElementEnabled = true;
                HasAttachedElements = true;
                HasGroupedElements = true;
            }
            else
            {
                IsBreakOutHolesAvailable = BreakOutHolesFlagStoredValue;
                IsAddBorderPathElementEnabled = AddBorderFlagStoredValue;
                HasAttachedElements = HasAttachedElementsFlagStoredValue;
                HasGroupedElements = HasGroupedElementsFlagStoredValue;
            }


            // Called after the flags change so the enabled state of the buttons reflects the new
            // values.
            BumpEnabledButtons();
        }
        /// <summary>
        /// Right-toolbar counterpart: it changes visibility and the help flag only, with no saving
        /// or forcing of feature flags.
        /// </summary>
        private void ActivaeRightToolBarButton(Models.ToolbarItems helpButton, bool isHelpActivated)
        {
            if (!ActivateRightToolbarItem(helpButton, isHelpActivated)) return;

            IsHelpModeActivated = isHelpActivated;
        }
        /// <summary>
        /// Flips the property directly, bypassing ActivateHelpButton, so the feature flags and
        /// undo/redo buttons are not adjusted by this command.
        /// </summary>
        public ICommand ToggleHelpMode => new Command(() => IsHelpModeActivated = !IsHelpModeActivated);

        public ICommand HelpCommand => new Command<object>((helpId) => OnHelpSelectCommand(helpId));

        /// <summary>
        /// In help mode, each known item only opens its help page and skips its action. After any
        /// known item, help mode is switched off and the selection cleared. A null or unknown item
        /// only clears the selection.
        /// </summary>
        private void OnZoomToolbarSelectedItemCommand(Models.ToolbarItems? item)
        {
            switch (item?.ItemClassID)
            {
                case Zoom_In:
                    if (IsHelpModeActivated)
                    {
                        OnHelpSelectCommand(ID.helpid_crafting_machine_canvas_left_bottom_toolbar_zoom_in);
                        break;
                    }
                    // 110 and 90.90909 are reciprocal factors: 1.1 × 0.9090909 ≈ 1.0, so one zoom
                    // in followed by one zoom out returns close to the starting scale.
                    ZoomByPercentage = 110f;
                    break;

                case Zoom_Out:
                    if (IsHelpModeActivated)
                    {
                        OnHelpSelectCommand(ID.helpid_crafting_machine_canvas_left_bottom_toolbar_zoom_out);
                        break;
                    }
                    ZoomByPercentage = 90.90909f;
                    break;

                case Zoom_To_Canvas:
                    if (IsHelpModeActivated)
                    {
                        OnHelpSelectCommand(ID.helpid_crafting_machine_canvas_left_bottom_toolbar_zoom_to_canvas);
                        break;
                    }
                    _canvasPage.ZoomToCanvas();
                    break;

                case Zoom_To_Selection:
                    if (IsHelpModeActivated)
                    {
                        OnHelpSelectCommand(ID.helpid_crafting_machine_canvas_left_bottom_toolbar_zoom_to_selection);
                        break;
                    }
                    _canvasPage.ZoomToSelection();
                    break;

                case Zoom_Button_Pan:
                    if (IsHelpModeActivated)
                    {
                        OnHelpSelectCommand(ID.helpid_crafting_machine_canvas_left_bottom_toolbar_zoom_button_pan);
                        break;
                    }
                    // Pan is a toggle. Pressing it while panning returns touch handling to the
                    // default mode.
                    if (CraftingTouchMode == CraftingTouchMode.pan)
                    {
                        CraftingTouchMode = CraftingTouchMode.@default;
                    }
                    else
                    {
                        CraftingTouchMode = CraftingTouchMode.pan;
                    }
                    break;

                case Zoom_To_Rectangle:
                    if (IsHelpModeActivated)
                    {
                        OnHelpSelectCommand(ID.helpid_crafting_machine_canvas_left_bottom_toolbar_zoom_to_rectangle);
                        break;
                    }
                    // Zoom-to-rectangle toggles the same way, switching between this touch mode
                    // and the default.
                    if (CraftingTouchMode == CraftingTouchMode.zoomToRectangle)
                    {
                        CraftingTouchMode = CraftingTouchMode.@default;
                    }
                    else
                    {
                        CraftingTouchMode = CraftingTouchMode.zoomToRectangle;
                    }
                    break;

                default:
                    if (SelectedToolbarItem != null) SelectedToolbarItem = null;
                    return;
            }

            IsHelpModeActivated = false;

            if (SelectedToolbarItem != null) SelectedToolbarItem = null;
        }
        private void OnToggleShowFilmStrip(object obj)
        {
            SelectedToolbarItem = null;
            ShowFilmStrip = !ShowFilmStrip;
        }

        /// <summary>
        /// The pause counter is raised while the canvas size is copied from the document and
        /// lowered in finally, so it returns to its prior value even if a setter throws. A counter
        /// rather than a bool lets nested pauses stack. The refresh runs after the pause has ended.
        /// </summary>
        private void PostApplyUndoRedo()
        {
            try
            {
                _pauseAddUndoRedo++;
                SvgCanvasWidth = CraftingDocument.WidthInMm;
                SvgCanvasHeight = CraftingDocument.HeightInMm;
            }
            finally
            {
                _pauseAddUndoRedo--;
            }
            SvgElementCounter += 1;
            SelectedSvgElementCounter += 1;
            Update_PopulateFilmstrip_SaveCCM();
        }

        /// <summary>
        /// In help mode a tap only shows that tab's help. Otherwise, tapping the already selected
        /// item closes it, and tapping a different item hides the previous one and opens the new
        /// one.
        /// </summary>
        public void OnTopRightBarSelectedCommand(Models.ToolbarItems item)
        {
            string itemClassID = item.ItemClassID;

            if (IsHelpModeActivated)
            {
                DisplayHelpModeTip(itemClassID);
                return;
            }
            if (SelectedTopRightItem == item)
            {
                IsAnyTopToolbarItemSelected = false;
                item.ItemVisible = false;
                item.IsActive = false;

                // Clearing the selection is posted to the main thread, so it happens after the
                // rest of this method. IsClickActive below is therefore set from the flag already
                // cleared above.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    RightToolbarItemVisible = false;
                    SelectedTopRightItem = null;
                    OnPropertyChanged(nameof(SelectedTopRightItem));
                });
            }
            else
            {
                RightToolbarItemVisible = true;

                if(SelectedTopRightItem != null)
                {
                    SelectedTopRightItem.ItemVisible = false;
                    SelectedTopRightItem.IsActive = false;
                }
                            
                item.ItemVisible = true;
                item.IsActive = true;
                
                SelectedTopRightItem = item;

                IsAnyTopToolbarItemSelected = true;
            }
            // The global click handler mirrors whether any top toolbar tab is currently open.
            ClickHandler.Instance.IsClickActive = IsAnyTopToolbarItemSelected;

            // The guide-line visibility properties are re-raised because opening or closing a tab
            // can change them.
            OnPropertyChanged(nameof(HorizontalLinesVisible));
            OnPropertyChanged(nameof(VerticalLinesVisible));
        }

        /// <summary>
        /// Only the four tab IDs map to help pages. Any other ID shows nothing.
        /// </summary>
        private void DisplayHelpModeTip(string itemClassID)
        {
            switch (itemClassID)
            {                
                case "EditButton":
                    OnHelpSelectCommand(ID.helpid_crafting_machine_canvas_edit_tab);
                    break;
                case "MultiplyButton":
                    OnHelpSelectCommand(ID.helpid_crafting_machine_canvas_multiply_tab);
                    break;
                case "ViewButton":
                    OnHelpSelectCommand(ID.helpid_crafting_machine_canvas_view_tab);
                    break;
                case "OutputButton":
                    OnHelpSelectCommand(ID.helpid_crafting_machine_canvas_output_tab);
                    break;

            }
        }

        /// <summary>
        /// A tap detected as a double click is ignored. helpObj must be a string or an ID. An ID is
        /// turned into its enum member name with the "g" format. Any other value leaves the key
        /// null, and the dictionary initializer then throws ArgumentNullException.
        /// </summary>
        private async void OnHelpSelectCommand(object helpObj)
        {
            if (ClickHandler.Instance.IsDoubleClick())
            {
                return;
            }

            string id = null;
            string dictKey = null;

            if (helpObj is string helpIdText)
            {
                id = helpIdText;
                dictKey = HelpButtonDialogViewModel.IdUrlKey;
            }
            if (helpObj is ID helpId)
            {
                id = helpId.ToString("g");
                dictKey = HelpButtonDialogViewModel.IdUrlKey;
            }

            await _navigation.NavigateAsync(nameof(HelpButtonDialog), new Dictionary<string, object>
            {
                {dictKey, id},
            });

            // After the help dialog navigation completes, the help button is located by
            // "HelpButton" and deactivated, so each help lookup ends help mode.
            var helpButton = TopLeftBarItemSource.First(x => x.ItemClassID == "HelpButton");
            ActivateHelpButton(helpButton, false);
        }

        /// <summary>
        /// Looks up the label using the enum key's name, i.e. key.ToString().
        /// </summary>
        private SubMenuItem DefaultItem(LanguageKeys key, string iconGlyph, ID HelpId, ESubMenuItemID ItemID)
        {
            return new SubMenuItem()
            {
                ItemIcon = iconGlyph,
                ItemClassID = ItemID,
                ItemColor = _appColorsWrapperService.GetPrimaryTextColor(),
                ItemText = _i18n.GetString(key.ToString()),
                HelpID = HelpId
            };
        }

        /// <summary>
        /// Same item as DefaultItem, but the raw string is used as the lookup key.
        /// </summary>
        private SubMenuItem DefaultItemS(string key, string iconGlyph, ID HelpId, ESubMenuItemID ItemID)
        {

            return new SubMenuItem()
            {
                ItemIcon = iconGlyph,
                ItemClassID = ItemID,
                ItemColor = _appColorsWrapperService.GetPrimaryTextColor(),
                ItemText =   _i18n.GetString(key),
                HelpID = HelpId
            };
        }

        /// <summary>
        /// Merges a CCM stream at the midpoint of its elements' combined transformed bounds rather
        /// than at the page centre. Bounds of 10–50 on x and 20–80 on y insert at (30, 50). A null
        /// result falls back to new() bounds. No undo step, decryption or counter bump happens
        /// here, and any exception returns false.
        /// </summary>
        private bool InsertCCMFile(Stream stream)
        {
            try
            {
                ICraftingDocument doc = CraftingDocumentNS.CraftingDocument.Create();
                doc.OpenCCM(stream);

                var bounds = doc.Elements.CalculateTotalTransformedBounds() ?? new();
                CraftingDocument.Insert(doc.RootElement.Children, new(bounds.MidX, bounds.MidY));
                foreach (var c in CraftingDocument.SelectedObjects.Where(x => x is ICraftingDocumentPathElement).Select(x => x as ICraftingDocumentPathElement).Select(x => x.MaterialColor))
                {
                    _lastUsedColors.AddColor((c.r, c.g, c.b));
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
