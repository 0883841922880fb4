/*
 * Keeps the filmstrip (the element list beside the canvas) and the image edit panel in step with
 * the crafting document. Each document change follows one pattern. It builds an undo function and
 * a pre-mutation clone, then applies the change. If the change reports failure, the clone is
 * restored; otherwise the undo function runs and Update_PopulateFilmstrip_SaveCCM refreshes
 * derived state, rebuilds the filmstrip through a timer-driven batch updater and schedules a
 * debounced local save. Image panel values are read from the current selection by
 * InitImageElementProperties and GetImageElementProperties, and written back by the change
 * handlers.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using SkiaSharp.Views.Maui.Controls.Hosting;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using CraftingDocumentNS;
using quasaBex.App.Shared.Services;
using Cyvarix.Crafting.Views;
using Cyvarix.Crafting.Views.Controls;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Layouts;
using Microsoft.Maui;
using CommunityToolkit.Maui.Views;
using Newtonsoft.Json.Linq;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Storage;
using SkiaSharp;

namespace Cyvarix.Crafting.ViewModels;

public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel,
    ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
{
    /// <summary>
    /// Reorders by position: the moved elements and the drop target are turned into their indices
    /// in CraftingDocument.Elements before ReorderElements is called.
    /// </summary>
    private void OnReorderElements(ICraftingDocumentElement elementOfDropTarget, IEnumerable<ICraftingDocumentElement> elementsToMove,
        InsertPosition insertPosition)
    {
        var elementIndices = CraftingDocument.Elements.Select((element, index) => (element, index));
        var idxsToMove = elementIndices.Where(ei => elementsToMove.Contains(ei.element)).Select(ei => ei.index);
        var dropTargetElementIndex = elementIndices.FirstOrDefault(ei => elementOfDropTarget.Equals(ei.element));
        int idxDropTarget = dropTargetElementIndex.index;

        // When the drop target is not in the list, FirstOrDefault yields a default tuple with a
        // null element and index 0, so the index is replaced by -1 rather than pointing at the
        // first element.
        if (dropTargetElementIndex.element == null)
            idxDropTarget = -1;

        // Both are captured before the mutation. Item1 of the clone restores the earlier elements,
        // and the undo function is invoked only on success, so a failed reorder leaves the
        // document as it was.
        var undo = CraftingDocument.MakeAddPreUndoFunction();
        var preMutationState = CraftingDocument.CloneElementsBeforeMutation();

        bool success = CraftingDocument.ReorderElements(idxDropTarget, idxsToMove, insertPosition);

        if (!success)
        {
            preMutationState.Item1.Invoke();
            return;
        }

        undo();

        // Both counters are incremented after a reorder, while the image type and opacity handlers
        // increment only SvgElementCounter.
        SvgElementCounter++;
        SelectedSvgElementCounter++;
        Update_PopulateFilmstrip_SaveCCM();
    }

    /// <summary>
    /// Common refresh after any document change. It re-derives capture mat guide state, recomputes
    /// cuttable elements, rebuilds the filmstrip and then queues the local save, in that order.
    /// </summary>
    public void Update_PopulateFilmstrip_SaveCCM(bool withDelay = false)
    {
        // True when at least one image element has capturematguide usage; the change is announced
        // explicitly after the assignment.
        HasCaptureMatGuide = 
            CraftingDocument.Elements.OfType<ICraftingDocumentImageElement>().Any(item => item.ContainedUsage == CraftingUsage.capturematguide);
        OnPropertyChanged(nameof(HasCaptureMatGuide));

        // Capture mat guide images are locked and barred from resizing on every refresh, so these
        // flags are reapplied even if something else cleared them.
        foreach (var element in CraftingDocument.Elements)
            if (element is ICraftingDocumentImageElement imgEl &&
                imgEl.ContainedUsage == CraftingUsage.capturematguide)
            {
                element.IsLocked = true;
                element.IsDisableResize = true;
            }

        UpdateCuttableElements();

        try
        {
            PopulateFilmstripOnly(withDelay);
        }
        catch (Exception e)
        {
            // Because PopulateFilmstripOnly is asynchronous, it's possible
            // that the vault file has been deleted and exceptions are thrown
            // in the code below.
        }

        // The save is only queued here, while the filmstrip batches are still being added by the
        // timer.
        StoreLocalCCMFileDebounced();
    }

    /// <summary>
    /// Same as calling Update_PopulateFilmstrip_SaveCCM() except file isn't saved.
    /// </summary>
    /// <param name="withDelay"></param>
    public void PopulateFilmstripOnly(bool withDelay)
    {
        // With the filmstrip hidden nothing is built; a later call made while it is shown rebuilds
        // it from scratch.
        if (!ShowFilmStrip)
            return;

        List<FilmStripCraftingItem> filmstripCollection = new();
        CalculateFilmstripItemsForPopulate(filmstripCollection, out FilmStripCraftingStartItem emptyStartItem, CraftingDocument);

        // The visible collection is emptied at once, and the updater then adds the precomputed
        // items back over later timer ticks.
        FilmStrip.Clear();
        // The updater holds the view model only through a weak reference, and each populate gets a
        // fresh value from _filmstripUpdateCounter.
        var incrementalUpdater = new FilmstripBatchUpdater
        {
            Items = filmstripCollection,
            StartItem = emptyStartItem,
            WeakVM = new WeakReference<CraftingMachineCanvasPageViewModel>(this),
            Counter = ++_filmstripUpdateCounter
        };
        // Small documents start at once. For example, 5 leaf elements give true and a first step
        // on the first tick, while 12 give false and about a one-second wait.
        StartSlowFilmstripUpdate(incrementalUpdater, CraftingDocument.Elements.Count(x => x.IsLeafNode()) < 8);
    }

    /// <summary>
    /// Drives the updater from a 50 ms timer, one step per tick. Returning true keeps the timer
    /// running and returning false stops it.
    /// </summary>
    private void StartSlowFilmstripUpdate(FilmstripBatchUpdater updater, bool startQuickly)
    {
        // The timer lambda keeps counting the ticks in this captured local.
        int tick = 0;

        if (startQuickly)
            tick = 0;
        else
            tick = -20;   // Wait a bit.

        Device.StartTimer(TimeSpan.FromMilliseconds(50), () =>
        {
            var restart = true;
            var stop = false;
    
            // Each tick adds one, so a start value of -20 skips 20 ticks of 50 ms, about one
            // second, before the first step. A start value of 0 runs the first step on the first
            // tick.
            if (++tick < 0)
                return restart;

            // Any exception in a step finishes the updater and stops the timer instead of
            // retrying.
            try
            {
                updater.ProcessOneStep();
            }
            catch
            {
                updater.Finish();
                return stop;
            }

            if (updater.IsFinished)
                return stop;
            return restart;
        });
    }

    /// <summary>
    /// Builds the flat filmstrip list without touching the UI. It adds a start item, then for each
    /// element a FilmStripCraftingElement, preceded by a header when the element is a group, then
    /// an end item. It then fills in group end sequences, selection, protection and visibility.
    /// </summary>
    public static void CalculateFilmstripItemsForPopulate(List<FilmStripCraftingItem> filmstripCollection, out FilmStripCraftingStartItem emptyStartItem, ICraftingDocument CraftingDocument)
    {
        var selectedObjects = CraftingDocument.SelectedObjectsAndGroups;

        // idx counts every element, but seqId advances only after non-group elements. For elements
        // A, G (a group) and B, the result is A with index 1 and sequence 1, G with index 2 and
        // sequence 2, and B with index 3 and sequence 2, so a group shares the number of the
        // element after it.
        int idx = 1;
        int seqId = 1;

        emptyStartItem = new FilmStripCraftingStartItem()
        {
            CraftingElement = CraftingDocument.RootElement,
        };
        filmstripCollection.Add(emptyStartItem);
        foreach(var element in CraftingDocument.Elements)
        {
            var fullElement = new FilmStripCraftingElement()
            {
                CraftingElement = element,
                Index = idx,
                SequenceNumber = seqId,
                GroupLastSequence = seqId,
                ElementType = element.ElementType()
            };

            if (element.IsGroupType())
            {
                filmstripCollection.Add(new FilmStripCraftingHeader()
                {
                    CraftingElement = element,
                });
            }
            else seqId++;

            filmstripCollection.Add(fullElement);
            idx++;
        }
        var emptyEndItem = new FilmStripCraftingEndItem()
        {
            CraftingElement = CraftingDocument.RootElement,
        };
        filmstripCollection.Add(emptyEndItem);

        var craftingElements = filmstripCollection
            .Where(x => x is FilmStripCraftingElement)
            .Select(x => x as FilmStripCraftingElement);
        
        // Groups are walked from last to first. When a group's last child is a group listed after
        // it, that inner group's GroupLastSequence is already settled before the outer group
        // copies it.
        foreach(var groupItem in craftingElements
            .Where(x => x.CraftingElement.IsGroupType())
            .Reverse())
        {
            // If the group has no children, or its last child has no item in the list,
            // GroupLastSequence keeps the group's own sequence number.
            var lastElement = groupItem.CraftingElement.Children.LastOrDefault();
            var fullLastGroupElement = craftingElements.FirstOrDefault(x => x.CraftingElement.Equals(lastElement));
            if (fullLastGroupElement != null)
                groupItem.GroupLastSequence = fullLastGroupElement.GroupLastSequence;
        }

        // Set selection
        foreach(var item in filmstripCollection)
        {
            // A selected element shows as selected only if it is neither locked nor hidden;
            // protection is copied regardless of selection.
            if (selectedObjects.Contains(item.CraftingElement))
                if (!item.CraftingElement.IsLocked && !item.CraftingElement.IsHidden)
                    item.IsSelected = true;
            
            if (item.CraftingElement.IsProtected())
                item.IsProtected = true;
        }

        // Set visibility
        foreach(var item in filmstripCollection)
        {
            item.IsIconsVisible = true;
            var p = item.CraftingElement;
            // Items whose element or parent is null keep the IsVisible value the item starts with.
            if (p != null)
            {
                var pp = p.Parent;

                // Items whose parent is a group type, are not initially visible.
                if (pp != null && !pp.IsGroupType())
                    item.IsVisible = true;
            }
        }

        var expandedGroups = CraftingDocument.ExpandedGroups;

        // Expanded-group state overrides the pass above, for FilmStripCraftingElement items only.
        // A group in ExpandedGroups gets the inverse of its expanded state. A child whose parent
        // is in ExpandedGroups follows the parent's expanded state, and this second check wins
        // when both apply.
        foreach (var item in filmstripCollection)
        {
            var element = item as FilmStripCraftingElement;

            if (element != null)
            {
                item.IsIconsVisible = true;
                var p = element.CraftingElement;

                if (expandedGroups.Contains(p))
                    item.IsVisible = !p.IsGroupExpanded();

                p = p.Parent;

                if (expandedGroups.Contains(p))
                    item.IsVisible = p.IsGroupExpanded();
            }
        }
    }

    /// <summary>
    /// The counter is changed with Interlocked so that start and stop calls from different threads
    /// balance. The property change is raised on the main thread because bindings listen to it.
    /// </summary>
    private void StartSpinner(bool startNotStop)
    {
        if (startNotStop)
            Interlocked.Increment(ref _isFilmstripSpinnerVisibleCounter);
        else
            Interlocked.Decrement(ref _isFilmstripSpinnerVisibleCounter);

        MainThread.BeginInvokeOnMainThread(() =>
        {
            OnPropertyChanged(nameof(IsFilmstripSpinnerVisible));
        });
    }

    public bool IsBreakApartVisible
    {
        get => _isBreakApartVisible;
        private set
        {
            SetProperty(ref _isBreakApartVisible, value);
        }
    }
    
    public bool IsRemoveBackgroundVisible
    {
        get => _isRemoveBackgroundVisible;
        private set
        {
            SetProperty(ref _isRemoveBackgroundVisible, value);
        }
    }
    
    public bool HasMixedImageTypes
    {
        get => _hasMixedImageTypes;
        set
        {
            SetProperty(ref _hasMixedImageTypes, value);
        }
    }

    /// <summary>
    /// NaN and infinite values are ignored and others are clamped to 0.1 through 0.9. For example,
    /// 1.0 is stored as 0.9 and 0.05 as 0.1.
    /// </summary>
    public float ImageGuideOpacity
    {
        get => _imageGuideOpacity;
        set
        {
            if (float.IsNaN(value) || float.IsInfinity(value))
                return;
            var guideOpacityValue = Math.Max(0.1f, Math.Min(.9f, value));
            SetProperty(ref _imageGuideOpacity, guideOpacityValue);
        }
    }
    
    /// <summary>
    /// Same NaN, infinity and 0.1 to 0.9 rules as ImageGuideOpacity.
    /// </summary>
    public float CapturedMatImageGuideOpacity
    {
        get => _capturedMatImageGuideOpacity;
        set
        {
            if (float.IsNaN(value) || float.IsInfinity(value))
                return;
            var guideOpacityValue = Math.Max(0.1f, Math.Min(.9f, value));
            SetProperty(ref _capturedMatImageGuideOpacity, guideOpacityValue);
        }
    }

    /// <summary>
    /// Set when the selected images differ in guide opacity; OnCraftingImageGuideOpacityChanged
    /// consumes it.
    /// </summary>
    private bool HasMixedImageGuideOpacity { get; set; } = false;

    public ICollection<ImagePathTypeItem> ImagePathItemSource { get; set; }

    public ImagePathTypeItem SelectedImagePathItem
    {
        get => _selectedImagePathItem;
        set => SetProperty(ref _selectedImagePathItem, value);
    }
    
    public string ImageTabIcon
    {
        get => _imageTabIcon;
        set => SetProperty(ref _imageTabIcon, value);
    }

    public string SelectedImagePathItemName
    {
        get => _selectedImagePathItemName;
        set
        {
            SetProperty(ref _selectedImagePathItemName, value);
        }
    }

    public HelpView.ID ImageTitleHelpID
    {
        get => _imageTitleHelpID;
        set
        {
            SetProperty(ref _imageTitleHelpID, value);
        }
    }

    public HelpView.ID ImageHelpID
    {
        get => _imageHelpID;
        set
        {
            SetProperty(ref _imageHelpID, value);
        }
    }

    public string CraftingImageName
    {
        get => _craftingImageName;
        set
        {
            SetProperty(ref _craftingImageName, value);
        }
    }

    public bool IsImageNameAvailable
    {
        get => _isImageNameAvailable;
        set
        {
            SetProperty(ref _isImageNameAvailable, value);
        }
    }
    
    public bool IsImageGuideVisible
    {
        get => _isImageGuideVisible;
        set
        {
            SetProperty(ref _isImageGuideVisible, value);
        }
    }

    public bool IsImageSVGType
    {
        get => _IsImageSVGType;
        set
        {
            SetProperty(ref _IsImageSVGType, value);
        }
    }

    public bool IsImageBitmapType
    {
        get => _IsImageBitmapType;
        set
        {
            SetProperty(ref _IsImageBitmapType, value);
        }
    }

    /// <summary>
    /// These getters build a new command object on each read.
    /// </summary>
    public ICommand ImagePathTypeChanged => new Command(OnImageTypeChanged);
    public ICommand ConvertToCuttingPaths => new AsyncRelayCommand(OnConvertToCuttingPaths);
    public ICommand ConvertToPenPaths => new AsyncRelayCommand(OnConvertToPenPaths);
    public ICommand RemoveBackgroundCommand => new AsyncRelayCommand(OnRemoveBackground);
    public ICommand ImageNameCompleted => new Command(OnImageNameCompleted);
    
    public bool IsAddBorderToImageAvailable
    {
        get => _isAddBorderToImageAvailable;
        set
        {
            SetProperty(ref _isAddBorderToImageAvailable, value);
        }
    }
    
    public bool IsAddBorderToImageAvailableEnabled
    {
        get => _isAddBorderToImageAvailableEnabled;
        set
        {
            SetProperty(ref _isAddBorderToImageAvailableEnabled, value);
        }
    }

    private void OnImageNameCompleted()
    {
        // Strips trailing carriage returns, line feeds and U+2028 line separators, so pressing
        // Enter leaves no line break in the name; a null name stays null.
        CraftingImageName = CraftingImageName?.TrimEnd('\r', '\n', '\u2028');
    }
    
    /// <summary>
    /// Only Print and Guide are offered, with no capturematguide entry, so SetSelectedImageType
    /// falls back to the first entry for that usage.
    /// </summary>
    private void SetImagePathItems()
    {
        ImagePathItemSource = new[]
        {
            new ImagePathTypeItem { Key = CraftingUsage.printing, Text = _i18n.GetString2(LanguageKeys.common_label_print, "Print") },
            new ImagePathTypeItem { Key = CraftingUsage.guide, Text = _i18n.GetString2(LanguageKeys.crafting_image_dropdown_guide, "Guide") }
        };
    }

    private void InitImageElementProperties()
    {
        var selectedObjects = CraftingDocument.SelectedObjects;

        var selectedImageElements = selectedObjects.Where(x => x is ICraftingDocumentImageElement);
        SetImagePrintButtonsVisibility();
        // The name field is offered only when exactly one image is selected.
        IsImageNameAvailable = selectedImageElements.Count() == 1;
        // All is true on an empty sequence, so with no image selected both IsImageSVGType and
        // IsImageBitmapType become true.
        IsImageSVGType = selectedImageElements.All(x => x.ElementType() == CraftingElementType.embeddedSvg);
        IsImageBitmapType = selectedImageElements.All(x =>
            x.ElementType() == CraftingElementType.image || x.ElementType() == CraftingElementType.image);
        IsAddBorderToImageAvailable = selectedObjects.Count() == 1;
        
        GetImageElementProperties();
        CheckIfBorderShouldBeEnabledImage();
    }
    
    private void CheckIfBorderShouldBeEnabledImage()
    {
        // True when every selected image is a guide or capture mat guide, and also true when no
        // image is selected. A single selected non-image element therefore gets a visible but
        // disabled border option.
        var allGuideImages = CraftingDocument.SelectedObjects.Where(x => x is ICraftingDocumentImageElement)
            .Select(x => x as ICraftingDocumentImageElement)
            .All(x => x != null && (x.ContainedUsage == CraftingUsage.guide || x.ContainedUsage == CraftingUsage.capturematguide));

        IsAddBorderToImageAvailable = CraftingDocument.SelectedObjects?.Count() == 1;
        IsAddBorderToImageAvailableEnabled = CraftingDocument.SelectedObjects?.Count() == 1 && !allGuideImages;
        OnPropertyChanged(nameof(IsAddBorderToImageAvailableEnabled));
    }
    
    /// <summary>
    /// Both flags are cleared first, then set if any selected element is an embedded SVG (break
    /// apart) or a bitmap image (remove background).
    /// </summary>
    private void SetImagePrintButtonsVisibility()
    {
        IsBreakApartVisible = false;
        IsRemoveBackgroundVisible = false;

        foreach (var item in CraftingDocument.SelectedObjects)
        {
            var elementType = item.ElementType();

            if (elementType.Equals(CraftingElementType.embeddedSvg))
                IsBreakApartVisible = true;

            if (elementType.Equals(CraftingElementType.image))
                IsRemoveBackgroundVisible = true;
            
            if (elementType.Equals(CraftingElementType.image))
                IsRemoveBackgroundVisible = true;
        }
    }

    /// <summary>
    /// Reads the selection into the panel. A missing usage defaults to printing. The typed overload
    /// first picks the dropdown entry, and then the parameterless overload derives title, icon,
    /// guide visibility and help IDs from that entry, so their order matters.
    /// </summary>
    private void GetImageElementProperties()
    {
        CraftingImageName = CraftingDocument.GetSelectedImageName();
        
        var (state, type) = CraftingDocument.GetSelectedImageElementsType();

        HasMixedImageTypes = state == PathPropertyState.mixed;
        SetSelectedImageType(type.GetValueOrDefault(CraftingUsage.printing));
        SetSelectedImageType();
        var (guideOpacityState, guideValue) = CraftingDocument.GetSelectedImagesGuideOpacity();
        // The mixed flag is set before the opacity properties are assigned. Both opacities receive
        // the same value, clamped by their setters.
        HasMixedImageGuideOpacity = guideOpacityState == PathPropertyState.mixed;
        ImageGuideOpacity = guideValue;
        CapturedMatImageGuideOpacity = guideValue;
    }

    /// <summary>
    /// Writes the edited name to the selection with the same undo and restore pattern; nothing
    /// happens unless exactly one image is selected.
    /// </summary>
    public void OnCraftingImageNameChanged()
    {
        if (!IsImageNameAvailable)
            return;
        
        var undo = CraftingDocument.MakeAddPreUndoFunction();
        var preMutationState = CraftingDocument.CloneElementsBeforeMutation();

        var result = CraftingDocument.SetSelectedImagesName(CraftingImageName);
        if (!result)
        {
            preMutationState.Item1.Invoke();
            return;
        }

        undo();
        
        Update_PopulateFilmstrip_SaveCCM();
    }

    /// <summary>
    /// An unknown usage, such as capturematguide with the two-entry list, selects the first entry,
    /// Print.
    /// </summary>
    private void SetSelectedImageType(CraftingUsage imageType)
    {
        var item = ImagePathItemSource.FirstOrDefault(x => x.Key == imageType);

        if (item == null)
            item = ImagePathItemSource.First();
        
        if (item == null)
            return;
        
        SelectedImagePathItem = item;
    }
    
    private void SetSelectedImageType()
    {
        // For mixed selections a generic label is shown and the guide controls are hidden, and
        // ImageTabIcon keeps its previous value.
        if (HasMixedImageTypes)
        {
            SelectedImagePathItemName = _i18n.GetString("vault_file_service_file_type_images");
            IsImageGuideVisible = false;
            ImageHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_image_mixed_types;
            ImageTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_image_panel_image_title_mixed_types;
            return;
        }

        switch (SelectedImagePathItem.Key)
        {
            case CraftingUsage.printing:
                ImageTabIcon = FontIcons.Tab_image_print;
                SelectedImagePathItemName = _i18n.GetString2(LanguageKeys.crafting_image_heading_image_print, "Image - Print");
                IsImageGuideVisible = false;
                ImageHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_image_print;
                ImageTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_image_panel_image_print_title;
                break;
            case CraftingUsage.guide:
                ImageTabIcon = FontIcons.Tab_image_guide;
                SelectedImagePathItemName = _i18n.GetString2(LanguageKeys.crafting_image_heading_image_guide, "Image - Guide");
                IsImageGuideVisible = true;
                ImageHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_image_guide;
                ImageTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_image_panel_image_guide_title;
                break;
            case CraftingUsage.capturematguide:
                ImageTabIcon = FontIcons.Tab_image_guide;
                // Capture mat guide reuses the guide language key; only the fallback text differs.
                SelectedImagePathItemName = _i18n.GetString2(LanguageKeys.crafting_image_heading_image_guide, "Image - Capture Mat Guide");
                IsImageGuideVisible = true;
                ImageHelpID = HelpView.ID.helpid_crafting_machine_canvas_edit_panel_image_guide;
                ImageTitleHelpID = HelpView.ID.helpid_crafting_machine_canvas_image_panel_image_guide_title;
                break;
        }
    }

    /// <summary>
    /// Applies the dropdown's usage to every selected image, then re-reads the panel properties and
    /// border state so the panel shows the applied result.
    /// </summary>
    private void OnImageTypeChanged()
    {
        var imageType = SelectedImagePathItem.Key;
        var undo = CraftingDocument.MakeAddPreUndoFunction();
        var preMutationState = CraftingDocument.CloneElementsBeforeMutation();

        var result = CraftingDocument.SetSelectedImageElementsType(imageType);
        if (!result)
        {
            preMutationState.Item1.Invoke();
            return;
        }

        undo();
        SvgElementCounter++;
        Update_PopulateFilmstrip_SaveCCM();
        GetImageElementProperties();
        CheckIfBorderShouldBeEnabledImage();
    }
    
    private void OnCraftingImageGuideOpacityChanged()
    {
        // The first opacity change after a mixed selection was read is dropped and only clears the
        // flag, so the displayed value is not written to every image. Later changes are applied.
        if (HasMixedImageGuideOpacity)
        {
            HasMixedImageGuideOpacity = false;
            return;
        }
        
        var undo = CraftingDocument.MakeAddPreUndoFunction();
        var preMutationState = CraftingDocument.CloneElementsBeforeMutation();

        var result = CraftingDocument.SetSelectedImagesGuideOpacity(ImageGuideOpacity);
        if (!result)
        {
            preMutationState.Item1.Invoke();
            return;
        }

        undo();
        
        SvgElementCounter++;
        Update_PopulateFilmstrip_SaveCCM();
    }
}
