/*
 * Turns menu picks and key presses on the crafting canvas into editing actions, and itself
 * performs the stacking-order changes and arrow-key nudges of selected elements. An AppMenuItem
 * reaches one of two switches: handleMenuAndKeyboardEvents takes it directly, and
 * HandleMenuItemEvents first derives it from a key code or a menu item name. The reorder and nudge
 * paths share one sequence: get the pre-undo function, clone the elements, mutate, call the
 * pre-undo function, bump SvgElementCounter and SelectedSvgElementCounter, then call
 * Update_PopulateFilmstrip_SaveCCM(false). Nudges go through TransformElement, which applies a
 * canvas-space matrix to an element whose stored transform is relative to its parent.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Graphics;
using quasaBex.App.Shared.Services;
using CommunityToolkit.Mvvm.Input;
using System;
using CraftingDocumentNS;
using SkiaSharp;
using Cyvarix.Crafting.Services;
using MetadataExtractor;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Cyvarix.Crafting.Utility;
using SkiaSharp.Views;
using System.Diagnostics.Metrics;

namespace Cyvarix.Crafting.ViewModels;

public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel,
                                                  IHelpViewModel, IToolbarViewModel,
                                                  ITopLeftBarViewModel, ITopRightBarViewModel,
                                                  IZoomToolBarViewModel, INavigationParameterReceiver,
                                                  INavigatedFrom, IMultiplyPanelPageViewModel
{
    #region MENU_ITEM_EVENTS

    // applies M to the element in canvas space, keeping its parent's transform
    public void TransformElement(ICraftingDocumentElement element, SKMatrix M)
    {
        // The element's stored transform is local to its parent, so the parent's accumulated
        // matrix is needed to reach canvas space.
        var elementMatrix = element.Transform.ToSKMatrix();
        var parentMatrix = CraftingExtensions.GetTotalMatrix(element.Parent);
        // In SkiaSharp a.PostConcat(b) applies a first and then b, so this maps local points into
        // canvas space.
        var totalMatrix = elementMatrix.PostConcat(parentMatrix);
        totalMatrix = totalMatrix.PostConcat(M);
        // Mapping back through the inverted parent matrix leaves the new transform local to the
        // parent, as parent⁻¹·M·parent·element. For example, if the parent scales by 2 and M
        // shifts by (1,0), the local shift comes out as 0.5, which the parent doubles back to one
        // canvas unit.
        element.Transform = CraftingMatrix.FromSKMatrix(totalMatrix.PostConcat(parentMatrix.Invert()));
    }

    // handled
    public void OnMoveToFront()
    {
        // The pre-undo function is created and the elements are cloned before the reorder, so the
        // prior state is captured while it still exists.
        var undo = CraftingDocument.MakeAddPreUndoFunction();
        var ccmElements = CraftingDocument.CloneElementsBeforeMutation();
        // On false, the clone's UndoFunction restores the elements and the method returns early.
        // No undo step is recorded, the counters are left unchanged and nothing is saved.
        if (!CraftingDocument.MoveElementsToFront())
        {
            ccmElements.UndoFunction();
            return;
        }
        // This runs only after the reorder succeeds. Each counter rises by one per reorder,
        // however many elements moved.
        undo();
        SvgElementCounter++;
        SelectedSvgElementCounter++;
        Update_PopulateFilmstrip_SaveCCM(false);
    }

    // handled
    public void OnMoveForwards()
    {
        var undo = CraftingDocument.MakeAddPreUndoFunction();
        var ccmElements = CraftingDocument.CloneElementsBeforeMutation();
        // The pattern matches OnMoveToFront: on failure the clone is restored and no undo step,
        // counter change or save happens.
        if (!CraftingDocument.MoveElementsForwards())
        {
            ccmElements.UndoFunction();
            return;
        }
        undo();
        SvgElementCounter++;
        SelectedSvgElementCounter++;
        Update_PopulateFilmstrip_SaveCCM(false);
    }


    // handles the key events for splitscroll Grid
    public void HandleMoveCommand(string command)
    {
        // Only one axis is set per command, so each call moves by exactly one unit horizontally or
        // vertically.
        float x = 0, y = 0;

        // ToLower makes the match case-insensitive, so "Up" and "UP" both move up. A null command
        // throws here.
        switch (command.ToLower())
        {
            case "up":
                y = -1; // SVG coordinate system Y axis is inverted
                break;
            case "down":
                y = 1;
                break;
            case "left":
                x = -1;
                break;
            case "right":
                x = 1;
                break;
            default:
                // An unrecognised command is logged and the method returns before anything is
                // moved or recorded.
                Console.WriteLine("Invalid command");
                return;
        }

        MoveSelectedElements(x, y);
    }


    public void MoveSelectedElements(float x, float y)
    {
        var undo = CraftingDocument.MakeAddPreUndoFunction();
        var ccmElements = CraftingDocument.CloneElementsBeforeMutation();
        // The pre-undo function is called before the loop and without condition. It runs even when
        // nothing is selected or the toolbar check blocks every move.
        undo();
        foreach (var e in CraftingDocument.SelectedObjects)
        {
            // The check sits inside the loop. When a top toolbar item is selected, no element
            // moves, but the grid update and save after the loop still run.
            if (!IsAnyTopToolbarItemSelected)
            {
                TransformElement(e, SKMatrix.CreateTranslation(x, y));
                SelectedSvgElementCounter++;
                // Counters rise once per moved element. For example, three selected elements raise
                // each counter by three.
                SvgElementCounter++;
            }
        }

        _canvasPage.SetGridElementsOutsideProperties();
        Update_PopulateFilmstrip_SaveCCM(false);
    }

    // handled
    public void OnMoveBackwards()
    {
        var undo = CraftingDocument.MakeAddPreUndoFunction();
        var ccmElements = CraftingDocument.CloneElementsBeforeMutation();
        // The same pattern as the other reorder methods: the clone's UndoFunction undoes a reorder
        // that reports failure.
        if (!CraftingDocument.MoveElementsBackwards())
        {
            ccmElements.UndoFunction();
            return;
        }
        undo();
        SvgElementCounter++;
        SelectedSvgElementCounter++;
        Update_PopulateFilmstrip_SaveCCM(false);
    }

    // handled
    public void OnMoveToBack()
    {
        var undo = CraftingDocument.MakeAddPreUndoFunction();
        var ccmElements = CraftingDocument.CloneElementsBeforeMutation();
        // If MoveElementsToBack returns false, the clone is restored and the method exits without
        // saving.
        if (!CraftingDocument.MoveElementsToBack())
        {
            ccmElements.UndoFunction();
            return;
        }
        undo();
        SvgElementCounter++;
        SelectedSvgElementCounter++;
        Update_PopulateFilmstrip_SaveCCM(false);
    }

    /// <summary>
    /// <br/>(1) tell the quit confirmation service that the document has not been edited since
    /// <br/>having been opened or last saved (This ensures we dont see two confirmation dialogs when closing a document)
    /// <br/>(2) And if the user had earlier pressed the close button, then close the app
    /// </summary>
    private void SetHasUnsavedChangesForWindows()
    {
        // The null-conditional chain yields null when there is no handler or MauiContext. In that
        // case the method does nothing.
        var quitConfirmationService = Application.Current.Handler?.MauiContext?.Services.GetService<IQuitConfirmationService>();
        if (quitConfirmationService != null)
        {
            quitConfirmationService.HasUnsavedChanges = false;
            if (quitConfirmationService.CheckIfUserPressedCloseButton)
                Application.Current.Quit();
        }
    }

    /// <summary>
    /// This switch covers more items than HandleMenuItemEvents, including About and the four arrow
    /// keys. Any item not listed falls to default and does nothing.
    /// </summary>
    public void handleMenuAndKeyboardEvents(AppMenuItem selectedAction)
    {
        switch (selectedAction)
        {
            // named items from hardkey ress
            case AppMenuItem.Group:
                OnGroupSelected();
                break;
            case AppMenuItem.Ungroup:
                OnUngroupSelected();
                break;
            case AppMenuItem.Attach:
                OnAttachSelected();
                break;
            case AppMenuItem.Detach:
                OnDetachSelected();
                break;
            case AppMenuItem.Hide:
                OnHideSelected();
                break;
            case AppMenuItem.ShowAll:
                OnShowAll();
                break;
            case AppMenuItem.Lock:
                OnLockSelected();
                break;
            case AppMenuItem.UnlockAll:
                OnUnlockAll();
                break;
            case AppMenuItem.MoveToFront:
                OnMoveToFront();
                break;
            case AppMenuItem.MoveForward:
                OnMoveForwards();
                break;
            case AppMenuItem.MoveBackward:
                OnMoveBackwards();
                break;
            case AppMenuItem.MoveToBack:
                OnMoveToBack();
                break;
            // named items from hardkey ress
            case AppMenuItem.Undo:
                OnUndo();
                break;
            case AppMenuItem.Redo:
                OnRedo();
                break;
            case AppMenuItem.Cut:
                OnCutSelected();
                break;

            case AppMenuItem.Copy:
                OnCopySelected();
                break;

            case AppMenuItem.Paste:
                OnPasteSelected();
                break;
            case AppMenuItem.Duplicate:
                OnDuplicateSelected();
                break;

            case AppMenuItem.Delete:
                OnDeleteSelected();
                break;

            // TouchscreenSelected open/close is "NamedContextMenuItem"
            case AppMenuItem.ContextMenuOpen:
                // Context menu open and close only set the flag. No document change or undo step
                // happens.
                IsContextMenuDisplayed = true;
                break;
            case AppMenuItem.ContextMenuClosed:
                IsContextMenuDisplayed = false;
                break;
            // named items tapped from context menus

            case AppMenuItem.AddVerticalLine:
                // The argument is false for a vertical line and true for a horizontal one.
                OnInsertLine(false);
                break;
            case AppMenuItem.AddHorizontalLine:
                OnInsertLine(true);
                break;
            // File Menu
            case AppMenuItem.Settings:
                OnSettings();
                break;
            case AppMenuItem.Home:
                // The home command runs with a null parameter.
                HomeButtonClickCommand.Execute(null);
                break;
            // HELP
            case AppMenuItem.About:
                OnAbout();
                break;
            // splitgridscroll
            case AppMenuItem.RightKey:
                // Arrow keys move the selection by one unit through the local OnMove, with Y
                // growing downward.
                OnMove(1, 0);
                break;

            case AppMenuItem.LeftKey:
                OnMove(-1, 0);
                break;

            case AppMenuItem.UpKey:
                OnMove(0, -1);
                break;
            case AppMenuItem.DownKey:
                OnMove(0, 1);
                break;
            default:
                break;
        }

        // Follows the same steps as MoveSelectedElements: undo call first, a per-element toolbar
        // check, per-element counter bumps, then the grid update and save.
        void OnMove(float x, float y)
        {
            var undo = CraftingDocument.MakeAddPreUndoFunction();
            var ccmElements = CraftingDocument.CloneElementsBeforeMutation();
            undo();
            foreach (var e in CraftingDocument.SelectedObjects)
            {
                if (!IsAnyTopToolbarItemSelected)
                {
                    TransformElement(e, SKMatrix.CreateTranslation(x, y));
                    SelectedSvgElementCounter++;
                    SvgElementCounter++;
                }
            }

            _canvasPage.SetGridElementsOutsideProperties();
            Update_PopulateFilmstrip_SaveCCM(false);
        }
    }

    public void HandleMenuItemEvents(string pageName, int keyCode, String clickedMenuItem = "", String strokekey = "")
    {
        // Determine the user-selected action based on the key code
        var selectedAction = AppMenuItem.None;
        // A key code other than -1 takes precedence, and the clicked menu item name is consulted
        // only when the key code is -1.
        if (keyCode != -1)
        {
            selectedAction = MenuItemHelper.GetUserSelectedAction(keyCode);
        }
        else if (!String.IsNullOrEmpty(clickedMenuItem))
        {
            // The name must match an AppMenuItem member exactly, since no ignore-case flag is
            // passed. On failure, TryParse sets selectedAction to the enum's default value rather
            // than leaving None.
            Enum.TryParse(clickedMenuItem, out selectedAction);
        }

        // Handle the selected action
        switch (selectedAction)
        {
            // named items from hardkey res
            case AppMenuItem.AddVerticalLine:
                // Same vertical/horizontal argument convention as in handleMenuAndKeyboardEvents.
                OnInsertLine(false);
                break;
            case AppMenuItem.AddHorizontalLine:
                OnInsertLine(true);
                break;
            case AppMenuItem.Group:
                OnGroupSelected();
                break;
            case AppMenuItem.Ungroup:
                OnUngroupSelected();
                break;
            case AppMenuItem.Attach:
                OnAttachSelected();
                break;
            case AppMenuItem.Detach:
                OnDetachSelected();
                break;
            case AppMenuItem.Hide:
                OnHideSelected();
                break;
            case AppMenuItem.ShowAll:
                OnShowAll();
                break;
            case AppMenuItem.Lock:
                OnLockSelected();
                break;
            case AppMenuItem.UnlockAll:
                OnUnlockAll();
                break;
            // ORDER
            case AppMenuItem.MoveToFront:
                OnMoveToFront();
                break;
            case AppMenuItem.MoveForward:
                OnMoveForwards();
                break;
            case AppMenuItem.MoveBackward:
                OnMoveBackwards();
                break;
            case AppMenuItem.MoveToBack:
                OnMoveToBack();
                break;
            // named items from hardkey res

            case AppMenuItem.Undo:
                OnUndo();
                break;
            case AppMenuItem.Redo:
                OnRedo();
                break;
            case AppMenuItem.Cut:
                OnCutSelected();
                break;

            case AppMenuItem.Copy:
                OnCopySelected();
                break;

            case AppMenuItem.Paste:
                OnPasteSelected();
                break;

            case AppMenuItem.Duplicate:
                OnDuplicateSelected();
                break;
            case AppMenuItem.Delete:
                OnDeleteSelected();
                break;
            // Unlike handleMenuAndKeyboardEvents, this switch has no About or arrow-key cases, so
            // those items reach default and nothing happens.
            case AppMenuItem.Settings:
                OnSettings();
                break;

            case AppMenuItem.Home:
                HomeButtonClickCommand.Execute(null);
                break;
            // TouchscreenSelected open/close is "NamedContextMenuItem"
            case AppMenuItem.ContextMenuOpen:
                IsContextMenuDisplayed = true;
                break;
            case AppMenuItem.ContextMenuClosed:
                IsContextMenuDisplayed = false;
                break;

            default:
                // Do nothing
                break;
        }
    }

    #endregion
}
