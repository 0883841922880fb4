/*
 * Routes top-menu item ids to canvas actions and handles the filmstrip's drag-and-drop, lock, hide
 * and resize toggles. Menu ids arrive as strings and go through one switch, and async actions are
 * started without being awaited. Filmstrip commands mark items as dragging or dragged-over, and on
 * drop they build a list of elements and an insert position for OnReorderElements. The lock, hide
 * and resize toggles flip a flag on one element, pass it to group members or the parent group,
 * then bump SelectedSvgElementCounter and rebuild the filmstrip. Scrolling goes through the
 * StartScrolling and StopScrolling callbacks, which are assigned from inside the assembly.
 */
using Camera.MAUI.ZXingHelper;
using Camera.MAUI;
using System;
using Cyvarix.Crafting.Services;
using System.Windows.Input;
using Plugin.Maui.AppRating;
using CraftingDocumentNS;
using System.Collections.ObjectModel;
using Cyvarix.Crafting.Views;
using Cyvarix.Crafting.Views.Controls;
using Image = Microsoft.Maui.Controls.Image;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.Extensions;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Plugin.Maui.AppRating.Enum;
using Cyvarix.Crafting.ViewModels.Modals;
using quasaBex.App.Shared.Services;
using CommunityToolkit.Maui.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls.Xaml.Diagnostics;
using UglyToad.PdfPig.Core;
using MetadataExtractor;
using PdfPig = UglyToad.PdfPig;
using Microsoft.Maui;
using CommunityToolkit.Maui.Views;
using Mopups.Services;
using Microsoft.Maui.Diagnostics;
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Core.Extensions;
using System.Collections;

namespace Cyvarix.Crafting.ViewModels;

public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
{
    /// <summary>
    /// Maps a menu item id to its action, and ids that aren't listed fall through the switch and do
    /// nothing. Async actions are started with FireAndForgetSafeAsync rather than awaited, so this
    /// method returns before they finish.
    /// </summary>
    internal void HandleTopMenuItemEvents(string _classid)
    {
        // Exceptions thrown synchronously by a handler are caught below and dropped, so the menu
        // call always returns normally.
        try
        {
            switch (_classid)
            {
                case "menuItemSignOut":
                    // The id string itself is the message, so only recipients registered on the
                    // default messenger for string messages receive the sign-out request.
                    WeakReferenceMessenger.Default.Send(_classid);
                    break;
                case "menuItemHome":
                    HomeButtonClickCommand.Execute(null);
                    break;
                case "menuItemFromDevice":
                    OnInsertSelected();
                    break;
                case "menuItemFromVault":
                    OnInsertFromVault();
                    break;
                case "menuItemFromLibrary":
                    OnInsertFromLibrary();
                    break;
                case "menuItemSave":
                    SaveClickCommand.Execute(null);
                    break;
                case "menuItemSaveAs":
                    SaveAsClickCommand.Execute(null);
                    break;
                case "menuItemExit":
                    OnHomeAction();
                    break;
                case "menuItemUndo":
                    OnUndo();
                    break;
                case "menuItemRedo":
                    OnRedo();
                    break;
                case "menuItemCut":
                    OnCutSelected();
                    break;
                case "menuItemCopy":
                    OnCopySelected();
                    break;
                case "menuItemPaste":
                    OnPasteSelected();
                    break;
                case "menuItemDuplicate":
                    OnDuplicateSelected();
                    break;
                case "menuItemDelete":
                    OnDeleteSelected();
                    break;
                case "menuItemMultipleSelect":
                    OnMultipleselect();
                    break;
                case "menuItemSelectAll":
                    OnSelectAll();
                    break;
                case "menuItemSelectNone":
                    OnSelectNone();
                    break;
                case "menuItemBoxSelect":
                    SetBoxSelectMode();
                    break;
				case "menuItemSettings":
					OnSettings();
					break;
                case "menuItemLettering":
                    OnAddLettering();
                    break;
				case "menuItemSampleDesign":
					OnInsertSampleDesign().FireAndForgetSafeAsync();
					break;
				case "menuItemBasicShape":
                    OnInsertShape().FireAndForgetSafeAsync();
                    break;
                case "menuItemVerticalLine":
                    OnInsertLine(false);
                    break;
                case "menuItemHorizontalLine":
                    OnInsertLine(true);
                    break;
                case "menuItemGroup":
                    OnGroupSelected();
                    break;
                case "menuItemUnGroup":
                    OnUngroupSelected();
                    break;
                case "menuItemAttach":
                    OnAttachSelected();
                    break;
                case "menuItemDetach":
                    OnDetachSelected();
                    break;
                case "menuItemHide":
                    OnHideSelected();
                    break;
                case "menuItemShowAll":
                    OnShowAll();
                    break;
                case "menuItemLock":
                    OnLockSelected();
                    break;
                case "menuItemUnlockAll":
                    OnUnlockAll();
                    break;
                case "menuItemHzlAlnLeft":
                    OnAlignSelected(AlignSelectedEnum.HorizontalLeft);
                    break;
                case "menuItemHzlAlnCenter":
                    OnAlignSelected(AlignSelectedEnum.HorizontalCenter);
                    break;
                case "menuItemHzlAlnRight":
                    OnAlignSelected(AlignSelectedEnum.HorizontalRight);
                    break;
                case "menuItemHzlDistribute":
                    OnAlignSelected(AlignSelectedEnum.HorizontalDistribute);
                    break;
                case "menuItemVtlAlnTop":
                    OnAlignSelected(AlignSelectedEnum.VerticalTop);
                    break;
                case "menuItemVtlAlnCenter":
                    OnAlignSelected(AlignSelectedEnum.VerticalCenter);
                    break;
                case "menuItemVtlAlnBottom":
                    OnAlignSelected(AlignSelectedEnum.VerticalBottom);
                    break;
                case "menuItemVtlDistribute":
                    OnAlignSelected(AlignSelectedEnum.VerticalDistribute);
                    break;
                case "menuItemMoveToFront":
                    OnMoveToFront();
                    break;
                case "menuItemMoveForward":
                    OnMoveForwards();
                    break;
                case "menuItemMoveBackward":
                    OnMoveBackwards();
                    break;
                case "menuItemMoveToBack":
                    OnMoveToBack();
                    break;
                case "menuItemWeld":
                    OnWeldSelectedPaths();
                    break;
                case "menuItemMakeHoles":
                    OnCombineSelected();
                    break;
                case "menuItemUndoHoles":
                    OnUncombineSelected();
                    break;
                case "menuItemAddBorder":
                    OnAddBorders().FireAndForgetSafeAsync();
                    break;
                case "menuItemCanvasColor":
                     // The setter lambda keeps PickColor generic, and BackgroundColor changes only
                     // if the popup returns a color.
                     PickColor(
                              BackgroundColor,
                              (c) => BackgroundColor = c);
                     break;
                case "menuItemGridColor":
                     PickColor(
                              GridColor,
                              (c) => GridColor = c);
                     break;
				case "menuItemFivemm":
					// Grid spacing is stored in millimetres, so the inch entries are converted at
					// 25.4 mm per inch: a quarter inch is 25.4 / 4 = 6.35, and a half inch is
					// 12.7.
					GridSizeInMm = 5;
					break;
				case "menuItemTenmm":
					GridSizeInMm = 10;
					break;
				case "menuItemQuarterInch":
					GridSizeInMm = 6.35f;
					break;
				case "menuItemHalfInch":
					GridSizeInMm = 12.7f;
					break;
				case "menuItemOneInch":
					GridSizeInMm = 25.4f;
					break;
				case "menuItemHideRuler":
					// Each selection flips the current visibility, so the same item both hides and
					// shows the ruler, and the grid item below works the same way.
					IsRulerVisible = !IsRulerVisible;
					break;
				case "menuItemHideGrid":
					IsGridVisible = !IsGridVisible;
					break;
				case "menuItemZoomIn":
					OnZoomIn();
					break;
				case "menuItemZoomOut":
					OnZoomOut();
					break;
				case "menuItemZoomToCanvas":
					OnZoomToCanvas();
					break;
				case "menuItemZoomToSelection":
					OnZoomToSelection();
					break;
				case "menuItemManageMachines":
					OnCuttingMachineButton();
					break;
				case "menuItemSetupConnection":
					OnConnectionSetupButton().FireAndForgetSafeAsync();
					break;
				case "menuItemMachineInfo":
					MachineInformationClicked().FireAndForgetSafeAsync();
					break;
				case "menuItemUpdateFirmware":
					FirmwareUpdateClicked().FireAndForgetSafeAsync();
					break;
				case "menuItemLanguage":
					SelectLanguageClicked().FireAndForgetSafeAsync();
					break;
				case "menuItemSendToMachine":
					OnCraftingProject().FireAndForgetSafeAsync();
					break;
				case "menuItemVisitWeb":
					VisitQuasaBexCom().FireAndForgetSafeAsync();
					break;
				case "menuItemCheckFoUpdates":
					OnCheckForUpdatesClicked().FireAndForgetSafeAsync();
					break;
				case "menuItemUp":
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
			}
        }
        catch (Exception ex) 
        {
        }
    }
	/// <summary>
	/// Opens the color picker with the current color under the "Color" key and applies the returned
	/// color through setColor. A null result or a result without a Color entry leaves the color
	/// unchanged. Being async void, it can't be awaited, and its exceptions don't reach the menu
	/// handler's try block.
	/// </summary>
	private async void PickColor(Microsoft.Maui.Graphics.Color currentColor, Action<Microsoft.Maui.Graphics.Color> setColor)
	{
		IPopupService _popupService = Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<IPopupService>();
		var Params = new Dictionary<string, object>
		{
				{ "Color", currentColor}
		};

		var result = await ColorPickerDialogViewModel.GenerateVM().GeneratePopup(Params);
		if(result != null) 
		{
			if (result.TryGetValue("Color", out Microsoft.Maui.Graphics.Color Color))
			{
				setColor?.Invoke(Color);
			}
		}
	}
	internal void NotImplementedShow(AppMenuItem appMenuItem)
	{

	}

	/// <summary>
	/// When transform-individually is on, checks whether the selected elements share one width and
	/// one height, and writes the shared value to each size field or -15 where sizes differ. Sizes
	/// are compared after rounding to 3 decimals away from zero, so 10.0004 and 10.0001 both become
	/// 10.000 and count as equal. The selection must not be empty, because First() throws on an
	/// empty sequence.
	/// </summary>
	internal void IndividualSwitchToggled()
    {
        if (TransformIndividually)
        {
            bool isSameWidth = true;
            bool isSameHeight = true;

            // The first selected object sets the reference size that every other element is
            // compared with.
            float width = (float)Math.Round(CraftingExtensions.getElementWidth(CraftingDocument.SelectedObjectsAndGroups.First()), 3, MidpointRounding.AwayFromZero);
            float height = (float)Math.Round(CraftingExtensions.getElementHeight(CraftingDocument.SelectedObjectsAndGroups.First()), 3, MidpointRounding.AwayFromZero);
            foreach (ICraftingDocumentElement element in CraftingDocument.SelectedObjectsAndGroups)
            {
                // Elements inside a parent group are skipped, so only top-level objects and groups
                // decide whether the sizes match.
                if (element.IsParentGroupType()) { continue;}
                if (width != (float)Math.Round(CraftingExtensions.getElementWidth(element), 3, MidpointRounding.AwayFromZero))
                {
                    isSameWidth = false;
                }

                if (height != (float)Math.Round(CraftingExtensions.getElementHeight(element), 3, MidpointRounding.AwayFromZero))
                {
                    isSameHeight = false;
                }
            }

            if (isSameHeight) 
            { 
                SelectionHeightInMmString = height;
            }
            else
            {
                 SelectionHeightInMmString = -15;
            }

            if (isSameWidth)
            {
                SelectionWidthInMmString = width;
            }
            else
            {
                SelectionWidthInMmString = -15;
            }

            // Redraws the canvas so it shows the new size values.
            _canvasPage.InvalidateSurface();
        }
    }

    /// <summary>
    /// The spinner is shown only while the counter is above zero and the filmstrip itself is shown.
    /// </summary>
    public bool IsFilmstripSpinnerVisible => _isFilmstripSpinnerVisibleCounter > 0 && _showFilmStrip;
    public ObservableCollection<FilmStripCraftingItem> FilmStrip
    {
        get { return _filmStrip; }
        set 
        {
            SetProperty(ref _filmStrip, value); 
        }
    }

    public FilmStripCraftingIcon IconFilmStripItem
    {
        get { return _emptyFilmStripItem; }
        set
        {
            SetProperty(ref _emptyFilmStripItem, value);
        }
    }

    /// <summary>
    /// The setter stores the value and raises a change only for IsCaptureMatGuideNotAvailable, its
    /// inverse.
    /// </summary>
    public bool HasCaptureMatGuide
    {
        get { return _hasCaptureMatGuide; }
        set
        {
            _hasCaptureMatGuide = value;
            OnPropertyChanged(nameof(IsCaptureMatGuideNotAvailable));
        }
    }

    public bool IsCaptureMatGuideNotAvailable => !HasCaptureMatGuide;

    /// <summary>
    /// These commands are built anew on every get and only forward to their handlers. The
    /// right-scroll button passes true to StartScrolling, while dragging over the start icon passes
    /// false.
    /// </summary>
    public ICommand ScrollRightCommand => new Command(OnScrollRight);
    public ICommand StopScrollCommand => new Command(OnStopScroll);
    void OnStopScroll()
    {
        StopScrolling?.Invoke();
    }
    /// <summary>
    /// The callbacks are called with ?. so the commands do nothing while they are unset.
    /// </summary>
    public Action StopScrolling { get; internal set; }
    public Func<bool, Task>? StartScrolling { get; internal set; }
    void OnScrollRight()
    {
        StartScrolling?.Invoke(true);
    }
    public ICommand FilmStripDragStarting => new Command<FilmStripCraftingElement>(OnFilmStripDragStarting);
    public ICommand LockCommand => new Command<FilmStripCraftingElement>(OnLockCommand);
    public ICommand HiddenCommand => new Command<FilmStripCraftingElement>(OnHiddenCommand);
    public ICommand FilmStripDragOver => new Command<FilmStripCraftingItem>(OnFilmStripDragOver);
    public ICommand FilmStripDragOverIcon => new Command<FilmStripCraftingIcon>(OnFilmStripDragOverIcon);
    public ICommand FilmStripDragLeave => new Command<FilmStripCraftingItem>(OnFilmStripDragLeave);
    public ICommand FilmStripDragLeaveIcon => new Command<FilmStripCraftingIcon>(OnFilmStripDragLeaveIcon);
    public ICommand FilmStripDragCompleted => new Command<FilmStripCraftingElement>(OnFilmStripDragCompleted);
    public ICommand FilmStripDrop => new Command<FilmStripCraftingItem>(OnFilmStripDrop);
    public ICommand ResizeCommand => new Command<FilmStripCraftingElement>(OnResizeCommand);
    /// <summary>
    /// Clears IsDragging on every filmstrip element before marking this one, so at most one element
    /// is flagged, and the drop handler reads that flag.
    /// </summary>
    void OnFilmStripDragStarting(FilmStripCraftingElement item)
    {
        FilmStrip.Where(x => x is FilmStripCraftingElement).Select(x=> x as FilmStripCraftingElement).ToList().ForEach(i => { i.IsDragging = false; });
        item.IsDragging = true;
    }
    /// <summary>
    /// Toggles the element's lock state. For a group, the new state goes to the group and to every
    /// element Enumerate returns. An image whose ContainedUsage is FromHToHPocket stays locked
    /// whatever the toggle says. Unlocking a child also unlocks its parent group, while locking a
    /// child leaves the parent alone.
    /// </summary>
    void OnLockCommand(FilmStripCraftingElement item)
	{
        if (item.CraftingElement is null) { return; }
        bool newState = !item.CraftingElement.IsLocked;

		// The item is deselected before its lock state changes.
		if (item.IsSelected)
		{
			item.IsSelected = false;
		}

        if (item.CraftingElement.IsGroupType())
        {
            item.CraftingElement.IsLocked = newState;
            item.CraftingElement.Enumerate().ToList().ForEach(i => i.IsLocked = newState);
        }
        else
        {
            if (item.CraftingElement is ICraftingDocumentImageElement ice)
            {
                // For FromHToHPocket images the condition is true whatever newState is, so trying
                // to unlock one leaves it locked.
                item.CraftingElement.IsLocked = (ice.ContainedUsage == CraftingUsage.FromHToHPocket || newState) ? true : false;
            }
			else
            {
                item.CraftingElement.IsLocked = newState;
            }

            // The non-short-circuit & evaluates both sides, and the parent is touched only when
            // unlocking, that is when newState is false.
            if (item.CraftingElement.IsParentGroupType() & !newState)
            {
                item.CraftingElement.Parent.IsLocked = newState;
            }
        }

        // The counter bump and the filmstrip rebuild come after all the flags are set, so the
        // rebuilt rows show the final states.
        SelectedSvgElementCounter++;
        Update_PopulateFilmstrip_SaveCCM(false);
    }
    /// <summary>
    /// Toggles visibility much like the lock toggle: a group sets the flag on itself and on every
    /// enumerated member, and showing a child also shows its parent group. Unlike locking, no image
    /// usage is forced here.
    /// </summary>
    void OnHiddenCommand(FilmStripCraftingElement item)
    {
        if (item.CraftingElement is null) { return; }
        bool newState = !item.CraftingElement.IsHidden;

		if (item.CraftingElement.IsGroupType())
		{
			item.CraftingElement.IsHidden = newState;
			item.CraftingElement.Enumerate().ToList().ForEach(i => i.IsHidden = newState);
		}
		else
		{
			item.CraftingElement.IsHidden = newState;
			if (item.CraftingElement.IsParentGroupType() & !newState)
			{
				item.CraftingElement.Parent.IsHidden = newState;
			}
		}

		// Hiding an element that takes part in a multiply calls for the multiply to be cancelled
		// if its panel item is active.
		if(item.CraftingElement.IsHidden && item.CraftingElement.ForMultiply)
		{
			CancelMultiplyIfSelectedMultiplyPanelItemIsActive(item.CraftingElement);
		}

		SelectedSvgElementCounter++;
		BumpSvgElementCounterAndPopulateFilmstripEtc(false);
	}
	void OnFilmStripDragOver(FilmStripCraftingItem item)
    {
        item.IsDragOver = true;
    }
    void OnFilmStripDragOverIcon(FilmStripCraftingIcon item)
    {
        // Hovering over the start icon highlights its empty start item and starts auto-scrolling
        // the strip with false.
        item.EmptyStartItem.IsDragOver = true;
        StartScrolling?.Invoke(false);
    }
    void OnFilmStripDragLeave(FilmStripCraftingItem item)
    {
        item.IsDragOver = false;
    }
    void OnFilmStripDragLeaveIcon(FilmStripCraftingIcon item)
    {
        item.EmptyStartItem.IsDragOver = false;
        StopScrolling?.Invoke();
    }
    void OnFilmStripDragCompleted(FilmStripCraftingElement item)
    {
        item.IsDragging = false;
        StopScrolling?.Invoke();
        // Once the drag ends, drag-over highlights are cleared on every item, not only the last
        // one hovered.
        FilmStrip.ToList().ForEach(i => i.IsDragOver = false);
    }
    /// <summary>
    /// On drop, works out which elements move and where. Selected elements are collected first, but
    /// if any element flagged as dragging is not selected, the dragged elements replace that list.
    /// The target is the item's element, or for the start icon the element of its empty start item.
    /// The position defaults to after, is InsertOnto for an element row, before for a header unless
    /// its group is expanded, and before for the end item.
    /// </summary>
    void OnFilmStripDrop(FilmStripCraftingItem item)
    {
		StopScrolling?.Invoke();

		List<ICraftingDocumentElement> elementList = new List<ICraftingDocumentElement>();
        foreach (var cm in FilmStrip.Where(x => x.IsSelected))
        {
            // A selected child is skipped when its parent is already in the list, so a group and
            // its own child aren't moved twice. This works only when the parent comes earlier in
            // the strip than the child.
            if (cm is FilmStripCraftingElement i && !elementList.Contains(i.CraftingElement.Parent))
            {
                elementList.Add(i.CraftingElement);
            }
        }

		IEnumerable<FilmStripCraftingElement> FilmStripCraftingElements = FilmStrip.Where(x => x is FilmStripCraftingElement).Select(x => x as FilmStripCraftingElement);

        // For example, with rows A and B selected and unselected C dragged, only C moves, while
        // dragging the selected A keeps A and B.
        IEnumerable<FilmStripCraftingElement> fsCraftingElementsIsDragging = FilmStripCraftingElements.Where(x => x.IsDragging && !x.IsSelected);
		if (fsCraftingElementsIsDragging.Count() > 0)
        {
            elementList.Clear();
            foreach (var fsElmIsDragging in fsCraftingElementsIsDragging)
            {
                if(fsElmIsDragging is not null)
                {
                    elementList.Add(fsElmIsDragging.CraftingElement);
                }
            }
		}

        // Drag flags are reset on every element before any early return, so a stale flag can't
        // affect the next drop.
        FilmStripCraftingElements.ToList().ForEach(x => x.IsDragging = false);

        if (elementList.Count == 0)
        {
            return;
        }

        ICraftingDocumentElement targetElement = null;

        if(item is not null)
        {
            targetElement = item.CraftingElement;
		}

        if (targetElement is null)
        {
            if (item is FilmStripCraftingIcon fsci)
            {
                targetElement = fsci.EmptyStartItem.CraftingElement;
			}
        }

        // With no element to anchor on, the drop is ignored.
        if(targetElement is null) { return; }

        InsertPosition pos = InsertPosition.after;
        if (item is FilmStripCraftingElement)
        {
            pos = InsertPosition.InsertOnto;
		}

        // For example, dropping on the header of a collapsed group inserts before the group, and
        // dropping on an expanded group's header inserts after it.
        if(item is FilmStripCraftingHeader fsch)
        {
            pos = InsertPosition.before;
            var headerElement = fsch.CraftingElement;
            if (headerElement is not null && headerElement.IsGroupExpanded())
            {
                pos = InsertPosition.after;
            }
		}

        if (item is FilmStripCraftingEndItem)
        {
            pos = InsertPosition.before;
		}

        OnReorderElements(targetElement, elementList, pos);
    }
    /// <summary>
    /// Toggles the resize-disabled flag. For a group it applies to the group and all enumerated
    /// members and, if the group is nested, to everything its parent enumerates. For a single
    /// element it also applies to every member of its parent group, and turning resize back on
    /// clears the parent's own flag. An image whose ContainedUsage is FromHToHPocket always ends
    /// with resize disabled.
    /// </summary>
    void OnResizeCommand(FilmStripCraftingElement item)
    {
        if (item.CraftingElement is null) { return; }
        bool newState = !item.CraftingElement.IsDisableResize;

        if (item.CraftingElement.IsGroupType())
        {
            item.CraftingElement.IsDisableResize = newState;
            item.CraftingElement.Enumerate().ToList().ForEach(i => i.IsDisableResize = newState);

            if (item.CraftingElement.IsParentGroupType())
            {
				item.CraftingElement.Parent.Enumerate().ToList().ForEach(i => i.IsDisableResize = newState);
			}
		}
        else
        {
            if (item.CraftingElement is ICraftingDocumentImageElement ice && ice is not null && ice.ContainedUsage == CraftingUsage.FromHToHPocket)
            {
                item.CraftingElement.IsDisableResize = true;
            }
            else
            {
                item.CraftingElement.IsDisableResize = newState;
                if (item.CraftingElement.IsParentGroupType())
                {
                    item.CraftingElement.Parent.Enumerate().ToList().ForEach(i => i.IsDisableResize = newState);
                }
                if (item.CraftingElement.IsParentGroupType() & !newState)
                {
					item.CraftingElement.Parent.IsDisableResize = newState;
				}
            }
        }

        // As with hiding, disabling resize on a multiply element cancels an active multiply panel
        // item.
        if(item.CraftingElement.IsDisableResize && item.CraftingElement.ForMultiply)
        {
			CancelMultiplyIfSelectedMultiplyPanelItemIsActive(item.CraftingElement);
		}

        SelectedSvgElementCounter++;
		BumpSvgElementCounterAndPopulateFilmstripEtc(false);
	}
}
