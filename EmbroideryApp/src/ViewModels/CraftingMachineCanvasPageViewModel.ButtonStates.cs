/*
 * Keeps the enabled and active states of the canvas page's toolbar, clipboard, selection and
 * submenu buttons in step with the document and the current selection, without rebuilding the
 * button collections. BumpEnabledButtons reads flags kept elsewhere in the view model and writes
 * each button's enabled state, finding the button by its ItemClassID; help mode turns every one of
 * these buttons on. IsAddBorderAvailableTopMenu checks whether the selection holds any element
 * kind that can take extra borders. BumpActiveButtonsForTouchMode and
 * RemoveActiveButtonsForTouchMode set which touch-mode toggle is shown as active, and the
 * properties store touch mode and selection size through SetProperty.
 */
using CommunityToolkit.Maui.Storage;
using CraftingDocumentNS;
using CraftingDocumentNS.ChartifyLine;
using CraftingDocumentNS.HighlightShape;
using EmbroideryApp.Helper.Svg;
using EmbroideryApp.Models;
using EmbroideryApp.Models.Exceptions;
using EmbroideryApp.Services;
using EmbroideryApp.Services.Storage;
using EmbroideryApp.ViewModels.Extensions;
using EmbroideryApp.Views;
using HAL.Momento;
using HAL.Momento.GraphicsElement;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Services.DataServices;
using quasaBex.Communication.Model;
using quasaBexSDK.Crafting.Helper;
using Plugin.Maui.AppRating;
using ShimSkiaSharp;
using SkiaSharp;
using System.Resources;
using Xe.PrintHelper;

namespace EmbroideryApp.ViewModels;

public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
{
    #region create handlers for buttons in toolbar and submenu        

    /// <summary>
    /// Sometimes, we want to simply enable or disable the buttons.
    /// We do not want to re-build them for that.
    /// We then use a method that simply sets each button's property to the value we need in each state.
    /// 
    /// The idea is this:
    /// Basically, each button *CAN* be disabled without a good reason.
    /// Except where denoted otherwise, all buttons are available either when there is a selection, or not, because one way or another, its action can be initiated.
    /// E.g. if at least one object is present in the CraftingDocument, the Zoom-To-Selection button can always be accessed, because it has a result, maybe not as intended, but a visible result, in any case.
    /// </summary>

    private void BumpEnabledButtons()
    {
        // True once the document holds at least one element; with an empty document,
        // zoom-to-selection stays disabled unless help mode is on.
        bool hasElements = CraftingDocument.Elements.Count() > 0 ? true : false;

        // First throws if no zoom item has this ID, so the zoom toolbar must already contain it
        // before this method runs.
        ZoomToolbarItemSource.First(x => x.ItemClassID.Equals(Zoom_To_Selection)).IsEnabled = IsHelpModeActivated || hasElements;

        // Paste depends on the recent-files service rather than on the selection, so it can be
        // enabled while nothing is selected.
        bool pasteIsEnabled = _recentFiles.CanPaste();

        // The top-left delete button is found by a literal ID; FirstOrDefault plus the null check
        // let a bar without it pass silently.
        var cutCopyDmDel = TopLeftBarItemSource.Where(x => x.ItemClassID?.Equals("DeleteButton") == true).FirstOrDefault();
        if (cutCopyDmDel != null)
        {
            cutCopyDmDel.IsEnabled = IsHelpModeActivated || HasSelection;
        }

        // The clipboard group may not be built yet; once it exists, each lookup below uses First,
        // so all five IDs must be present or the call throws.
        if (ClipboardToolgroupItemSource != null)
        {
            ClipboardToolgroupItemSource.Where(x => x.ItemClassID?.Equals(MenuBtn_Cut) == true).First().IsEnabled = IsHelpModeActivated || HasSelection;
            ClipboardToolgroupItemSource.Where(x => x.ItemClassID?.Equals(MenuBtn_Copy) == true).First().IsEnabled = IsHelpModeActivated || HasSelection;
            ClipboardToolgroupItemSource.Where(x => x.ItemClassID?.Equals(MenuBtn_Paste) == true).First().IsEnabled = IsHelpModeActivated || pasteIsEnabled;
            ClipboardToolgroupItemSource.Where(x => x.ItemClassID?.Equals(MenuBtn_Duplicate) == true).First().IsEnabled = IsHelpModeActivated || HasSelection;
            ClipboardToolgroupItemSource.Where(x => x.ItemClassID?.Equals(MenuBtn_Delete) == true).First().IsEnabled = IsHelpModeActivated || HasSelection;
        }

        // Submenu entries are switched through the IsEnabled(bool) method, and the ?. skips any ID
        // the current submenu does not contain.
        if (SubMenuItemSource != null && SubMenuItemSource.Count > 0)
        {
            SubMenuItemSource.Where(x => x.ItemClassID.Equals(CraftingMachineCanvasPageViewModel.ESubMenuItemID.add_border)).FirstOrDefault()?.IsEnabled(IsHelpModeActivated || IsAddBorderAvailableFlag);
            SubMenuItemSource.Where(x => x.ItemClassID.Equals(CraftingMachineCanvasPageViewModel.ESubMenuItemID.group)).FirstOrDefault()?.IsEnabled(IsHelpModeActivated || CanGroupFlag);
            SubMenuItemSource.Where(x => x.ItemClassID.Equals(CraftingMachineCanvasPageViewModel.ESubMenuItemID.ungroup)).FirstOrDefault()?.IsEnabled(IsHelpModeActivated || CanUnGroupFlag);
            // Attach is gated by the same flag as group, so both switch together.
            SubMenuItemSource.Where(x => x.ItemClassID.Equals(CraftingMachineCanvasPageViewModel.ESubMenuItemID.attach)).FirstOrDefault()?.IsEnabled(IsHelpModeActivated || CanGroupFlag);
            SubMenuItemSource.Where(x => x.ItemClassID.Equals(CraftingMachineCanvasPageViewModel.ESubMenuItemID.detach)).FirstOrDefault()?.IsEnabled(IsHelpModeActivated || CanDetachFlag);
            SubMenuItemSource.Where(x => x.ItemClassID.Equals(CraftingMachineCanvasPageViewModel.ESubMenuItemID.weld)).FirstOrDefault()?.IsEnabled(IsHelpModeActivated || CanWeldFlag);
            SubMenuItemSource.Where(x => x.ItemClassID.Equals(CraftingMachineCanvasPageViewModel.ESubMenuItemID.make_holes)).FirstOrDefault()?.IsEnabled(IsHelpModeActivated || CanCombineFlag);
            SubMenuItemSource.Where(x => x.ItemClassID.Equals(CraftingMachineCanvasPageViewModel.ESubMenuItemID.break_out_holes)).FirstOrDefault()?.IsEnabled(IsHelpModeActivated || CanUncombineFlag);

            // All eight align and distribute entries share CanAlignFlag and are enabled or
            // disabled as one block.
            SubMenuItemSource.Where(x => x.ItemClassID.Equals(CraftingMachineCanvasPageViewModel.ESubMenuItemID.align_left)).FirstOrDefault()?.IsEnabled(IsHelpModeActivated || CanAlignFlag);
            SubMenuItemSource.Where(x => x.ItemClassID.Equals(CraftingMachineCanvasPageViewModel.ESubMenuItemID.align_center)).FirstOrDefault()?.IsEnabled(IsHelpModeActivated || CanAlignFlag);
            SubMenuItemSource.Where(x => x.ItemClassID.Equals(CraftingMachineCanvasPageViewModel.ESubMenuItemID.align_right)).FirstOrDefault()?.IsEnabled(IsHelpModeActivated || CanAlignFlag);
            SubMenuItemSource.Where(x => x.ItemClassID.Equals(CraftingMachineCanvasPageViewModel.ESubMenuItemID.distribute_horizontally)).FirstOrDefault()?.IsEnabled(IsHelpModeActivated || CanAlignFlag);
            SubMenuItemSource.Where(x => x.ItemClassID.Equals(CraftingMachineCanvasPageViewModel.ESubMenuItemID.align_top)).FirstOrDefault()?.IsEnabled(IsHelpModeActivated || CanAlignFlag);
            SubMenuItemSource.Where(x => x.ItemClassID.Equals(CraftingMachineCanvasPageViewModel.ESubMenuItemID.align_middle)).FirstOrDefault()?.IsEnabled(IsHelpModeActivated || CanAlignFlag);
            SubMenuItemSource.Where(x => x.ItemClassID.Equals(CraftingMachineCanvasPageViewModel.ESubMenuItemID.align_bottom)).FirstOrDefault()?.IsEnabled(IsHelpModeActivated || CanAlignFlag);
            SubMenuItemSource.Where(x => x.ItemClassID.Equals(CraftingMachineCanvasPageViewModel.ESubMenuItemID.distribute_vertically)).FirstOrDefault()?.IsEnabled(IsHelpModeActivated || CanAlignFlag);

            // Save and save-as need the document to have elements, while rename follows its own
            // isRenameEnabled field.
            SubMenuItemSource.Where(x => x.ItemClassID.Equals(CraftingMachineCanvasPageViewModel.ESubMenuItemID.file_save)).FirstOrDefault()?.IsEnabled(IsHelpModeActivated || HasElementsFlag);
            SubMenuItemSource.Where(x => x.ItemClassID.Equals(CraftingMachineCanvasPageViewModel.ESubMenuItemID.file_save_as)).FirstOrDefault()?.IsEnabled(IsHelpModeActivated || HasElementsFlag);
            SubMenuItemSource.Where(x => x.ItemClassID.Equals(CraftingMachineCanvasPageViewModel.ESubMenuItemID.file_rename)).FirstOrDefault()?.IsEnabled(IsHelpModeActivated || isRenameEnabled);
        }
    }

    #endregion create handlers for buttons in toolbar and submenu        


    #region helper methods for add. borders: this code may change

    /// <summary>
    /// This Flag here determines whether additional borders can be added to the current selection.
    /// </summary>
    public bool IsAddBorderAvailableTopMenu()
    {
        // Collects the selected elements that could take an additional border; only the number
        // collected matters for the result.
        var list = new List<ICraftingDocumentElement>();
        list.Clear();

        // Each filter runs only when the selection contains that element type; ?? false treats a
        // null document or selection as no match.
        if (CraftingDocument?.SelectedObjects?.Any((y) => (y.ElementType()) == CraftingElementType.EmbeddedSVG) ?? false)
        {
            // Embedded SVGs qualify unless their usage is CuttingContour.
            list.AddRange(CraftingDocument.SelectedObjects.Where(x => x is EmbeddedSvgElement doc && doc.ContainedUsage != CraftingUsage.CuttingContour));
        }
        if (CraftingDocument?.SelectedObjects?.Any((y) => (y.ElementType()) == CraftingElementType.Barcode) ?? false)
        {
            // Once a barcode is selected, every selected image element whose usage is not
            // CuttingContour is added, not only the barcodes.
            list.AddRange(CraftingDocument.SelectedObjects.Where(x => x is ICraftingDocumentImageElement doc && doc.ContainedUsage != CraftingUsage.CuttingContour));
        }

        if (CraftingDocument?.SelectedObjects?.Any((y) => (y.ElementType()) == CraftingElementType.Rectangle || y.ElementType() == CraftingElementType.Ellipse) ?? false)
        {
            // Path elements qualify when they are not embedded paths; an element that fits more
            // than one filter can be added twice, which does not change the outcome.
            list.AddRange(CraftingDocument.SelectedObjects.Where(x => x is ICraftingDocumentPathElement doc && doc.PathType != CraftingPathType.EmbeddedPath));
        }

        // Returns true only when something is selected and at least one selected element passed a
        // filter; for example, a selection made of one cutting-contour SVG leaves the list empty
        // and gives false.
        if (CraftingDocument.SelectedObjects.Count() > 0)
        {
            return list == null ? false : list.Count() > 0 ? true : false;
        }
        else
        {
            return false;
        }
    }

    #endregion helper methods for add. borders

    #region create other methods

    /// <summary>
    /// The current touch mode, which the Bump method compares against each mode button's mode.
    /// </summary>
    internal CraftingTouchMode CraftingTouchMode
    {
        get => _craftingTouchMode;
        set => SetProperty(ref _craftingTouchMode, value);
    }


    private void BumpActiveButtonsForTouchMode()

    {
        // Maps each touch-mode button ID to the mode it stands for; buttons whose IDs are not
        // listed are left untouched.
        var cmd_Dict = new Dictionary<string, CraftingTouchMode>
        {
            { Zoom_Button_Pan, CraftingTouchMode.pan},
            { Zoom_To_Rectangle, CraftingTouchMode.zoomToRectangle},
            { MenuBtn_BoxSelect, CraftingTouchMode.boxSelect},
        };

        // A mapped zoom-toolbar button is active only when its mode equals the current one; for
        // example, mode pan makes the pan button active and clears zoom-to-rectangle and
        // box-select.
        foreach (var item in ZoomToolbarItemSource.Where(x => cmd_Dict.ContainsKey(x.ItemClassID)))
        {
            CraftingTouchMode newMode = cmd_Dict[item.ItemClassID];
            item.IsActive = newMode == CraftingTouchMode ? true : false;
        }

        // The selection tool group may not exist yet; when it does, its mapped buttons, such as
        // box-select, follow the same rule.
        if (SelectionToolgroupItemSource != null)
        {
            foreach (var item in SelectionToolgroupItemSource.Where(x => cmd_Dict.ContainsKey(x.ItemClassID)))
            {
                CraftingTouchMode newMode = cmd_Dict[item.ItemClassID];
                item.IsActive = newMode == CraftingTouchMode ? true : false;
            }
        }
    }

    private void RemoveActiveButtonsForTouchMode()

    {
        // Only the pan button is listed, so only pan is cleared; zoom-to-rectangle and box-select
        // keep whatever state they had.
        var cmd_Dict = new Dictionary<string, CraftingTouchMode>
        {
            { Zoom_Button_Pan, CraftingTouchMode.pan},
        };

        foreach (var item in ZoomToolbarItemSource.Where(x => cmd_Dict.ContainsKey(x.ItemClassID)))
        {
            CraftingTouchMode oldMode = cmd_Dict[item.ItemClassID];
            item.IsActive = false;
        }

        if (SelectionToolgroupItemSource != null)
        {
            foreach (var item in SelectionToolgroupItemSource.Where(x => cmd_Dict.ContainsKey(x.ItemClassID)))
            {
                CraftingTouchMode oldMode = cmd_Dict[item.ItemClassID];
                item.IsActive = false;
            }
        }
    }

    /// <summary>
    /// A constant tolerance of one millionth; as an expression-bodied property it cannot be changed
    /// at runtime.
    /// </summary>
    private double toleranceForDimensionScaling => 0.000001;


    /// <summary>
    /// Selection width in millimetres, stored in _selectionWidth through SetProperty.
    /// </summary>
    public double SelectionWidthInMm
    {
        get => _selectionWidth;
        set => SetProperty(ref _selectionWidth, value);
    }
    /// <summary>
    /// Width as a percentage, kept beside the millimetre value in its own field.
    /// </summary>
    public double SelectionWidthPercentage
    {
        get => _selectionWidthPercentage;
        set => SetProperty(ref _selectionWidthPercentage, value);
    }


    /// <summary>
    /// Selection height in millimetres; unlike the width, no percentage counterpart is declared
    /// alongside it.
    /// </summary>
    public double SelectionHeightInMm
    {
        get => _selectionHeight;
        set => SetProperty(ref _selectionHeight, value);
    }

    #endregion create other methods
}
