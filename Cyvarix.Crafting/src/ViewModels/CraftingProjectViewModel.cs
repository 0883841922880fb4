/*
 * Backs a page that prepares a crafting document for a cutting machine: it splits the document's
 * elements into one entry per material colour, lays each entry out for the chosen mat and material
 * size, checks bounds, and hands the chosen entry to the send-to-cutter popup with an open machine
 * connection. Every layout starts from a clone of the navigated-in original document.
 * ArrangeCutPieces and FlipForReverseCutting together pick an EDocumentType, and reading
 * CurrentCraftingDocument builds or rebuilds the selected entry's document for that type; in
 * arrange mode this can split the entry across several Materials entries. Selecting an entry first
 * writes the on-screen settings back into the previously selected entry, then loads the new
 * entry's settings into the bound properties. InitializeAsync must run first, because it stores
 * the document, machine and material catalogue before it calls PopulateMaterials, and popup
 * results come back through OnNavigatedTo.
 */
using Cyvarix.Crafting.Views.Modals;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using CraftingDocumentNS;
using Cyvarix.Crafting.Cutter;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.Views;
using Cyvarix.Crafting.Views.PrepareProject;
using SkiaSharp;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using RenderPath = System.Collections.Generic.IEnumerable<(CraftingDocumentNS.ICraftingDocumentPathElement Element, CraftingDocumentNS.CraftingDocumentRGB MaterialHex)>;
using Color = Microsoft.Maui.Graphics.Color;
using System.Drawing;

namespace Cyvarix.Crafting.ViewModels
{
    public partial class CraftingProjectViewModel : ViewModelBase, IZoomToolBarViewModel, INavigationParameterReceiver
    {
        /// <summary>
        /// String keys of the mat items, matched against SelectedCraftingMat.Key and
        /// PreviousCraftingMat.Key in RevertShiftForElements and AddShiftForElements; a mat whose
        /// key matches none of them gets a shift of (0, 0).
        /// </summary>
        public static class CraftingMatKeys
        {
            public const string Mat12_24 = "24-inch-by-12-inch-landscape";
            public const string Mat24_12 = "24-inch-by-12-inch-portrait";
            public const string Mat12_12 = "12-inch-by-12-inch";
            public const string Mat24_24 = "24-inch-by-24";
            public const string Mat_NoMat = "no-cutting-mat";
        }

        /// <summary>
        /// Layout variants an entry's document can be built in. DocumentType only ever yields
        /// original, arrange, arrange_with_flip, no_arrange, no_arrange_with_flip,
        /// no_arrange_to_top and no_arrange_with_flip_to_top; CreateDocumentForType builds the two
        /// manual members exactly like their non-manual counterparts.
        /// </summary>
        public enum EDocumentType
        {
            original,
            arrange,
            arrange_manual,
            arrange_with_flip,
            arrange_with_flip_manual,
            no_arrange,
            no_arrange_to_top,
            no_arrange_with_flip,
            no_arrange_with_flip_to_top
        }

        private Dictionary<EDocumentType, CraftingDocumentNS.ICraftingDocument> _documentBucket = new Dictionary<EDocumentType, CraftingDocumentNS.ICraftingDocument>();
        /// <summary>
        /// Cache of built documents, keyed first by a position and then by EDocumentType.
        /// CurrentCraftingDocument uses key 0 while no entry holds a document of its own, and
        /// PopulateDocumentBucket overwrites existing entries keyed by an entry's Index.
        /// </summary>
        private Dictionary<int, Dictionary<EDocumentType, CraftingDocumentNS.ICraftingDocument>> _documentBucketMaterials = new Dictionary<int, Dictionary<EDocumentType, CraftingDocumentNS.ICraftingDocument>>();
        /// <summary>
        /// Private copy of the navigated-in document. CreateDocumentForType,
        /// CreateDocumentForTypeRearrange and RedrawCraftingDocument each start from Clone() of it,
        /// so the layouts here work on copies.
        /// </summary>
        private CraftingDocumentNS.ICraftingDocument _originalCraftingDocument;

        /// <summary>
        /// Assigned by the constructor only on Mac Catalyst and WinUI; on other platforms it stays
        /// null.
        /// </summary>
        private readonly IMomentoUsbFactory _usbFactory;
        private readonly II18n _i18n;
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _dialog;
        private readonly IPreferences _preferences;
        private readonly ICraftingMaterialsService _craftingMaterials;
        public readonly ICanvasTransformService _canvasTransformService;

        /// <summary>
        /// Cutting leaves of the selected colour, cached by BumpPrintElements.
        /// AnyPrintElementOutside measures these, so BumpPrintElements has to run after the
        /// selection or the layout changes and before a print bounds check.
        /// </summary>
        private IEnumerable<CraftingDocumentNS.ICraftingDocumentElement> _printElements;
        /// <summary>
        /// Two corner points of a box selection, in any order; RectForBoxSelect normalises them
        /// into a rectangle.
        /// </summary>
        public (SKPoint, SKPoint)? zoomToRectanglePoints;
        /// <summary>
        /// One-based position of the selected entry in Materials, equal to its Index.
        /// reordermaterials, OnSelectItemCommand and SelectNextMaterial keep it in step, and the
        /// arrange splice code subtracts 1 to get a list offset.
        /// </summary>
        public int SelectedMaterialPosition;
        /// <summary>
        /// The 'custom' MaterialSizeItem built in the constructor, with -1 for both dimensions;
        /// FitMaterialInCraftingMat starts from its key.
        /// </summary>
        private MaterialSizeItem CustomMaterialSize;

        private ObservableCollection<CraftingProjectMaterialItem> _materials = new ObservableCollection<CraftingProjectMaterialItem>();
        /// <summary>
        /// Starting settings. PopulateMaterials assigns them to every entry, InitializeAsync fills
        /// them from navigation parameters, and GetSelectedMaterialSettings falls back to them when
        /// no entry is given.
        /// </summary>
        private CraftingMaterialColorSettings _defaultCraftingMaterialSettings = new CraftingMaterialColorSettings(CraftingMatKeys.Mat12_12);
        public ObservableCollection<CraftingMaterialItem> FilteredMaterials = new ObservableCollection<CraftingMaterialItem>();
        /// <summary>
        /// Result of CloneElementsBeforeMutation, taken in InitializeAsync; OnCloseCraftingProject
        /// invokes its Action, if there is one, before navigating back.
        /// </summary>
        private (Action, int) clone = (null, 0);

        /// <summary>
        /// Reset at the start of every CreateDocumentForType call and set true only by its
        /// no_arrange branch. While true, ResetCurrentCraftingDocuments skips the mat-change shift,
        /// and OnSendToCutter passes the value on as IsShiftIgnore.
        /// </summary>
        public bool IsDoNotRearrangeClicked { get; set; }

        /// <summary>
        /// Maps ArrangeCutPieces and FlipForReverseCutting onto a layout type. -1 gives original
        /// and ignores flip, 0 gives arrange, 1 gives no_arrange, and any other value, such as 2,
        /// gives no_arrange_to_top. Each of the last three takes its _with_flip variant when
        /// FlipForReverseCutting is set; for example, 2 with flip on yields
        /// no_arrange_with_flip_to_top.
        /// </summary>
        private EDocumentType DocumentType
        {
            get
            {
                if (ArrangeCutPieces == -1)
                {
                    return EDocumentType.original;
                }
                else if (ArrangeCutPieces == 0)
                {
                    if (FlipForReverseCutting)
                    {
                        return EDocumentType.arrange_with_flip;
                    }
                    return EDocumentType.arrange;
                }
                else if (ArrangeCutPieces == 1)
                {
                    if (FlipForReverseCutting)
                    {
                        return EDocumentType.no_arrange_with_flip;
                    }
                    return EDocumentType.no_arrange;
                }
                else {
                    if (FlipForReverseCutting)
                    {
                        return EDocumentType.no_arrange_with_flip_to_top;
                    }
                    return EDocumentType.no_arrange_to_top;
                }
            }
        }

        /// <summary>
        /// Drops every cached document, so the next CurrentCraftingDocument read for position 0
        /// builds afresh; the entries' own CurrentDocument values are left untouched.
        /// </summary>
        private void ResetAllCraftingDocuments()
        {
            _documentBucket.Clear();
            _documentBucketMaterials.Clear();
        }

        /// <summary>
        /// Write-only. It stores Clone() of the given document rather than the instance itself;
        /// passing null throws before anything is stored.
        /// </summary>
        public CraftingDocumentNS.ICraftingDocument OriginalCraftingDocument
        {
            set => _originalCraftingDocument = value.Clone();
        }

        /// <summary>
        /// A getter with side effects. With no selected entry, or one lacking a document, it
        /// returns the cached document for position 0 and the current DocumentType, building one
        /// with CreateDocumentForType on a miss. Otherwise updateTheCurrentMaterialList may rebuild
        /// the entry, split it over several Materials entries or remove split copies, so reads from
        /// BumpPrintElements, AnyElementOutside and others can change Materials.
        /// </summary>
        public CraftingDocumentNS.ICraftingDocument CurrentCraftingDocument
        {
            get
            {
                var dt = DocumentType;
                int position;
                if (SelectedCraftingProjectMaterialItem == null || SelectedCraftingProjectMaterialItem.CurrentDocument == null)
                {
                    position = 0;
                    if (!_documentBucketMaterials.ContainsKey(position))
                    {
                        var dict = new Dictionary<EDocumentType, CraftingDocumentNS.ICraftingDocument>();
                        dict.Add(dt, CreateDocumentForType(dt));
                        _documentBucketMaterials.Add(position, dict);
                        return _documentBucketMaterials[position][dt];
                    }
                    var _dict = _documentBucketMaterials[position];
                    if (_dict.ContainsKey(dt))
                    {
                        return _dict[dt];
                    }
                    else
                    {
                        // When position 0 exists but lacks this type, the inner dictionary is
                        // replaced by one that holds only the new type, so any other type cached
                        // for position 0 is dropped.
                        var dictNew = new Dictionary<EDocumentType, CraftingDocumentNS.ICraftingDocument>();
                        dictNew.Add(dt, CreateDocumentForType(dt));
                        _documentBucketMaterials[position] = dictNew;
                        return _documentBucketMaterials[position][dt];
                    }
                }
                else
                {
                    return updateTheCurrentMaterialList();
                }
            }
        }

        /// <summary>
        /// Brings the selected entry's document in line with DocumentType and returns it. A
        /// matching stored type returns the stored document unchanged, and entering an arrange type
        /// splits the layout into several documents. Leaving an arrange type collapses the split
        /// copies, and any other change rebuilds a single document in place.
        /// </summary>
        private CraftingDocumentNS.ICraftingDocument updateTheCurrentMaterialList()
        {
            // Arrange layouts and entries with printable paths turn the reverse-cut flip option
            // off.
            if (DocumentType == EDocumentType.arrange || DocumentType == EDocumentType.arrange_with_flip || CanPrint)
            {
                CanFlipForReverseCutting = false;
            }
            var dt = DocumentType;
            Console.WriteLine("SelectedCraftingProjectMaterialItem.Index" + SelectedCraftingProjectMaterialItem.Index.ToString());
            if(SelectedCraftingProjectMaterialItem.EDocumentType == DocumentType)
            {
                IsInProgress = false;
                return SelectedCraftingProjectMaterialItem.CurrentDocument;
            }
            else if (DocumentType == EDocumentType.arrange || DocumentType == EDocumentType.arrange_with_flip)
            {
                // Writes the on-screen settings into the selected entry before building, so the
                // split copies made by createObject take those settings over.
                SetSelectedMaterialSettings(SelectedCraftingProjectMaterialItem);

                var duplicateMaterial = SelectedCraftingProjectMaterialItem;
                // Starts with an empty exclusion list, so the first pass may place any element.
                var newDocuments = CreateDocumentForTypeRearrange(dt, new List<CraftingDocumentNS.ICraftingDocumentElement>());
                if (newDocuments != null && newDocuments.Count > 0)
                {
                    SelectedCraftingProjectMaterialItem.CurrentDocument = newDocuments.First();
                    // Index - 1 turns the one-based Index into the list offset of the selected
                    // entry.
                    Materials.ElementAt(SelectedCraftingProjectMaterialItem.Index - 1).CurrentDocument = newDocuments.First();
                    Materials.ElementAt(SelectedCraftingProjectMaterialItem.Index - 1).EDocumentType = DocumentType;
                }

                // Everything after the selected entry is cut off and kept, the extra documents are
                // appended as new entries, and then the kept tail is re-added. For example, with
                // entries A, B (selected), C and three documents, the list becomes A, B, B2, B3,
                // C, and reordermaterials renumbers it 1 to 5.
                var selectedMaterialPosition = SelectedMaterialPosition - 1;
                // Throws ArgumentOutOfRangeException when SelectedMaterialPosition is 0 or past
                // the end of the list, because the position is one-based.
                if (selectedMaterialPosition < 0 || selectedMaterialPosition >= Materials.Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(SelectedMaterialPosition), "Selected position is out of range.");
                }

                var secondHalf = Materials.Skip(selectedMaterialPosition + 1).ToList();

                for (int i = Materials.Count - 1; i > selectedMaterialPosition; i--)
                {
                    Materials.RemoveAt(i);
                }
                // Document 0 went to the selected entry above; documents 1 onward become copies of
                // that entry through createObject.
                for (int i = 1; i < newDocuments.Count; i++)
                {
                    Materials.Add(createObject(i + 1, newDocuments.ElementAt(i), duplicateMaterial));
                    IsInProgress = false;
                }
               
                foreach (var item in secondHalf)
                {
                    Materials.Add(item);
                }

                reordermaterials();
                return SelectedCraftingProjectMaterialItem.CurrentDocument;          
            }
            else if ((SelectedCraftingProjectMaterialItem.EDocumentType == EDocumentType.arrange && DocumentType != EDocumentType.arrange) || (SelectedCraftingProjectMaterialItem.EDocumentType == EDocumentType.arrange_with_flip && DocumentType != EDocumentType.arrange_with_flip))
            {
                var newDocument = CreateDocumentForType(dt);
                Materials.ElementAt(SelectedMaterialPosition-1).CurrentDocument = newDocument;
                Materials.ElementAt(SelectedMaterialPosition-1).EDocumentType = dt;
                SelectedCraftingProjectMaterialItem.EDocumentType = dt;
                SelectedCraftingProjectMaterialItem.CurrentDocument = newDocument;
                // Iterate in reverse to safely remove items
                for (var index = Materials.Count - 1; index >= 0; index--)
                {
                    var duplicateMaterial = Materials[index];
                    if (duplicateMaterial.MaterialColor == SelectedMaterialColor && !duplicateMaterial.IsSelected)
                    {
                        Materials.RemoveAt(index);
                    }
                }
                reordermaterials();
                return SelectedCraftingProjectMaterialItem.CurrentDocument;
            }
            else {
                // Any other type change rebuilds one document, stores it on the list entry and
                // returns it from the list.
                var newDocument = CreateDocumentForType(dt);
                Materials.ElementAt(SelectedCraftingProjectMaterialItem.Index-1).CurrentDocument = newDocument;
                Materials.ElementAt(SelectedCraftingProjectMaterialItem.Index - 1).EDocumentType = dt;
                return Materials.ElementAt(SelectedCraftingProjectMaterialItem.Index - 1).CurrentDocument;
            }
        }

        /// <summary>
        /// Renumbers Index from 1 in list order and records the selected entry's new number in
        /// SelectedMaterialPosition. For example, Indexes 1, 2, 2, 3, 4 after a splice become 1, 2,
        /// 3, 4, 5.
        /// </summary>
        private void reordermaterials()
        {
            var count = 1;
            foreach (var x in Materials)
            {
                x.Index = count;
                if (x.IsSelected)
                {
                    SelectedMaterialPosition = count;
                }
                count++;
            }
        }

        /// <summary>
        /// Builds an unselected entry for one extra document of a split. Colour, icon colour and
        /// the print and cutter flags come from duplicate, EDocumentType comes from the current
        /// DocumentType, and index is a provisional Index that reordermaterials later replaces.
        /// </summary>
        private CraftingProjectMaterialItem createObject(int index,CraftingDocumentNS.ICraftingDocument doc,CraftingProjectMaterialItem duplicate)
        {
            var materialItem = new CraftingProjectMaterialElement()
            {
                Index = index,
                CurrentDocument = doc,
                MaterialColor = duplicate.MaterialColor,
                MaterialIconColor = duplicate.MaterialIconColor,
                IsSelected = false,
                IsAllPathElementForCutting = true,
                ContainsPathsToPrint = duplicate.ContainsPathsToPrint,
                ContainsPathsToSendToCutter = duplicate.ContainsPathsToSendToCutter,
                EDocumentType = DocumentType
            };

            // An icon slot is copied only when it is non-empty, so empty slots keep the new
            // entry's own default.
            if (duplicate.IconTopLeft != "")
            {
                materialItem.IconTopLeft = duplicate.IconTopLeft;
            }
            if (duplicate.IconTopMiddle != "")
            {
                materialItem.IconTopMiddle = duplicate.IconTopMiddle;
            }
            if (duplicate.IconTopRight != "")
            {
                materialItem.IconTopRight = duplicate.IconTopRight;
            }
            if (duplicate.IconCenterLeft != "")
            {
                materialItem.IconCenterLeft = duplicate.IconCenterLeft;
            }
            if (duplicate.IconCenterMiddle != "")
            {
                materialItem.IconCenterMiddle = duplicate.IconCenterMiddle;
            }
            if (duplicate.IconCenterRight != "")
            {
                materialItem.IconCenterRight = duplicate.IconCenterRight;
            }
            if (duplicate.IconBottomLeft != "")
            {
                materialItem.IconBottomLeft = duplicate.IconBottomLeft;
            }
            if (duplicate.IconBottomMiddle != "")
            {
                materialItem.IconBottomMiddle = duplicate.IconBottomMiddle;
            }
            if (duplicate.IconBottomRight != "")
            {
                materialItem.IconBottomRight = duplicate.IconBottomRight;
            }
            // The flip flag is true only for arrange_with_flip, and ArrangeCutPieces becomes 0,
            // the arrange value. Both writes go to the settings object just taken from duplicate.
            materialItem.CraftingMaterialColorSettings = duplicate.CraftingMaterialColorSettings;
            materialItem.CraftingMaterialColorSettings.FlipForReverseCutting = DocumentType == EDocumentType.arrange_with_flip ? true : false;
            materialItem.CraftingMaterialColorSettings.ArrangeCutPieces = 0;
            return materialItem;
        }

        /// <summary>
        /// Builds one document for a layout type. Each branch clones the original, welds attached
        /// cut and perforated_cut paths, and calls ApplyLayoutForCutting with the flags for that
        /// type; original is a plain clone with no weld and no layout. Every element of the result
        /// is then unlocked and shown, and IsInProgress is cleared.
        /// </summary>
        private CraftingDocumentNS.ICraftingDocument CreateDocumentForType(EDocumentType dt)
        {
            // Cleared here and set again only by the no_arrange branch, so the flag reflects the
            // latest build made through this method.
            IsDoNotRearrangeClicked = false;
            // Reads the 'CommandsRequired' preference, default false, into a local that hides the
            // QuickWeld property. The layout calls therefore receive the preference, not the
            // property.
            var QuickWeld = _preferences.Get("CommandsRequired", false);
            // 305 for a 12-inch machine, 610 for a 24-inch one and null otherwise; a missing
            // machine counts as 12-inch.
            var maxCuttingWidthInMm = FindMachineMaxCuttingWidth(CraftingMachineSize);
            CraftingDocumentNS.ICraftingDocument newDocument = null;
            switch (dt)
            {
                case EDocumentType.original:
                    newDocument = _originalCraftingDocument.Clone();
                    break;

                case EDocumentType.no_arrange:
                    newDocument = _originalCraftingDocument.Clone();
                    newDocument.WeldAttachedPathsOfType(CraftingDocumentNS.CraftingPathType.cut);
                    newDocument.WeldAttachedPathsOfType(CraftingDocumentNS.CraftingPathType.perforated_cut);
                    newDocument.ApplyLayoutForCutting(autoArrange: false, isFlipForReverse: false, isToTopLeft: false, materialSizeWidthInMm: MaterialSizeWidthInMm, materialSizeHeightInMm: MaterialSizeHeightInMm, isPortraitNotLandscape: IsPortraitNotLandscape(), SelectedMaterialColor: SelectedMaterialColor, MachineMaxCuttingWidthInMm: maxCuttingWidthInMm,isBoundryRequired: IsBoundryRectangleRequired(),isMatlessMaterial: IsMatlessMaterial(),isNewCommandsRequired:QuickWeld);

                    IsDoNotRearrangeClicked = true;

                    break;

                case EDocumentType.no_arrange_with_flip:
                    newDocument = _originalCraftingDocument.Clone();
                    newDocument.WeldAttachedPathsOfType(CraftingDocumentNS.CraftingPathType.cut);
                    newDocument.WeldAttachedPathsOfType(CraftingDocumentNS.CraftingPathType.perforated_cut);
                    newDocument.ApplyLayoutForCutting(autoArrange: false, isFlipForReverse: true, isToTopLeft: false, materialSizeWidthInMm: MaterialSizeWidthInMm, materialSizeHeightInMm: MaterialSizeHeightInMm, isPortraitNotLandscape: IsPortraitNotLandscape(), SelectedMaterialColor: SelectedMaterialColor, MachineMaxCuttingWidthInMm: maxCuttingWidthInMm, isBoundryRequired: IsBoundryRectangleRequired(),isMatlessMaterial: IsMatlessMaterial(), isNewCommandsRequired: QuickWeld);
                    break;

                case EDocumentType.no_arrange_to_top:
                    newDocument = _originalCraftingDocument.Clone();
                    newDocument.WeldAttachedPathsOfType(CraftingDocumentNS.CraftingPathType.cut);
                    newDocument.WeldAttachedPathsOfType(CraftingDocumentNS.CraftingPathType.perforated_cut);
                    newDocument.ApplyLayoutForCutting(autoArrange: false, isFlipForReverse: false, isToTopLeft: true, materialSizeWidthInMm: MaterialSizeWidthInMm, materialSizeHeightInMm: MaterialSizeHeightInMm, isPortraitNotLandscape: IsPortraitNotLandscape(), SelectedMaterialColor: SelectedMaterialColor, MachineMaxCuttingWidthInMm: maxCuttingWidthInMm, isBoundryRequired: IsBoundryRectangleRequired(), isMatlessMaterial: IsMatlessMaterial(), isNewCommandsRequired: QuickWeld);
                    break;
                
                case EDocumentType.no_arrange_with_flip_to_top:
                    newDocument = _originalCraftingDocument.Clone();
                    newDocument.WeldAttachedPathsOfType(CraftingDocumentNS.CraftingPathType.cut);
                    newDocument.WeldAttachedPathsOfType(CraftingDocumentNS.CraftingPathType.perforated_cut);
                    newDocument.ApplyLayoutForCutting(autoArrange: false, isFlipForReverse: true, isToTopLeft: true, materialSizeWidthInMm: MaterialSizeWidthInMm, materialSizeHeightInMm: MaterialSizeHeightInMm, isPortraitNotLandscape: IsPortraitNotLandscape(), SelectedMaterialColor: SelectedMaterialColor, MachineMaxCuttingWidthInMm: maxCuttingWidthInMm, isBoundryRequired: IsBoundryRectangleRequired(), isMatlessMaterial: IsMatlessMaterial(), isNewCommandsRequired: QuickWeld);
                    break;

                case EDocumentType.arrange:
                case EDocumentType.arrange_manual:
                    newDocument = _originalCraftingDocument.Clone();
                    newDocument.WeldAttachedPathsOfType(CraftingDocumentNS.CraftingPathType.cut);
                    newDocument.WeldAttachedPathsOfType(CraftingDocumentNS.CraftingPathType.perforated_cut);
                    newDocument.ApplyLayoutForCutting(autoArrange: true, isFlipForReverse: false, isToTopLeft: false, materialSizeWidthInMm: MaterialSizeWidthInMm, materialSizeHeightInMm: MaterialSizeHeightInMm, isPortraitNotLandscape: IsPortraitNotLandscape(), SelectedMaterialColor: SelectedMaterialColor, MachineMaxCuttingWidthInMm: maxCuttingWidthInMm, isBoundryRequired: IsBoundryRectangleRequired(), isMatlessMaterial: IsMatlessMaterial(), isNewCommandsRequired: QuickWeld);
                    break;

                case EDocumentType.arrange_with_flip:
                case EDocumentType.arrange_with_flip_manual:
                    // The flip arrange variant lays out within the smaller of material and mat in
                    // each direction. For example, material 609.6 by 304.8 on a 304.8 by 304.8 mat
                    // is arranged within 304.8 by 304.8.
                    var arrangeWidth = Math.Min(MaterialSizeWidthInMm, CraftingMatWidthInMm);
                    var arrangeHeight = Math.Min(MaterialSizeHeightInMm, CraftingMatHeightInMm);
                    newDocument = _originalCraftingDocument.Clone();
                    newDocument.WeldAttachedPathsOfType(CraftingDocumentNS.CraftingPathType.cut);
                    newDocument.WeldAttachedPathsOfType(CraftingDocumentNS.CraftingPathType.perforated_cut);
                    newDocument.ApplyLayoutForCutting(autoArrange: true, isFlipForReverse: true, isToTopLeft: false, materialSizeWidthInMm: arrangeWidth, materialSizeHeightInMm: arrangeHeight, isPortraitNotLandscape: IsPortraitNotLandscape(), SelectedMaterialColor: SelectedMaterialColor, MachineMaxCuttingWidthInMm: maxCuttingWidthInMm, isBoundryRequired: IsBoundryRectangleRequired(), isMatlessMaterial: IsMatlessMaterial(), isNewCommandsRequired: QuickWeld);
                    break;
            }

            // Reached only when dt is a value outside the named members, since every member has a
            // case; the result is then a welded clone with no layout applied.
            if(newDocument == null)
            {
                newDocument = _originalCraftingDocument.Clone();
                newDocument.WeldAttachedPathsOfType(CraftingDocumentNS.CraftingPathType.cut);
                newDocument.WeldAttachedPathsOfType(CraftingDocumentNS.CraftingPathType.perforated_cut);
            }

            foreach (var element in newDocument.Elements)
            {
                element.IsLocked = false;
                element.IsHidden = false;
            }
            IsInProgress = false;
            return newDocument;
        }

        /// <summary>
        /// Builds the list of documents for a split layout of the selected colour. Each pass clones
        /// the original, lays it out with ApplyLayoutForCuttingWithRearrange given
        /// elementsToRemove, and then appends every element of that pass's document to
        /// elementsToRemove, so the list grows and is handed to the next pass. The loop ends when
        /// IsSplitFinished reports true, and the document of that final pass is not added.
        /// </summary>
        private List<CraftingDocumentNS.ICraftingDocument> CreateDocumentForTypeRearrange(EDocumentType dt,List<CraftingDocumentNS.ICraftingDocumentElement> elementsToRemove)
        {
            var morePasses = true;
            var newDocuments = new List<CraftingDocumentNS.ICraftingDocument>();

            var count = 0;
            while (morePasses)
            {

                var QuickWeld = _preferences.Get("CommandsRequired", false);
                var maxCuttingWidthInMm = FindMachineMaxCuttingWidth(CraftingMachineSize);
                CraftingDocumentNS.ICraftingDocument newDocument = _originalCraftingDocument.Clone();

                // With flip on, the clone is first laid out flipped without arranging, before the
                // size checks and the rearranging layout below.
                if (FlipForReverseCutting)
                {
                    newDocument.WeldAttachedPathsOfType(CraftingDocumentNS.CraftingPathType.cut);
                    newDocument.WeldAttachedPathsOfType(CraftingDocumentNS.CraftingPathType.perforated_cut);
                    newDocument.ApplyLayoutForCutting(autoArrange: false, isFlipForReverse: true, isToTopLeft: false, materialSizeWidthInMm: MaterialSizeWidthInMm, materialSizeHeightInMm: MaterialSizeHeightInMm, isPortraitNotLandscape: IsPortraitNotLandscape(), SelectedMaterialColor: SelectedMaterialColor, MachineMaxCuttingWidthInMm: maxCuttingWidthInMm, isBoundryRequired: IsBoundryRectangleRequired(), isMatlessMaterial: IsMatlessMaterial(), isNewCommandsRequired: QuickWeld);
                }


                // Only fill and cutting leaves are measured against the piece size limits.
                var currentMaterialElements = newDocument.Elements.Where(x => {
                    if (x is CraftingDocumentNS.ICraftingElementLeaf leaf && leaf.Usage == CraftingDocumentNS.CraftingUsage.fill)
                    {
                        return true;
                    }
                   
                    if (x is CraftingDocumentNS.ICraftingElementLeaf leaf1 && leaf1.Usage == CraftingDocumentNS.CraftingUsage.cutting) {
                        return true;
                    }
                    return false;
                });

                // The usable area is the smaller of material and mat in each direction. With no
                // mat, CraftingMatWidthInMm and CraftingMatHeightInMm fall back to the material
                // size, so the material size is used.
                var newWidth = Math.Min(MaterialSizeWidthInMm, CraftingMatWidthInMm);
                var newHeight = Math.Min(MaterialSizeHeightInMm, CraftingMatHeightInMm);


                // Boundary limits derived from newHeight and newWidth. With a mat, the height
                // limit is newHeight - 3 - 5 and the width limit newWidth - 3 - 5; without one,
                // they are newHeight - MatlessMarginYValue - 3 and newWidth - MatlessMarginXValue
                // - 15. For example, on a 304.8 mm square mat both limits are 296.8.
                var _width = newHeight - 3;
                var _height = newHeight - MatlessMarginYValue;
                var cutLength = newWidth - 3;
                var cutLengthVariable = newWidth - MatlessMarginXValue;
                var boundaryMaxHeight = IsMatlessMaterial() ? _height - 3 : _width - 5;
                var boundaryMaxWidth = IsMatlessMaterial() ? cutLengthVariable - 15 : cutLength - 5;

                // A piece must also stay 5 inside the boundary limits. For example, with no mat,
                // 304.8 square material and margins of 18 and 12, the height limit is 304.8 - 18 -
                // 3 - 5 = 278.8 and the width limit 304.8 - 12 - 15 - 5 = 272.8.
                var maxPieceHeight = boundaryMaxHeight - 5;
                var maxPieceWidth = boundaryMaxWidth - 5;

                // Finds pieces of the selected colour that exceed the piece limits in either
                // direction, on their own or through their top-most attached group; colours are
                // compared as hex strings.
                var widthWithStrokeBiggerThanBlankWidth = currentMaterialElements.Where(x => (x.getElementHeight() > maxPieceHeight || x.getElementWidth() > maxPieceWidth ||  x.TopMostAttachedGroupElement().getElementHeight() > maxPieceHeight || x.TopMostAttachedGroupElement().getElementWidth() > maxPieceWidth  ) && (x.MaterialColor().Hex == SelectedMaterialColor.ToHex()));

                // An oversized piece, or more than 50 completed passes, abandons the split. The
                // method then returns a single unsplit document built by CreateDocumentForType for
                // dt and discards the documents gathered so far. count is checked before it is
                // incremented, so at most 51 rearranging passes run.
                if (widthWithStrokeBiggerThanBlankWidth.Count() > 0 || count > 50)
                {
                    newDocuments = new List<CraftingDocumentNS.ICraftingDocument>();
                    newDocuments.Add(CreateDocumentForType(dt));
                    morePasses = false;
                    return newDocuments;
                }
                newDocument.WeldAttachedPathsOfType(CraftingDocumentNS.CraftingPathType.cut);
                newDocument.WeldAttachedPathsOfType(CraftingDocumentNS.CraftingPathType.perforated_cut);
                // Lays out with autoArrange on and without flip, using the clamped size and the
                // mat key. elementsToRemove carries the elements placed by earlier passes, or by
                // earlier entries when DocumentsElementsArrange supplies the list.
                newDocument.ApplyLayoutForCuttingWithRearrange(autoArrange: true, isFlipForReverse: false, isToTopLeft: false, materialSizeWidthInMm: newWidth, materialSizeHeightInMm: newHeight, isPortraitNotLandscape: IsPortraitNotLandscape(), SelectedMaterialColor: SelectedMaterialColor, MachineMaxCuttingWidthInMm: maxCuttingWidthInMm, isBoundryRequired: IsBoundryRectangleRequired(), isMatlessMaterial: IsMatlessMaterial(), isNewCommandsRequired: QuickWeld, elementsToRemove: elementsToRemove, matName: SelectedCraftingMat.Key);

                count++;

                if (newDocument == null)
                {
                    newDocument = _originalCraftingDocument.Clone();
                    newDocument.WeldAttachedPathsOfType(CraftingDocumentNS.CraftingPathType.cut);
                    newDocument.WeldAttachedPathsOfType(CraftingDocumentNS.CraftingPathType.perforated_cut);
                }

                foreach (var element in newDocument.Elements)
                {
                    element.IsLocked = false;
                    element.IsHidden = false;
                }

                // Every element of this pass's document joins the exclusion list used by the next
                // pass.
                if (newDocument.Elements.Count() > 0)
                {
                    foreach (var t in newDocument.Elements)
                    {
                        elementsToRemove.Add(t);
                    }
                }

                // A finished split returns before this pass's document is added to the list.
                if (newDocument.IsSplitFinished())
                {
                    morePasses = false;
                    return newDocuments;
                }
                IsInProgress = false;
                newDocuments.Add(newDocument);
            }
            return newDocuments;
        }

        bool isInHelpMode;

        /// <summary>
        /// The setter also raises change for the two help button colours, which are derived from
        /// this value.
        /// </summary>
        public bool IsInHelpMode
        {
            get => isInHelpMode;
            set
            {
                SetProperty(ref isInHelpMode, value);
                RaisePropertyChanged(nameof(HelpButtonBackgroundColor));
                RaisePropertyChanged(nameof(HelpButtonIconColor));
            }
        }

        public ICommand ToggleHelpMode
        {
            get
            {
                return new Command(() => {
                    OnToggleHelpMode();
                });
            }
        }
        /// <summary>
        /// Entering help mode saves the print state and enables printing through OnHelpActivated.
        /// Leaving it here does not restore CanPrint; that happens in BumpEnabledButtons, which
        /// runs at the start of OnHelp.
        /// </summary>
        void OnToggleHelpMode()
        {
            IsInHelpMode = !IsInHelpMode;
            if (isInHelpMode)
            {
                OnHelpActivated();
            }
        }

        public Color HelpButtonBackgroundColor
        {
            get
            {
                if (IsInHelpMode)
                {
                    return AppColors.EmbroideryMenuButtonIconColor;
                }
                return AppColors.GetColor("PanelBackground");
            }
        }

        public Color HelpButtonIconColor
        {
            get
            {
                if (IsInHelpMode)
                {
                    return AppColors.EmbroideryMenuButtonActiveIconColor;
                }
                return AppColors.PrimaryTextColor;
            }
        }

        public ICommand HelpCommand
        {
            get
            {
                // canExecute follows IsInHelpMode, so help targets respond only while help mode is
                // on.
                return new Command<object>(async delegate (object helpViewID)
                    {
                        await OnHelp(helpViewID);
                    }
                    , canExecute: (o) => IsInHelpMode);
            }
        }

        /// <summary>
        /// Restores the saved print state before anything else, then ignores the second tap of a
        /// double tap. A HelpView.ID is turned into its name, a string is used as it is, and any
        /// other argument is ignored without leaving help mode.
        /// </summary>
        async Task OnHelp(object helpViewID)
        {
            BumpEnabledButtons();

            if (ClickHandler.Instance.IsDoubleClick())
                return;

            if (helpViewID is HelpView.ID theHelpID)
            {
                string sid1 = theHelpID.ToString();
                await Help(sid1);
                IsInHelpMode = false;
            }
            else if (helpViewID is string sid2)
            {
                await Help(sid2);
                IsInHelpMode = false;
            }

        }

        /// <summary>
        /// The toggle-help ID switches help mode instead of opening a page; every other ID opens
        /// HelpButtonDialog with that ID under IdUrlKey.
        /// </summary>
        async Task Help(string sid3)
        {
            if (sid3 == HelpView.ID.not_a_helpid_toggle_help_mode.ToString())
                OnToggleHelpMode();
            else
                await _navigationService.NavigateAsync(nameof(HelpButtonDialog), new Dictionary<string, object>
                    {{HelpButtonDialogViewModel.IdUrlKey, sid3}});
        }


        /// <summary>
        /// Value of _canPrint saved by OnHelpActivated and written back by BumpEnabledButtons.
        /// </summary>
        bool PrintButtonEnabledStatus;


        void OnHelpActivated()
        {
            // Saves the raw field and then asks CanPrint to turn on. The CanPrint setter ignores
            // that request while the document has a capture mat guide.
            PrintButtonEnabledStatus = _canPrint;
            CanPrint = true;
        }

        void BumpEnabledButtons()
        {
            // in help mode, certain buttons are enabled, so that imp can learn what they do.
            // but they should not actually be enabled - should use their state when help mode was activated.
            CanPrint = PrintButtonEnabledStatus;
        }
        #region Materials

        /// <summary>
        /// Rebuilds Materials with one entry per distinct material colour found in the current
        /// document's cutting leaves and fill paths. It sets each entry's icons and flags from the
        /// kinds of path that use its colour and gives each entry its own no_arrange_to_top
        /// document. The first entry is selected before the loop, so those documents are built with
        /// its mat, size and colour, and it is selected again afterwards so its new state is
        /// loaded.
        /// </summary>
        public void PopulateMaterials()
        {
            Materials.Clear();

            #region Get All Materials

            // Reading CurrentCraftingDocument here can itself build a document.
            if (CurrentCraftingDocument == null)
            {
                return;
            }

            // Cutting leaves, each paired with its material colour from MaterialColor().
            IEnumerable<(CraftingDocumentNS.ICraftingDocumentElement Element, CraftingDocumentNS.CraftingDocumentRGB MaterialHex)>
                svgColors = from x in CurrentCraftingDocument.Elements
                            where x is CraftingDocumentNS.ICraftingElementLeaf leaf && leaf.Usage == CraftingDocumentNS.CraftingUsage.cutting
                            select (x, x.MaterialColor());

            // Fill leaves that are path elements, each paired with the path's MaterialColor
            // property.
            RenderPath fillColors = from x
                                    in CurrentCraftingDocument.Elements.Where(x => IsFillLeaf(x))
                                        .Where(x => x is CraftingDocumentNS.ICraftingDocumentPathElement)
                                        .Select(x => x as CraftingDocumentNS.ICraftingDocumentPathElement)
                                    select (x, x.MaterialColor);

            // OrderBy puts '#ffffff' first, because false sorts before true, and Distinct keeps
            // the first occurrence, so white, when present, becomes entry 1. For example, red,
            // white, red gives white then red.
            IEnumerable<CraftingDocumentNS.CraftingDocumentRGB> materialColors = svgColors.Select(x => x.MaterialHex).Concat(fillColors.Select(x => x.MaterialHex))
                .OrderBy(x => x.Hex != "#ffffff")
                .Distinct();

            #endregion

            #region Create CraftingProjectMaterialItem for each material

            // Indexes start at 1 to match SelectedMaterialPosition and the Index - 1 list lookups.
            int count = 1;
            foreach (CraftingDocumentNS.CraftingDocumentRGB material in materialColors)
            {
                CraftingProjectMaterialItem materialItem = new CraftingProjectMaterialElement
                {
                    Index = count++,
                    MaterialColor = Color.FromArgb(material.Hex),
                    IsAllPathElementForCutting = true,
                    IsSelected = false,
                    CraftingMaterialColorSettings = _defaultCraftingMaterialSettings
                };

                Materials.Add(materialItem);
            }

            // Colours of fill paths grouped by path type; each group drives one icon and one flag
            // below.
            IEnumerable<CraftingDocumentNS.CraftingDocumentRGB> printableMaterials = from x in fillColors where x.Element.PathType == CraftingDocumentNS.CraftingPathType.fill select x.Element.MaterialColor;
            IEnumerable<CraftingDocumentNS.CraftingDocumentRGB> debossMaterials = from x in fillColors where x.Element.PathType == CraftingDocumentNS.CraftingPathType.deboss select x.Element.MaterialColor;
            IEnumerable<CraftingDocumentNS.CraftingDocumentRGB> scoreMaterials = from x in fillColors where x.Element.PathType == CraftingDocumentNS.CraftingPathType.score select x.Element.MaterialColor;
            IEnumerable<CraftingDocumentNS.CraftingDocumentRGB> engraveMaterials = from x in fillColors where x.Element.PathType == CraftingDocumentNS.CraftingPathType.engrave select x.Element.MaterialColor;
            IEnumerable<CraftingDocumentNS.CraftingDocumentRGB> cutMaterials = from x in fillColors where x.Element.PathType == CraftingDocumentNS.CraftingPathType.cut select x.Element.MaterialColor;
            IEnumerable<CraftingDocumentNS.CraftingDocumentRGB> perforatedCutMaterials = from x in fillColors where x.Element.PathType == CraftingDocumentNS.CraftingPathType.perforated_cut select x.Element.MaterialColor;

            // At least one colour is required; with none, ElementAt(0) throws
            // ArgumentOutOfRangeException.
            OnSelectItemCommand(Materials.ElementAt(0));

            foreach (CraftingProjectMaterialItem materialItem in Materials)
            {
                // Icon slot counter: each matching path kind takes the next slot through SetIcon.
                int index = 0;

                CraftingDocumentNS.CraftingDocumentRGB material = CraftingDocumentNS.CraftingDocumentRGB.FromHex(materialItem.MaterialColor.ToHex());

                // The average of the three channels picks the icon colour: above 128 gives the
                // LightPrimaryTextColor entry, and anything else gives DarkPrimaryTextColor. For
                // example, #ffffff averages 255 and #404040 averages 64.
                int averageColor = (material.r + material.g + material.b) / 3;
                materialItem.MaterialIconColor = averageColor > 128 ? AppColors.GetColor("LightPrimaryTextColor") : AppColors.GetColor("DarkPrimaryTextColor");

                // A colour used by cutting leaves gets the print icon and is marked as containing
                // printable paths.
                if (svgColors.Select(x => x.MaterialHex).Contains(material))
                {
                    materialItem.SetIcon(index++, FontIcons.Tab_print);
                    materialItem.ContainsPathsToPrint = true;
                    materialItem.IsAllPathElementForCutting = false;
                }

                if (printableMaterials.Contains(material))
                {
                    materialItem.SetIcon(index++, FontIcons.Tab_pen);
                    materialItem.ContainsPathsToSendToCutter = true;
                    materialItem.IsAllPathElementForCutting = false;
                }

                if (debossMaterials.Contains(material))
                {
                    materialItem.SetIcon(index++, FontIcons.Tab_deboss);
                    materialItem.ContainsPathsToSendToCutter = true;
                    materialItem.IsAllPathElementForCutting = false;
                }

                if (scoreMaterials.Contains(material))
                {
                    materialItem.SetIcon(index++, FontIcons.Tab_score);
                    materialItem.ContainsPathsToSendToCutter = true;
                    materialItem.IsAllPathElementForCutting = false;
                }

                if (engraveMaterials.Contains(material))
                {
                    materialItem.SetIcon(index++, FontIcons.Tab_engrave);
                    materialItem.ContainsPathsToSendToCutter = true;
                    materialItem.IsAllPathElementForCutting = false;
                }

                // cut paths set the cutter flag but, unlike the other kinds, leave
                // IsAllPathElementForCutting as it is.
                if (cutMaterials.Contains(material))
                {
                    materialItem.SetIcon(index++, FontIcons.Tab_cut);
                    materialItem.ContainsPathsToSendToCutter = true;
                }

                if (perforatedCutMaterials.Contains(material))
                {
                    materialItem.SetIcon(index++, FontIcons.Tab_perforated_cut);
                    materialItem.ContainsPathsToSendToCutter = true;
                    materialItem.IsAllPathElementForCutting = false;
                }

                // Each entry gets its own no_arrange_to_top document and ArrangeCutPieces 2 in its
                // settings, the value that matches that type.
                var document = CreateDocumentForType(EDocumentType.no_arrange_to_top);
                materialItem.CurrentDocument = document;
                materialItem.EDocumentType = EDocumentType.no_arrange_to_top;

                materialItem.CraftingMaterialColorSettings = _defaultCraftingMaterialSettings;
                materialItem.CraftingMaterialColorSettings.ArrangeCutPieces = 2;
            }
            OnSelectItemCommand(Materials.ElementAt(0));
            #endregion
        }

        /// <summary>
        /// Clears the manual-arrange flag in the selected entry's settings; nothing happens when no
        /// entry is selected.
        /// </summary>
        void ResetMaterialsArrangeManually()
        {
            if (SelectedCraftingProjectMaterialItem == null)
            {
                return;
            }
            SelectedCraftingProjectMaterialItem.CraftingMaterialColorSettings.ArrangeManually = false;
        }

        /// <summary>
        /// Loads settings into the bound properties. When an item is given, they come from the list
        /// entry of SelectedCraftingProjectMaterialItem; otherwise they come from
        /// _defaultCraftingMaterialSettings with ArrangeCutPieces forced to 2. The mat, material
        /// and size keys in the settings must exist in the item lists, because the looked-up items
        /// are dereferenced.
        /// </summary>
        void GetSelectedMaterialSettings(CraftingProjectMaterialItem selectedMaterialItem)
        {
            var wasNoItem = true;
            CraftingMaterialColorSettings settings = _defaultCraftingMaterialSettings;
            if (selectedMaterialItem != null)
            {
                // Reads through SelectedCraftingProjectMaterialItem rather than the argument, so
                // callers set that property first.
                settings = Materials.ElementAt(SelectedCraftingProjectMaterialItem.Index - 1).CraftingMaterialColorSettings;
                wasNoItem = false;
            }
            SelectedCraftingMat = CraftingMatItems.FirstOrDefault(x => x.Key == settings.CraftingMat);
            CraftingMatIcon = SelectedCraftingMat.MatIcon;
            CraftingMatImage = SelectedCraftingMat.MatImage;
            SelectedCraftingMaterial = CraftingMaterialItems.FirstOrDefault(x => x.Key == settings.MaterialKey);
            SelectedMaterialSize = MaterialSizeItems.FirstOrDefault(x => x.Key == settings.MaterialSize);
            ArrangeCutPieces = settings.ArrangeCutPieces;
            ManualSwitch = settings.ArrangeManually;
            FamilyKey = settings.FamilyKey;
            if (wasNoItem)
            {
                ArrangeCutPieces = 2;
            }
            QuickWeld = settings.QuickWeld;
            FlipForReverseCutting = settings.FlipForReverseCutting;
            MaterialSizeWidthInMm = settings.MaterialSizeWidthInMm;
            MaterialSizeHeightInMm = settings.MaterialSizeHeightInMm;

            // A named size replaces the stored dimensions with its own; only 'custom' keeps the
            // stored width and height.
            if (SelectedMaterialSize.Key != "custom")
            {
                MaterialSizeWidthInMm = SelectedMaterialSize.WidthInMm;
                MaterialSizeHeightInMm = SelectedMaterialSize.HeightInMm;
            }

            // Passing false only updates whether the flip option is offered; it never switches
            // flip on here.
            UpdateAutomaticallyFlipForReverseCutting(false);
            ResetSelectedRectangle();
        }
        /// <summary>
        /// Offers the flip option only for materials whose CutReverse is 'yes'; with isEnabled true
        /// it also turns flip on for those materials. It never turns flip off.
        /// </summary>
        void UpdateAutomaticallyFlipForReverseCutting(bool isEnabled)
        {
            var isCheckBoxEnabled = false;
                if (SelectedCraftingMaterial.CutReverse == "yes")
                {
                    if (isEnabled)
                    {
                        FlipForReverseCutting = true;
                    }
                    isCheckBoxEnabled = true;
                }
            FlipForReverseCuttingAutomaticallyEnabled = isCheckBoxEnabled;
        }

        /// <summary>
        /// Bumping the counter raises a property change that the preview can react to.
        /// </summary>
        void ResetSelectedRectangle()
        {
            PreviewResetSelectionCounter++;
        }

        /// <summary>
        /// Snapshots the bound mat, material, size, arrange, weld, flip and dimension values into a
        /// new settings object and stores it on the selected entry and on its list entry. Nothing
        /// happens when either the argument or the selection is null; the argument is used only for
        /// that check.
        /// </summary>
        void SetSelectedMaterialSettings(CraftingProjectMaterialItem materialItem)
        {
            if (materialItem == null || SelectedCraftingProjectMaterialItem == null)
            {
                return;
            }
            CraftingMaterialColorSettings settings = new CraftingMaterialColorSettings()
            { 
                CraftingMat = SelectedCraftingMat.Key,
                MaterialKey = SelectedCraftingMaterial.Key,
                MaterialSize = SelectedMaterialSize.Key,
                ArrangeCutPieces = ArrangeCutPieces,
                ArrangeManually = ManualSwitch,
                QuickWeld = QuickWeld,
                FlipForReverseCutting = FlipForReverseCutting,
                MaterialSizeWidthInMm = MaterialSizeWidthInMm,
                MaterialSizeHeightInMm = MaterialSizeHeightInMm
                , FamilyKey = FamilyKey
            };
            SelectedCraftingProjectMaterialItem.CraftingMaterialColorSettings = settings;

            if (Materials.ElementAt(SelectedCraftingProjectMaterialItem.Index - 1) != null)
            {
                Materials.ElementAt(SelectedCraftingProjectMaterialItem.Index - 1).CraftingMaterialColorSettings = settings;
            }
        }

        /// <summary>
        /// Points the default settings at the custom size, then fits them to the mat. With no mat,
        /// the width becomes 304.8, or 609.6 on a 24-inch machine, and the height is kept. With a
        /// mat, both dimensions come from the mat, and a named size with the same dimensions
        /// replaces the custom key; for example, a 304.8 by 304.8 mat selects '12-inch-by-12-inch'.
        /// </summary>
        void FitMaterialInCraftingMat(CraftingMatItem craftingMat, CraftingMachineSize machineSize)
        {
            _defaultCraftingMaterialSettings.MaterialSize = CustomMaterialSize.Key;
            if (craftingMat == null || craftingMat.Key == CraftingMatItem.keyMatNone)
            {
                _defaultCraftingMaterialSettings.MaterialSizeWidthInMm = 304.8f;
                if (machineSize == CraftingMachineSize._24inch)
                {
                    _defaultCraftingMaterialSettings.MaterialSizeWidthInMm = 609.6f;
                }
                return;
            }
            _defaultCraftingMaterialSettings.MaterialSizeWidthInMm = craftingMat.WidthInMm;
            _defaultCraftingMaterialSettings.MaterialSizeHeightInMm = craftingMat.HeightInMm;

            MaterialSizeItem item = MaterialSizeItems.FirstOrDefault(x => x.WidthInMm == craftingMat.WidthInMm && x.HeightInMm == craftingMat.HeightInMm);
            if (item != null)
            {
                _defaultCraftingMaterialSettings.MaterialSize = item.Key;
            }
        }

        private CraftingMaterialColorSettings _craftingProjectSettings = new();

        /// <summary>
        /// Shows the localized connection error with an OK button; OnSendToCutter calls it for each
        /// failed connection step.
        /// </summary>
        async Task DisplayCouldntConnectError()
        {
            await _dialog.DisplayAlertAsync("Crafting Project", _i18n.GetString2(LanguageKeys.crafting_project_error_message, "Cannot establish a connection to your machine. Please check the connection and try again later."),
            _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
        }

        /// <summary>
        /// Set by the margin checks inside AnyElementOutside to whether the pieces fit the margin
        /// rectangle. CheckIfIsInBounds reads it after calling AnyElementOutside to choose its
        /// message.
        /// </summary>
        public bool IsOutSideBoundry { get; set; }

        public ObservableCollection<CraftingProjectMaterialItem> Materials
        {
            get => _materials;
            set => SetProperty(ref _materials, value);
        }
        /// <summary>
        /// The localized 'Batches' title followed by the entry count, such as 'Batches (3)'. The
        /// constructor raises its change whenever the initial Materials collection changes.
        /// </summary>
        public string MaterialCount
        {
            get => _i18n.GetString2(LanguageKeys.batches_title, "Batches") + " (" + _materials.Count.ToString() + ")";
        }

        public ICollection<string> CraftingMachineItems { get; set; }

        public string SelectedCraftingMachine { get; set; }

        public ICollection<CraftingMatItem> CraftingMatItems { get; set; }

        CraftingMatItem _selectedCraftingMat;

        public CraftingMatItem SelectedCraftingMat
        {
            get => _selectedCraftingMat;
            set => SetProperty(ref _selectedCraftingMat, value);
        }

        public CraftingMatItem PreviousCraftingMat
        {
            get => _previousCraftingMat;
            set => SetProperty(ref _previousCraftingMat, value);
        }

        internal CraftProjectTouchMode _craftProjectTouchMode;
        internal CraftProjectTouchMode CraftProjectTouchMode
        {
            get => _craftProjectTouchMode;
            set => SetProperty(ref _craftProjectTouchMode, value);
        }

        string _craftingMatText;

        public string CraftingMatText
        {
            get => _craftingMatText;
            set => SetProperty(ref _craftingMatText, value);
        }

        string _craftingMatIcon;

        public string CraftingMatIcon
        {
            get => _craftingMatIcon;
            set => SetProperty(ref _craftingMatIcon, value);
        }

        string _craftingMatImage;

        public string CraftingMatImage
        {
            get => _craftingMatImage;
            set => SetProperty(ref _craftingMatImage, value);
        }

        public bool _isCtrlBtnPressed;

        public bool IsCtrlBtnPressed
        {
            get => _isCtrlBtnPressed;
            set => SetProperty(ref _isCtrlBtnPressed, value);
        }

        public bool _isInProgress;
        public bool IsInProgress
        {
            get => _isInProgress;
            set => SetProperty(ref _isInProgress, value);
        }
        #endregion

        #region Prepare Project
        private CraftingMatItem _previousCraftingMat;

        Color _checkBoxColor;
        public Color CheckBoxColor
        {
            get => _checkBoxColor;
            set => SetProperty(ref _checkBoxColor, value);
        }

        /// <summary>
        /// Mat width when a mat is chosen; with no mat, or no mat selected yet, the material width
        /// stands in. CraftingMatHeightInMm below follows the same rule.
        /// </summary>
        public float CraftingMatWidthInMm
        {
            get
            {
                if (SelectedCraftingMat != null && SelectedCraftingMat.Key != "no-cutting-mat")
                {
                    return SelectedCraftingMat.WidthInMm;
                }
                return MaterialSizeWidthInMm;
            }
        }

        public float CraftingMatHeightInMm
        {
            get
            {
                if (SelectedCraftingMat != null && SelectedCraftingMat.Key != "no-cutting-mat")
                {
                    return SelectedCraftingMat.HeightInMm;
                }
                return MaterialSizeHeightInMm;
            }
        }

        int _arrangeCutPieces = -1; // 0=>Arrange, 1=> NotArrange, 2=> Not Arrange & move to Top left

        public int ArrangeCutPieces
        {
            get => _arrangeCutPieces;
            set => SetProperty(ref _arrangeCutPieces, value);
        }

        bool _manualSwitch;

        public bool ManualSwitch
        {
            get => _manualSwitch;
            set => SetProperty(ref _manualSwitch, value);
        }

        bool _moveToTopSwitch;

        public bool MoveToTopSwitch
        {
            get => _moveToTopSwitch;
            set { SetProperty(ref _moveToTopSwitch, value); }
        }

        bool _quickWeld = true;

        public bool QuickWeld
        {
            get => _quickWeld;
            set => SetProperty(ref _quickWeld, value);
        }

        bool _flipForReverseCutting;

        public bool FlipForReverseCutting
        {
            get => _flipForReverseCutting;
            set => SetProperty(ref _flipForReverseCutting, value);
        }

        bool _flipForReverseCuttingAutomaticallyEnabled;
        public bool FlipForReverseCuttingAutomaticallyEnabled
        {
            get => _flipForReverseCuttingAutomaticallyEnabled;
            set => SetProperty(ref _flipForReverseCuttingAutomaticallyEnabled, value);
        }

        bool _canFlipForReverseCutting = true;

        public bool CanFlipForReverseCutting
        {
            get => _canFlipForReverseCutting;
            set => SetProperty(ref _canFlipForReverseCutting, value);
        }

        bool _hasSelection;
        /// <summary>
        /// The setter stores the value without raising a change notification.
        /// </summary>
        public bool HasSelection
        {
            get => _hasSelection;
            set => _hasSelection = value;
        }

        public bool _isElementUpdated;
        public bool IsElementUpdated
        {
            get => _isElementUpdated;
            set => SetProperty(ref _isElementUpdated, value);
        }

        public bool _isValuesUpdated;
        public bool IsValuesUpdated
        {
            get => _isValuesUpdated;
            set => SetProperty(ref _isValuesUpdated, value);
        }

        public CraftingProjectMaterialItem _selectedCraftingProjectMaterialItem;
        public CraftingProjectMaterialItem SelectedCraftingProjectMaterialItem
        {
            get => _selectedCraftingProjectMaterialItem;
            set => SetProperty(ref _selectedCraftingProjectMaterialItem, value);
        }

        bool _hasCaptureMatGuide;

        /// <summary>
        /// The setter raises change only for IsCaptureMatGuideNotAvailable, so InitializeAsync
        /// raises HasCaptureMatGuide itself.
        /// </summary>
        public bool HasCaptureMatGuide
        {
            get => _hasCaptureMatGuide;
            set
            {
                _hasCaptureMatGuide = value;
                OnPropertyChanged(nameof(IsCaptureMatGuideNotAvailable));
            }
        }

        /// <summary>
        /// Used as canExecute by the cut-pieces, mat, size, manual and move-to-top commands, so
        /// those commands are disabled while the document holds a capture mat guide.
        /// </summary>
        public bool IsCaptureMatGuideNotAvailable
        {
            get => !HasCaptureMatGuide;
        }

        CraftingDocumentNS.ICraftingDocumentImageElement _capturedmatImage;
        public CraftingDocumentNS.ICraftingDocumentImageElement CapturedmatImage
        {
            get => _capturedmatImage;
            set => SetProperty(ref _capturedmatImage, value);
        }
        #endregion
        /// <summary>
        /// Normalises the two box-selection corners into a rectangle, or returns null when there is
        /// no selection. For example, (10, 50) and (30, 20) give left 10, top 20, right 30 and
        /// bottom 50.
        /// </summary>
        public SKRect? RectForBoxSelect()
        {
            if (zoomToRectanglePoints.HasValue)
            {
                (SKPoint, SKPoint) t = zoomToRectanglePoints.Value;
                    return new SKRect(
                        Math.Min(t.Item1.X, t.Item2.X), Math.Min(t.Item1.Y, t.Item2.Y),
                        Math.Max(t.Item1.X, t.Item2.X), Math.Max(t.Item1.Y, t.Item2.Y));
            }
            return null;
        }

        #region Events
        /// <summary>
        /// BumpPrintElements reads CurrentCraftingDocument, which rebuilds the selected entry for
        /// the new flip state before the preview redraws.
        /// </summary>
        public void OnFlipForReverseCuttingToggled()
        {
            ResetSelectedRectangle();
            BumpPrintElements();
            PreviewRedrawCounter++;
        }

        public void OnManualSwitchToggled()
        {
            if (ManualSwitch)
            {
                ResetMaterialsArrangeManually();
            }
            BumpPrintElements();
            PreviewResetSelectionCounter++;
            PreviewRedrawCounter++;
        }

        /// <summary>
        /// Switches to layout value 2 and re-allows flip, then runs the manual-switch handling,
        /// which bumps and redraws a second time.
        /// </summary>
        public void OnMoveToTopSwitchToggled()
        {
            CanFlipForReverseCutting = true;
            ArrangeCutPieces = 2;
            BumpPrintElements();
            PreviewRedrawCounter++;
            OnManualSwitchToggled();
        }

        #endregion

        private CraftingMaterialItem _selectedCraftingMaterial;

        public ICollection<CraftingMaterialItem> CraftingMaterialItems { get; set; }

        public CraftingMaterialItem SelectedCraftingMaterial
        {
            get => _selectedCraftingMaterial;
            set => SetProperty(ref _selectedCraftingMaterial, value);
        }
        public ICollection<MaterialSizeItem> MaterialSizeItems { get; set; }

        MaterialSizeItem _selectedMaterialSize;

        public MaterialSizeItem SelectedMaterialSize
        {
            get => _selectedMaterialSize;
            set => SetProperty(ref _selectedMaterialSize, value);
        }



        Color _selectedMaterialColor;
        public Color SelectedMaterialColor
        {
            get => _selectedMaterialColor;
            set => SetProperty(ref _selectedMaterialColor, value);
        }
        float _materialSizeWidthInMm;
        public float MaterialSizeWidthInMm
        {
            get => _materialSizeWidthInMm;
            set => SetProperty(ref _materialSizeWidthInMm, value);
        }
        float _materialSizeHeightInMm;
        public float MaterialSizeHeightInMm
        {
            get => _materialSizeHeightInMm;
            set => SetProperty(ref _materialSizeHeightInMm, value);
        }

        public bool _canPrint;
        /// <summary>
        /// A request to turn printing on is ignored while the document has a capture mat guide;
        /// turning it off always applies.
        /// </summary>
        public bool CanPrint
        {
            get
            {
                return _canPrint;
            }
            set
            {
                if (value && !IsCaptureMatGuideNotAvailable)
                {
                    // Dont do anything intentially
                }
                else
                {
                    SetProperty(ref _canPrint, value);
                }
            }
        }

        public bool _canSendToCutter;
        public bool CanSendToCutter
        {
            get => _canSendToCutter;
            set => SetProperty(ref _canSendToCutter, value);
        }
        public List<CraftingMaterialSettings> AllMaterials { get; set; }

        int _previewZoomCounter;
        public int PreviewZoomCounter
        {
            get => _previewZoomCounter;
            set => SetProperty(ref _previewZoomCounter, value);
        }

        int _previewRedrawCounter;
        public int PreviewRedrawCounter
        {
            get => _previewRedrawCounter;
            set => SetProperty(ref _previewRedrawCounter, value);
        }
        public int PreviewResetSelectionCounter
        {
            get => _previewRedrawCounter;
            set => SetProperty(ref _previewRedrawCounter, value);
        }

        SKMatrix _drawMatrix = SKMatrix.Empty;

        public SKMatrix DrawMatrix
        {
            get => _drawMatrix;
            set => SetProperty(ref _drawMatrix, value);
        }

        public const float MarginValue = 3f;
        /// <summary>
        /// Top margin base for the rectangle check; boundsWithRectangleObject sets it to 5 when the
        /// 'CommandsRequired' preference is on and to 12 otherwise.
        /// </summary>
        public float HalfInchMarginValue = 5f;
        /// <summary>
        /// Matless margins read by CreateDocumentForTypeRearrange. boundsWithRectangleObjectMatles
        /// resets them to 18 and 12 with 'CommandsRequired' on, or to 26 and 15 with it off, so
        /// running a bounds check changes later split limits.
        /// </summary>
        public float MatlessMarginYValue = 18f;
        public float MatlessMarginXValue = 12f;

        bool _isAllPathElementForCutting;

        public bool IsAllPathElementForCutting
        {
            get => _isAllPathElementForCutting;
            set => SetProperty(ref _isAllPathElementForCutting, value);
        }

        public ICommand CloseCraftingProject
        {
            get
            {
                return new Command(() =>
                {
                    OnCloseCraftingProject();
                });
            }
        }

        public ICommand SelectItemCommand
        {
            get
            {
                return new Command<CraftingProjectMaterialItem>((craftingProjectMaterial) => OnSelectItemCommand(craftingProjectMaterial));
            }
        }

        public ICommand SendToCutter
        {
            get
            {
                return new Command(async () =>
                {
                    await OnSendToCutter();
                });
            }
        }

        public IAsyncRelayCommand ShowMaterialOption
        {
            get
            {
                return new AsyncRelayCommand(() => OnShowMaterialOption());
            }
        }

        /// <summary>
        /// Each read makes a new command, whose canExecute is evaluated against
        /// IsCaptureMatGuideNotAvailable.
        /// </summary>
        public ICommand CutPiecesCommand
        {
            get
            {
                return new Command<int>((cutPieces) => OnCutPiecesCommand(cutPieces), canExecute: cutPieces => IsCaptureMatGuideNotAvailable);
            }
        }

        public IAsyncRelayCommand ShowMatOptions
        {
            get
            {
                return new AsyncRelayCommand(() => OnShowMatoptions(), canExecute: () => IsCaptureMatGuideNotAvailable);
            }
        }

        public IAsyncRelayCommand ShowMaterialSizeOption
        {
            get
            {
                return new AsyncRelayCommand(() => OnShowMaterialSizeOption(), canExecute: () => IsCaptureMatGuideNotAvailable);
            }
        }

        public ICommand ToggleManualSwitch
        {
            get
            {
                return new Command(() => OnManualSwitchToggled(), canExecute: () => IsCaptureMatGuideNotAvailable);
            }
        }

        public ICommand ToggleMoveToTop
        {
            get
            {
                return new Command(() => OnMoveToTopSwitchToggled(), canExecute: () => IsCaptureMatGuideNotAvailable);
            }
        }

        /// <summary>
        /// Applies a layout choice. For 0, the flip option is turned off on a worker thread and the
        /// progress flag is raised on the main thread; other values re-allow flip. Setting
        /// ArrangeCutPieces changes DocumentType, and the following BumpPrintElements calls read
        /// CurrentCraftingDocument, which rebuilds or splits the selected entry.
        /// </summary>
        async void OnCutPiecesCommand(int cutPieces)
        {

            if (cutPieces == 0)
            {
                await Task.Run(() =>
                {
                    CanFlipForReverseCutting = false;
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        IsInProgress = true;
                    });
                });
            }
            else {
                CanFlipForReverseCutting = true;
            }
            ManualSwitch = true;
            ArrangeCutPieces = cutPieces;
            HandleArrangeCutPieces();
            OnManualSwitchToggled();
            BumpPrintElements();
            PreviewResetSelectionCounter++;
            PreviewRedrawCounter++;
        }

        private void RedrawCraftingDocument()
        {
            var maxCuttingWidthInMm = FindMachineMaxCuttingWidth(CraftingMachineSize);
            var newDocument = _originalCraftingDocument.Clone();
            newDocument.WeldAttachedPathsOfType(CraftingDocumentNS.CraftingPathType.cut);
            newDocument.WeldAttachedPathsOfType(CraftingDocumentNS.CraftingPathType.perforated_cut);

            newDocument.ApplyLayoutForCutting(autoArrange: false, isFlipForReverse: false, isToTopLeft: false, materialSizeWidthInMm: MaterialSizeWidthInMm, materialSizeHeightInMm: MaterialSizeHeightInMm, isPortraitNotLandscape: this.IsPortraitNotLandscape(), SelectedMaterialColor: SelectedMaterialColor, MachineMaxCuttingWidthInMm: maxCuttingWidthInMm, isBoundryRequired: IsBoundryRectangleRequired(), isMatlessMaterial: false, isNewCommandsRequired: false);
        }

        /// <summary>
        /// Wires up the services, builds the fixed mat list, material size list and single machine
        /// name, and points CraftingMaterialItems at FilteredMaterials, which is still empty until
        /// InitializeAsync fills it.
        /// </summary>
        public CraftingProjectViewModel(IAnalytics analytics, II18n i18n, IPreferences preferences, ICraftingMaterialsService craftingMaterials, INavigationService navigationService, IPageDialogService dialog, ICanvasTransformService canvasTransformService, IMomentoUsbFactory usbFactory) : base(analytics)
        {
            // Keeps MaterialCount current; the handler is attached to the collection held at
            // construction.
            _materials.CollectionChanged += (object s, NotifyCollectionChangedEventArgs e) =>
            {
                OnPropertyChanged(nameof(MaterialCount));
            };
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
            {
                _usbFactory = usbFactory;
            }
            _i18n = i18n;
            _preferences = preferences;
            _craftingMaterials = craftingMaterials;
            _navigationService = navigationService;
            _dialog = dialog;
            _canvasTransformService = canvasTransformService;

            var machineName = "Machine 1";
            CraftingMachineItems = new string[] { machineName };
            // Mat dimensions are in millimetres, where 304.8 is 12 inches and 609.6 is 24; the
            // no-mat entry uses -1 for both.
            CraftingMatItems = new CraftingMatItem[]
            {
                new CraftingMatItem(CraftingMatItem.keyMat24InchBy12InchLandscape, 304.8f, 609.6f, FontIcons.Label_mat_24x12_ls, "Mat_24x12_Ls", _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_24_inch_landscape, "12\" x 24\" Landscape")),
                new CraftingMatItem(CraftingMatItem.keyMat24InchBy12InchPortrait, 609.6f, 304.8f, FontIcons.Label_mat_24x12_pt, "Mat_24x12_Pt", _i18n.GetString2(LanguageKeys.crafting_project_mat_24_inch_by_12_inch_portrait, "24\" x 12\" Portrait")),
                new CraftingMatItem(CraftingMatItem.keyMat12InchBy12Inch, 304.8f, 304.8f, FontIcons.Label_mat_12x12, "Mat_12x12", _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_12_inch, "12\" x 12\"")),
                new CraftingMatItem(CraftingMatItem.keyMat24InchBy24Inch, 609.6f, 609.6f, FontIcons.Label_mat_24x24, "Mat_24x24", _i18n.GetString2(LanguageKeys.crafting_project_mat_24_inch_by_24_inch, "24\" x 24\"")),
                new CraftingMatItem(CraftingMatItem.keyMatNone, -1f, -1f, FontIcons.None, "", _i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat"))
            };
            CustomMaterialSize = new MaterialSizeItem("custom", -1f, -1f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_custom, "Custom"));
            // The custom entry is listed first and carries -1 for both dimensions.
            // GetSelectedMaterialSettings and OnMaterialSizeChanged copy a named entry's WidthInMm
            // and HeightInMm into the bound size.
            MaterialSizeItems = new MaterialSizeItem[]
            {
                CustomMaterialSize,
                new MaterialSizeItem("12-inch-by-24-inch", 304.8f, 609.6f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_12_inch_by_24_inch, "12â€\u009D x 24â€\u009D")),
                new MaterialSizeItem("24-inch-by-12-inch", 609.6f, 304.8f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_24_inch_by_12_inch, "24â€\u009D x 12â€\u009D")),
                new MaterialSizeItem("12-inch-by-12-inch", 304.8f, 304.8f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_12_inch_by_12_inch, "12\" x 12\"")),
                new MaterialSizeItem("24-inch-by-24-inch", 609.6f, 609.6f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_24_inch_by_24_inch, "24â€\u009D x 24â€\u009D")),
                new MaterialSizeItem("18-inch-by-21-inch", 457.2f, 533.4f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_18_inch_by_21_inch, "18\" x 21\" (Fat Quarter)")),
                new MaterialSizeItem("letter-portrait", 279.4f, 215.9f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_letter_portrait, "Letter - Portrait")),
                new MaterialSizeItem("letter-landscape", 215.9f, 279.4f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_letter_landscape, "Letter - Landscape")),
                new MaterialSizeItem("legal-portrait", 355.6f, 215.9f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_legal_portrait, "Legal - Portrait")),
                new MaterialSizeItem("legal-landscape", 215.9f, 355.6f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_legal_landscape, "Legal - Landscape")),
                new MaterialSizeItem("tabloid-portrait", 431.8f, 279.4f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_tabloid_portrait, "Tabloid - Portrait")),
                new MaterialSizeItem("tabloid-landscape", 279.4f, 431.8f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_tabloid_landscape, "Tabloid - Landscape")),
                new MaterialSizeItem("a3-portrait", 420f, 297f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_a3_portrait, "A3 - Portrait")),
                new MaterialSizeItem("a3-landscape", 297f, 420f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_a3_landscape, "A3 - Landscape")),
                new MaterialSizeItem("a4-portrait", 297f, 210f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_a4_portrait, "A4 - Portrait")),
                new MaterialSizeItem("a4-landscape", 210f, 297f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_a4_landscape, "A4 - Landscape")),
                new MaterialSizeItem("a5-portrait", 210f, 148f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_a5_portrait, "A5 - Portrait")),
                new MaterialSizeItem("a5-landscape", 148f, 210f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_a5_landscape, "A5 - Landscape"))
            };
            CraftingMaterialItems = FilteredMaterials;
            SelectedCraftingMachine = machineName;
            MoveToTopSwitch = true;
        }

        /// <summary>
        /// Size of the chosen machine, or 12-inch when no machine or no size is known.
        /// </summary>
        private CraftingMachineSize CraftingMachineSize
        {
            get
            {
                return CraftingMachine?.MachineSize ?? CraftingMachineSize._12inch;
            }
        }

        private CraftingMachinesItem CraftingMachine { get; set; }

        /// <summary>
        /// Sets the page up from navigation parameters. It stores a clone of the document, detects
        /// a capture mat guide image, picks up the machine, and keeps the result of
        /// CloneElementsBeforeMutation for OnCloseCraftingProject. It then merges any passed
        /// settings into the defaults, fills the material catalogue, and builds and selects the
        /// entries. Nothing happens without an original document, and any exception is caught and
        /// ends the setup.
        /// </summary>
        public async Task InitializeAsync()
        {
            try
            {
                var parameters = _navigationService.GetParameters();
                if (parameters.ContainsKey("OriginalCraftingDocument"))
                {
                    OriginalCraftingDocument = parameters.GetValue<CraftingDocumentNS.CraftingDocument>("OriginalCraftingDocument");
                }
                if (_originalCraftingDocument == null)
                {
                    return;
                }

                // True when any image element has the capture-mat-guide usage; CapturedmatImage
                // takes the first such image.
                HasCaptureMatGuide = _originalCraftingDocument.Elements.OfType<CraftingDocumentNS.ICraftingDocumentImageElement>()
                    .Any(item => item.ContainedUsage == CraftingDocumentNS.CraftingUsage.capturematguide);
                OnPropertyChanged(nameof(HasCaptureMatGuide));
                CapturedmatImage = _originalCraftingDocument.Elements.OfType<CraftingDocumentNS.ICraftingDocumentImageElement>()
                    .FirstOrDefault(item => item.ContainedUsage == CraftingDocumentNS.CraftingUsage.capturematguide);
                OnPropertyChanged(nameof(CapturedmatImage));

                if (parameters.ContainsKey(CraftingMachineKey))
                {
                    CraftingMachine = parameters.GetValue<CraftingMachinesItem>(CraftingMachineKey);
                }

                // On a first run ArrangeCutPieces is still -1 and nothing is selected, so this
                // reads the original-type document cached at position 0.
                clone = CurrentCraftingDocument.CloneElementsBeforeMutation();

                // Passed settings replace the defaults' mat, material and size. FamilyKey takes
                // the material key, and ArrangeCutPieces is set to 2.
                if (parameters.ContainsKey("CraftingMaterialColorSettings"))
                {
                    var settings = parameters.GetValue<CraftingMaterialColorSettings>("CraftingMaterialColorSettings");
                    _defaultCraftingMaterialSettings.CraftingMat = settings.CraftingMat;
                    _defaultCraftingMaterialSettings.MaterialKey = settings.MaterialKey;
                    _defaultCraftingMaterialSettings.MaterialSize = settings.MaterialSize;
                    _defaultCraftingMaterialSettings.MaterialSizeWidthInMm = settings.MaterialSizeWidthInMm;
                    _defaultCraftingMaterialSettings.MaterialSizeHeightInMm = settings.MaterialSizeHeightInMm;
                    _defaultCraftingMaterialSettings.FamilyKey = settings.MaterialKey;
                    _defaultCraftingMaterialSettings.ArrangeCutPieces = 2;
                }

                if (parameters.ContainsKey(CustomSettingsKey))
                {
                    AllMaterials = parameters[CustomSettingsKey] as List<CraftingMaterialSettings>;
                }

                var machineSize = CraftingMachineSize;
                var materialSettings = _craftingMaterials.GetCraftingMaterialSettings();
                // The custom list from navigation is used when it has entries; otherwise the
                // service's settings are used.
                var materials = AllMaterials != null && AllMaterials.Count > 0 ? AllMaterials : materialSettings.ToList();
                foreach (var material in materials)
                {
                    FilteredMaterials.Add(new CraftingMaterialItem
                    {
                        Key = material.NameKey,
                        Text = material.Name,
                        BladeKey = material.BladeKey,
                        CutForce = material.CutForce,
                        CutSpeed = material.CutSpeed,
                        DebossForce = material.DebossForce,
                        DebossSpeed = material.DebossSpeed,
                        EngraveForce = material.EngraveForce,
                        EngraveSpeed = material.EngraveSpeed,
                        CutReverse = material.CutReverse,
                        DefaultSpeed = material.DefaultSpeed,
                        MinSpeed = material.MinSpeed,
                        MaxSpeed = material.MaxSpeed,
                        MinForce = material.MinForce,
                        MaxForce = material.MaxForce,
                        DebossMaxForce = material.DebossMaxForce,
                        DebossMinForce = material.DebossMinForce,
                        DebossMinSpeed = material.DebossMinSpeed,
                        DebossMaxSpeed = material.DebossMaxSpeed,
                        EngraveMinForce = material.EngraveMinForce,
                        EngraveMaxForce = material.EngraveMaxForce,
                        AllowCut = material.Allowcut,
                        AllowDeboss = material.AllowDeboss,
                        AllowEngrave = material.AllowEngrave,
                        CutForceMatless = material.CutForceMatless,
                        FamilyKey = material.FamilyKey,
                        IsActive = material.CutForceMatless != 0
                    });
                }
                CraftingMaterialItems = FilteredMaterials;

                // The default material key must be in the catalogue: a missing match gives null,
                // the next line throws, and the catch ends the setup.
                var defaultMaterial = materials.FirstOrDefault(m => m.NameKey == _defaultCraftingMaterialSettings.MaterialKey);
                _defaultCraftingMaterialSettings.FlipForReverseCutting = defaultMaterial.CutReverse == "yes";

                PopulateMaterials();
                if (IsBoundryRectangleRequired())
                {
                    IsValuesUpdated = true;
                }
                RefreshArrangement();

                if (CraftingMachine != null && CraftingMachine.MachineSize.HasValue && !CraftingMachine.MachineSize.Value.Equals(machineSize))
                {
                    RefreshArrangement();
                }

                // SelectedCraftingMat was set by the selection inside PopulateMaterials, and the
                // mat label is derived from it here.
                SetSelectedCraftingMat();
                if (HasCaptureMatGuide)
                {
                    // A capture mat guide forces layout value 1.
                    OnCutPiecesCommand(1);
                }
            }
            catch (Exception)
            {
            }
        }

        public void OnNavigatedFrom(Dictionary<string, object> parameters)
        {
            UnbindPointerWheelGestures();
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
            {
                UnSubscribeZoomShortCutKeys();
            }
        }

        /// <summary>
        /// Puts a fresh item for the chosen material in place of its listed entry, or inserts it at
        /// its index in the source list when it is not listed yet, then selects it by key. The
        /// selected key must exist in the source list.
        /// </summary>
        private void UpdateMaterials(string selectedKey)
        {
            var materialSettings = _craftingMaterials.GetCraftingMaterialSettings();
            var materials = (AllMaterials == null || AllMaterials.Count <= 0) ? materialSettings.ToList() : AllMaterials;

            var selectedMaterial = materials.FirstOrDefault(materials => materials.NameKey == selectedKey);
            var index = materials.IndexOf(selectedMaterial);
            var materialItem = new CraftingMaterialItem
            {
                Key = selectedMaterial.NameKey,
                Text = selectedMaterial.Name,
                BladeKey = selectedMaterial.BladeKey,
                CutForce = selectedMaterial.CutForce,
                CutSpeed = selectedMaterial.CutSpeed,
                DebossForce = selectedMaterial.DebossForce,
                DebossSpeed = selectedMaterial.DebossSpeed,
                EngraveForce = selectedMaterial.EngraveForce,
                EngraveSpeed = selectedMaterial.EngraveSpeed,
                CutReverse = selectedMaterial.CutReverse,
                DefaultSpeed = selectedMaterial.DefaultSpeed,
                MinSpeed = selectedMaterial.MinSpeed,
                MaxSpeed = selectedMaterial.MaxSpeed,
                MinForce = selectedMaterial.MinForce,
                MaxForce = selectedMaterial.MaxForce,
                DebossMaxForce = selectedMaterial.DebossMaxForce,
                DebossMinForce = selectedMaterial.DebossMinForce,
                DebossMinSpeed = selectedMaterial.DebossMinSpeed,
                DebossMaxSpeed = selectedMaterial.DebossMaxSpeed,
                EngraveMinForce = selectedMaterial.EngraveMinForce,
                EngraveMaxForce = selectedMaterial.EngraveMaxForce,
                AllowCut = selectedMaterial.Allowcut,
                AllowDeboss = selectedMaterial.AllowDeboss,
                AllowEngrave = selectedMaterial.AllowEngrave,
                CutForceMatless = selectedMaterial.CutForceMatless,
                FamilyKey = selectedMaterial.FamilyKey,
                IsActive = selectedMaterial.CutForceMatless != 0
            };
            var listedItem = FilteredMaterials.FirstOrDefault(x => x.Key == selectedKey);
            if (listedItem != null)
                FilteredMaterials[FilteredMaterials.IndexOf(listedItem)] = materialItem;
            else
                FilteredMaterials.Insert(index, materialItem);
            CraftingMaterialItems = FilteredMaterials;
            SelectedCraftingMaterial = CraftingMaterialItems.FirstOrDefault(x => x.Key == selectedKey);
            UpdateAutomaticallyFlipForReverseCutting(true);
            SetSelectedMaterialSettings(SelectedCraftingProjectMaterialItem);
        }

        /// <summary>
        /// Builds the mat label: the no-mat item's text on its own, or otherwise the mat text
        /// followed by the localized word for mat. The no-mat case is detected by comparing
        /// localized text, not the key.
        /// </summary>
        private void SetSelectedCraftingMat()
        {
            if (SelectedCraftingMat.Text == _i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat"))
            {
                CraftingMatText = SelectedCraftingMat.Text;
                return;
            }
            CraftingMatText = SelectedCraftingMat.Text + " " + _i18n.GetString2(LanguageKeys.crafting_project_canvas_label_mat, "Mat");
        }

        /// <summary>
        /// Applies results returned by popups. Several can arrive together and are handled in this
        /// order: send-to-cutter outcome, mat, custom material list, material, then material size.
        /// </summary>
        public async Task OnNavigatedTo(Dictionary<string, object> parameters)
        {
            BindPointerWheelGestures();

            // A successful send moves the selection on to the next entry, wrapping round to the
            // first.
            if (parameters.TryGetValue<bool>(SendToCutterPopupPageViewModel.SendToCutterDialogResultKey, out var sendToCutterResult))
            {
                if (sendToCutterResult)
                {
                    SelectNextMaterial();
                    PreviewZoomCounter++;
                }
            }

            if (parameters.TryGetValue<CraftingMatItem>(PrepareProjectViewModel.MatResultKey, out var mat))
            {
                // Remembers the outgoing mat so that RevertShiftForElements can remove its offset.
                PreviousCraftingMat = SelectedCraftingMat;
                SelectedCraftingMat = CraftingMatItems.FirstOrDefault(x => x.Key == mat.Key);
                SetSelectedCraftingMat();
                CraftingMatIcon = SelectedCraftingMat.MatIcon;
                CraftingMatImage = SelectedCraftingMat.MatImage;
                PreviewZoomCounter++;
                SetSelectedMaterialSettings(SelectedCraftingProjectMaterialItem);
                // When printing is off, cached documents are dropped. On a real mat change, the
                // selected entry's transformed elements are also shifted from the old mat's offset
                // to the new mat's offset.
                if (!CanPrint)
                {
                    ResetAllCraftingDocuments();
                    if (PreviousCraftingMat.Key != SelectedCraftingMat.Key)
                    {
                        ResetCurrentCraftingDocuments();
                    }
                    RedrawCraftingDocument();
                    ResetCraftingDocument();
                }
                // Arrange layouts are split again for the new mat.
                if (DocumentType == EDocumentType.arrange || DocumentType == EDocumentType.arrange_with_flip)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        IsInProgress = true;
                    });
                    DocumentsElementsArrange();
                    IsInProgress = false;
                }
            }

            if (parameters.ContainsKey(CustomSettingsKey))
            {
                AllMaterials = parameters[CustomSettingsKey] as List<CraftingMaterialSettings>;
            }

            if (parameters.TryGetValue<CraftingMaterialItem>(PrepareProjectViewModel.MaterialResultKey, out var material))
            {
                UpdateMaterials(material.Key);
                UpdateAutomaticallyFlipForReverseCutting(true);
            }

            // The returned dimensions are applied first, and OnMaterialSizeChanged then overrides
            // them for any named size, so they stay only for 'custom'.
            if (parameters.TryGetValue<CraftingMaterialColorSettings>(PrepareProjectViewModel.MaterialSizeResultKey, out var materialSettings))
            {
                MaterialSizeWidthInMm = materialSettings.MaterialSizeWidthInMm;
                MaterialSizeHeightInMm = materialSettings.MaterialSizeHeightInMm;
                var materialSize = MaterialSizeItems.FirstOrDefault(x => x.Key == materialSettings.MaterialSize);
                OnMaterialSizeChanged(materialSize);
            }

            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
            {
                SubscribeZoomShortCutKeys();
            }
        }

        /// <summary>
        /// Moves each transformed element of the selected entry's document by (tranX, transY) in
        /// document space. The local transform is taken into document space with the parent's total
        /// matrix, translated, and brought back with the inverse, so the move is the same whatever
        /// the parent's scaling. Moved elements are marked IsCuttingCompleted, and elements without
        /// a transform or with IsTransformed false stay put.
        /// </summary>
        private void TransformCurrentElements(float tranX, float transY)
        {
            foreach (var element in SelectedCraftingProjectMaterialItem.CurrentDocument.Elements)
            {
                if (element.Transform != null && element.IsTransformed)
                {
                    var translation = SKMatrix.CreateTranslation(tranX, transY);
                    var transform = element.Transform.ToSKMatrix();
                    var totalMatrix = element.Parent.GetTotalMatrix();
                    var matrix = transform.PostConcat(totalMatrix);
                    matrix = matrix.PostConcat(translation);
                    element.Transform = CraftingDocumentNS.CraftingMatrix.FromSKMatrix(matrix.PostConcat(totalMatrix.Invert()));
                    element.IsCuttingCompleted = true;
                }
            }
        }

        /// <summary>
        /// Skipped when the latest build was no_arrange; otherwise it removes the previous mat's
        /// offset and then applies the selected mat's offset.
        /// </summary>
        public void ResetCurrentCraftingDocuments()
        {
            if (!IsDoNotRearrangeClicked)
            {
                RevertShiftForElements();
                AddShiftForElements();
            }
        }

        /// <summary>
        /// Applies the negated offset of PreviousCraftingMat: (-1, -3) for the Mat12_12 and
        /// Mat24_24 keys, (-1, -6) for the Mat12_24 and Mat24_12 keys, and (-10, -18) for no mat.
        /// For example, going from 12x12 to no mat moves by (-1, -3) and then (10, 18), a net (9,
        /// 15).
        /// </summary>
        public void RevertShiftForElements()
        {
            float shiftX = 0f;
            float shiftY = 0f;
            switch (PreviousCraftingMat.Key)
            {
                case CraftingMatKeys.Mat12_12:
                case CraftingMatKeys.Mat24_24:
                    shiftX = -1f;
                    shiftY = -3f;
                    break;
                case CraftingMatKeys.Mat12_24:
                case CraftingMatKeys.Mat24_12:
                    shiftX = -1f;
                    shiftY = -6f;
                    break;
                case CraftingMatKeys.Mat_NoMat:
                    shiftX = -10f;
                    shiftY = -18f;
                    break;
            }
            TransformCurrentElements(shiftX, shiftY);
        }

        /// <summary>
        /// Applies the offset for the selected mat, the mirror of RevertShiftForElements: (1, 3),
        /// (1, 6) or (10, 18), and (0, 0) for an unlisted key.
        /// </summary>
        private void AddShiftForElements()
        {
            float shiftX = 0f;
            float shiftY = 0f;
            switch (SelectedCraftingMat.Key)
            {
                case CraftingMatKeys.Mat12_12:
                case CraftingMatKeys.Mat24_24:
                    shiftX = 1f;
                    shiftY = 3f;
                    break;
                case CraftingMatKeys.Mat12_24:
                case CraftingMatKeys.Mat24_12:
                    shiftX = 1f;
                    shiftY = 6f;
                    break;
                case CraftingMatKeys.Mat_NoMat:
                    shiftX = 10f;
                    shiftY = 18f;
                    break;
            }
            TransformCurrentElements(shiftX, shiftY);
        }

        public void SubscribeZoomShortCutKeys()
        {
        }

        public void UnSubscribeZoomShortCutKeys()
        {
        }

        /// <summary>
        /// Invokes the action from CloneElementsBeforeMutation and clears the 'NextPageLoaded'
        /// preference for mats that need the boundary rectangle or for no mat. It then starts
        /// navigating back without awaiting it.
        /// </summary>
        private void OnCloseCraftingProject()
        {
            clone.Item1?.Invoke();
            if (IsBoundryRectangleRequired() || IsMatlessMaterial())
            {
                _preferences.Set("NextPageLoaded", false);
            }
            _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Opens the mat popup with settings carrying the current mat key, together with the
        /// machine. OnNavigatedTo reads a chosen mat under PrepareProjectViewModel.MatResultKey.
        /// </summary>
        private async Task OnShowMatoptions()
        {
            if (ClickHandler.Instance.IsDoubleClick())
            {
                return;
            }
            var settings = _defaultCraftingMaterialSettings;
            settings.CraftingMat = SelectedCraftingMat.Key;
            await _navigationService.NavigateAsync("PrepareProjectMatPopUp", new Dictionary<string, object>
            {
                { "CraftingMaterialColorSettings", settings },
                { CraftingMachineKey, CraftingMachine }
            });
        }

        /// <summary>
        /// Publishes the current mat text through the static PrepareProjectViewModel._selectedMat
        /// before opening the material list.
        /// </summary>
        private async Task OnShowMaterialOption()
        {
            if (ClickHandler.Instance.IsDoubleClick())
            {
                return;
            }
            PrepareProjectViewModel._selectedMat = SelectedCraftingMat.Text;
            await _navigationService.NavigateAsync("PrepareProjectMaterialOption", new Dictionary<string, object>
            {
                { "CraftingMaterialItem", SelectedCraftingMaterial }
            });
        }

        private async Task OnShowMaterialSizeOption()
        {
            if (ClickHandler.Instance.IsDoubleClick())
            {
                return;
            }
            var settings = _defaultCraftingMaterialSettings;
            settings.MaterialSize = SelectedMaterialSize.Key;
            settings.MaterialSizeWidthInMm = MaterialSizeWidthInMm;
            settings.MaterialSizeHeightInMm = MaterialSizeHeightInMm;
            await _navigationService.NavigateAsync("PrepareProjectMaterialSizePopUp", new Dictionary<string, object>
            {
                { "CraftingMaterialColorSettings", settings }
            });
        }

        public const string CustomSettingsKey = "CustomSettingsKey";
        const string Zoom_In = "ZoomIn";
        const string Zoom_Out = "ZoomOut";
        const string Zoom_To_Canvas = "ZoomToCanvas";

        public ICollection<ToolbarItems> ZoomToolbarItemSource { get; } = new ToolbarItems[]
        {
            new ToolbarItems { ItemIcon = FontIcons.Zoom_out, ItemClassID = Zoom_Out},
            new ToolbarItems { ItemIcon = FontIcons.Zoom_in, ItemClassID = Zoom_In},
            new ToolbarItems { ItemIcon = FontIcons.Zoom_to_canvas, ItemClassID = Zoom_To_Canvas }
        };
        float _zoomByPercentage;
        public const string CraftingMachineKey = nameof(CraftingMachineKey);
        public string FamilyKey;
        /// <summary>
        /// The setter raises change even when the value is unchanged, so pressing zoom in twice
        /// notifies twice with 110.
        /// </summary>
        public float ZoomByPercentage
        {
            get => _zoomByPercentage;
            private set {
                _zoomByPercentage = value;
                RaisePropertyChanged(nameof(ZoomByPercentage));
            }
        }

        public ICommand ZoomToolbarSelectedItemCommand
        {
            get
            {
                return new Command<ToolbarItems>(item => OnZoomToolbarSelectedItemCommand(item));
            }
        }
        const string CraftingUnitsKey = "unit_Crafting";
        /// <summary>
        /// Zoom in sets 110 percent and zoom out sets 1 / 1.1 * 100, about 90.91 percent, the
        /// inverse step. Zoom to canvas bumps PreviewZoomCounter instead, and an unknown or null
        /// item does nothing.
        /// </summary>
        void OnZoomToolbarSelectedItemCommand(ToolbarItems item)
        {
            switch (item?.ItemClassID)
            {
                case Zoom_In:
                    ZoomByPercentage = 110;
                    break;

                case Zoom_Out:
                    ZoomByPercentage = 1 / 1.1f * 100;
                    break;

                case Zoom_To_Canvas:
                    PreviewZoomCounter += 1;
                    break;
            }
        }

#region Commands
        public ICommand PrintCmd
        {
            get
            {
                return new AsyncRelayCommand(() => OnPrint());
            }
        }

        // Printing is not wired here yet: the printable-area check runs, then the not-implemented alert.
        private async Task OnPrint()
        {
            if (await CheckIfIsInBounds(true))
                await NotImplementedYet();
        }

        private async Task NotImplementedYet()
        {
            await _dialog.DisplayAlertOnMainThreadAsync("Crafting Action", "Not Implemented Yet.", "OK");
        }

        /// <summary>
        /// Cutting width limit passed to every layout call: 305 for 12-inch, 610 for 24-inch and
        /// null for any other size.
        /// </summary>
        float? FindMachineMaxCuttingWidth(CraftingMachineSize machineModel)
        {
            switch (machineModel)
            {
                case CraftingMachineSize._12inch:
                    return 305;
                case CraftingMachineSize._24inch:
                    return 610;
            }
            return null;
        }
        /// <summary>
        /// Only size keys ending in '-landscape' count as landscape; a null size is treated as
        /// 'custom' and therefore as portrait.
        /// </summary>
        public bool IsPortraitNotLandscape() {
            if((SelectedMaterialSize?.Key ?? "custom").EndsWith("-landscape")){
                return false;
            }
            return true;
        }

        void HandleArrangeCutPieces()
        {
            PreviewRedrawCounter++;
        }

#endregion

        #region SendToCutter
        /// <summary>
        /// Saves the on-screen settings into the selected entry, runs the cut bounds check, opens a
        /// USB or TCP/IP connection and probes it, builds SendToCutterSettings, and opens the
        /// send-to-cutter popup with the document and the open connection. The connection goes to
        /// the popup; on every earlier exit the finally block closes it. Sending is disabled while
        /// this runs and re-enabled in finally.
        /// </summary>
        private async Task OnSendToCutter()
        {

            var settings = new CraftingMaterialColorSettings()
            {
                CraftingMat = SelectedCraftingMat.Key,
                MaterialKey = SelectedCraftingMaterial.Key,
                MaterialSize = SelectedMaterialSize.Key,
                ArrangeCutPieces = ArrangeCutPieces,
                ArrangeManually = ManualSwitch,
                QuickWeld = QuickWeld,
                FlipForReverseCutting = FlipForReverseCutting,
                MaterialSizeWidthInMm = MaterialSizeWidthInMm,
                MaterialSizeHeightInMm = MaterialSizeHeightInMm
                , FamilyKey = FamilyKey
            };
            SelectedCraftingProjectMaterialItem.CraftingMaterialColorSettings = settings;

            if (Materials.ElementAt(SelectedCraftingProjectMaterialItem.Index - 1) != null)
            {
                Materials.ElementAt(SelectedCraftingProjectMaterialItem.Index - 1).CraftingMaterialColorSettings = settings;
            }

            if (!await CheckIfIsInBounds(false))
            {
                return;
            }

            var cc_close = true; // close it unless we pass it forward or something else wrong happens.
            ICutterConnection cc = null;

            try
            {

            SetCanSendToCutter(false);

            // USB needs the factory, which is set only on Mac Catalyst and WinUI; every other
            // connection type uses TCP/IP to the last known address.
            if (CraftingMachine.ConnectionType == CraftingMachineConnectionType.usb)
            {
                if (!await _usbFactory.IsAvailable())
                {
                    await DisplayCouldntConnectError();
                    return;
                }

                cc = await _usbFactory.CreateConnection();

                if (cc == null)
                {
                    await DisplayCouldntConnectError();
                    return;
                }
            }
            else
            {
                cc = await CutterConnectionFactory.MakeTCPIPConnection(CraftingMachine.LastKnownIPAddress, 2000);
            }

            if (cc == null)
            {
                await DisplayCouldntConnectError();
                return;
            }

            // OK we have a connection, next see if the machine is available:
            CyreRaCommand_RSVER cmd = new CyreRaCommand_RSVER();
            // The version command is tried twice, and two failures show the connection error.
            var resp_1_send = await cc.SendRecvCmd(cmd, 500, 500);

            if (!resp_1_send.Item1) // Did not sucessfully receive response from machine
            {
                var resp_2_send = await cc.SendRecvCmd(cmd, 500, 500); // send second time

                if (!resp_2_send.Item1)
                {
                    await DisplayCouldntConnectError();
                    return;
                }
            }

            SendToCutterSettings sendToCutterSettings = new SendToCutterSettings()
            {
                MaterialColor = SelectedMaterialColor,
                MachineName = CraftingMachine.ToString(),
                MachineSize = CraftingMachine.MachineSize,
                MatName = SelectedCraftingMat.Text,
                MatKey = SelectedCraftingMat.Key,
                MaterialName = SelectedCraftingMaterial.Text,
                MaterialSize = SelectedMaterialSize.Text,
                MaterialSizeWidthInMm = MaterialSizeWidthInMm,
                ArrangeCutPieces = (ArrangeCutPieces == 1) ? true : false,
                CutType = SendToCutterType.normal,
                BladeKey = SelectedCraftingMaterial.BladeKey,
                CutForce = SelectedCraftingMaterial.CutForce,
                CutSpeed = SelectedCraftingMaterial.CutSpeed,
                MatSizeHeightInMm = CraftingMatHeightInMm,
                MatSizeWidthInMm = CraftingMatWidthInMm,
                DebossForce = SelectedCraftingMaterial.DebossForce,
                DebossSpeed = SelectedCraftingMaterial.DebossSpeed,
                EngraveForce = SelectedCraftingMaterial.EngraveForce,
                EngraveSpeed = SelectedCraftingMaterial.EngraveSpeed,
                DefaultSpeed = SelectedCraftingMaterial.DefaultSpeed,
                MaxSpeed = SelectedCraftingMaterial.MaxSpeed,
                MinSpeed = SelectedCraftingMaterial.MinSpeed,
                MaxForce = SelectedCraftingMaterial.MaxForce,
                MinForce = SelectedCraftingMaterial.MinForce,
                DebossMaximumForce = SelectedCraftingMaterial.DebossMaxForce,
                DebossMinimumForce = SelectedCraftingMaterial.DebossMinForce,
                DebossMaximumSpeed = SelectedCraftingMaterial.DebossMaxSpeed,
                DebossMinimumSpeed = SelectedCraftingMaterial.DebossMinSpeed,
                EngraveMaximumForce = SelectedCraftingMaterial.EngraveMaxForce,
                EngraveMinimumForce = SelectedCraftingMaterial.EngraveMinForce,
                AllowCut = SelectedCraftingMaterial.AllowCut,
                AllowEngrave = SelectedCraftingMaterial.AllowEngrave,
                AllowDeboss = SelectedCraftingMaterial.AllowDeboss,
                CutForceMatless = SelectedCraftingMaterial.CutForceMatless,
                MaterialKey = SelectedCraftingMaterial.Key,
                FamilyKey = SelectedCraftingMaterial.FamilyKey,
                CanPrint = CanPrint,
                MaterialSizeHeightInMm = MaterialSizeHeightInMm,
            };

            // Sets the cut type. Without a mat, normal becomes reversed when flip is on, print
            // overrides both, and the matless force replaces the cut force when it is non-zero.
            // With a mat, the same order of overrides applies and the mat name gains the localized
            // word for mat.
            if (SelectedCraftingMat.Key == "no-cutting-mat") {
                
                sendToCutterSettings.CutType = SendToCutterType.no_mat_normal;
                if (sendToCutterSettings.CutForceMatless != 0)
                {
                    sendToCutterSettings.CutForce = sendToCutterSettings.CutForceMatless;
                }
                if (FlipForReverseCutting)
                {
                    sendToCutterSettings.CutType = SendToCutterType.no_mat_reversed;
                }
                if (CanPrint)
                {
                    sendToCutterSettings.CutType = SendToCutterType.no_mat_print;
                }
            }
            else
            {
                sendToCutterSettings.MatName = sendToCutterSettings.MatName + " " + _i18n.GetString2(LanguageKeys.crafting_project_canvas_label_mat, "Mat");
                if (FlipForReverseCutting)
                {
                    sendToCutterSettings.CutType = SendToCutterType.reversed;
                }
                if (CanPrint)
                {
                    sendToCutterSettings.CutType = SendToCutterType.print;
                }
            }

            // A custom size is shown as height x width, in mm or inches according to the
            // 'unit_Crafting' preference, which defaults to 'mm'.
            if(SelectedMaterialSize.Key == "custom")
            {
                var isMetric = _preferences.Get(CraftingUnitsKey, "mm") == "mm";
                var formatMode = StringHelpers.MmOrInchPrecision.low;
                var formattedWidth = StringHelpers.FormatNumberAsMmOrInch(MaterialSizeWidthInMm, formatMode, isMetric);
                var formattedHeight = StringHelpers.FormatNumberAsMmOrInch(MaterialSizeHeightInMm, formatMode, isMetric);
                sendToCutterSettings.MaterialSize = formattedHeight + " x " +formattedWidth;
            }

            // From here on the connection is handed on, so finally leaves it open.
            cc_close = false;
            #region
            // Builds the print-and-cut marker rectangle inside the material: 9 margins on every
            // side except a 19 bottom margin in portrait, or a 19 right margin in landscape. For
            // example, 'a4-portrait' at 297 by 210 gives x 9, y 9, width 279 and height 182.
            var width = MaterialSizeWidthInMm;
            var height = MaterialSizeHeightInMm;
            var blankPortrait = (left: 9f,
                            top: 9f,
                            right: 9f,
                            bottom: 19f);
            var bl = (left: 9f,
                            top: 9f,
                            right: 19f,
                            bottom: 9f);
            var blanksize = IsPortraitNotLandscape() ? blankPortrait : bl;
            var rectF = new RectangleF(blanksize.left, blanksize.top, width - blanksize.left - blanksize.right, height - blanksize.top - blanksize.bottom);
            #endregion

            await _navigationService.NavigateAsync(nameof(Views.SendToCutter.SendToCutterPopupPage), new Dictionary<string, object>
            {   {"CraftingDocument" ,CurrentCraftingDocument },
                {"SendToCutterSettings" ,sendToCutterSettings },
                {SendToCutterPopupPageViewModel.CutterConnectionKey ,cc },
                {SendToCutterPopupPageViewModel.PrintAndCutMarkerRectFKey,rectF }
                , { "IsRectangleRequired",IsBoundryRectangleRequired() }
                , { "IsMatlessMaterial",IsMatlessMaterial() }
                , { "IsShiftIgnore",IsDoNotRearrangeClicked }
            }); ;

            }



            finally
            {
                SetCanSendToCutter(true);

                if (cc_close)
                {
                    cc?.Close();
                }
            }
        }

        /// <summary>
        /// Applies M in document space to the element while keeping it under its parent: the local
        /// transform is taken to document space, M is applied, and the result goes back through the
        /// inverse of the parent's total matrix.
        /// </summary>
        public void TransformElement(CraftingDocumentNS.ICraftingDocumentElement element, SKMatrix M)
        {
            var transform = element.Transform.ToSKMatrix();
            var totalMatrix = element.Parent.GetTotalMatrix();
            var test = transform.PostConcat(totalMatrix);
            test = test.PostConcat(M);
            var newTransform = CraftingDocumentNS.CraftingMatrix.FromSKMatrix(test.PostConcat(totalMatrix.Invert()));

            element.Transform = newTransform;
        }

        #endregion

        #region New columns functionality

        /// <summary>
        /// Writes the on-screen settings back into the previously selected entry before switching,
        /// so each entry keeps its own mat, material, size and layout choices. It then selects the
        /// new entry, loads its settings and bumps the zoom counter. Passing null throws at the
        /// Index read.
        /// </summary>
        private void OnSelectItemCommand(CraftingProjectMaterialItem craftingProjectMaterial)
        {
            if (SelectedCraftingProjectMaterialItem != null)
            {
                var settings = new CraftingMaterialColorSettings()
                {
                    CraftingMat = SelectedCraftingMat.Key,
                    MaterialKey = SelectedCraftingMaterial.Key,
                    MaterialSize = SelectedMaterialSize.Key,
                    ArrangeCutPieces = ArrangeCutPieces,
                    ArrangeManually = ManualSwitch,
                    QuickWeld = QuickWeld,
                    FlipForReverseCutting = FlipForReverseCutting,
                    MaterialSizeWidthInMm = MaterialSizeWidthInMm,
                    MaterialSizeHeightInMm = MaterialSizeHeightInMm
                    ,
                    FamilyKey = FamilyKey
                };
                Materials.ElementAt(SelectedCraftingProjectMaterialItem.Index - 1).CraftingMaterialColorSettings = settings;
            }

            SelectedCraftingProjectMaterialItem = craftingProjectMaterial;
            SelectedMaterialPosition = SelectedCraftingProjectMaterialItem.Index;
            SelectMaterialItem(craftingProjectMaterial);
            PreviewZoomCounter++;
        }

        /// <summary>
        /// Filters the current document to raster images, embedded SVGs and lettering, excluding
        /// smart and capture-mat-guide usage. Then, for each entry whose Index already has a
        /// bucket, it replaces that bucket with one keyed by the current DocumentType. Any
        /// exception is caught and ignored.
        /// </summary>
        public void PopulateDocumentBucket()
        {
            try
            {
                var colors = Materials;
                var allElements = CurrentCraftingDocument.Elements.Where(x =>
                    {
                        if ((x.ElementType() == CraftingDocumentNS.CraftingElementType.image || x.ElementType() == CraftingDocumentNS.CraftingElementType.path)
                            && x is CraftingDocumentNS.RasterImageElement raster
                            && raster.ContainedUsage != CraftingDocumentNS.CraftingUsage.smart
                            && raster.ContainedUsage != CraftingDocumentNS.CraftingUsage.capturematguide)
                        {
                            return true;
                        }
                        else if (x.ElementType() == CraftingDocumentNS.CraftingElementType.embeddedSvg)
                        {
                            return true;
                        }
                        else
                        {
                            return x.ElementType() == CraftingDocumentNS.CraftingElementType.lettering
                                && x.ElementTypeUsage() != CraftingDocumentNS.CraftingUsage.smart
                                && x.ElementTypeUsage() != CraftingDocumentNS.CraftingUsage.capturematguide;
                        }
                    }
                );

                using (var colorIterator = colors.GetEnumerator())
                {
                    while (colorIterator.MoveNext())
                    {
                        var color = colorIterator.Current;

                        // Colours are compared as lower-case hex strings.
                        var singleColorElements = allElements.Where(x => x.MaterialColor().Hex.ToLower() == color.MaterialColor.ToHex().ToLower());
                        if (_documentBucketMaterials.ContainsKey(color.Index))
                        {
                            _documentBucketMaterials[color.Index] = singleColorElements.ToDictionary(x => DocumentType,
                            x => CurrentCraftingDocument);
                        }
                    }
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Makes materialItem the only selected entry and derives print, flip and cutter
        /// availability from its flags; entries with printable paths cannot flip. Its settings are
        /// then loaded and the print elements recalculated, and a capture mat guide again forces
        /// layout value 1.
        /// </summary>
        private void SelectMaterialItem(CraftingProjectMaterialItem materialItem)
        {
            foreach (var item in Materials)
            {
                item.IsSelected = false;
            }
            materialItem.IsSelected = true;
            SelectedMaterialColor = materialItem.MaterialColor;
            CanPrint = materialItem.ContainsPathsToPrint;
            CanFlipForReverseCutting = !(materialItem.ContainsPathsToPrint);
            CanSendToCutter = materialItem.ContainsPathsToSendToCutter;
            GetSelectedMaterialSettings(materialItem);
            IsAllPathElementForCutting = materialItem.IsAllPathElementForCutting;
            BumpPrintElements();

            if (HasCaptureMatGuide)
            {
                OnCutPiecesCommand(1);
            }
        }

        /// <summary>
        /// Returns the first entry flagged IsSelected, or null when none is.
        /// </summary>
        private CraftingProjectMaterialItem GetSelectedMaterialItem()
        {
            foreach (var materialItem in Materials)
            {
                if (materialItem.IsSelected)
                {
                    return materialItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Selects the entry after the selected one, wrapping round. For example, with three
        /// entries and the third selected, IndexOf gives 2, and the next index, 3, is past the end
        /// and becomes 0. With none selected, IndexOf returns -1 and the first entry is chosen.
        /// </summary>
        private void SelectNextMaterial()
        {
            if (Materials.Count == 0) { return; }

            var selectedId = GetSelectedMaterialItem();
            var index = Materials.IndexOf(selectedId) + 1;
            if (index > Materials.Count - 1)
            {
                index = 0;
            }
            var selectedCraftingProjectMaterialItem = Materials.ElementAt(index);
            SelectedCraftingProjectMaterialItem = selectedCraftingProjectMaterialItem;
            SelectedMaterialPosition = SelectedCraftingProjectMaterialItem.Index;
            SelectMaterialItem(selectedCraftingProjectMaterialItem);
        }

        /// <summary>
        /// Applies a new size: a named size sets both dimensions, while 'custom' keeps the current
        /// ones. The result is saved to the selected entry, arrange layouts are split again, and
        /// the preview redraws on a mat or rezooms without one.
        /// </summary>
        private void OnMaterialSizeChanged(MaterialSizeItem materialSizeItem)
        {
            SelectedMaterialSize = materialSizeItem;
            if (materialSizeItem != null && materialSizeItem.Key != "custom")
            {
                MaterialSizeWidthInMm = materialSizeItem.WidthInMm;
                MaterialSizeHeightInMm = materialSizeItem.HeightInMm;
            }
            SetSelectedMaterialSettings(SelectedCraftingProjectMaterialItem);
            
            if (DocumentType == EDocumentType.arrange || DocumentType == EDocumentType.arrange_with_flip)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    IsInProgress = true;
                });
                DocumentsElementsArrange();
                IsInProgress = false;
            }
            if (SelectedCraftingMat.Key != "no-cutting-mat")
            {
               PreviewRedrawCounter++;
            }
            else
            {
                PreviewZoomCounter++;
            }
        }

        /// <summary>
        /// Splits the selected colour again in arrange mode. Walking the list from the end, earlier
        /// entries of the same colour give their same-coloured elements to the exclusion list and
        /// later ones are removed. The new documents are then spliced in after the selected entry
        /// and the list is renumbered; for example, Red1, Blue2, Red3 (selected), Red4, Green5 with
        /// three new documents becomes Red1, Blue2, Red3, Red4, Red5, Green6.
        /// </summary>
        private void DocumentsElementsArrange()
        {
            var duplicateMaterial = SelectedCraftingProjectMaterialItem;

            List<CraftingDocumentNS.ICraftingDocumentElement> previousDocumentsElements = new List<CraftingDocumentNS.ICraftingDocumentElement>();
            for (int index = Materials.Count - 1; index >= 0; index--)
            {
                var duplicateMaterial1 = Materials[index];
                if (duplicateMaterial1.Index < duplicateMaterial.Index && duplicateMaterial1.MaterialColor == SelectedMaterialColor)
                {
                    var newcollection = duplicateMaterial1.CurrentDocument.Elements.Where(x => x.MaterialColor().Hex.ToLower() == SelectedMaterialColor.ToHex().ToLower());
                    previousDocumentsElements.AddRange(newcollection);
                }
                else if (duplicateMaterial1.Index > duplicateMaterial.Index && duplicateMaterial1.MaterialColor == SelectedMaterialColor)
                {
                    // Index - 1 is the entry's own offset; removing from the end first keeps the
                    // offsets of the entries still to be visited valid.
                    Materials.RemoveAt(duplicateMaterial1.Index-1);
                }
            }
            // dt is used only if the split falls back to a single document; flip is handled inside
            // the method from FlipForReverseCutting.
            var newDocuments = CreateDocumentForTypeRearrange(EDocumentType.arrange, previousDocumentsElements);
            if (newDocuments != null && newDocuments.Count > 0)
            {
                SelectedCraftingProjectMaterialItem.CurrentDocument = newDocuments.First();
                Materials.ElementAt(SelectedCraftingProjectMaterialItem.Index - 1).CurrentDocument = newDocuments.First();
            }

            var selectedMaterialPosition = SelectedMaterialPosition - 1;
            if (selectedMaterialPosition < 0 || selectedMaterialPosition >= Materials.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(SelectedMaterialPosition), "Selected position is out of range.");
            }

            var secondHalf = Materials.Skip(selectedMaterialPosition + 1).ToList();

            for (int i = Materials.Count - 1; i > selectedMaterialPosition; i--)
            {
                Materials.RemoveAt(i);
            }
            for (int i = 1; i < newDocuments.Count; i++)
            {
                Materials.Add(createObject(i + 1, newDocuments.ElementAt(i), duplicateMaterial));
                IsInProgress = false;
            }

            foreach (var item in secondHalf)
            {
                Materials.Add(item);
            }

            reordermaterials();
        }

        public void ResetCraftingDocument()
        {
            BumpPrintElements();
            PreviewResetSelectionCounter++;
            PreviewRedrawCounter++;
        }

        /// <summary>
        /// Caches the current document's cutting leaves whose material colour equals the selected
        /// colour, for AnyPrintElementOutside. Reading CurrentCraftingDocument here may rebuild the
        /// selected entry.
        /// </summary>
        private void BumpPrintElements()
        {
            var newCollection = CurrentCraftingDocument.Elements.Where(x => 
            { 
                if(x is CraftingDocumentNS.ICraftingElementLeaf leaf && leaf.Usage == CraftingDocumentNS.CraftingUsage.cutting){
                    return true;
                }
                return false;
             }).Select(x => (x, x.MaterialColor()));

            var rgb = CraftingDocumentNS.CraftingDocumentRGB.FromHex(_selectedMaterialColor.ToHex());
            _printElements = newCollection
                .Where(x => x.Item2.Equals(rgb))
                .Select(x => x.Item1)
                .ToArray();
        }

        public bool CheckElementOutSide()
        {
            return AnyElementOutside();
        }

        /// <summary>
        /// Returns true when sending or printing may go ahead. On a mat smaller than the material,
        /// arrange mode blocks when pieces lie outside and miss the margin rectangle, and otherwise
        /// asks the user and returns the answer at once; other layouts block. After that, a cut
        /// blocks on anything outside, and a print blocks on printable pieces outside the printable
        /// area.
        /// </summary>
        private async Task<bool> CheckIfIsInBounds(bool printType)
        {
            if(SelectedCraftingMat.Key != "no-cutting-mat")
            {
                if(_materialSizeHeightInMm > SelectedCraftingMat.HeightInMm || _materialSizeWidthInMm > SelectedCraftingMat.WidthInMm)
                {
                    // AnyElementOutside runs before IsOutSideBoundry is read, so the flag reflects
                    // this check.
                    if (ArrangeCutPieces == 0 && AnyElementOutside() && !IsOutSideBoundry)
                    {
                        await _dialog.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.crafting_project_warning_out_of_bounds_title, "Unable to Continue"), _i18n.GetString2(LanguageKeys.crafting_project_warning_message_outside_cutting_area, "There are objects placed outside of the cutting area. Please rearrange or select a larger material size."), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                        return false;
                    }
                    else if(ArrangeCutPieces == 0)
                    {
                        var commonDialogMessage = _i18n.GetString2(LanguageKeys.crafting_project_warning_out_of_bounds_message_material_too_large_continue, "Your material is too large for your mat. Are you sure you want to continue?");
                        return await ShowBoundryAlertDialog(commonDialogMessage);
                    }
                    else
                    {
                        await _dialog.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.crafting_project_warning_out_of_bounds_title, "Unable to Continue"), _i18n.GetString2(LanguageKeys.crafting_project_warning_out_of_bounds_message_material_too_large, "Your material is too large for your mat. Please select a larger mat or smaller material size."), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                        return false;
                    }
                }
            }
            // The message depends on IsOutSideBoundry as just set by AnyElementOutside; either way
            // the send stops.
            if (!printType && AnyElementOutside())
            {
                if (!IsOutSideBoundry)
                {
                    await _dialog.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.crafting_project_warning_out_of_bounds_title, "Unable to Continue"), _i18n.GetString2(LanguageKeys.crafting_project_warning_message_outside_cutting_area, "There are objects placed outside of the cutting area. Please rearrange or select a larger material size."), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                    return false;
                }
                else
                {
                    await _dialog.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.crafting_project_warning_out_of_bounds_title, "Unable to Continue"), _i18n.GetString2(LanguageKeys.crafting_project_warning_out_of_bounds_message_objects_outside, "There are objects placed outside your selected material size. Please rearrange or select a larger material size."), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                }
                return false;
            }
            if (printType && AnyPrintElementOutside())
            {
                await _dialog.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.crafting_project_warning_out_of_bounds_title, "Unable to Continue"), _i18n.GetString2(LanguageKeys.crafting_project_warning_out_of_bounds_message_printable_objects_outside, "There are printable objects outside the printable area. Please rearrange."), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows the continue confirmation on the main thread and completes the task with the
        /// popup's 'DefaultDefined' value, or with false when the popup returns no parameters.
        /// </summary>
        public Task<bool> ShowBoundryAlertDialog(string commonDialogMessage)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            _ = Task.Factory.StartNew(delegate
            {
                var parameters = new Dictionary<string, object>
                                 {
                                     {"CommonDialogMessage", commonDialogMessage}
                                 };

                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    var navigationParamsDict =
                        await BoundryConfirmationContinueViewModel.GenerateVM().GeneratePopup(parameters);

                    if (navigationParamsDict != null)
                    {
                        tcs.TrySetResult(navigationParamsDict.GetValue<bool>("DefaultDefined"));
                    }
                    else
                    {
                        tcs.SetResult(false);
                    }
                });
            });

            return tcs.Task;
        }

        /// <summary>
        /// Returns true when something of the selected colour lies outside the usable area. It
        /// collects that colour's embedded SVGs and, separately, its raster images and lettering
        /// outside smart and mat-guide usage plus all its embedded SVGs; with neither, the answer
        /// is false. The combined bounds of the second group are tested against the margin
        /// rectangle, unless the entry prints, and then against the material area, and finally each
        /// embedded SVG's tight bounds are tested on their own. The margin tests also set
        /// IsOutSideBoundry, HalfInchMarginValue and the matless margins.
        /// </summary>
        private bool AnyElementOutside()
        {
            var selectedColor = _selectedMaterialColor.ToRgbaHex(false);
            var outsideElements = CurrentCraftingDocument.Elements.Where(x =>
            {
                if (x.ElementType() == CraftingDocumentNS.CraftingElementType.embeddedSvg && x is CraftingDocumentNS.EmbeddedSvgElement embeddedSvg)
                {
                    return embeddedSvg.ContainedUsage != CraftingDocumentNS.CraftingUsage.smart &&
                        embeddedSvg.ContainedUsage != CraftingDocumentNS.CraftingUsage.capturematguide;
                }
                return false;
            }
            ).Where(x => x.MaterialColor().Hex.ToLower() == selectedColor.ToLower());

            var smartCutElements = CurrentCraftingDocument.Elements.Where(x => {
                if ((x.ElementType() == CraftingDocumentNS.CraftingElementType.image || x.ElementType() == CraftingDocumentNS.CraftingElementType.path)
                    && x is CraftingDocumentNS.RasterImageElement raster
                    && raster.ContainedUsage != CraftingDocumentNS.CraftingUsage.smart
                    && raster.ContainedUsage != CraftingDocumentNS.CraftingUsage.capturematguide)
                {
                    return true;
                }
                else if (x.ElementType() == CraftingDocumentNS.CraftingElementType.embeddedSvg)
                {
                    return true;
                }
                else
                {
                    return x.ElementType() == CraftingDocumentNS.CraftingElementType.lettering
                        && x.ElementTypeUsage() != CraftingDocumentNS.CraftingUsage.smart
                        && x.ElementTypeUsage() != CraftingDocumentNS.CraftingUsage.capturematguide;
                }
            }).Where(x => x.MaterialColor().Hex.ToLower() == selectedColor.ToLower());

            if (!outsideElements.Any() && !smartCutElements.Any())
            {
                return false;
            }

            var isDialogShowRequiredAlways = true;

            var boundary = smartCutElements.CalculateTotalTransformedBoundsWithStrokesEtc();

            var width = MaterialSizeWidthInMm;
            var height = MaterialSizeHeightInMm;
            // In arrange mode the area is clamped to the mat. For example, material 609.6 by 304.8
            // on a 304.8 mm square mat is tested as 304.8 by 304.8.
            if (ArrangeCutPieces == 0)
            {
                width = Math.Min(MaterialSizeWidthInMm, CraftingMatWidthInMm);
                height = Math.Min(MaterialSizeHeightInMm, CraftingMatHeightInMm);
            }

            // Inside means within (0, 0) to (width, height); having no bounds counts as inside.
            bool bounds()
            {
                if (boundary.HasValue)
                {
                    var bV = boundary.Value;
                    return bV.Left >= 0
                        && bV.Top >= 0
                        && bV.Right <= width
                        && bV.Bottom <= height;
                }
                return true;
            }

            // Margin rectangle for the mats that need the boundary rectangle. Left must be at
            // least 3, top at least HalfInchMarginValue + 3 (8 with 'CommandsRequired', else 15),
            // right at most width - 7 and bottom at most height - 5; for example, width 304.8
            // allows right up to 297.8.
            bool boundsWithRectangleObject()
            {
                var quickWeld = _preferences.Get("CommandsRequired", false);
                HalfInchMarginValue = quickWeld ? 5f : 12f;

                if (boundary.HasValue)
                {
                   var marginRequired = 2f;
                    var bV = boundary.Value;
                    IsOutSideBoundry = bV.Left >= 3f
                        && bV.Top >= HalfInchMarginValue + 3f
                        && bV.Right <= width - (3f + marginRequired + 2f)
                        && bV.Bottom <= height - (5f);
                    return IsOutSideBoundry;
                }
                return true;
            }

            // Without a mat, left must be at least the X margin (12 or 15), top at least the Y
            // margin (18 or 26), right at most width - 15 and bottom at most height - 3. On other
            // mats, the limits are left 3, top 5, right width - 7 and bottom height - 5.
            bool boundsWithRectangleObjectMatles()
            {
                if (boundary.HasValue)
                {
                    var marginRequired = 2f;
                    var bV = boundary.Value;

                    var quickWeld = _preferences.Get("CommandsRequired", false);
                    MatlessMarginYValue = quickWeld ? 18f : 26f;
                    MatlessMarginXValue = quickWeld ? 12f : 15f;

                    if (IsMatlessMaterial())
                    {
                        IsOutSideBoundry =  (bV.Left >= MatlessMarginXValue
                        && bV.Top >= MatlessMarginYValue
                        && bV.Right <= width - (15f)
                        && bV.Bottom <= height - (3f));
                    }
                    else
                    {
                        IsOutSideBoundry = (bV.Left >= 3f
                                                    && bV.Top >= 3f + marginRequired
                                                    && bV.Right <= width - (3f + marginRequired + 2f)
                                                    && bV.Bottom <= height - (5f));
                    }


                    return IsOutSideBoundry;
                }
                return true;
            }

            // Entries that print skip the margin rectangle and go straight to the area test.
            if (!CanPrint)
            {
                if (IsBoundryRectangleRequired())
                {
                    if (!boundsWithRectangleObject())
                    {
                        return true;
                    }
                }
                else
                {
                    if (!boundsWithRectangleObjectMatles())
                    {
                        return true;
                    }
                }
            }

            

            if (!bounds())
            {
                return true;
            }
            // isDialogShowRequiredAlways turns false once any embedded SVG's own tight bounds fall
            // outside the area, and the method then returns true.
            foreach (var element in outsideElements)
            {
            
                if (element is CraftingDocumentNS.EmbeddedSvgElement svg)
                {
                    boundary = svg.TightTransformedBoundingRect();
                    if (!bounds())
                    {
                        isDialogShowRequiredAlways = false;
                    }
                }
            }
            return !isDialogShowRequiredAlways;
        }

        /// <summary>
        /// True for the 12x24 landscape and 24x12 portrait mats. They are detected by comparing
        /// SelectedCraftingMat.Text with their localized names, so the mat items and this check
        /// must use the same strings.
        /// </summary>
        public bool IsBoundryRectangleRequired()
        {
            return SelectedCraftingMat.Text == _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_24_inch_landscape, "12\" x 24\" Landscape") || SelectedCraftingMat.Text == _i18n.GetString2(LanguageKeys.crafting_project_mat_24_inch_by_12_inch_portrait, "24\" x 12\" Portrait");
        }

        public bool IsMatlessMaterial()
        {
            return SelectedCraftingMat.Text == _i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat");
        }

        /// <summary>
        /// Printable-area check on the cached print elements. Left and top must be at least 20; in
        /// portrait, right at most width - 20 and bottom at most height - 30, and in landscape,
        /// right at most width - 30 and bottom at most height - 20, with a 0.0001 tolerance. For
        /// example, 'a4-portrait' at 297 by 210 allows right up to 277 and bottom up to 180.
        /// </summary>
        private bool AnyPrintElementOutside()
        {
            var left = leftMargin();
            var top = topMargin();

            var boundary = _printElements.CalculateTotalTransformedBoundsWithStrokesEtc();

            float leftMargin()
            {
                return 20f;
            }

            float topMargin()
            {
                return 20f;
            }

            if (boundary != null)
            {
                var isPortrait = this.IsPortraitNotLandscape();
                float rightMargin()
                {
                    if (!isPortrait)
                        return (_materialSizeWidthInMm - 30f);
                    else
                        return (_materialSizeWidthInMm - 20f);
                }

                float bottomMargin()
                {
                    if (!isPortrait)
                        return (_materialSizeHeightInMm - 20f);
                    else
                        return (_materialSizeHeightInMm - 30f);
                }
                var bV = boundary.Value;
                var epsilon = 0.0001f;
                if (bV.Left < (left - epsilon))
                    return true;
                if (bV.Top < (top - epsilon))
                    return true;
                if (bV.Right > (rightMargin() + epsilon))
                    return true;
                if (bV.Bottom > (bottomMargin() + epsilon))
                    return true;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Metric when the 'unit_Crafting' preference is 'mm', which is its default; any other
        /// value means imperial.
        /// </summary>
        public MeasurementUnitsEnum MeasurementUnits
        {
            get
            {
                return _preferences.Get(CraftingUnitsKey, "mm") == "mm" ? MeasurementUnitsEnum.Metric : MeasurementUnitsEnum.Imperial;
            }
        }
        /// <summary>
        /// Read from the preference of the same name, with a default of true.
        /// </summary>
        public bool IsRulerVisible
        {
            get {
                return _preferences.Get(nameof(IsRulerVisible), true);
            }
        }

        void BindPointerWheelGestures()
        {
        }

        void UnbindPointerWheelGestures()
        {
        }

        /// <summary>
        /// The same step as the toolbar zoom in: 110 percent.
        /// </summary>
        private void PointerWheelZoomIn()
        {
            ZoomByPercentage = 110;
        }

        private void PointerWheelZoomOut()
        {
            ZoomByPercentage = 1/1.1f*100;
        }

        /// <summary>
        /// True for leaves whose usage is fill; non-leaf elements give false.
        /// </summary>
        internal static bool IsFillLeaf(CraftingDocumentNS.ICraftingDocumentElement e) {

            var x1 = e as CraftingDocumentNS.ICraftingElementLeaf;
            return (x1 != null && x1.Usage == CraftingDocumentNS.CraftingUsage.fill);
        }

        /// <summary>
        /// Bumps the redraw counter, refreshes the print elements, which may rebuild the selected
        /// entry, and bumps the redraw counter again.
        /// </summary>
        private void RefreshArrangement()
        {
            HandleArrangeCutPieces();
            BumpPrintElements();
            PreviewRedrawCounter++;
        }

        /// <summary>
        /// Posts the change to the main thread, so it takes effect later and can be called from any
        /// thread; OnSendToCutter calls it before connecting and again in its finally block.
        /// </summary>
        private void SetCanSendToCutter(bool canSendToCutter)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                CanSendToCutter = canSendToCutter;
            });
        }
    }
}
