/*
 * Runs the canvas page's edit, insert, zoom, toolbar and help-mode commands. Each path edit takes
 * an undo snapshot and a clone, then runs one document operation. On success it stores the undo
 * entry, bumps both SVG element counters and calls Update_PopulateFilmstrip_SaveCCM. On failure it
 * reverts through the clone and records nothing. Inserting a file either hands its bytes to a
 * wizard page or parses CCM/ECCM into a temporary document and merges it. While help mode is on,
 * toolbar handlers open a help dialog instead of acting, and entering or leaving help mode saves
 * and restores several button-enable flags.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using EmbroideryApp.Interfaces;
using EmbroideryApp.Utility;
using EmbroideryApp.Services;
using quasaBex.Crafting.Document;
using EmbroideryApp.Views.Controls.Crafting;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Devices;
using EmbroideryApp.Extensions;
using EmbroideryApp.ViewModels.Modals;
using quasaBex.App.Shared.Services;
using SkiaSharp;
using Svg;
using EmbroideryApp.Models.Crafting;
using EmbroideryApp.Models;
using CommunityToolkit.Maui.Core;
using EmbroideryApp.Views;
using ColorPickerMaui;
using ColorPickerMaui.ColorPickers;
using CommunityToolkit.Maui.Alerts;

namespace EmbroideryApp.ViewModels;

public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
{
    private async Task OnAddBorders()
    {
        // Nothing happens with an empty selection; the popup only ever acts on selected objects,
        // so it is not opened.
        if (_craftingDocument.SelectedObjects.Count() > 0)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>
                    {
                        { nameof(CraftingAddBorderPopup.CraftingDocument), CraftingDocument }
                    };

            // ClosePopupActions goes to the popup so it can run the page's follow-up work when it
            // closes.
            await _popupNavigation.PushAsync(new CraftingAddBorderPopup(parameters, ClosePopupActions));
        }
    }

    private void OnWeldSelectedPaths()
    {
        // The undo function is taken before the clone and before the weld, so the stored entry
        // reflects the document before the mutation. It is only invoked on success, so a failed
        // weld leaves no undo entry.
        Action storePreUndo = CraftingDocument.MakeAddPreUndoFunction();
        var clone = CraftingDocument.CloneElementsBeforeMutation();
        // WeldSelectedPaths reports whether anything changed; false takes the revert branch, which
        // leaves the counters and the saved file untouched.
        if (!CraftingDocument.WeldSelectedPaths())
        {
            clone.Item1(); //revert the clone
        }
        else
        {
            storePreUndo();

            //Colour of an element could have changed too, so update svgXaml.
            SvgElementCounter++;
            // Both counters are bumped: one for the whole drawing and one for the selection view,
            // since a weld changes both.
            SelectedSvgElementCounter++;

            // Runs last so the filmstrip and the saved CCM see the finished weld.
            Update_PopulateFilmstrip_SaveCCM();
        }
    }

    private void OnCombineSelected()
    {
        // Same snapshot, mutate, then commit-or-revert sequence as welding, here around
        // CombineSelectedPaths.
        Action storePreUndo = CraftingDocument.MakeAddPreUndoFunction();
        var clone = CraftingDocument.CloneElementsBeforeMutation();
        if (!CraftingDocument.CombineSelectedPaths())
        {
            clone.Item1(); //revert the clone
        }
        else
        {
            storePreUndo();

            //Colour of an element could have changed too, so update svgXaml.
            SvgElementCounter++;
            SelectedSvgElementCounter++;
            Update_PopulateFilmstrip_SaveCCM();
        }
    }

    private void OnUncombineSelected()
    {
        // Uncombine follows the same sequence; on false the clone restores the elements and no
        // undo entry is stored.
        Action storePreUndo = CraftingDocument.MakeAddPreUndoFunction();
        var clone = CraftingDocument.CloneElementsBeforeMutation();
        if (!CraftingDocument.Uncombine())
        {
            clone.Item1();
        }
        else
        {
            storePreUndo();

            SvgElementCounter++;
            SelectedSvgElementCounter++;
            Update_PopulateFilmstrip_SaveCCM();
        }
    }

    private void OnAddLettering()
    {
        // Unlike the path edits there is no success flag here, so the clone result is ignored and
        // the undo entry is always stored.
        Action storePreUndo = CraftingDocument.MakeAddPreUndoFunction();
        CraftingDocument.CloneElementsBeforeMutation();
        // The default text comes from the localisation key and falls back to "TEXT". The current
        // lettering, path and material colour selections are used.
        CraftingDocument.AddLettering(_i18n.GetString2(LanguageKeys.crafting_lettering_default_text, "TEXT"), SelectedLetteringProperties, SelectedLetteringPathProperties, SelectedLetteringMaterialColor);
        storePreUndo();

        SvgElementCounter++;
        SelectedSvgElementCounter++;

        // Adding lettering while the multiply fill-mat mode is active leaves that mode before the
        // document is saved.
        if (MultiplySelectionState == MultiplySelectionEnum.FillMat)
        {
            DisableMultiplyMode();
        }

        Update_PopulateFilmstrip_SaveCCM();
    }

    internal void OnInsertSelected()
    {
        // Starts the async insert without awaiting it, so a synchronous command can trigger the
        // file picker.
        OnInsertFromDeviceAsync().FireAndForgetSafeAsync();
    }

    /// <summary>
    /// Flow: pick a file. Raster and PDF files go to a wizard page as bytes. Everything else is
    /// sniffed by content: SVG goes to the image wizard, and CCM/ECCM are parsed and merged here.
    /// The counters and save only run after a branch completes without returning.
    /// </summary>
    private async Task OnInsertFromDeviceAsync()
    {
        Analytics.TrackEvent("crafting_canvas_from_device_open");

        // Built before the picker opens but only used by the ECCM branch.
        var eccmU = new ECCMUtilities(_pageDialogService, _i18n, _libSodium, _msnCryptKeys, _lastUsedColors);
        try
        {
            FileResult? file = null;

            var fileTypes = new Dictionary<DevicePlatform, IEnumerable<string>>();

            // Desktop pickers are limited to these extensions; the Mac and Windows lists hold the
            // same entries in a different order.
            fileTypes.Add(DevicePlatform.MacCatalyst, new[] { "ccm", "png", "pdf", "svg", "jpg", "jpeg", "jfif", "jpe", "jif", "eccm" });
            fileTypes.Add(DevicePlatform.iOS, null);      //iOS => All file types usable, including those where UTType is not set
            fileTypes.Add(DevicePlatform.Android, null);  //Android => All file types usable, including those where UTType is not set
            fileTypes.Add(DevicePlatform.WinUI, new[] { "ccm", "png", "svg", "pdf", "jpg", "jpeg", "jfif", "jpe", "jif", "eccm" });

            var customFileType = new FilePickerFileType(fileTypes);

            var filePickerResult = await FilePicker.PickAsync(new PickOptions()
            {
                FileTypes = customFileType
            });

            file = filePickerResult;

            // A cancelled picker yields null, and the method leaves before anything is read or
            // changed.
            if (file == null)
            {
                return;
            }

            // The using declaration keeps the stream open until the method ends, so every branch
            // below can read it.
            using var stm = await file.OpenReadAsync();
            {
                // Reset on each insert so a previous PDF choice does not carry over to this file.
                IsPDF = false;

                try
                {
                    //if an image we will proceed to insert page
                    if (new string[] { ".png", ".jpg", ".jpeg", ".pdf", ".jfif", ".jpe", ".jif" }.Any(ext => file.FullPath.ToLower().EndsWith(ext)))
                    {
                        // The extension test lower-cases the full path, so "Scan.PDF" still counts
                        // as a PDF.
                        IsPDF = file.FullPath.ToLower().EndsWith(".pdf");

                        string fileName = file.FileName;
                        fileName = Path.GetFileNameWithoutExtension(fileName);

                        // The whole file is copied into memory because the wizard pages receive
                        // bytes, not the stream.
                        using var ms = new System.IO.MemoryStream();
                        stm.CopyTo(ms);
                        byte[] bImage = ms.ToArray();


                        // PDFs go to their own wizard; every other raster extension, PNG included,
                        // is tagged InsertImageFileType.JPG.
                        if (IsPDF)
                        {
                            var parameterz = new Dictionary<string, object>
                                {
                                    { nameof(InsertPDFWizardPageViewModel.FileName), fileName },
                                    { nameof(InsertPDFWizardPageViewModel.FilePath), file.FullPath },
                                    { nameof(InsertPDFWizardPageViewModel.FileBytes),bImage },
                                    { nameof(InsertPDFWizardPageViewModel.Type), InsertImageFileType.PDF }
                                };

                            await _navigation.NavigateAsync("InsertPDFWizard", parameterz);
                        }
                        else {
                            var parameters = new Dictionary<string, object>
                                {
                                    { nameof(InsertImageWizardPageViewModel.FileName), fileName },
                                    { nameof(InsertImageWizardPageViewModel.FilePath), file.FullPath },
                                    { nameof(InsertImageWizardPageViewModel.FileBytes),bImage },
                                    {nameof(InsertImageWizardPageViewModel.Type), InsertImageFileType.JPG }
                                };

                            await _navigation.NavigateAsync("InsertImageWizardPage", parameters);
                        }
                    }
                    else
                    {
                        // CCM and ECCM keep the name with its extension, unlike the image
                        // branches, which strip it.
                        string fileName = file.FileName;

                        // Files with any other extension, including .svg, .ccm, .eccm or none at
                        // all, are classified by their content rather than their name.
                        var detectedFormat = quasaBex.Crafting.Document.DrawingFileDetection.DetectVectorFormat(stm, ECCMUtilities.CreateTarValidator());

                        switch (detectedFormat)
                        {
                            case quasaBex.Crafting.Document.EVectorFormat.SVG:
                                //check if it's a decent svg image or that it is a file extension name that we support
                                fileName = Path.GetFileNameWithoutExtension(fileName);

                                // SVG bytes are passed without a FilePath entry, unlike the raster
                                // branch.
                                using (var ms = new System.IO.MemoryStream())
                                {
                                    stm.CopyTo(ms);
                                    byte[] bImage = ms.ToArray();

                                    var parameters = new Dictionary<string, object>
                                        {
                                            { nameof(InsertImageWizardPageViewModel.FileName), fileName },
                                            { nameof(InsertImageWizardPageViewModel.FileBytes),bImage },
                                            { nameof(InsertImageWizardPageViewModel.Type), InsertImageFileType.SVG }
                                        };

                                    await _navigation.NavigateAsync("InsertImageWizardPage", parameters);
                                }
                                break;

                            case quasaBex.Crafting.Document.EVectorFormat.ECCM:
                                // A separate empty document receives the ECCM content, so a failed
                                // open never touches the canvas document.
                                var doc = CraftingDocument.Create();

                                var ret = await eccmU.HandleOpenECCM(stm, fileName, doc);
                                // Any result other than ok ends the insert with no counter bump or
                                // save.
                                if (ret != ECCMUtilities.HandleOpenECCMResult.ok)
                                {
                                    return;
                                }
                                // Everything from an ECCM is marked protected before it is merged
                                // into the canvas.
                                doc.SetAllElementsProtected();

                                HandleInsertCCMorECCM(CraftingDocument, doc);
                                break;

                            case quasaBex.Crafting.Document.EVectorFormat.CCM:
                                var doc2 = CraftingDocument.Create();

                                doc2.OpenCCM(stm);
                                // A failed decrypt only shows the warning; the CCM is still
                                // merged.
                                if (!doc2.DecryptProtectedElements(EncryptionHelper))
                                {
                                    this.ShowEncryptionWarning();
                                }

                                HandleInsertCCMorECCM(CraftingDocument, doc2);
                                break;

                            // Unrecognised content shows the incompatible-format alert and ends
                            // without changes.
                            case quasaBex.Crafting.Document.EVectorFormat.Unknown:
                                await _pageDialogService.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.crafting_insert_error, "Error Inserting File"), _i18n.GetString2(LanguageKeys.crafting_file_is_not_ccm_or_svg, "The selected file is not a compatible file format"), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                                return; // we do not increase svg element counter since nothing has changed.
                        }


                    }
                }
                catch (Exception ex)
                {
                    // Any exception while reading, detecting, parsing or navigating shows the same
                    // incompatible-format alert.
                    await _pageDialogService.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.crafting_insert_error, "Error Inserting File"), _i18n.GetString2(LanguageKeys.crafting_file_is_not_ccm_or_svg, "The selected file is not a compatible file format"), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                    return; // we do not increase svg element counter since nothing has changed.
                }

                // Reached after every branch that did not return, including the wizard
                // navigations, so the counters bump and the document is saved then too.
                SvgElementCounter++;
                SelectedSvgElementCounter++;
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

    private async Task OnInsertFromLibraryAsync()
    {
        Analytics.TrackEvent("crafting_canvas_library_open");

        // The current document is handed over through CraftingDocuments before navigation, so the
        // library page can insert into it.
        CraftingDocuments = CraftingDocument;

        // Set before navigating so the library page sees it when it loads.
        IsFromCanvasPage = true; // needed to differenciate when coming from main page
        await _navigation.NavigateAsync("CraftingMachineLibraryPage");
    }

    internal void OnInsertFromVault()
    {
        OnInsertFromVaultAsync().FireAndForgetSafeAsync();
    }

    private async Task OnInsertFromVaultAsync()
    {
        Analytics.TrackEvent("crafting_canvas_vault_open");

        // Same hand-off as the library: the document is set first, then the flag, then the vault
        // page opens.
        CraftingDocuments = CraftingDocument;

        IsFromCanvasPage = true; // needed to differenciate when coming from main page
        await _navigation.NavigateAsync("CraftingMachineVaultPage");
    }

    /// <summary>
    /// The first parameter shadows the CraftingDocument property, so every use below refers to the
    /// document passed in as the target.
    /// </summary>
    private void HandleInsertCCMorECCM(ICraftingDocument CraftingDocument, ICraftingDocument doc)
    {
        // The undo function is created and invoked at once, storing the pre-insert state
        // immediately. There is no revert path, because Insert has no failure result here.
        CraftingDocument.MakeAddPreUndoFunction()();
        // The returned clone is not kept, since this insert never reverts.
        CraftingDocument.CloneElementsBeforeMutation();

        // An empty source document inserts nothing, but the colour step below still runs on the
        // current selection.
        if (doc.RootElement.Children.Any())
        {
            // Content is placed around the source document's centre: a 300 x 200 mm source gives
            // the point (150, 100).
            CraftingDocument.Insert(doc.RootElement.Children, (doc.WidthInMm * 0.5f, doc.HeightInMm * 0.5f));
        }

        // Each selected path element's material colour is added to the last-used colours as an RGB
        // triple; non-path selections are skipped.
        CraftingDocument.SelectedObjects
                        .Where(x => x is ICraftingDocumentPathElement)
                        .Select(x => x as ICraftingDocumentPathElement)
                        .Select(x => x!.MaterialColor)
                        .ToList()
                        .ForEach(x => _lastUsedColors.AddColor((x.r, x.g, x.b)));
    }

    /// <summary>
    /// Lets synchronous callers such as the CCM branch show the warning without awaiting it.
    /// </summary>
    private async void ShowEncryptionWarning()
    {
        await ShowEncryptionWarning(_pageDialogService, _i18n);
    }

    /// <summary>
    /// Static so it can be reused with any dialog service and translator, without a view model
    /// instance.
    /// </summary>
    public static async Task ShowEncryptionWarning(IPageDialogService _pageDialogService, II18n _i18n)
    {
        await _pageDialogService.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.common_dialog_title_warning, "Warning"), _i18n.GetString2(LanguageKeys.crafting_project_decrypt_content_lost, "Unable to decrypt certain content. Encrypted content will not be imported."), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
    }

    private async Task OnBreakApart()
    {
        // Same commit-or-revert sequence, around the awaited conversion of the selected embedded
        // SVGs to prints.
        Action storePreUndo = CraftingDocument.MakeAddPreUndoFunction();
        var clone = CraftingDocument.CloneElementsBeforeMutation();
        if (!await ConvertSelectedEmbeddedSvgsToPrints())
        {
            clone.Item1();
        }
        else
        {
            storePreUndo();

            //Colour of an element could have changed too, so update svgXaml.
            SvgElementCounter++;
            SelectedSvgElementCounter++;

            Update_PopulateFilmstrip_SaveCCM();
        }
    }

    private void OnSwapHeightAndWidth()
    {
        // The old width is held in a temporary because the first assignment overwrites it.
        float oldw = SvgCanvasWidth;
        SvgCanvasWidth = SvgCanvasHeight;
        SvgCanvasHeight = oldw;
    }

    private bool ActivateToolbarItem(ToolbarItems toolbarItem, bool isActive)
    {
        // Returning false lets callers skip their follow-up state changes when the toolbar item is
        // missing.
        if (toolbarItem is null)
        {
            return false;
        }

        toolbarItem.IsActive = isActive;

        return true;
    }

    private bool ActivateRightToolbarItem(ToolbarItems toolbarItem, bool isActive)
    {
        if (toolbarItem is null)
        {
            return false;
        }

        // The right toolbar is driven by ItemVisible rather than IsActive.
        toolbarItem.ItemVisible = isActive;

        return true;
    }

    /**********************************************
     ********** Toolbar Actions *******************
     *********************************************/

    public bool IsMultipleSelection
    {
        get { return _isMultipleSelection; }
        // SetProperty only raises a change notification when the value actually differs.
        set { SetProperty(ref _isMultipleSelection, value); }
    }

    public bool IsManuallyToggledMultipleSelection
    {
        get { return _isManuallyToggledMultipleSelection; }
        set { SetProperty(ref _isManuallyToggledMultipleSelection, value); }
    }

    public bool IsHelpModeActivated
    {
        get { return _isInHelpMode; }
        set { SetProperty(ref _isInHelpMode, value); }
    }

    
    public bool IsSaving
    {
        get { return _isSaving; }
        set
        {
            SetProperty(ref _isSaving, value);
        }
    }


    /// <summary>
    /// Entering help mode saves four enable flags and forces them true, so every button can be
    /// tapped to show its help. Leaving help mode restores the saved values.
    /// </summary>
    private void ActivateHelpButton(ToolbarItems helpButton, bool isHelpActivated)
    {
        // A null help button aborts the whole change, including the help-mode flag.
        if (ActivateToolbarItem(helpButton, isHelpActivated) == false)
        {
            return;
        }

        IsHelpModeActivated = isHelpActivated;

        // In help mode, undo and redo are enabled even with no history, so tapping them can show
        // help; otherwise they follow the history. First throws if either button is missing from
        // the source.
        if (_craftingDocument.UndoRedoManager is not null)
        {
            TopLeftBarItemSource.First(x => x.ItemClassID == TopLeftBarCID_UndoButton).IsEnabled = (IsHelpModeActivated || _craftingDocument.UndoRedoManager.UndoAvailable);
            TopLeftBarItemSource.First(x => x.ItemClassID == TopLeftBarCID_RedoButton).IsEnabled = (IsHelpModeActivated || _craftingDocument.UndoRedoManager.RedoAvailable);
        }

        //Enable buttons
        if (IsHelpModeActivated)
        {
            // The saved values must be captured before the flags are forced true below, or the
            // real state would be lost.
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

        // Called after the flags settle, in both directions.
        BumpEnabledButtons();
    }

    /// <summary>
    /// Shows or hides the right-toolbar item and mirrors that state into the help-mode flag.
    /// </summary>
    private void ActivaeRightToolBarButton(ToolbarItems helpButton, bool isHelpActivated)
    {
        if (ActivateRightToolbarItem(helpButton, isHelpActivated) == false)
        {
            return;
        }

        IsHelpModeActivated = isHelpActivated;
    }

    public ICommand ToggleHelpMode
    {
        get
        {
            // A new command object is built on every read; it only flips the flag and leaves the
            // help button's visual state alone.
            return new Command(() =>
            {
                IsHelpModeActivated = !IsHelpModeActivated;
            });
        }
    }

    public ICommand HelpCommand
    {
        get
        {
            // The command parameter goes through unchanged and may be a string or a HelpView.ID.
            return new Command(helpId => OnHelpSelectCommand(helpId));
        }
    }

    /// <summary>
    /// In help mode each known zoom button opens its own help page instead of acting. After any
    /// known button, help mode is switched off and the toolbar selection cleared.
    /// </summary>
    private void OnZoomToolbarSelectedItemCommand(ToolbarItems item)
    {
        switch (item?.ItemClassID)
        {
            case Zoom_In:
                if (IsHelpModeActivated)
                {
                    OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_left_bottom_toolbar_zoom_in);
                    break;
                }
                // Zoom steps are reciprocal: 110% followed by 90.90909% gives 1.1 × 0.9090909 ≈
                // 1.0, so one zoom in and one zoom out return to the starting scale.
                ZoomByPercentage = 110f;
                break;
            case Zoom_Out:
                if (IsHelpModeActivated)
                {
                    OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_left_bottom_toolbar_zoom_out);
                    break;
                }
                ZoomByPercentage = 90.90909f;
                break;
            case Zoom_To_Canvas:
                if (IsHelpModeActivated)
                {
                    OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_left_bottom_toolbar_zoom_to_canvas);
                    break;
                }

                _canvasPage.ZoomToCanvas();
                break;
            case Zoom_To_Selection:
                if (IsHelpModeActivated)
                {
                    OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_left_bottom_toolbar_zoom_to_selection);
                    break;
                }
                _canvasPage.ZoomToSelection();
                break;
            case Zoom_Button_Pan:
                if (IsHelpModeActivated)
                {
                    OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_left_bottom_toolbar_zoom_button_pan);
                    break;
                }
                
                // Pan acts as a toggle: pressing it in pan mode returns to the default touch mode.
                if(CraftingTouchMode == CraftingTouchMode.pan)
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
                    OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_left_bottom_toolbar_zoom_to_rectangle);
                    break;
                }
                
                // Zoom-to-rectangle toggles the same way, and selecting it replaces pan mode,
                // since only one touch mode is held.
                if(CraftingTouchMode == CraftingTouchMode.zoomToRectangle)
                {
                    CraftingTouchMode = CraftingTouchMode.@default;
                }
                else
                {
                    CraftingTouchMode = CraftingTouchMode.zoomToRectangle;
                }
                break;
            // A null or unrecognised item only clears the selection and returns early, leaving
            // help mode as it was.
            default:
                if (SelectedToolbarItem is not null)
                {
                    SelectedToolbarItem = null;
                }
                return;
        }

        if (IsHelpModeActivated)
        {
            IsHelpModeActivated = false;
        }

        if (SelectedToolbarItem is not null)
        {
            SelectedToolbarItem = null;
        }
    }

    private void OnToggleShowFilmStrip(object obj)
    {
        // The selection is cleared before the film strip visibility is flipped.
        SelectedToolbarItem = null;
        ShowFilmStrip = !ShowFilmStrip; 
    }



    // Called after the CraftingDocument has been modified via ApplyUndoRedo
    private void PostApplyUndoRedo()
    {
        try
        {
            // A counter rather than a bool, held raised while the canvas size is copied from the
            // document. The finally block lowers it even if a setter throws.
            _pauseAddUndoRedo++;

            //CraftingDocument width/height may have been changed
            SvgCanvasWidth = CraftingDocument.WidthInMm;
            SvgCanvasHeight = CraftingDocument.HeightInMm;
        }
        finally
        {
            _pauseAddUndoRedo--;
        }

        // Counters and save run outside the paused section, after the size has been restored.
        SvgElementCounter++;
        SelectedSvgElementCounter++;

        Update_PopulateFilmstrip_SaveCCM();
    }


    public void OnTopRightBarSelectedCommand(ToolbarItems item)
    {
        // In help mode a tap only shows that tab's help; the selection is left unchanged.
        if (IsHelpModeActivated)
        {
            DisplayHelpModeTip(item.ItemClassID);
            return;
        }

        // Tapping the already selected item closes it. The visibility and selection reset is
        // queued onto the main thread, and the change notification is raised by hand.
        if (this.SelectedTopRightItem == item)
        {
            IsAnyTopToolbarItemSelected = false;
            item.ItemVisible = false;
            item.IsActive = false;

            MainThread.BeginInvokeOnMainThread(() =>
            {
                //Set Visibility
                RightToolbarItemVisible = false;
                SelectedTopRightItem = null;
                OnPropertyChanged(nameof(SelectedTopRightItem));
            });
        }
        else
        {
            // Otherwise the previous item is hidden and deactivated before the new one is shown,
            // so at most one top-right item is active.
            RightToolbarItemVisible = true;

            // Unassign previously selected button
            if (this.SelectedTopRightItem != null)
            {
                this.SelectedTopRightItem.ItemVisible = false;
                this.SelectedTopRightItem.IsActive = false;
            }

            // Assign new
            item.ItemVisible = true;
            item.IsActive = true;
            this.SelectedTopRightItem = item;
            IsAnyTopToolbarItemSelected = true;
        }
        //Tell SplashView to block the PanGesture
        ClickHandler.Instance.IsClickActive = IsAnyTopToolbarItemSelected;

        // The guide-line visibility depends on the top-toolbar state, so both are re-announced
        // after every change.
        OnPropertyChanged(nameof(HorizontalLinesVisible));
        OnPropertyChanged(nameof(VerticalLinesVisible));
    }

    private void DisplayHelpModeTip(string itemClassID)
    {
        // Only these four class IDs have a help page; any other ID shows nothing.
        switch (itemClassID)
        {
            case "EditButton":
                OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_edit_tab);
                break;
            case "MultiplyButton":
                OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_multiply_tab);
                break;
            case "ViewButton":
                OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_view_tab);
                break;
            case "OutputButton":
                OnHelpSelectCommand(HelpView.ID.helpid_crafting_machine_canvas_output_tab);
                break;
        }
    }

    private async void OnHelpSelectCommand(object helpObj)
    {
        //prevent multiple calls send by clicker
        if (ClickHandler.Instance.IsDoubleClick())
        {
            return;
        }

        string? helpUrl = null;
        string? urlKey = null;

        // A string is used as the help ID unchanged; an enum value is turned into its name with
        // the "g" format.
        if (helpObj is string helpIdstr)
        {
            helpUrl = helpIdstr;
            urlKey = HelpButtonDialogViewModel.IdUrlKey;
        }

        if (helpObj is HelpView.ID helpId)
        {
            helpUrl = helpId.ToString("g");
            urlKey = HelpButtonDialogViewModel.IdUrlKey;
        }

        await _navigation.NavigateAsync("HelpButtonDialog",
            new Dictionary<string, object> { { urlKey, helpUrl } });

        // The help button is found by the class ID nameof(HelpButton); First throws if it is
        // absent.
        var helpButton = TopLeftBarItemSource.First(x => x.ItemClassID == nameof(HelpButton));

        // Turning the help button off after the dialog ends help mode and restores the saved
        // enable flags.
        ActivateHelpButton(helpButton, false);
    }

    /// <summary>
    /// Takes a LanguageKeys value and looks up its name as the text key. DefaultItemS below does
    /// the same with a raw string key.
    /// </summary>
    private SubMenuItem DefaultItem(LanguageKeys key, string iconGlyph, HelpView.ID HelpId, ESubMenuItemID ItemID)
    {
        var keyStr = key.ToString();
        return new SubMenuItem
        {
            ItemIcon = iconGlyph,
            ItemClassID = ItemID,
            ItemColor = _appColorsWrapperService.GetPrimaryTextColor(),
            ItemText = _i18n.GetString(keyStr),
            HelpID = HelpId
        };
    }
    
    private SubMenuItem DefaultItemS(string key, string iconGlyph, HelpView.ID HelpId, ESubMenuItemID ItemID)
    {
        return new SubMenuItem()
        {
            ItemIcon = iconGlyph,
            ItemClassID = ItemID,
            ItemColor = _appColorsWrapperService.GetPrimaryTextColor(),
            ItemText = _i18n.GetString(key),
            HelpID = HelpId
        };
    }

    /// <summary>
    /// Parses a CCM stream into a temporary document and merges it into the canvas. Unlike the file
    /// insert, it stores no undo entry and does not bump the counters.
    /// </summary>
    private bool InsertCCMFile(Stream stream)
    {
        try
        {
            var doc = quasaBex.Crafting.Document.CraftingDocument.Create();
            doc.OpenCCM(stream);

            // Content is centred on its own transformed bounds: bounds from x 10 to 50 and y 20 to
            // 80 give the point (30, 50). With no bounds the centre falls back to (0, 0).
            SKRect bounds = CraftingExtensions.CalculateTotalTransformedBounds(doc.Elements) ?? new SKRect(0f, 0f, 0f, 0f);
            CraftingDocument.Insert(doc.RootElement.Children, (bounds.MidX, bounds.MidY));

            CraftingDocument.SelectedObjects
                            .Where(x => x is ICraftingDocumentPathElement)
                            .Select(x => x as ICraftingDocumentPathElement)
                            .Select(x => x!.MaterialColor)
                            .ToList()
                            .ForEach(x => _lastUsedColors.AddColor((x.r, x.g, x.b)));
        }
        catch (Exception)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The argument is a manifest resource name in the executing assembly, not a file system path.
    /// </summary>
    private bool InsertCCMFile(string filePath)
    {
        using (Stream? stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(filePath))
        {
            // A missing resource returns false without touching the document.
            if (stream is null)
            {
                return false;
            }
            return InsertCCMFile(stream);
        }
    }


}
