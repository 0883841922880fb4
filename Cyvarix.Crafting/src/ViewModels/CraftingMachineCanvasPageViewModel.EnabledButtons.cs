/*
 * Works out which buttons in the zoom toolbar, top-left bar, clipboard tool group and submenu are
 * enabled. It does this from the document's element count, the paste state, the current selection
 * and a set of capability flags. Help mode overrides every check, so all of these buttons are
 * enabled while it is active. BumpEnabledButtons only reads the flags such as CanGroupFlag or
 * IsAddBorderAvailableFlag, so they must be up to date before it runs. IsAddBorderAvailableTopMenu
 * decides separately whether the current selection contains anything a border can be added to.
 */
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels.Extensions;
using CraftingDocumentNS;
using Microsoft.Maui.Layouts;
using quasaBex.App.Shared.Views;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Timers;
using static Microsoft.Maui.ApplicationModel.Permissions;
using static System.Net.Mime.MediaTypeNames;

namespace Cyvarix.Crafting.ViewModels
{
    public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, quasaBex.App.Shared.Services.INavigationParameterReceiver, quasaBex.App.Shared.Services.INavigatedFrom, IMultiplyPanelPageViewModel
    {
        //--------- Submenu ------------
        #region for Page CanvasMachine

        /// <summary>
        /// just a local function to set the right buttons enabled
        /// </summary>
        private void BumpEnabledButtons()
        {
            // Count() walks the element sequence, and this value is used only by the
            // zoom-to-selection button.
            bool bHasElements = CraftingDocument.Elements.Count() > 0;
            // Paste availability comes from _recentFiles rather than from the selection, so paste
            // can be enabled with nothing selected.
            bool bCanPaste = _recentFiles.CanPaste();
            // First() needs a Zoom_To_Selection entry and throws InvalidOperationException without
            // one. ItemClassID is not null-checked here, so every item it is compared on must have
            // one.
            ZoomToolbarItemSource.Where(x => x.ItemClassID.Equals(Zoom_To_Selection)).First().IsEnabled = IsHelpModeActivated || bHasElements;
            // The delete button is found by a string id. FirstOrDefault together with the
            // null-conditional comparison means a missing button or a null id is skipped instead
            // of throwing.
            var deleteButton = TopLeftBarItemSource.Where(x => x.ItemClassID?.Equals("DeleteButton") ?? false).FirstOrDefault();
            if (deleteButton != null)
                deleteButton.IsEnabled = IsHelpModeActivated || HasSelection;
            // The clipboard group may not exist yet and is skipped when null. Once it exists, each
            // of the five ids below must be present, because First() throws otherwise.
            if (ClipboardToolgroupItemSource != null)
            {
                ClipboardToolgroupItemSource.Where(x => x.ItemClassID?.Equals(MenuBtn_Cut) ?? false).First().IsEnabled = IsHelpModeActivated || HasSelection;
                ClipboardToolgroupItemSource.Where(x => x.ItemClassID?.Equals(MenuBtn_Copy) ?? false).First().IsEnabled = IsHelpModeActivated || HasSelection;
                // Paste is the only clipboard action that does not depend on HasSelection.
                ClipboardToolgroupItemSource.Where(x => x.ItemClassID?.Equals(MenuBtn_Paste) ?? false).First().IsEnabled = IsHelpModeActivated || bCanPaste;
                ClipboardToolgroupItemSource.Where(x => x.ItemClassID?.Equals(MenuBtn_Duplicate) ?? false).First().IsEnabled = IsHelpModeActivated || HasSelection;
                ClipboardToolgroupItemSource.Where(x => x.ItemClassID?.Equals(MenuBtn_Delete) ?? false).First().IsEnabled = IsHelpModeActivated || HasSelection;


            }
            // A null or empty submenu is skipped as a whole. Inside it, every lookup uses
            // FirstOrDefault, so items that are not shown are silently left alone.
            if (SubMenuItemSource != null && SubMenuItemSource.Count > 0)
            {
                // Submenu items are switched through an IsEnabled(bool) method call, not a
                // property assignment like the toolbar items above.
                var addBorderItem = SubMenuItemSource.Where(x => x.ItemClassID.Equals(ESubMenuItemID.add_border)).FirstOrDefault();
                if (addBorderItem == null) { }
                else addBorderItem.IsEnabled(IsHelpModeActivated || IsAddBorderAvailableFlag);

                var groupItem = SubMenuItemSource.Where(x => x.ItemClassID.Equals(ESubMenuItemID.group)).FirstOrDefault();
                if (groupItem == null) { }
                else groupItem.IsEnabled(IsHelpModeActivated || CanGroupFlag);

                var ungroupItem = SubMenuItemSource.Where(x => x.ItemClassID.Equals(ESubMenuItemID.ungroup)).FirstOrDefault();
                if (ungroupItem == null) { }
                else ungroupItem.IsEnabled(IsHelpModeActivated || CanUnGroupFlag);

                // Attach is gated by CanGroupFlag, the same flag as group, not by a flag of its
                // own.
                var attachItem = SubMenuItemSource.Where(x => x.ItemClassID.Equals(ESubMenuItemID.attach)).FirstOrDefault();
                if (attachItem == null) { }
                else attachItem.IsEnabled(IsHelpModeActivated || CanGroupFlag);

                var detachItem = SubMenuItemSource.Where(x => x.ItemClassID.Equals(ESubMenuItemID.detach)).FirstOrDefault();
                if (detachItem == null) { }
                else detachItem.IsEnabled(IsHelpModeActivated || CanDetachFlag);

                var weldItem = SubMenuItemSource.Where(x => x.ItemClassID.Equals(ESubMenuItemID.weld)).FirstOrDefault();
                if (weldItem == null) { }
                else weldItem.IsEnabled(IsHelpModeActivated || CanWeldFlag);

                // Make holes and break out holes use the combine and uncombine flags, so they
                // follow CanCombineFlag and CanUncombineFlag.
                var makeHolesItem = SubMenuItemSource.Where(x => x.ItemClassID.Equals(ESubMenuItemID.make_holes)).FirstOrDefault();
                if (makeHolesItem == null) { }
                else makeHolesItem.IsEnabled(IsHelpModeActivated || CanCombineFlag);

                var breakOutHolesItem = SubMenuItemSource.Where(x => x.ItemClassID.Equals(ESubMenuItemID.break_out_holes)).FirstOrDefault();
                if (breakOutHolesItem == null) { }
                else breakOutHolesItem.IsEnabled(IsHelpModeActivated || CanUncombineFlag);

                // All six align commands and both distribute commands share CanAlignFlag and are
                // enabled or disabled together.
                var alignLeftItem = SubMenuItemSource.Where(x => x.ItemClassID.Equals(ESubMenuItemID.align_left)).FirstOrDefault();
                if (alignLeftItem == null) { }
                else alignLeftItem.IsEnabled(IsHelpModeActivated || CanAlignFlag);

                var alignCenterItem = SubMenuItemSource.Where(x => x.ItemClassID.Equals(ESubMenuItemID.align_center)).FirstOrDefault();
                if (alignCenterItem == null) { }
                else alignCenterItem.IsEnabled(IsHelpModeActivated || CanAlignFlag);

                var alignRightItem = SubMenuItemSource.Where(x => x.ItemClassID.Equals(ESubMenuItemID.align_right)).FirstOrDefault();
                if (alignRightItem == null) { }
                else alignRightItem.IsEnabled(IsHelpModeActivated || CanAlignFlag);

                var distributeHorizontallyItem = SubMenuItemSource.Where(x => x.ItemClassID.Equals(ESubMenuItemID.distribute_horizontally)).FirstOrDefault();
                if (distributeHorizontallyItem == null) { }
                else distributeHorizontallyItem.IsEnabled(IsHelpModeActivated || CanAlignFlag);

                var alignTopItem = SubMenuItemSource.Where(x => x.ItemClassID.Equals(ESubMenuItemID.align_top)).FirstOrDefault();
                if (alignTopItem == null) { }
                else alignTopItem.IsEnabled(IsHelpModeActivated || CanAlignFlag);

                var alignMiddleItem = SubMenuItemSource.Where(x => x.ItemClassID.Equals(ESubMenuItemID.align_middle)).FirstOrDefault();
                if (alignMiddleItem == null) { }
                else alignMiddleItem.IsEnabled(IsHelpModeActivated || CanAlignFlag);

                var alignBottomItem = SubMenuItemSource.Where(x => x.ItemClassID.Equals(ESubMenuItemID.align_bottom)).FirstOrDefault();
                if (alignBottomItem == null) { }
                else alignBottomItem.IsEnabled(IsHelpModeActivated || CanAlignFlag);

                var distributeVerticallyItem = SubMenuItemSource.Where(x => x.ItemClassID.Equals(ESubMenuItemID.distribute_vertically)).FirstOrDefault();
                if (distributeVerticallyItem == null) { }
                else distributeVerticallyItem.IsEnabled(IsHelpModeActivated || CanAlignFlag);
                // Save and save-as follow HasElementsFlag, not the local bHasElements computed
                // above.
                var saveItem = SubMenuItemSource.Where(x => x.ItemClassID.Equals(ESubMenuItemID.file_save)).FirstOrDefault();
                if (saveItem == null) { }
                else saveItem.IsEnabled(IsHelpModeActivated || HasElementsFlag);
                var saveAsItem = SubMenuItemSource.Where(x => x.ItemClassID.Equals(ESubMenuItemID.file_save_as)).FirstOrDefault();
                if (saveAsItem == null) { }
                else saveAsItem.IsEnabled(IsHelpModeActivated || HasElementsFlag);
                var renameItem = SubMenuItemSource.Where(x => x.ItemClassID.Equals(ESubMenuItemID.file_rename)).FirstOrDefault();
                // Rename is the last item, so returning when it is missing has the same effect as
                // skipping it.
                if (renameItem == null) return;
                else renameItem.IsEnabled(IsHelpModeActivated || isRenameEnabled);
            }  
           
        }
        /// <summary>
        /// Collects the selected elements that can take a border and returns true only if the
        /// selection is non-empty and at least one element qualifies. For example, a selection of
        /// one path element whose ContainedUsage is Measurement adds nothing, so the method returns
        /// false.
        /// </summary>
        public bool IsAddBorderAvailableTopMenu()
        {
            List<ICraftingDocumentElement> AvailableSelectedElement = new List<ICraftingDocumentElement>();
            AvailableSelectedElement.Clear();
            // Each block runs only when CraftingDocument and SelectedObjects are non-null and the
            // selection holds an element of the matching type.
            if (CraftingDocument?.SelectedObjects?.Any(x => x.ElementType() == CraftingElementType.path) == true)
            {
                // Only EmbeddedSvgElement instances qualify here, and only when their usage is
                // neither none nor Measurement.
                var PathsSelectedElements = CraftingDocument.SelectedObjects.Where(x => x is EmbeddedSvgElement
                && (x as EmbeddedSvgElement).ContainedUsage != CraftingUsage.none
                && (x as EmbeddedSvgElement).ContainedUsage != CraftingUsage.Measurement);
                AvailableSelectedElement.AddRange(PathsSelectedElements);
            }
            // Image elements qualify under the same usage rule, tested through
            // ICraftingDocumentImageElement.
            if (CraftingDocument?.SelectedObjects?.Any(x => x.ElementType() == CraftingElementType.image) == true)
            {
                var ImageSelectedElements = CraftingDocument.SelectedObjects.Where(x => x is ICraftingDocumentImageElement
                && (x as ICraftingDocumentImageElement).ContainedUsage != CraftingUsage.none
                && (x as ICraftingDocumentImageElement).ContainedUsage != CraftingUsage.Measurement);
                AvailableSelectedElement.AddRange(ImageSelectedElements);
            }
            // This path-triggered block adds image elements with the same filter as the block
            // above. Duplicates do not change the result, because only whether the list is
            // non-empty is checked.
            if (CraftingDocument?.SelectedObjects?.Any(x => x.ElementType() == CraftingElementType.path) == true)
            {
                var RectangleSelectedElements = CraftingDocument.SelectedObjects.Where(x => x is ICraftingDocumentImageElement
                && (x as ICraftingDocumentImageElement).ContainedUsage != CraftingUsage.none
                && (x as ICraftingDocumentImageElement).ContainedUsage != CraftingUsage.Measurement);
                AvailableSelectedElement.AddRange(RectangleSelectedElements);
            }
            // When a background color or background image is selected, path elements of any type
            // other than Border or Notch also qualify.
            if (CraftingDocument?.SelectedObjects?.Any(x => x.ElementType() == CraftingElementType.BackgroundColor || x.ElementType() == CraftingElementType.BackgroundImage) == true)
            {
                var PathSelectedElements = CraftingDocument.SelectedObjects.Where(x => x is ICraftingDocumentPathElement
                && (x as ICraftingDocumentPathElement).PathType != CraftingPathType.Border
                && (x as ICraftingDocumentPathElement).PathType != CraftingPathType.Notch);
                AvailableSelectedElement.AddRange(PathSelectedElements);
            }
            // Unlike the checks above, this dereferences CraftingDocument and SelectedObjects
            // directly, so both must be non-null when this line is reached.
            if (CraftingDocument.SelectedObjects.Count() > 0)
                if (AvailableSelectedElement != null && AvailableSelectedElement.Count() > 0)
                    return true;
                else return false;
            return false;
        }

        #endregion

        /// <summary>
        /// The touch mode is stored in _craftingTouchMode and set through the base class's
        /// SetProperty helper.
        /// </summary>
        internal CraftingTouchMode CraftingTouchMode { get => _craftingTouchMode; set => SetProperty(ref _craftingTouchMode, value); }
    }
}
