/*
 * Filmstrip (layer list) behaviour of the canvas page view model, plus a colour picker helper and
 * the size readout used when transforming elements individually. A drag runs through these
 * handlers in order: DragStarting marks one dragging element, DragOver and DragLeave toggle
 * highlight flags, Drop works out the elements to move and an insert position, and
 * OnReorderElements changes the document and records undo. After a lock, hide, resize or reorder
 * change, the filmstrip is rebuilt by clearing the collection and feeding items back in through a
 * FilmstripBatchUpdater on a 50 ms timer. Auto-scrolling is handed off to the StartScrolling and
 * StopScrolling delegates.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CraftingDocumentNS;
using EmbroideryApp.Utility;
using EmbroideryApp.ViewModels.Modals;
using EmbroideryApp.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using quasaBex.App.Shared.Services;

namespace EmbroideryApp.ViewModels;

public partial class CraftingMachineCanvasPageViewModel : ViewModelBase,

    ISubMenuViewModel,
    IHelpViewModel,
    IToolbarViewModel,
    ITopLeftBarViewModel,
    ITopRightBarViewModel,
    IZoomToolBarViewModel,
    INavigationParameterReceiver,
    INavigatedFrom,
    IMultiplyPanelPageViewModel
{
    /// <summary>
    /// Sends the current colour to the picker popup under the "Color" key and waits for the popup's
    /// result dictionary. setColor is called only when that dictionary is non-null and holds a
    /// Color entry, so a dismissed popup leaves the caller's colour as it was. Because the method
    /// is async void, the caller cannot await it or catch its exceptions.
    /// </summary>
    private async void PickColor(Color currentColor, Action<Microsoft.Maui.Graphics.Color>? setColor)
    {
        {
            var popupService = Microsoft.Maui.Controls.Application.Current!.Handler.MauiContext!.Services.GetService<CommunityToolkit.Maui.Core.IPopupService>();

            Dictionary<string, object?> parms = new Dictionary<string, object?>();

            // caller sets parms
            parms.Add("Color", currentColor);

            // GenerateVM()
            var pickerPopup = ColorPickerDialogViewModel.GenerateVM();

            // GeneratePopup()
            var returnParms = await pickerPopup.GeneratePopup(parms);

            {
                var colorPickerReturnParms_SelectedColour_or_null = returnParms;

                // result returned to person displaying color picker
                if (colorPickerReturnParms_SelectedColour_or_null != null && DictionaryExtension.TryGetValue<Microsoft.Maui.Graphics.Color>(colorPickerReturnParms_SelectedColour_or_null, "Color", out var color))
                {
                    // setColor may be null, in which case the picked colour is dropped.
                    setColor?.Invoke(color);
                }
            }
        }
    }

    internal void NotImplementedShow(AppMenuItem appMenuItem)
    {
    }

    /// <summary>
    /// Only does work while TransformIndividually is on. It rounds each size to three decimals,
    /// away from zero, before comparing, so 12.3456 and 12.3459 both become 12.346 and count as
    /// equal. The selection must not be empty, because First() throws on an empty sequence.
    /// </summary>
    internal void IndividualSwitchToggled()
    {
        if (TransformIndividually)
        {
            var sameWidth = true;
            var sameHeight = true;
            // Despite its name, firstHeightItem holds the first element's width and ends up in
            // SelectionWidthInMmString; firstWidthItem holds the height.
            var firstHeightItem = (float)Math.Round(CraftingDocument.SelectedObjectsAndGroups.First().getElementWidth(), 3, MidpointRounding.AwayFromZero);
            var firstWidthItem = (float)Math.Round(CraftingDocument.SelectedObjectsAndGroups.First().getElementHeight(), 3, MidpointRounding.AwayFromZero);

            foreach (var i in CraftingDocument.SelectedObjectsAndGroups)
            {
                // The first element sets the reference size, but only elements for which
                // IsParentGroupType() is false are compared against it.
                if (!i.IsParentGroupType())
                {
                    if (firstHeightItem != (float)Math.Round(i.getElementWidth(), 3, MidpointRounding.AwayFromZero))
                        sameWidth = false;
                    if (firstWidthItem != (float)Math.Round(i.getElementHeight(), 3, MidpointRounding.AwayFromZero))
                        sameHeight = false;
                }
            }

            // Height
            if (sameHeight)
            {
                SelectionHeightInMmString = firstWidthItem;
            }
            else
            {
                // When the compared heights differ, the property gets the fixed value -15 in place
                // of a size.
                SelectionHeightInMmString = -15;
            }
            // Width
            if (sameWidth)
            {
                SelectionWidthInMmString = firstHeightItem;
            }
            else
            {
                SelectionWidthInMmString = -15;
            }
            // Relies on _canvasPage having been assigned; the null-forgiving operator only
            // silences the compiler.
            _canvasPage!.InvalidateSurface();
        }
    }

    /// <summary>
    /// True only while the spinner counter is positive and the filmstrip is shown. Nothing in this
    /// getter raises a change notification.
    /// </summary>
    public bool IsFilmstripSpinnerVisible
    {
        get
        {
            return (_isFilmstripSpinnerVisibleCounter > 0 && _showFilmStrip);
        }
    }

    /// <summary>
    /// SetProperty raises change notification only when the collection is replaced.
    /// PopulateFilmstripOnly clears and refills the same instance, so bindings see collection
    /// events instead.
    /// </summary>
    public ObservableCollection<FilmStripCraftingItem>? FilmStrip
    {
        get => _filmStrip;
        set
        {
            SetProperty(ref _filmStrip, value);
        }
    }

    public FilmStripCraftingIcon? IconFilmStripItem
    {
        get => _emptyFilmStripItem;
        set => SetProperty(ref _emptyFilmStripItem, value);
    }

    #region Filmstrip Actions

    /// <summary>
    /// Each command getter builds a new Command on every read, so a binding keeps whatever instance
    /// it read first.
    /// </summary>
    public ICommand ScrollRightCommand
    {
        get
        {
            return new Command
              (
                execute: () =>
                {
                    OnScrollRight();
                }
              );
        }
    }

    public ICommand StopScrollCommand
    {
        get
        {
            return new Command
              (
                execute: () =>
                {
                    OnStopScroll();
                }
              );
        }
    }

    private void OnStopScroll()
    {
        // Does nothing when no StopScrolling delegate has been assigned.
        this.StopScrolling?.Invoke();
    }

    public Action? StopScrolling { get; internal set; }
    /// <summary>
    /// The bool argument is true from the scroll-right command and false from drag-over on the
    /// start icon. The returned Task is never awaited here.
    /// </summary>
    public Func<bool, Task>? StartScrolling { get; internal set; }

    private void OnScrollRight()
    {
        this.StartScrolling?.Invoke(true);
    }

    public ICommand FilmStripDragStarting
    {
        get
        {
            return new Command<FilmStripCraftingElement>
              (
                execute: (item) =>
                {
                    OnFilmStripDragStarting(item);
                }
              );
        }
    }

    public ICommand LockCommand
    {
        get
        {
            return new Command<FilmStripCraftingElement>
              (
                execute: (item) =>
                {
                    OnLockCommand(item);
                }
              );
        }
    }

    public ICommand HiddenCommand
    {
        get
        {
            return new Command<FilmStripCraftingElement>
              (
                execute: (item) =>
                {
                    OnHiddenCommand(item);
                }
              );
        }
    }

    public ICommand FilmStripDragOver
    {
        get
        {
            return new Command<FilmStripCraftingItem>
              (
                execute: (item) =>
                {
                    OnFilmStripDragOver(item);
                }
              );
        }
    }

    public ICommand FilmStripDragOverIcon
    {
        get
        {
            return new Command<FilmStripCraftingIcon>
              (
                execute: (item) =>
                {
                    OnFilmStripDragOverIcon(item);
                }
              );
        }
    }



    public ICommand FilmStripDragLeave
    {
        get
        {
            return new Command<FilmStripCraftingItem>
              (
                execute: (item) =>
                {
                    OnFilmStripDragLeave(item);
                }
              );
        }
    }

    public ICommand FilmStripDragLeaveIcon
    {
        get
        {
            return new Command<FilmStripCraftingIcon>
              (
                execute: (item) =>
                {
                    OnFilmStripDragLeaveIcon(item);
                }
              );
        }
    }

    public ICommand FilmStripDragCompleted
    {
        get
        {
            return new Command<FilmStripCraftingElement>
              (
                execute: (item) =>
                {
                    OnFilmStripDragCompleted(item);
                }
              );
        }
    }

    public ICommand FilmStripDrop
    {
        get
        {
            return new Command<FilmStripCraftingItem>
              (
                execute: (item) =>
                {
                    OnFilmStripDrop(item);
                }
              );
        }
    }

    public ICommand ResizeCommand
    {
        get
        {
            return new Command<FilmStripCraftingElement>
              (
                execute: (item) =>
                {
                    OnResizeCommand(item);
                }
              );
        }
    }

    /// <summary>
    /// Clears IsDragging on every filmstrip element before setting it on item, so at most one
    /// element is marked as dragging. OnFilmStripDrop depends on this flag.
    /// </summary>
    private void OnFilmStripDragStarting(FilmStripCraftingElement item)
    {
        FilmStrip.Where(x => x is FilmStripCraftingElement).Select(x => x as FilmStripCraftingElement).ToList().ForEach(i =>
        {
            i.IsDragging = false;
        });
        item.IsDragging = true;
    }
    /// <summary>
    /// The new state is the opposite of this element's own lock, not of its group's. For a group,
    /// the group and every element from Enumerate() get that state. For a single element, unlocking
    /// it also unlocks its parent group. Example: a locked group with two locked children where one
    /// child is unlocked gives an unlocked child and parent, while the sibling stays locked.
    /// </summary>
    private void OnLockCommand(FilmStripCraftingElement item)
    {
        if (item.CraftingElement == null) return;

        bool newState = !item.CraftingElement.IsLocked;



        // The item is deselected before its lock state changes.
        if (item.IsSelected)
            item.IsSelected = false;

        if (item.CraftingElement.IsGroupType())
        {
            item.CraftingElement.IsLocked = newState;
            item.CraftingElement.Enumerate().ToList().ForEach(i => { i.IsLocked = newState; });
        }
        else
        {
            item.CraftingElement.IsLocked = newState;
            if (item.CraftingElement.IsParentGroupType() && newState == false)
                item.CraftingElement.Parent.IsLocked = newState;
        }

        // Lock changes refresh through Update_PopulateFilmstrip_SaveCCM, while hide and resize go
        // through BumpSvgElementCounterAndPopulateFilmstripEtc.
        SelectedSvgElementCounter++; // issue need to refresh select colour on interval

        Update_PopulateFilmstrip_SaveCCM();
    }
    /// <summary>
    /// Uses the same toggle and propagation rules as OnLockCommand, but leaves the selection alone.
    /// Hiding an element marked ForMultiply also calls
    /// CancelMultiplyIfSelectedMultiplyPanelItemIsActive for it.
    /// </summary>
    private void OnHiddenCommand(FilmStripCraftingElement item)
    {
        if (item.CraftingElement == null) return;

        bool newState = !item.CraftingElement.IsHidden;

        if (item.CraftingElement.IsGroupType())
        {
            item.CraftingElement.IsHidden = newState;
            item.CraftingElement.Enumerate().ToList().ForEach(i => { i.IsHidden = newState; });
        }
        else
        {
            item.CraftingElement.IsHidden = newState;
            if (item.CraftingElement.IsParentGroupType() && newState == false)
                item.CraftingElement.Parent.IsHidden = newState;
        }
        if (item.CraftingElement.IsHidden && item.CraftingElement.ForMultiply)
            CancelMultiplyIfSelectedMultiplyPanelItemIsActive(item.CraftingElement);

        SelectedSvgElementCounter++; // issue need to refresh select colour on interval

        BumpSvgElementCounterAndPopulateFilmstripEtc(false);
    }

    private void OnFilmStripDragOver(FilmStripCraftingItem item)
    {
        item.IsDragOver = true;
    }

    /// <summary>
    /// Dragging over the start icon highlights its EmptyStartItem and starts scrolling with false.
    /// OnFilmStripDragLeaveIcon reverses both.
    /// </summary>
    private void OnFilmStripDragOverIcon(FilmStripCraftingIcon item)
    {
        item.EmptyStartItem.IsDragOver = true;
        this.StartScrolling?.Invoke(false);
    }

    private void OnFilmStripDragLeave(FilmStripCraftingItem item)
    {
        item.IsDragOver = false;
    }

    private void OnFilmStripDragLeaveIcon(FilmStripCraftingIcon item)
    {
        item.EmptyStartItem.IsDragOver = false;
        this.StopScrolling?.Invoke();

    }

    /// <summary>
    /// Runs when a drag ends with or without a drop. It stops scrolling and clears every drag-over
    /// highlight so no item stays highlighted.
    /// </summary>
    private void OnFilmStripDragCompleted(FilmStripCraftingElement item)
    {
        item.IsDragging = false;
        this.StopScrolling?.Invoke();
        FilmStrip.ToList().ForEach(i => { i.IsDragOver = false; });
    }

    /// <summary>
    /// Starts with the selected filmstrip elements. If any element is being dragged without being
    /// selected, the list is replaced by only that element, so dragging an unselected row moves
    /// just that row.
    /// </summary>
    private void OnFilmStripDrop(FilmStripCraftingItem item)
    {
        this.StopScrolling?.Invoke();

        List<ICraftingDocumentElement> elementsToMove = new List<ICraftingDocumentElement>();

        foreach (FilmStripCraftingItem selectedItem in FilmStrip.Where(x => x.IsSelected))
        {
            if (selectedItem is FilmStripCraftingElement filmStripCraftingElement)
            {
                // An element is skipped when its parent is already in the list. This only works
                // when the parent comes earlier in filmstrip order: a selected group followed by
                // its selected child adds only the group.
                if (!elementsToMove.Contains(filmStripCraftingElement.CraftingElement.Parent))
                    elementsToMove.Add(filmStripCraftingElement.CraftingElement);
            }
        }



        // This is a deferred query, so it is re-evaluated at each Count(), foreach and ToList()
        // below.
        var filmStripCraftingElements = FilmStrip.Where(x => x is FilmStripCraftingElement).Select(x => x as FilmStripCraftingElement);
        var filmStripCraftingIsDragging = filmStripCraftingElements.Where(x => x.IsDragging && !x.IsSelected);

        if (filmStripCraftingIsDragging.Count() > 0)
        {
            elementsToMove.Clear();
            foreach (var toMove in filmStripCraftingIsDragging)
            {
                if (toMove is not null)
                {
                    var selectedToMove = toMove;

                    elementsToMove.Add(selectedToMove.CraftingElement);
                }
            }
        }
        // Dragging flags are cleared on all elements before any early return, so the next drag
        // starts clean.
        filmStripCraftingElements.ToList().ForEach(x => x.IsDragging = false);

        if (elementsToMove.Count() == 0) return;
        ICraftingDocumentElement? elementOfDropTarget = null;

        // A null item leaves the target null, skips the icon check, and the method returns.
        if (item is not null)
            elementOfDropTarget = item.CraftingElement;
        if (elementOfDropTarget is null && item is FilmStripCraftingIcon fsci)
            elementOfDropTarget = fsci.EmptyStartItem.CraftingElement;
        if (elementOfDropTarget is null)
            return;

        // The default is BEFORE_ELEMENT, which the icon case keeps. An element target inserts
        // AFTER_ELEMENT. A header inserts AS_CHILD_OF_ELEMENT unless its group is expanded, in
        // which case it inserts BEFORE_ELEMENT. An end item always inserts as a child.
        var insertPosition = InsertPosition.BEFORE_ELEMENT;
        if (item is FilmStripCraftingElement)
            insertPosition = InsertPosition.AFTER_ELEMENT;

        if (item is FilmStripCraftingHeader cHeader)
        {
            insertPosition = InsertPosition.AS_CHILD_OF_ELEMENT;

            if (cHeader?.CraftingElement is ICraftingDocumentElement e && e.IsGroupExpanded())
                insertPosition = InsertPosition.BEFORE_ELEMENT;
        }

        if (item is FilmStripCraftingEndItem)
            insertPosition = InsertPosition.AS_CHILD_OF_ELEMENT;


        OnReorderElements(elementOfDropTarget, elementsToMove, insertPosition);
    }

    /// <summary>
    /// Toggles IsDisableResize on the element's own current state. Unlike lock and hide, it also
    /// applies the new state to everything the parent group's Enumerate() yields, so disabling
    /// resize on one child affects its siblings too. The parent group itself is set only when
    /// resize is re-enabled. Disabling resize on a ForMultiply element cancels any active multiply
    /// on it.
    /// </summary>
    private void OnResizeCommand(FilmStripCraftingElement item)
    {
        if (item.CraftingElement == null) return;

        bool newState = !item.CraftingElement.IsDisableResize;


        if (item.CraftingElement.IsGroupType())
        {
            item.CraftingElement.IsDisableResize = newState;
            item.CraftingElement.Enumerate().ToList().ForEach(i => { i.IsDisableResize = newState; });
            if (item.CraftingElement.IsParentGroupType())
                item.CraftingElement.Parent.Enumerate().ToList().ForEach(i => { i.IsDisableResize = newState; });

        }
        else
        {
            item.CraftingElement.IsDisableResize = newState;
            if (item.CraftingElement.IsParentGroupType())
                item.CraftingElement.Parent.Enumerate().ToList().ForEach(i => { i.IsDisableResize = newState; });
            if (item.CraftingElement.IsParentGroupType() && newState == false)
                item.CraftingElement.Parent.IsDisableResize = newState;

        }
        if (item.CraftingElement.IsDisableResize && item.CraftingElement.ForMultiply)
            CancelMultiplyIfSelectedMultiplyPanelItemIsActive(item.CraftingElement);


        SelectedSvgElementCounter++; // issue need to refresh select colour on interval

        BumpSvgElementCounterAndPopulateFilmstripEtc(false);
    }

    /// <summary>
    /// Converts elements into their indices within CraftingDocument.Elements. Elements not found
    /// there contribute no index.
    /// </summary>
    private void OnReorderElements(ICraftingDocumentElement elementOfDropTarget, IEnumerable<ICraftingDocumentElement> elementsToMove, InsertPosition insertPosition)
    {
        // had to add this for filmstrip but, it's not reallly needed for the regular all workspaceelements to be shown
        IEnumerable<(ICraftingDocumentElement element, int Index)> elementWithIndex = CraftingDocument.Elements.Select((element, index) => (element, index));
        IEnumerable<int> elementsToMoveIndex = elementWithIndex.Where(ei => elementsToMove.Contains(ei.element)).Select(ei => ei.Index);
        (ICraftingDocumentElement element, int Index) elementOfDropTargetIndex = elementWithIndex.FirstOrDefault(ei => elementOfDropTarget.Equals(ei.element));
        int toElementIndex = elementOfDropTargetIndex.Index;
        if (elementOfDropTargetIndex.element == null)
            toElementIndex = -1;

        // Both undo captures must happen before ReorderElements mutates the document, or they
        // would record the reordered state.
        var addPreUndoFunc = CraftingDocument.MakeAddPreUndoFunction(); // capture in the state of the doc before adding ;
        var cloned = CraftingDocument.CloneElementsBeforeMutation(); // capture in the state of tthe doc before undo;

        if (!CraftingDocument.ReorderElements(toElementIndex, elementsToMoveIndex, insertPosition))
        {
            // When ReorderElements reports no change, the snapshot is restored and no undo entry
            // is added.
            cloned.actionRestoreUndoSnapshot(); // wasn't done, so restore the undo state
        }
        else
        {
            // The pre-mutation undo entry is registered only after a successful reorder, followed
            // by counter bumps and a full filmstrip rebuild and save.
            addPreUndoFunc();
            SvgElementCounter++;
            SelectedSvgElementCounter++; // issue need to refresh select colour on interval

            Update_PopulateFilmstrip_SaveCCM();
        }

    }
    #endregion

    /// <summary>
    /// Exceptions from the filmstrip rebuild are swallowed so that StoreLocalCCMFileDebounced still
    /// runs after UpdateCuttableElements.
    /// </summary>
    public void Update_PopulateFilmstrip_SaveCCM(bool withDelay = false)
    {
        UpdateCuttableElements();
        try
        {
            PopulateFilmstripOnly(withDelay);
        }
        catch (Exception)
        {
        }
        StoreLocalCCMFileDebounced();
    }

    /// <summary>
    /// Returns without doing anything while the filmstrip is hidden. Otherwise it computes the full
    /// item list first, then clears the visible collection and gives the items to a batch updater.
    /// </summary>
    public void PopulateFilmstripOnly(bool withDelay)
    {
        if (!ShowFilmStrip)
            return;

        List<FilmStripCraftingItem> items = new List<FilmStripCraftingItem>();
        CalculateFilmstripItemsForPopulate(items, out FilmStripCraftingStartItem startItem, CraftingDocument);
        FilmStrip!.Clear();

        // The updater holds the view model only through a WeakReference, so the running timer does
        // not keep it alive. Each rebuild gets a fresh, incremented counter value.
        var updater = new FilmstripBatchUpdater
        {
            Items = items,
            StartItem = startItem,
            WeakVM = new WeakReference<CraftingMachineCanvasPageViewModel>(this),
            Counter = ++_filmstripUpdateCounter
        };

        {
            // Fewer than 8 leaf elements starts the batch immediately; larger documents get the
            // delay from StartSlowFilmstripUpdate.
            bool startQuickly = CraftingDocument.Elements.Where(x => x.IsLeafNode()).Count() < 8;
            StartSlowFilmstripUpdate(updater, startQuickly);
        }
    }

    private void StartSlowFilmstripUpdate(FilmstripBatchUpdater updater, bool startQuickly)
    {
        // The timer fires every 50 ms. Starting at -20, ticks reaches 0 on the 20th tick, so the
        // first step runs after about one second. Starting at 0, the first tick already processes,
        // after about 50 ms.
        int ticks = startQuickly ? 0 : -20;

        Device.StartTimer(TimeSpan.FromMilliseconds(50), () =>
        {
            ticks++;
            if (ticks < 0)
                return true;

            try
            {
                updater.ProcessOneStep();
            }
            catch
            {
                // Any failure in a step finishes the updater and stops the timer instead of
                // retrying.
                updater.Finish();
                return false;
            }

            if (updater.IsFinished)
                return false;

            // Returning true keeps the timer repeating; returning false, on finish or failure,
            // stops it.
            return true;
        });
    }
}
