/*
 * Routes menu clicks, keyboard shortcuts and top-menu item ids to editing actions on the crafting
 * document, and carries out layer-order moves and nudge moves itself. Three dispatchers turn input
 * into calls: handleMenuAndKeyboardEvents takes an AppMenuItem that is already resolved,
 * HandleMenuItemEvents resolves one from a key code or a menu-item name, and
 * HandleTopMenuItemEvents maps string ids and also covers file, view, grid, zoom and machine
 * items. The four layer-order moves capture the undo delegates first, then mutate, and record undo
 * only when something changed. MoveSelectedElements records undo before it moves anything.
 * TransformElement turns a canvas-space matrix into each element's parent-relative transform, so a
 * nested element moves the same visible distance as a top-level one.
 */
using CraftingDocumentNS;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Maui.Alerts;
using com.brother.quasaBex.Automation;
using com.brother.quasaBex.Automation.ProjectFile;
using System.Windows.Input;
using EmbroideryApp.Extensions;
using EmbroideryApp.Services;
using EmbroideryApp.Utility;
using EmbroideryApp.Views;
using quasaBex.Krowdy.Models;
using SewnetAppBrother;
using SewnetAppBrother.Embroidery.Models;
using UglyToad.PdfPig.Geometry;
using com.brother.quasaBex.Platform;
using Plugin.Maui.AppRating;
using com.brother.quasaBex.Platform.Devices;
using EmbroideryApp.ViewModels.PreEmbroideryUtilities.ElementProperty;
using Microsoft.Maui.ApplicationModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using quasaBex.App.Shared.Services;
using static quasaBex.App.Shared.Services.INavigationParameterReceiver;
using SkiaSharp.Extended.UI.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using System;
using SkiaSharp;
namespace EmbroideryApp.ViewModels
{
    public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
    {
        #region Properties and Constructors

        #region Ctor
        /// <summary>
        /// Page this view model drives. MoveSelectedElements calls SetGridElementsOutsideProperties
        /// on it after every nudge, so it must be set before any move command runs.
        /// </summary>
        internal CraftingMachineCanvasPage _canvasPage;


        #endregion


        /// <summary>
        /// Set to true by ContextMenuOpen and to false by ContextMenuClosed in both AppMenuItem
        /// dispatchers.
        /// </summary>
        public bool IsContextMenuDisplayed { get; set; }

        /// <summary>
        /// Each read of this property builds a new Command bound to OnRotate45.
        /// </summary>
        public ICommand Rotate45 => new Command(OnRotate45);

        public ICraftingDocument CraftingDocument { get; set; }
        /// <summary>
        /// Canvas colour. The menuItemCanvasColor entry replaces it through PickColor's callback.
        /// </summary>
        public Color BackgroundColor { get; set; }
        public bool IsGridVisible { get; set; }
        public bool IsRulerVisible { get; set; }
        /// <summary>
        /// Grid spacing in millimetres. The top menu sets it to 5 or 10 mm, or to inch sizes
        /// converted at 25.4 mm per inch.
        /// </summary>
        public float GridSizeInMm { get; set; }
        public Color GridColor { get; set; }

        /// <summary>
        /// All three dispatchers execute it with a null parameter for Home. As an
        /// AsyncRelayCommand, Execute starts the work and returns without the caller waiting for it
        /// to finish.
        /// </summary>
        public AsyncRelayCommand HomeButtonClickCommand { get; }

        public ICommand SaveClickCommand { get; }

        public ICommand SaveAsClickCommand { get; }

        #endregion

        #region Transform Toolbar Moves
        /// <summary>
        /// Applies M in canvas coordinates, then stores the result back as a transform relative to
        /// the parent. Applied in order, the new local transform is C, then P, then M, then P
        /// inverted. Example: C is the identity, the parent scales by 2, and M translates by (1,
        /// 0). A point x goes to 2x, then to 2x+1, then to x+0.5. The element's local transform
        /// therefore gets a translation of 0.5, which the parent's scale doubles back to 1 canvas
        /// unit.
        /// </summary>
        public void TransformElement(ICraftingDocumentElement element, SKMatrix M)
        {
            // The element's own transform, expressed in its parent's space.
            SKMatrix C = element.Transform.ToSKMatrix();
            // The parent's accumulated matrix. Applying C and then P maps element coordinates to
            // canvas coordinates.
            SKMatrix P = element.Parent.GetTotalMatrix();
            // In SkiaSharp, a.PostConcat(b) applies a first and then b, so total is the element's
            // full canvas transform.
            SKMatrix total = C.PostConcat(P);

            // The requested change is applied last, so M acts in canvas space and not in the
            // element's local axes.
            total = total.PostConcat(M);

            // Undoing the parent's part with P inverted leaves only what belongs in the element's
            // own transform. Without this step the parent matrix would be applied twice when the
            // element is drawn.
            var element_Transform = total.PostConcat(P.Invert());
            element.Transform = CraftingMatrix.FromSKMatrix(element_Transform);

        }

        #region top toolbar
        // Main canvas transform
        public void OnMoveToFront()
        {
            // Both delegates are created before the reorder, so they capture the state before the
            // move.
            var addPreUndoDelegate = this.CraftingDocument.MakeAddPreUndoFunction();
            var (cloneUndoDelegate, priorIndex) = this.CraftingDocument.CloneElementsBeforeMutation();

            // The bool returned by the document decides whether an undo step is recorded.
            bool didSomething = this.CraftingDocument.MoveElementsToFront();
            if (didSomething)
            {
                // Undo is recorded only after a real reorder, so a click that changes nothing adds
                // no step to the history.
                addPreUndoDelegate();
                // Both counters go up by one for each reorder. The selected counter moves together
                // with the overall one.
                this.SvgElementCounter += 1;
                this.SelectedSvgElementCounter += 1;
                Update_PopulateFilmstrip_SaveCCM(false);
            }
            else
            {
                // When nothing moved, the delegate from CloneElementsBeforeMutation is called
                // instead and no undo step is added.
                cloneUndoDelegate();
            }
        }

        public void OnMoveForwards()
        {
            // Same pattern as OnMoveToFront: capture undo state, reorder, then record undo only on
            // a change.
            var addPreUndoDelegate = this.CraftingDocument.MakeAddPreUndoFunction();
            var (cloneUndoDelegate, priorIndex) = this.CraftingDocument.CloneElementsBeforeMutation();

            // Moves the selection one step toward the front, where OnMoveToFront goes all the way.
            // The result gates the undo step below.
            bool didSomething = this.CraftingDocument.MoveElementsForwards();
            if (didSomething)
            {
                addPreUndoDelegate();
                this.SvgElementCounter += 1;
                this.SelectedSvgElementCounter += 1;
                Update_PopulateFilmstrip_SaveCCM(false);
            }
            else
            {
                // Nothing moved, so the clone delegate is called and no undo entry is made.
                cloneUndoDelegate();
            }
        }

        /// <summary>
        /// Turns a direction word into a one-unit step and hands it to MoveSelectedElements. For
        /// example, "Left" is lowercased to "left" and gives (-1, 0). Up is negative y because
        /// canvas y grows downward.
        /// </summary>
        public void HandleMoveCommand(string command)
        {
            float x = 0;
            float y = 0;

            // ToLower makes the match case-insensitive. A null command throws here, before any
            // undo or move.
            switch (command.ToLower())
            {
                case "up":
                    y = -1; // Move up
                    break;
                case "down":
                    y = 1; // Move down
                    break;
                case "left":
                    x = -1; // Move left
                    break;
                case "right":
                    x = 1; // Move right
                    break;
                // An unknown word is logged and the method returns before any undo entry is made
                // or any element moves.
                default:
                    Console.WriteLine("Invalid command");
                    return;
            }
            MoveSelectedElements(x, y);
        }


        /// <summary>
        /// Moves each selected element by (x, y) canvas units through TransformElement. Because the
        /// offset is applied in canvas space, grouped and top-level elements shift by the same
        /// visible amount.
        /// </summary>
        public void MoveSelectedElements(float x, float y)
        {
            // Add action for undo
            var addPreUndoDelegate = this.CraftingDocument.MakeAddPreUndoFunction();
            // Snapshot taken before the loop changes any transform.
            var (cloneUndoDelegate, priorIndex) = this.CraftingDocument.CloneElementsBeforeMutation();
            // The undo step is recorded here, before any element moves and whatever the loop below
            // does.
            addPreUndoDelegate();

            // SelectedObjects is read directly, so the elements are moved in the order the
            // document lists them.
            foreach (var element in this.CraftingDocument.SelectedObjects)
            {
                // While a top-toolbar item is selected, no element moves and the counters stay the
                // same. The page call and Update_PopulateFilmstrip_SaveCCM below still run.
                if (!this.IsAnyTopToolbarItemSelected)
                {
                    this.TransformElement(element, SKMatrix.CreateTranslation(x, y));
                    // The counters rise once per moved element, so moving three elements adds 3 to
                    // each.
                    this.SelectedSvgElementCounter += 1;
                    this.SvgElementCounter += 1;
                }
            }
            // Runs once, after all elements have moved, not once per element.
            this._canvasPage.SetGridElementsOutsideProperties();
            Update_PopulateFilmstrip_SaveCCM(false);
        }
        /// <summary>
        /// Same pattern as OnMoveToFront: capture, reorder one step back, and record undo only on a
        /// change.
        /// </summary>
        public void OnMoveBackwards()
        {
            var addPreUndoDelegate = this.CraftingDocument.MakeAddPreUndoFunction();
            var (cloneUndoDelegate, priorIndex) = this.CraftingDocument.CloneElementsBeforeMutation();

            bool didSomething = this.CraftingDocument.MoveElementsBackwards();
            if (didSomething)
            {
                addPreUndoDelegate();
                this.SvgElementCounter += 1;
                this.SelectedSvgElementCounter += 1;
                Update_PopulateFilmstrip_SaveCCM(false);
            }
            else
            {
                // No reorder happened, so the clone delegate runs and the undo history stays
                // unchanged.
                cloneUndoDelegate();
            }
        }

        /// <summary>
        /// Sends the selection to the very back, using the same capture, mutate and record order as
        /// the other reorders.
        /// </summary>
        public void OnMoveToBack()
        {
            var addPreUndoDelegate = this.CraftingDocument.MakeAddPreUndoFunction();
            var (cloneUndoDelegate, priorIndex) = this.CraftingDocument.CloneElementsBeforeMutation();

            // True only when the document changed the order. That decides between recording undo
            // and calling the clone delegate.
            bool didSomething = this.CraftingDocument.MoveElementsToBack();
            if (didSomething)
            {
                addPreUndoDelegate();
                this.SvgElementCounter += 1;
                this.SelectedSvgElementCounter += 1;
                Update_PopulateFilmstrip_SaveCCM(false);
            }
            else
            {
                cloneUndoDelegate();
            }
        }
        #endregion
        #endregion

        #region menu items
        /// <summary>
        /// Looks up the quit-confirmation service from the MAUI service provider. If the handler,
        /// the context or the service is missing, the null-conditional chain gives null and nothing
        /// happens.
        /// </summary>
        private void SetHasUnsavedChangesForWindows()
        {
            var quitConfirmationService = Application.Current.Handler?.MauiContext?.Services.GetService<IQuitConfirmationService>();
            if (quitConfirmationService != null)
            {
                // The unsaved-changes flag is cleared before the quit check, so quitting right
                // after this is not held up by that flag.
                quitConfirmationService.HasUnsavedChanges = false;
                // The app quits only when a close-button press was noted earlier. Otherwise the
                // flag is cleared and the app keeps running.
                if (quitConfirmationService.CheckIfUserPressedCloseButton)
                    Application.Current.Quit();
            }

        }
        /// <summary>
        /// Dispatches an AppMenuItem that is already resolved. Of the dispatchers here, it alone
        /// handles About and the four arrow keys. Values with no case, including None, leave the
        /// switch without effect.
        /// </summary>
        public void handleMenuAndKeyboardEvents(AppMenuItem selectedAction)
        {
            switch (selectedAction)
            {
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
                case AppMenuItem.AddVerticalLine:
                    OnInsertLine(false);
                    break;
                case AppMenuItem.AddHorizontalLine:
                    OnInsertLine(true);
                    break;
                case AppMenuItem.Settings:
                    OnSettings();
                    break;
                case AppMenuItem.ContextMenuOpen:
                    // Only records the flag. No menu is opened or closed here.
                    this.IsContextMenuDisplayed = true;
                    break;
                case AppMenuItem.ContextMenuClosed:
                    this.IsContextMenuDisplayed = false;
                    break;
                case AppMenuItem.Home:
                    this.HomeButtonClickCommand.Execute(null);
                    break;
                case AppMenuItem.About:
                    this.OnAbout();
                    break;
                
                // Arrow keys call OnMove with one-unit offsets, where up is negative y. The top
                // menu's direction items use HandleMoveCommand instead.
                case AppMenuItem.RightKey:
                    OnMove(1.0f, 0.0f);
                    break;
                case AppMenuItem.LeftKey:
                    OnMove(-1.0f, 0f);
                    break;
                case AppMenuItem.UpKey:
                    OnMove(0f, -1.0f);
                    break;
                case AppMenuItem.DownKey:
                    OnMove(0f, 1.0f);
                    break;

            }
        }


        /// <summary>
        /// Resolves one action from a key code or a menu-item name, then dispatches it like
        /// handleMenuAndKeyboardEvents, except that About and the arrow keys have no case here.
        /// </summary>
        public void HandleMenuItemEvents(string pageName, int keyCode, string clickedMenuItem = "", string strokekey = "")
        {

            // None is the starting value, so a call with keyCode -1 and an empty name matches no
            // case.
            AppMenuItem selectedAction = AppMenuItem.None;

            // Any key code other than -1 wins. The name is tried only when keyCode is -1, so a
            // call with both uses the key code and ignores the name.
            if (keyCode != -1)
            {
                // Key codes are mapped by MenuItemHelper. An unmapped code is passed to the switch
                // just as MenuItemHelper returns it.
                selectedAction = MenuItemHelper.GetUserSelectedAction(keyCode);
            }
            else if (!string.IsNullOrEmpty(clickedMenuItem))
            {
                // Enum.TryParse matches names case-sensitively and also accepts numeric strings.
                // On failure it writes the enum's zero value, and that value is then used in the
                // switch.
                Enum.TryParse(clickedMenuItem, out selectedAction);
            }

            switch (selectedAction)
            {
                case AppMenuItem.AddVerticalLine:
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
                case AppMenuItem.Settings:
                    OnSettings();
                    break;
                case AppMenuItem.Home:
                    this.HomeButtonClickCommand.Execute(null);
                    break;
                case AppMenuItem.ContextMenuOpen:
                    this.IsContextMenuDisplayed = true;
                    break;
                case AppMenuItem.ContextMenuClosed:
                    this.IsContextMenuDisplayed = false;
                    break;
                // None and any value not listed do nothing.
                default:
                    break;
            }
        }

        #endregion

        
        /// <summary>
        /// Maps a top-menu element id to its action. Ids must match exactly, including case, and
        /// unknown ids do nothing. The whole switch sits in a try whose catch discards the
        /// exception, so a handler that throws ends only that click, with nothing shown to the
        /// user.
        /// </summary>
        internal void HandleTopMenuItemEvents(string _classid)
        {
            try
            {
                switch (_classid)
                {
                    case "menuItemSignOut":
                        // Sign-out is sent as the string itself through the default
                        // WeakReferenceMessenger, so it reaches recipients registered for string
                        // messages.
                        WeakReferenceMessenger.Default.Send("menuItemSignOut");
                        break;
                    case "menuItemHome":
                        this.HomeButtonClickCommand.Execute(null);
                        break;
                    case "menuItemFromDevice":
                        this.OnInsertSelected();
                        break;
                    case "menuItemFromVault":
                        this.OnInsertFromVault();
                        break;
                    case "menuItemFromLibrary":
                        this.OnInsertFromLibrary();
                        break;
                    case "menuItemSave":
                        this.SaveClickCommand.Execute(null);
                        break;
                    case "menuItemSaveAs":
                        this.SaveAsClickCommand.Execute(null);
                        break;
                    case "menuItemExit":
                        // Exit calls OnHomeAction, not the Home command used by menuItemHome.
                        this.OnHomeAction();
                        break;
                    case "menuItemUndo":
                        this.OnUndo();
                        break;
                    case "menuItemRedo":
                        this.OnRedo();
                        break;
                    case "menuItemCut":
                        this.OnCutSelected();
                        break;
                    case "menuItemCopy":
                        this.OnCopySelected();
                        break;
                    case "menuItemPaste":
                        this.OnPasteSelected();
                        break;
                    case "menuItemDuplicate":
                        this.OnDuplicateSelected();
                        break;
                    case "menuItemDelete":
                        this.OnDeleteSelected();
                        break;
                    case "menuItemMultipleSelect":
                        this.OnMultipleselect();
                        break;
                    case "menuItemSelectAll":
                        this.OnSelectAll();
                        break;
                    case "menuItemSelectNone":
                        this.OnSelectNone();
                        break;
                    case "menuItemBoxSelect":
                        this.SetBoxSelectMode();
                        break;
                    case "menuItemSettings":
                        this.OnSettings();
                        break;
                    case "menuItemLettering":
                        this.OnAddLettering();
                        break;
                    case "menuItemSampleDesign":
                        // Async handlers are started through FireAndForgetSafeAsync and not
                        // awaited. Their failures are left to FireAndForgetSafeAsync, not to the
                        // catch below.
                        this.OnInsertSampleDesign().FireAndForgetSafeAsync();
                        break;
                    case "menuItemBasicShape":
                        this.OnInsertShape().FireAndForgetSafeAsync();
                        break;
                    case "menuItemVerticalLine":
                        this.OnInsertLine(false);
                        break;
                    case "menuItemHorizontalLine":
                        this.OnInsertLine(true);
                        break;
                    case "menuItemGroup":
                        this.OnGroupSelected();
                        break;
                    case "menuItemUnGroup":
                        this.OnUngroupSelected();
                        break;
                    case "menuItemAttach":
                        this.OnAttachSelected();
                        break;
                    case "menuItemDetach":
                        this.OnDetachSelected();
                        break;
                    case "menuItemHide":
                        this.OnHideSelected();
                        break;
                    case "menuItemShowAll":
                        this.OnShowAll();
                        break;
                    case "menuItemLock":
                        this.OnLockSelected();
                        break;
                    case "menuItemUnlockAll":
                        this.OnUnlockAll();
                        break;
                    case "menuItemHzlAlnLeft":
                        this.OnAlignSelected(AlignSelectedEnum.HorizontalLeft);
                        break;
                    case "menuItemHzlAlnCenter":
                        this.OnAlignSelected(AlignSelectedEnum.HorizontalCenter);
                        break;
                    case "menuItemHzlAlnRight":
                        this.OnAlignSelected(AlignSelectedEnum.HorizontalRight);
                        break;
                    case "menuItemHzlDistribute":
                        this.OnAlignSelected(AlignSelectedEnum.HorizontalDistribute);
                        break;
                    case "menuItemVtlAlnTop":
                        this.OnAlignSelected(AlignSelectedEnum.VerticalTop);
                        break;
                    case "menuItemVtlAlnCenter":
                        this.OnAlignSelected(AlignSelectedEnum.VerticalCenter);
                        break;
                    case "menuItemVtlAlnBottom":
                        this.OnAlignSelected(AlignSelectedEnum.VerticalBottom);
                        break;
                    case "menuItemVtlDistribute":
                        this.OnAlignSelected(AlignSelectedEnum.VerticalDistribute);
                        break;
                    case "menuItemMoveToFront":
                        this.OnMoveToFront();
                        break;
                    case "menuItemMoveForward":
                        this.OnMoveForwards();
                        break;
                    case "menuItemMoveBackward":
                        this.OnMoveBackwards();
                        break;
                    case "menuItemMoveToBack":
                        this.OnMoveToBack();
                        break;
                    case "menuItemWeld":
                        this.OnWeldSelectedPaths();
                        break;
                    case "menuItemMakeHoles":
                        this.OnCombineSelected();
                        break;
                    case "menuItemUndoHoles":
                        this.OnUncombineSelected();
                        break;
                    case "menuItemAddBorder":
                        this.OnAddBorders().FireAndForgetSafeAsync();
                        break;
                    case "menuItemCanvasColor":
                        // PickColor receives the current colour and a lambda that writes the
                        // chosen colour back to the property.
                        this.PickColor(
                            this.BackgroundColor,
                            c => this.BackgroundColor = c);
                        break;
                    case "menuItemGridColor":
                        this.PickColor(
                            this.GridColor,
                            c => this.GridColor = c);
                        break;
                    case "menuItemFivemm":
                        this.GridSizeInMm = 5.0f;
                        break;
                    case "menuItemTenmm":
                        this.GridSizeInMm = 10.0f;
                        break;
                    case "menuItemQuarterInch":
                        // Inch sizes are converted at 25.4 mm per inch: a quarter inch is 6.35 mm
                        // and half an inch is 12.7 mm.
                        this.GridSizeInMm = 6.35f;
                        break;
                    case "menuItemHalfInch":
                        this.GridSizeInMm = 12.7f;
                        break;
                    case "menuItemOneInch":
                        this.GridSizeInMm = 25.4f;
                        break;
                    case "menuItemHideRuler":
                        // This toggles the ruler and does not only hide it, so a second click
                        // shows the ruler again.
                        this.IsRulerVisible = !this.IsRulerVisible;
                        break;
                    case "menuItemHideGrid":
                        // Toggles as well, so the same item both hides and shows the grid.
                        this.IsGridVisible = !this.IsGridVisible;
                        break;

                    // Zoom items call straight into the zoom handlers, with no undo step and no
                    // counter change.
                    case "menuItemZoomIn":
                        this.OnZoomIn();
                        break;
                    case "menuItemZoomOut":
                        this.OnZoomOut();
                        break;
                    case "menuItemZoomToCanvas":
                        this.OnZoomToCanvas();
                        break;
                    case "menuItemZoomToSelection":
                        this.OnZoomToSelection();
                        break;
                    case "menuItemManageMachines":
                        this.OnCuttingMachineButton();
                        break;
                    case "menuItemSetupConnection":
                        // Machine and update items are async and start the same way as the other
                        // fire-and-forget handlers above.
                        OnConnectionSetupButton().FireAndForgetSafeAsync();
                        break;
                    case "menuItemMachineInfo":
                        MachineInformationClicked().FireAndForgetSafeAsync();
                        break;
                    case "menuItemUpdateFirmware":
                        FirmwareUpdateClicked().FireAndForgetSafeAsync();
                        break;
                    case "menuItemLanguage":
                        this.SelectLanguageClicked().FireAndForgetSafeAsync();
                        break;
                    case "menuItemSendToMachine":
                        this.OnCraftingProject().FireAndForgetSafeAsync();
                        break;
                    case "menuItemVisitWeb":
                        VisitQuasaBexCom().FireAndForgetSafeAsync();
                        break;
                    case "menuItemCheckFoUpdates":
                        OnCheckForUpdatesClicked().FireAndForgetSafeAsync();
                        break;
                    case "menuItemUp":
                        // Top-menu nudges go through HandleMoveCommand and then
                        // MoveSelectedElements, so each one records undo and moves the selection
                        // by one canvas unit.
                        HandleMoveCommand("up");
                        break;
                    case "menuItemDown":
                        HandleMoveCommand("down");
                        break;
                    case "menuItemRight":
                        HandleMoveCommand("right");
                        break;
                    case "menuItemLeft":
                        HandleMoveCommand("left");
                        break;
                    // Ids with no case are ignored.
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
