/*
 * These members of the partial canvas page route flyout menu clicks for grouping, attaching,
 * visibility, locking and paint order to the view model, one handler per item. Other helpers test
 * whether a proposed top offset keeps the sub-menu inside the available height and then set its
 * margin. Another deactivates toolbar items in five item sources except for a fixed set of class
 * IDs. The rest drive scrollbar drawing, a countdown zoom fallback, and view matrices built from
 * canvas sizes and the view model's SVG canvas size through CalculateMatrix.
 */
using System;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Models;
using MR.Gestures;
using System.Security.Cryptography;
using System.Linq;
using CraftingDocumentNS;
using Cyvarix.Crafting.Views.Controls;
using Cyvarix.Crafting.Extensions;
using MetadataExtractor.Formats.Xmp;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;



namespace Cyvarix.Crafting.Views;


public partial class CraftingMachineCanvasPage: Microsoft.Maui.Controls.ContentPage
{
    #region block related to SubMenu creation
    /// <summary>
    /// Each handler ignores sender and event args and forwards straight to the matching view model
    /// method, so menu behaviour lives in the view model.
    /// </summary>
    public void GroupMenuFlyoutItem_Clicked(object sender, EventArgs e)
    {
        ViewModel.OnGroupSelected();
    }

    public void UnGroupMenuFlyoutItem_Clicked(object sender, EventArgs e)
    {
        ViewModel.OnUngroupSelected();
    }

    public void AttachMenuFlyoutItem_Clicked(object sender, EventArgs e)
    {
        ViewModel.OnAttachSelected();
    }

    public void DetachMenuFlyoutItem_Clicked(object sender, EventArgs e)
    {
        ViewModel.OnDetachSelected();
    }

    public void HideMenuFlyoutItem_Clicked(object sender, EventArgs e)
    {
        ViewModel.OnHideSelected();
    }

    public void ShowallMenuFlyoutItem_Clicked(object sender, EventArgs e)
    {
        ViewModel.OnShowAll();
    }

    public void LockMenuFlyoutItem_Clicked(object sender, EventArgs e)
    {
        ViewModel.OnLockSelected();
    }

    public void UnlockallMenuFlyoutItem_Clicked(object sender, EventArgs e)
    {
        ViewModel.OnUnlockAll();
    }


    public void MoveToFrontMenuFlyoutItem_Clicked(object sender, EventArgs e) //note: this is about Paint Order not leftToRight order
    {

        ViewModel.OnMoveToFront();
    }

    public void MoveForwardMenuFlyoutItem_Clicked(object sender, EventArgs e)
    {

        ViewModel.OnMoveForwards();
    }

    public void MoveBackwardMenuFlyoutItem_Clicked(object sender, EventArgs e)
    {

        ViewModel.OnMoveBackwards();
    }

    public void MoveToBackMenuFlyoutItem_Clicked(object sender, EventArgs e)
    {

        ViewModel.OnMoveToBack();
    }
    #endregion



    #region block related to moving SubMenu
    internal static void DebugLog()
    {
    }

    /// <summary>
    /// Fits only when the top is at or below oyTopAfterNegMargin and the bottom stays within
    /// heightAvailable. For example, with a top bound of 10, a height of 200 and 600 available, an
    /// attempt of 350 ends at 550 and fits, while 450 ends at 650 and fails.
    /// </summary>
    private bool TryIfSubMenuFits(float oY_attempt,  ref SubMenuVerticalBounds bounds)
    {
        float YpositionAttempt = oY_attempt;
        double YbottomAttempt = oY_attempt + bounds.heightOfSubMenu;

        if(bounds.oyTopAfterNegMargin <= YpositionAttempt && YbottomAttempt <= bounds.heightAvailable) { return true; }

        return false; 
    }


    /// <summary>
    /// Only the left and top margins carry the position, and right and bottom stay 0. When subMenu
    /// is null nothing happens, and an equal margin is not reassigned.
    /// </summary>
    private void moveVertSubMenu(double oXm, double oYm, ref SubMenuVerticalBounds bounds)
    {
        Thickness resultMargin = new Thickness(oXm, oYm, 0.0, 0.0);
        if (subMenu != null && !subMenu.Margin.Equals(resultMargin))
        {
            subMenu.Margin = resultMargin;
        }

    }

    
    /// <summary>
    /// Despite its name, this method only clears IsActive, and only on items whose ItemClassID is
    /// not in the list. Listed items keep whatever state they had. Null sources are skipped, and
    /// the ID match is exact and case-sensitive.
    /// </summary>
    private static void SetToolbarButtonsActive(ref ToolbarViewModelHolder holder)
    {
        string[] targetClassIDs = { "SelectionToggle", "MultipleSelect", "BoxSelect", "HelpButton" };

        if (holder.tvm.ToolbarItemSource != null)
        {
            foreach (var model in holder.tvm.ToolbarItemSource)
            {
                if (!targetClassIDs.Contains(model.ItemClassID))
                {
                    model.IsActive = false;
                }
            }
        }

        if (holder.tvm.SelectionToolgroupItemSource != null)
        {
            foreach (var model in holder.tvm.SelectionToolgroupItemSource)
            {
                if (!targetClassIDs.Contains(model.ItemClassID))
                {
                    model.IsActive = false;
                }
            }
        }

        if (holder.tvm.ClipboardToolgroupItemSource != null)
        {
            foreach (var model in holder.tvm.ClipboardToolgroupItemSource)
            {
                if (!targetClassIDs.Contains(model.ItemClassID))
                {
                    model.IsActive = false;
                }
            }
        }

        if (holder.tvm.FinalToolgroupItemSource != null)
        {
            foreach (var model in holder.tvm.FinalToolgroupItemSource)
            {
                if (!targetClassIDs.Contains(model.ItemClassID))
                {
                    model.IsActive = false;
                }
            }
        }


        if (holder.tvm.TopLeftBarItemSource != null)
        {
            foreach (var model in holder.tvm.TopLeftBarItemSource)
            {
                if (!targetClassIDs.Contains(model.ItemClassID))
                {
                    model.IsActive = false;
                }
            }
        }


    }
    #endregion


    #region Scrollbar Controls and Methods

private void DrawScrollbar(SKCanvas canvas, SKMatrix matrix)
    {        
        // UpdateScrollbarPosition runs only when MakeScrollbarIfDesktop reports true. It is called
        // from the drawing path, so the position is refreshed on every frame drawn.
        if (MakeScrollbarIfDesktop(canvas, matrix, out var scrollbar))
        {
            // Update position each frame
            UpdateScrollbarPosition();
        }
    }

/// <summary>
/// counter must hold a boxed int, since any other type makes the cast throw InvalidCastException.
/// The decremented value is written back through the ref, so the countdown carries over between
/// calls. For example, starting at 3 with the view check failing each time gives 2 and false, then
/// 1 and false, then 0 with OnZoom(100) and true.
/// </summary>
private bool ZoomAllInOnePoint(ref object counter)
{
    // A passing check zooms to the canvas at once and leaves the counter unchanged.
    if (ViewCheckForAreaLessThan0(this))
    {
        ZoomToCanvas();
        return true;
    }

    counter = (int)counter - 1;
    if ((int)counter == 0)
    {
        OnZoom(100);
        return true;
    }

    return false;
}


/// <summary>
/// Returns true when the zoom rectangle is at least 1 unit in both width and height, and false when
/// either side is below 1. The page argument is not read.
/// </summary>
private bool ViewCheckForAreaLessThan0(CraftingMachineCanvasPage page)
{
        SKRect zoomCanvasRectangleScale = CalculateZoomCanvasRectangle();
        
        if (zoomCanvasRectangleScale.Width < 1 || zoomCanvasRectangleScale.Height < 1)
            return false;

        return true;

}


    #endregion

    /// <summary>
    /// The three matrix helpers differ only in the struct they take. Each passes its two canvas
    /// dimensions plus the view model's SvgCanvasWidth and SvgCanvasHeight to CalculateMatrix along
    /// with drawMatrix.
    /// </summary>
    static SKMatrix GetViewMatrix(SKMatrix drawMatrix, ref ViewMatrixSizes sizes)
    {
        return CalculateMatrix(
            sizes.cw,//canvasWidth,
            sizes.ch,//canvasheight,
            sizes.vm.SvgCanvasWidth,
            sizes.vm.SvgCanvasHeight,
            drawMatrix);
        
    }

        static SKMatrix GetViewMatrixScale(SKMatrix drawMatrix, ref ZoomCanvasRectangleSizes sizes)
    {
            return CalculateMatrix(
                sizes.cw,//canvasWidth,
                sizes.ch,//canvasHeight,
                sizes.vm.SvgCanvasWidth,
                sizes.vm.SvgCanvasHeight,
                drawMatrix);

    }

    static SKMatrix CreateViewMatrix(SKMatrix drawMatrix, ref ScrollbarCanvasSizes sizes)
    {
            return CalculateMatrix(
                sizes.canvasWidthInPixels,
                sizes.canvasHeightInPixels,
                sizes.vm.SvgCanvasWidth, 
                sizes.vm.SvgCanvasHeight,
                drawMatrix);

    }

    // The values the helpers above take by reference.
    private struct SubMenuVerticalBounds { public double heightOfSubMenu, heightAvailable; public float oyTopAfterNegMargin; }
    private struct ToolbarViewModelHolder { public CraftingMachineCanvasPageViewModel tvm; }
    /// <summary>
    /// ViewMatrixSizes and ZoomCanvasRectangleSizes have identical fields but are distinct types,
    /// so a value of one cannot be passed to the other's helper.
    /// </summary>
    private struct ViewMatrixSizes { public double cw, ch; public CraftingMachineCanvasPageViewModel vm; }
    private struct ZoomCanvasRectangleSizes { public double cw, ch; public CraftingMachineCanvasPageViewModel vm; }
    private struct ScrollbarCanvasSizes { public double canvasWidthInPixels, canvasHeightInPixels; public CraftingMachineCanvasPageViewModel vm; }
}
