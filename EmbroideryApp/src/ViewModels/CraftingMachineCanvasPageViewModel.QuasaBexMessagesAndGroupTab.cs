/*
 * Receives designs and font-purchase notices from the quasaBex message handler and turns them into
 * canvas changes. It also builds the tab strip and button state of the multiple, group and
 * attached selection edit panel. An incoming design goes from the static handler to
 * HandleQuasaBexDesign, which asks the user on the main thread to accept it. It then passes a
 * read-only stream to InsertCCMOrECCMFileFromStream, which decodes it into a fresh document and
 * merges that into CraftingDocument. PopulateEditPanelTabs picks the tab list from the selection
 * state, and setting MultiOrGroupTab copies the chosen tab's flags into the bound properties
 * through MultiOrGroupBumpIconAndTab.
 */
using CraftingDocumentNS;
using EmbroideryApp.Cutter;
using EmbroideryApp.Extensions;
using EmbroideryApp.Models;
using EmbroideryApp.Services;
using EmbroideryApp.Utility;
using EmbroideryApp.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Services;
using Newtonsoft.Json;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Environment = System.Environment;
using Task = System.Threading.Tasks.Task;

namespace EmbroideryApp.ViewModels;

public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel,
    ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
{
    #region quasaBex

    /// <summary>
    /// Probes each (ip, name) pair in turn and awaits each check before starting the next, so one
    /// slow host delays the rest. A host for which CheckHostIsCyreRaMachine returns null gets no
    /// record. Every other host is handed to AddOrMergeMachine, which merges it with any existing
    /// entry.
    /// </summary>
    private async Task UpdateCraftingMachinesForIPAddresses(IReadOnlyList<(string ip, string name)> ips)
    {
        foreach (var (ip, name) in ips)
        {
            var item = new CraftingMachinesItem
            {
                mDNSName = name,
                LastKnownIPAddress = ip
            };
            var res = await ReachableDevices.CheckHostIsCyreRaMachine(ip, true);
            if (res != null)
            {
                // Item1 of the probe result serves both as the MAC address and as the source of
                // the access point name; Item2 supplies the machine size.
                string serial = res.Value.Item1;
                item.MacAddress = serial;
                // Takes the last five characters of the serial and removes colons, e.g. a serial
                // ending "AB:CD" gives "momento_ABCD". The range expression needs a serial of at
                // least five characters.
                item.AccessPointName = "momento_" + serial[^5..].Replace(":", "");
                item.ConnectionType = CraftingMachineConnectionType.wifi;
                item.MachineSize = res.Value.Item2;
                _craftingMachinesService.AddOrMergeMachine(item);
            }
        }
    }
    #region Handlers

    /// <summary>
    /// Static adapter in the tuple shape the message handler dispatches. It calls the view model
    /// synchronously and returns a completed task, so the dispatcher does not wait for the accept
    /// prompt, which HandleQuasaBexDesign only queues to the main thread.
    /// </summary>
    private static Task MsgQuasaBexDesignHandler(
        (CraftingMachineCanvasPageViewModel vm, byte[] data, QuasaBexDataType dataType, string filename) tuple)
    {
        tuple.vm.HandleQuasaBexDesign(tuple.data, tuple.dataType, tuple.filename);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The purchase count in the tuple is not read; every notice triggers the same full font
    /// subscription refresh.
    /// </summary>
    private static Task MsgQuasaBexLibFontHandler((CraftingMachineCanvasPageViewModel vm, int purchaseCount) tuple)
    {
        tuple.vm.HandleQuasaBexLibraryFontPurchaseList();
        return Task.CompletedTask;
    }
    /// <summary>
    /// Replaces any earlier handler with a new one bound to whatever receiver _msnMsgRecvr holds at
    /// the time of the call.
    /// </summary>
    private void SetupQuasaBexMessageHandler()
    {
        _quasaBexMsgHandler = new QuasaBexMessageHandler<CraftingMachineCanvasPageViewModel>();

        _quasaBexMsgHandler.QuasaBexMessageReceiver = _msnMsgRecvr;
    }
    #endregion
    #region User Interface Messages

    /// <summary>
    /// Returns false without showing a dialog when ClickHandler reports a double click, and
    /// HandleQuasaBexDesign treats that the same as the user choosing No.
    /// </summary>
    public static async Task<bool> ShowQuasaBexFileAcceptMessage(II18n i18n, IPageDialogService pageDialogService, string filename)
    {
        if (ClickHandler.Instance.IsDoubleClick())
        {
            return false;
        }

        // The English template is the fallback when the key has no translation, and filename fills
        // its {0} slot.
        string message = i18n.GetStringFormat(LanguageKeys.crafting_quasabex_recv_message_accept_file, "Accept File {0}", filename);
        return await pageDialogService.DisplayAlertAsync(
            null,
            message,
            i18n.GetString(LanguageKeys.common_btn_yes, "Yes"),
            i18n.GetString(LanguageKeys.common_btn_no, "No"));
    }

    /// <summary>
    /// Single-button alert; the returned task completes when the user dismisses it.
    /// </summary>
    public static async Task ShowQuasaBexOpenFailed(II18n i18n, IPageDialogService pageDialogService, string filename)
    {
        String msg = i18n.GetStringFormat(LanguageKeys.crafting_quasabex_recv_failed_with_file, "Failed to open file {0}", filename);
        await pageDialogService.DisplayAlertAsync(
            null,
            msg,
            i18n.GetString(LanguageKeys.ok_button, "OK"));
    }
    #endregion

    /// <summary>
    /// Decodes the stream into a new document according to dataType and merges it into the current
    /// CraftingDocument. Returns true after a merge. Returns false when an ECCM open reports
    /// anything but ok, or when any exception is thrown. Only the exception path tells the user the
    /// open failed; a non-ok ECCM result returns here without a message.
    /// </summary>
    public async Task<bool> InsertCCMOrECCMFileFromStream(Stream stream,
        string filename, QuasaBexDataType dataType)
    {
        ECCMUtilities eccmUtilities = new(_pageDialogService, _i18n, _libSodium, _msnCryptKeys, _lastUsedColors);
        try
        {
            switch (dataType)
            {
                // Any data type not listed is treated as plain CCM.
                case QuasaBexDataType.ccm:
                default:
                    {
                        ICraftingDocument doc = CraftingDocument.Create();
                        doc.OpenCCM(stream);
                        // If protected elements cannot be decrypted, the user is warned but the
                        // document is still inserted.
                        if (!doc.DecryptProtectedElements(EncryptionHelper))
                        {
                            ShowEncryptionWarning();
                        }
                        HandleInsertCCMorECCM(CraftingDocument, doc);
                        break;
                    }
                case QuasaBexDataType.eccm:
                    {
                        ICraftingDocument doc = CraftingDocument.Create();
                        ECCMUtilities.HandleOpenECCMResult result =
                            await eccmUtilities.HandleOpenECCM(stream, filename, doc);
                        switch (result)
                        {
                            case ECCMUtilities.HandleOpenECCMResult.ok:
                                // Every element of the ECCM design is marked protected before it
                                // is merged into the current document.
                                doc.SetAllElementsProtected();
                                HandleInsertCCMorECCM(CraftingDocument, doc);
                                break;
                            // Any result other than ok leaves the canvas untouched and also skips
                            // the counter bumps and filmstrip refresh below.
                            default:
                                return false;
                        }
                        break;
                    }
            }

            // Both counters rise by exactly one per successful insert, however many elements the
            // inserted document held.
            SvgElementCounter++;
            SelectedSvgElementCounter++;
            Update_PopulateFilmstrip_SaveCCM(false);
            return true; // SUCCESS;
        }
        catch
        {
            // Open failed
            await ShowQuasaBexOpenFailed(_i18n, _pageDialogService, filename);
            return false;
        }
    }
    /// <summary>
    /// Queues the prompt and insert onto the main thread and returns at once without waiting for
    /// the user or the insert.
    /// </summary>
    private void HandleQuasaBexDesign(byte[] data,
        QuasaBexDataType dataType,
        string filename)
    {
        MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // The stream wraps the received array as read-only. The finally block disposes it
            // whether the user declines, the insert returns false or the insert succeeds.
            MemoryStream ms = new(data, false);
            try
            {
                if (await ShowQuasaBexFileAcceptMessage(_i18n, _pageDialogService, filename))
                {
                    await InsertCCMOrECCMFileFromStream(ms, filename, dataType);
                }
            }
            finally
            {
                ms?.Dispose();
            }
        });
    }
    private void HandleQuasaBexLibraryFontPurchaseList()
    {
        // Starts the subscription refresh without awaiting it, so the message handler returns
        // immediately.
        _craftingFontProvider.UpdateFontsSubscription().FireAndForgetSafeAsync();
    }
    #endregion



    /// <summary>
    /// Copied from the active tab's IsGroupTab, which is true for both group and attached
    /// selections and false for a plain multiple selection.
    /// </summary>
    public bool IsGroupSelected
    {
        get => _isGroupSelected;
        set =>
            SetProperty(ref _isGroupSelected, value);
    }

    /// <summary>
    /// Bound to the group name entry. It is trimmed on completion, and the document is renamed only
    /// when OnGroupNameChanged runs.
    /// </summary>
    public string GroupName
    {
        get => _groupName;
        set =>
    SetProperty(ref _groupName, value);
    }

    public bool HasGroupedElements
    {
        get => _hasGroupedElements;
        set =>
    SetProperty(ref _hasGroupedElements, value);
    }

    public bool HasAttachedElements
    {
        get => _hasAttachedElements;
        set =>
    SetProperty(ref _hasAttachedElements, value);
    }

    /// <summary>
    /// CanGroup, CanUngroup, CanAttach and CanDetach are overwritten from the active tab item each
    /// time MultiOrGroupBumpIconAndTab runs.
    /// </summary>
    public bool CanGroup
    {
        get => _canGroup;
        set =>
    SetProperty(ref _canGroup, value);
    }

    /// <summary>
    /// Unlike the other action flags, this one is recomputed by CanEnableBorder from the live
    /// selection instead of being copied from the tab item's own CanAddBorder.
    /// </summary>
    public bool CanAddBorder
    {
        get => _canAddBorder;
        set => SetProperty(ref _canAddBorder, value);
    }
    public bool CanUngroup
    {
        get => _canUngroup;
        set =>
    SetProperty(ref _canUngroup, value);
    }
    public bool CanAttach
    {
        get => _canAttach;
        set =>
    SetProperty(ref _canAttach, value);
    }
    public bool CanDetach
    {
        get => _canDetach;
        set =>
    SetProperty(ref _canDetach, value);
    }

    /// <summary>
    /// The setter reruns MultiOrGroupBumpIconAndTab even when the value is unchanged, so assigning
    /// the same tab still refreshes the check marks and flags. That method loops over
    /// MultiOrGroupTabItems, so the list must be non-null before this setter is used.
    /// </summary>
    public CraftingEditPanelTabType MultiOrGroupTab
    {
        get => _multiOrGroupTab;
        set
        {
            SetProperty(ref _multiOrGroupTab, value);
            MultiOrGroupBumpIconAndTab();
        }
    }
    public string MultiOrGroupEditHeading
    {
        get => _multiOrGroupEditHeading;
        set => SetProperty(ref _multiOrGroupEditHeading, value);
    }

    #region HelpViews

    /// <summary>
    /// Help id of the active tab, copied from its item.
    /// </summary>
    public HelpView.ID MultipleOrGroupHelpId
    {
        get => _multipleOrGroupEditHelpID;
        set => SetProperty(ref _multipleOrGroupEditHelpID, value);
    }
    /// <summary>
    /// The name, ungroup, detach and add-border help ids are set only by
    /// MakeMultipleOrGroupTabItems. Each selection state sets a different subset, and an id a state
    /// does not set keeps its previous value. For example, Multiple sets no name ids, Group sets no
    /// detach id, and Attached sets no ungroup id.
    /// </summary>
    public HelpView.ID MultipleSelectNameLabelHelpId
    {
        get => _multipleSelectNameLabelHelpId;
        set => SetProperty(ref _multipleSelectNameLabelHelpId, value);
    }

    public HelpView.ID MultipleSelectNameEntryHelpId
    {
        get => _multipleSelectNameEntryHelpId;
        set => SetProperty(ref _multipleSelectNameEntryHelpId, value);
    }

    public HelpView.ID MultipleSelectUngroupHelpId
    {
        get => _multipleSelectUngroupHelpId;
        set => SetProperty(ref _multipleSelectUngroupHelpId, value);
    }

    public HelpView.ID MultipleSelectDetachHelpId
    {
        get => _multipleSelectDetachHelpId;
        set => SetProperty(ref _multipleSelectDetachHelpId, value);
    }

    public HelpView.ID MultipleSelectAddBorderHelpId
    {
        get => _multipleSelectAddBorderHelpId;
        set => SetProperty(ref _multipleSelectAddBorderHelpId, value);
    }

    #endregion

    private void OnMultiOrGroupTabPanelIsClicked(CraftingEditPanelTabItem item)
    {
        MultiOrGroupTab = item.Tab;
    }
    /// <summary>
    /// Each read of this getter creates a new Command; its parameter is the tab item that was
    /// tapped.
    /// </summary>
    public ICommand MultiOrGroupTabPanelIsClicked
    {
        get
        {
            return new Command<CraftingEditPanelTabItem>((x) =>
            {
                OnMultiOrGroupTabPanelIsClicked(x);
            });
        }
    }

    /// <summary>
    /// A new Command is created on each read as well.
    /// </summary>
    public ICommand GroupNameCompleted => new Command(OnGroupNameCompleted);

    private void OnGroupNameCompleted()
    {
        // Strips trailing carriage returns, line feeds and the U+2028 line separator an entry can
        // leave, e.g. "Flowers\r\n" becomes "Flowers", while null stays null. Only the property
        // changes here, not the document.
        GroupName = GroupName?.TrimEnd('\r', '\n', '\u2028');
    }



    public ICollection<CraftingEditPanelTabItem> MultiOrGroupTabItems
    {
        get => _multiOrGroupTabItems;
        set => SetProperty(ref _multiOrGroupTabItems, value);
    }

    /// <summary>
    /// Stores the selection state, then either loads the settings for one element kind or builds
    /// the tab list for a multiple selection. For None, Path, Image and Lettering the list is
    /// cleared, the block at the end is skipped, and MultiOrGroupTab keeps its old value.
    /// </summary>
    public void PopulateEditPanelTabs(CraftingSelectionEnum craftingSelectionState,
        MultipleSelectionStateEnum multipleSelectionState)
    {
        CraftingEditPanelTabType multiOrGroupTab = CraftingEditPanelTabType.none;

        CraftingSelectionState = craftingSelectionState;
        switch (craftingSelectionState)
        {
            case CraftingSelectionEnum.None:
                MultiOrGroupTabItems = null;
                break;
            case CraftingSelectionEnum.Path:
                MultiOrGroupTabItems = null;
                InitCraftingPathSettings();
                break;
            case CraftingSelectionEnum.Image:
                MultiOrGroupTabItems = null;
                InitImageElementProperties();
                break;
            case CraftingSelectionEnum.Lettering:
                MultiOrGroupTabItems = null;
                // Lettering and path settings are not reloaded while _isInUpdateLettering is
                // non-zero; they are reloaded only when the counter is zero.
                if (_isInUpdateLettering == 0)
                {
                    GetCraftingLetteringSettings();
                    InitCraftingPathSettings();
                }

                break;
            case CraftingSelectionEnum.Multiple:
                MultiOrGroupTabItems = MakeMultipleOrGroupTabItems(multipleSelectionState);
                multiOrGroupTab = CraftingEditPanelTabType.multiSelection;
                break;
        }

        // Keeps the current tab if the new list still contains it; otherwise it falls back to
        // multiSelection. Example: with the path tab open and paths still selected, path stays
        // active, but once no path remains multiSelection is chosen.
        if (MultiOrGroupTabItems != null)
        {
            foreach (CraftingEditPanelTabItem item in MultiOrGroupTabItems)
            {
                if (item.Tab == MultiOrGroupTab)
                {
                    multiOrGroupTab = item.Tab;
                }
            }
            MultiOrGroupTab = multiOrGroupTab;
        }
    }

    /// <summary>
    /// Builds the items in a fixed order. First comes one selection tab for the Multiple, Group or
    /// Attached state. Then image, lettering and path tabs are added only when such elements are
    /// selected, and transform always comes last. Adding a kind's tab also loads that kind's
    /// settings.
    /// </summary>
    private ICollection<CraftingEditPanelTabItem> MakeMultipleOrGroupTabItems(
        MultipleSelectionStateEnum multipleSelectionState)
    {
        List<CraftingEditPanelTabItem> items = new();

        switch (multipleSelectionState)
        {
            case MultipleSelectionStateEnum.Multiple:
                // A plain multiple selection offers all four actions: group, ungroup, attach and
                // detach.
                items.Add(new CraftingEditPanelTabItem
                {
                    ItemIcon = FontIcons.Tab_multiple_selection_CCMS,
                    Tab = CraftingEditPanelTabType.multiSelection,
                    IsChecked = false,
                    MultipleOrGroupHelpId = HelpView.ID.helpid_crafting_multi_selection_tab,
                    Heading = _i18n.GetString(LanguageKeys.common_tooltip_multiple_select, "Multiple Selection"),
                    IsGroupTab = false,
                    CanGroup = true,
                    CanUngroup = true,
                    CanAttach = true,
                    CanDetach = true,
                    CanAddBorder = CanEnableBorder()
                });
                MultipleSelectUngroupHelpId = HelpView.ID.helpid_crafting_machine_multiple_selection_panel_ungroup_button;
                MultipleSelectDetachHelpId =
                    HelpView.ID.helpid_crafting_machine_multiple_selection_panel_detach_button;
                MultipleSelectAddBorderHelpId =
                    HelpView.ID.helpid_crafting_machine_multiple_selection_panel_add_border_button;

                break;
            case MultipleSelectionStateEnum.Group:
                // A group offers only ungroup, while an attached selection offers only detach;
                // both are flagged as group tabs.
                items.Add(new CraftingEditPanelTabItem
                {
                    ItemIcon = FontIcons.Groups,
                    Tab = CraftingEditPanelTabType.multiSelection,
                    IsChecked = false,
                    MultipleOrGroupHelpId = HelpView.ID.helpid_crafting_group_selection_tab,
                    Heading = _i18n.GetString(LanguageKeys.common_label_group, "Group Selection"),
                    IsGroupTab = true,
                    CanUngroup = true,
                    CanAddBorder = CanEnableBorder()
                });
                MultipleSelectNameLabelHelpId =
                    HelpView.ID.helpid_crafting_machine_canvas_group_panel_name_of_group_title;
                MultipleSelectNameEntryHelpId =
                    HelpView.ID.helpid_crafting_machine_canvas_group_panel_name_of_group_entry;
                MultipleSelectUngroupHelpId =
                    HelpView.ID.helpid_crafting_machine_canvas_group_panel_ungroup_button;
                MultipleSelectAddBorderHelpId =
                    HelpView.ID.helpid_crafting_machine_canvas_group_panel_add_border_button;
                break;
            case MultipleSelectionStateEnum.Attached:
                items.Add(new CraftingEditPanelTabItem
                {
                    ItemIcon = FontIcons.Attach,
                    Tab = CraftingEditPanelTabType.multiSelection,
                    IsChecked = false,
                    MultipleOrGroupHelpId = HelpView.ID.helpid_crafting_attach_selection_tab,
                    Heading = _i18n.GetString(LanguageKeys.crafting_panel_edit_attach_title, "Attached Selection"),
                    IsGroupTab = true,
                    CanDetach = true,
                    CanAddBorder = CanEnableBorder()
                });
                MultipleSelectNameLabelHelpId =
                    HelpView.ID.helpid_crafting_machine_canvas_attach_panel_name_of_group_title;
                MultipleSelectNameEntryHelpId =
                    HelpView.ID.helpid_crafting_machine_canvas_attach_panel_name_of_group_entry;
                MultipleSelectDetachHelpId =
                    HelpView.ID.helpid_crafting_machine_canvas_attach_panel_detach_button;
                MultipleSelectAddBorderHelpId =
                    HelpView.ID.helpid_crafting_machine_canvas_attach_panel_add_border_button;
                break;
        }

        // This item's CanAddBorder is true only when every selected image element already has
        // silhouetteBorder usage.
        IEnumerable<ICraftingDocumentElement> imageElements =
            CraftingDocument.SelectedObjects.Where(x => x is ICraftingDocumentImageElement);
        if (imageElements.Any())
        {
            InitImageElementProperties();
            items.Add(new CraftingEditPanelTabItem
            {
                ItemIcon = FontIcons.Tab_image,
                Tab = CraftingEditPanelTabType.image,
                IsChecked = false,
                MultipleOrGroupHelpId = HelpView.ID.helpid_crafting_multi_or_group_selection_tab_image,
                Heading = _i18n.GetString(LanguageKeys.crafting_edit_panel_label_imageSelection, "Image Selection"),
                CanAddBorder = imageElements.All(x =>
                    x is ICraftingDocumentImageElement
                    {
                        ContainedUsage: CraftingUsage.silhouetteBorder
                    })
            });
        }

        // Lettering elements are matched against the path border pattern, so the flag is true only
        // if each one is also a path element with PathType border. Unlike the other tabs, no
        // Heading is set.
        IEnumerable<ICraftingDocumentElement> letteringElements =
            CraftingDocument.SelectedObjects.Where(x => x is ICraftingDocumentLetteringElement);
        if (letteringElements.Any())
        {
            GetCraftingLetteringSettings();
            items.Add(new CraftingEditPanelTabItem
            {
                ItemIcon = FontIcons.Tab_lettering,
                Tab = CraftingEditPanelTabType.lettering,
                IsChecked = false,
                MultipleOrGroupHelpId = HelpView.ID.helpid_crafting_multi_or_group_selection_tab_text,
                CanAddBorder = letteringElements.All(x =>
                    x is ICraftingDocumentPathElement
                    {
                        PathType: CraftingPathType.border
                    })
            });
        }

        IEnumerable<ICraftingDocumentElement> pathElements =
            CraftingDocument.SelectedObjects.Where(x => x is ICraftingDocumentPathElement);
        if (pathElements.Any())
        {
            InitCraftingPathSettings();
            items.Add(new CraftingEditPanelTabItem
            {
                ItemIcon = FontIcons.Tab_path,
                Tab = CraftingEditPanelTabType.path,
                IsChecked = false,
                MultipleOrGroupHelpId = HelpView.ID.helpid_crafting_multi_or_group_selection_tab_path,
                Heading = _i18n.GetString(LanguageKeys.crafting_edit_panel_label_pathSelection, "Path Selection"),
                CanAddBorder = pathElements.All(x =>
                    x is ICraftingDocumentPathElement
                    {
                        PathType: CraftingPathType.border
                    })
            });
        }

        // The transform tab is always added, so the returned list is never empty.
        items.Add(new CraftingEditPanelTabItem
        {
            ItemIcon = FontIcons.Tab_transform,
            Tab = CraftingEditPanelTabType.transform,
            IsChecked = false,
            MultipleOrGroupHelpId = HelpView.ID.helpid_crafting_path_element_transform_tab,
            Heading = _i18n.GetString(LanguageKeys.common_label_transform, "Transform"),
            CanAddBorder = false
        });

        return items;
    }

    /// <summary>
    /// Clears every check mark first, then checks the item matching MultiOrGroupTab and copies its
    /// heading, group flag, action flags and help id into the bound properties. If no item matches,
    /// all items stay unchecked and those properties keep their old values.
    /// </summary>
    private void MultiOrGroupBumpIconAndTab()
    {
        foreach (CraftingEditPanelTabItem item in MultiOrGroupTabItems)
        {
            item.IsChecked = false;
        }

        foreach (CraftingEditPanelTabItem item in MultiOrGroupTabItems)
        {
            if (item.Tab == MultiOrGroupTab)
            {
                item.IsChecked = true;
                MultiOrGroupEditHeading = item.Heading;
                IsGroupSelected = item.IsGroupTab;
                CanGroup = item.CanGroup;
                CanUngroup = item.CanUngroup;
                CanAttach = item.CanAttach;
                CanDetach = item.CanDetach;
                MultipleOrGroupHelpId = item.MultipleOrGroupHelpId;
                CanAddBorder = CanEnableBorder();
            }
        }
    }

    /// <summary>
    /// Both undo hooks are captured before the rename is attempted. If RenameSingleTopMostGroup
    /// returns false, only the clone's postAction is invoked and nothing is saved. On success,
    /// preAction is invoked and the filmstrip and document are refreshed.
    /// </summary>
    public void OnGroupNameChanged()
    {
        Action preAction = CraftingDocument.MakeAddPreUndoFunction();
        (Action postAction, int count) undo = CraftingDocument.CloneElementsBeforeMutation();

        if (!CraftingDocument.RenameSingleTopMostGroup(GroupName))
        {
            undo.postAction.Invoke();
            return;
        }
        preAction.Invoke();
        Update_PopulateFilmstrip_SaveCCM(false);
    }

    /// <summary>
    /// True when something is selected and at least one selected element could take a border. That
    /// means an EmbeddedSvgElement without silhouetteBorder usage (checked only if an Image element
    /// is selected), an image element without that usage (only if a RasterImage is selected), or a
    /// non-border path (only if an applique or reverse applique path is selected). Example: a lone
    /// applique path with a non-border PathType gives true, while plain paths with no applique give
    /// false.
    /// </summary>
    private bool CanEnableBorder()
    {
        List<ICraftingDocumentElement> border = new();
        border.Clear();

        if (CraftingDocument?.SelectedObjects?.Any(y => y.ElementType() == CraftingElementType.Image) ?? false)
        {
            border.AddRange(CraftingDocument.SelectedObjects.Where(
                x => x is EmbeddedSvgElement { ContainedUsage: not CraftingUsage.silhouetteBorder }));
        }

        if (CraftingDocument?.SelectedObjects?.Any(y => y.ElementType() == CraftingElementType.RasterImage) ?? false)
        {
            border.AddRange(CraftingDocument.SelectedObjects.Where(
                x => x is ICraftingDocumentImageElement { ContainedUsage: not CraftingUsage.silhouetteBorder }));
        }

        if (CraftingDocument?.SelectedObjects?.Any(x =>
                x.ElementType() == CraftingElementType.AppliquePath ||
                x.ElementType() == CraftingElementType.ReverseAppliquePath) ?? false)
        {
            border.AddRange(CraftingDocument.SelectedObjects.Where(x =>
                x is ICraftingDocumentPathElement { PathType: not CraftingPathType.border }));
        }

        // A null document or selection makes this comparison false, so the method returns false.
        if (CraftingDocument?.SelectedObjects?.Count() > 0)
        {
            return border != null && border.Count() > 0;
        }

        return false;
    }
    #region PathSetting

    public bool HasMixedPathTypes
    {
        get => _hasMixedPathTypes;
        set =>
    SetProperty(ref _hasMixedPathTypes, value);
    }

    public bool HasMixedPenTypes
    {
        get => _hasMixedPenTypes;
        set =>
    SetProperty(ref _hasMixedPenTypes, value);
    }
    /// <summary>
    /// Plain auto-property: unlike its neighbours, assigning it raises no property-changed
    /// notification.
    /// </summary>
    public string PenType { get; set; }

    public bool HasMixedStrokeColors
    {
        get => _hasMixedStrokeColors;
        set =>
    SetProperty(ref _hasMixedStrokeColors, value);
    }

    #endregion
}
