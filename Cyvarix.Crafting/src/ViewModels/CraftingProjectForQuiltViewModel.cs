/*
 * Drives a preview-and-send screen for a list of quilt documents, with one material entry per
 * document, loaded into Materials in batches of 15. InitializeAsync takes the documents and
 * default settings from navigation parameters, builds the material list, loads the first batch and
 * selects the first entry. Selecting an entry saves the outgoing entry's settings by list
 * position, restores the new entry's settings and clears the document caches.
 * CurrentCraftingDocument then builds a welded, laid-out clone of that entry's document for the
 * current document type. Mat, size and material choices return through OnNavigatedTo and bump
 * counters the view watches. OnSendToCutter checks bounds, opens a USB or TCP connection, checks
 * the stored firmware version and hands document, settings and connection to a popup page.
 */
using quasaBex.App.Shared.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvarix.Crafting.Cutter;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;
using static Cyvarix.Crafting.Models.DownloadFirmware;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.Views.Modals;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Views.PrepareProject;
using CraftingDocumentNS;
using SkiaSharp;
using Cyvarix.Crafting.ViewModels.Modals;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using Cyvarix.Crafting.Views;
using Newtonsoft.Json;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace Cyvarix.Crafting.ViewModels;

/// <summary>
/// Besides the zoom toolbar and navigation receiver contracts, the class keeps all selection and
/// cache state in instance fields. The commands below read and change that state, so methods that
/// read the selected mat, size or material assume a selection has already been restored by
/// GetSelectedMaterialSettings.
/// </summary>
public class CraftingProjectForQuiltViewModel : ViewModelBase, IZoomToolBarViewModel, INavigationParameterReceiver
{
    private Dictionary<EDocumentType, ICraftingDocument> _documentBucket =
        new Dictionary<EDocumentType, ICraftingDocument>();

    /// <summary>
    /// Cache of built documents. The outer key is a material entry's Index, which is 1-based as
    /// PopulateMaterials assigns it, or 0 when nothing is selected. The inner key is the document
    /// type. CurrentCraftingDocument fills it, ResetAllCraftingDocuments empties it on each
    /// selection, and ResetManualCraftingDocuments and PopulateDocumentBucket change single
    /// entries.
    /// </summary>
    private Dictionary<int, Dictionary<EDocumentType, ICraftingDocument>> _documentBucketMaterials =
        new Dictionary<int, Dictionary<EDocumentType, ICraftingDocument>>();

    private ICraftingDocument _originalCraftingDocument; //original document

    /// <summary>
    /// Quilt documents in the order they arrived. Position i here must match position i in
    /// Materials, because GetSelectedMaterialSettings uses the Materials position to pick the
    /// document.
    /// </summary>
    private ObservableCollection<ICraftingDocument> _craftingDocumentsFromQuilting;

    /// <summary>
    /// Number of batches already loaded. The next PopulateMaterials call skips _currentBatchIndex *
    /// BatchSize documents, so after two successful calls it is 2 and the third call starts at
    /// document 30.
    /// </summary>
    private int _currentBatchIndex;

    private const int BatchSize = 15;

    private const string IsCommandsRequired = "CommandsRequired";

    private const string Software_Version = "Software_Version";

    /// <summary>
    /// OnAfterChange looks this machine up again by MAC address in the current service list, so a
    /// refreshed list can keep the same machine when it is still present.
    /// </summary>
    private CraftingMachinesItem _oldCurrentMachine;

    public string FamilyKey;

    private CraftingMaterialColorSettings _craftingProjectSettings =
        new CraftingMaterialColorSettings("12-inch-by-12-inch");

    /// <summary>
    /// Stores the services and raises the machine-derived properties. It then starts a firmware
    /// check without awaiting it, and subscribes to device list messages and machine list events.
    /// The fixed mat and size lists are built last. The firmware check may still be running when
    /// the constructor returns.
    /// </summary>
    public CraftingProjectForQuiltViewModel(IAnalytics analytics, II18n i18n,
        Microsoft.Maui.Storage.IPreferences preferences, ICraftingMaterialsService craftingMaterials,
        INavigationService navigationService, IPageDialogService dialog,
        ICanvasTransformService canvasTransformService, IMomentoUsbFactory usbFactory,
        ICraftingMachinesService craftingMachinesService) : base(analytics)
    {
        // The USB factory is kept only on Mac Catalyst and Windows; on every other platform
        // _usbFactory stays null.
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
        _craftingMachinesService = craftingMachinesService;

        SetCraftingMachineItems();
        // The returned task is discarded, so the check runs on its own and this constructor does
        // not observe its outcome or exceptions.
        CheckForFirmwareUpdatesAsync();
        SubscribeForDeviceListUpdate();
        SetupCraftingMachinesListening();

        // Sizes are in millimetres, with 304.8 for 12 inches and 609.6 for 24 inches. The mat keys
        // are matched against saved settings and navigation results. The no-mat entry uses -1 for
        // both sides, so the mat size getters below check for a no-mat key before using a mat's
        // dimensions.
        CraftingMatItems = new[]
        {
            new CraftingMatItem(CraftingMatItem.keyMat24InchBy12InchLandscape, 304.8f, 609.6f, FontIcons.Label_mat_24x12_ls,
                "Mat_24x12_Ls",
                _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_24_inch_landscape, "12\" x 24\" Landscape")),
            new CraftingMatItem(CraftingMatItem.keyMat24InchBy12InchPortrait, 609.6f, 304.8f, FontIcons.Label_mat_24x12_pt,
                "Mat_24x12_Pt",
                _i18n.GetString2(LanguageKeys.crafting_project_mat_24_inch_by_12_inch_portrait, "24\" x 12\" Portrait")),
            new CraftingMatItem(CraftingMatItem.keyMat12InchBy12Inch, 304.8f, 304.8f, FontIcons.Label_mat_12x12,
                "Mat_12x12",
                _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_12_inch, "12\" x 12\"")),
            new CraftingMatItem(CraftingMatItem.keyMat24InchBy24Inch, 609.6f, 609.6f, FontIcons.Label_mat_24x24,
                "Mat_24x24",
                _i18n.GetString2(LanguageKeys.crafting_project_mat_24_inch_by_24_inch, "24\" x 24\"")),
            new CraftingMatItem(CraftingMatItem.keyMatNone, -1f, -1f, FontIcons.None,
                "",
                _i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat"))
        };

        // The custom size also carries -1 placeholders. When it is selected, the width and height
        // come from stored settings or the size page instead of from this item.
        CustomMaterialSize = new MaterialSizeItem("custom", -1f, -1f,
            _i18n.GetString2(LanguageKeys.crafting_project_material_size_custom, "Custom"));

        // Custom comes first, and order matters. FitMaterialInCraftingMat takes the first preset
        // whose width and height equal a mat's. For example, the 24x12 landscape mat (304.8,
        // 609.6) passes custom and matches "12-inch-by-24-inch", and the 12x12 mat matches
        // "12-inch-by-12-inch" as the fourth item.
        MaterialSizeItems = new[]
        {
            CustomMaterialSize,
            new MaterialSizeItem("12-inch-by-24-inch", 304.8f, 609.6f,
                _i18n.GetString2(LanguageKeys.crafting_project_material_size_12_inch_by_24_inch, "12â€\u009D x 24â€\u009D")),
            new MaterialSizeItem("24-inch-by-12-inch", 609.6f, 304.8f,
                _i18n.GetString2(LanguageKeys.crafting_project_material_size_24_inch_by_12_inch, "24â€\u009D x 12â€\u009D")),
            new MaterialSizeItem("12-inch-by-12-inch", 304.8f, 304.8f,
                _i18n.GetString2(LanguageKeys.crafting_project_material_size_12_inch_by_12_inch, "12\" x 12\"")),
            new MaterialSizeItem("24-inch-by-24-inch", 609.6f, 609.6f,
                _i18n.GetString2(LanguageKeys.crafting_project_material_size_24_inch_by_24_inch, "24â€\u009D x 24â€\u009D")),
            new MaterialSizeItem("18-inch-by-21-inch", 457.2f, 533.4f,
                _i18n.GetString2(LanguageKeys.crafting_project_material_size_18_inch_by_21_inch, "18\" x 21\" (Fat Quarter)")),
            new MaterialSizeItem("letter-portrait", 279.4f, 215.9f,
                _i18n.GetString2(LanguageKeys.crafting_project_material_size_letter_portrait, "Letter - Portrait")),
            new MaterialSizeItem("letter-landscape", 215.9f, 279.4f,
                _i18n.GetString2(LanguageKeys.crafting_project_material_size_letter_landscape, "Letter - Landscape")),
            new MaterialSizeItem("legal-portrait", 355.6f, 215.9f,
                _i18n.GetString2(LanguageKeys.crafting_project_material_size_legal_portrait, "Legal - Portrait")),
            new MaterialSizeItem("legal-landscape", 215.9f, 355.6f,
                _i18n.GetString2(LanguageKeys.crafting_project_material_size_legal_landscape, "Legal - Landscape")),
            new MaterialSizeItem("tabloid-portrait", 431.8f, 279.4f,
                _i18n.GetString2(LanguageKeys.crafting_project_material_size_tabloid_portrait, "Tabloid - Portrait")),
            new MaterialSizeItem("tabloid-landscape", 279.4f, 431.8f,
                _i18n.GetString2(LanguageKeys.crafting_project_material_size_tabloid_landscape, "Tabloid - Landscape")),
            new MaterialSizeItem("a3-portrait", 420f, 297f,
                _i18n.GetString2(LanguageKeys.crafting_project_material_size_a3_portrait, "A3 - Portrait")),
            new MaterialSizeItem("a3-landscape", 297f, 420f,
                _i18n.GetString2(LanguageKeys.crafting_project_material_size_a3_landscape, "A3 - Landscape")),
            new MaterialSizeItem("a4-portrait", 297f, 210f,
                _i18n.GetString2(LanguageKeys.crafting_project_material_size_a4_portrait, "A4 - Portrait")),
            new MaterialSizeItem("a4-landscape", 210f, 297f,
                _i18n.GetString2(LanguageKeys.crafting_project_material_size_a4_landscape, "A4 - Landscape")),
            new MaterialSizeItem("a5-portrait", 210f, 148f,
                _i18n.GetString2(LanguageKeys.crafting_project_material_size_a5_portrait, "A5 - Portrait")),
            new MaterialSizeItem("a5-landscape", 148f, 210f,
                _i18n.GetString2(LanguageKeys.crafting_project_material_size_a5_landscape, "A5 - Landscape"))
        };

        // FilteredMaterials is still empty here. InitializeAsync fills it and assigns it again, so
        // until then no material can be selected.
        CraftingMaterialItems = FilteredMaterials;
    }

    /// <summary>
    /// Arranging the original takes priority over flipping: when ArrangeOriginalDocument is true,
    /// the flip setting is ignored here.
    /// </summary>
    private EDocumentType DocumentType
    {
        get
        {
            // ArrangeOriginalDocument starts true. GetSelectedMaterialSettings clears it only for
            // entries without saved settings, and entries with saved settings keep whatever value
            // it had.
            if (ArrangeOriginalDocument)
                return EDocumentType.original;
            if (FlipForReverseCutting)
                return EDocumentType.no_arrange_with_flip_to_top;
            return EDocumentType.no_arrange_to_top;

        }
    }

    /// <summary>
    /// Runs on every selection change. Each newly selected entry therefore rebuilds its documents
    /// from its own original instead of reusing layouts built for the previous entry.
    /// </summary>
    private void ResetAllCraftingDocuments()
    {
        _documentBucket.Clear();
        _documentBucketMaterials.Clear();
    }

    /// <summary>
    /// Only the flipped layout is dropped for the selected material, so it gets rebuilt with the
    /// new size or mat. This throws if no material is selected or no bucket exists for its index.
    /// </summary>
    private void ResetManualCraftingDocuments()
    {
        // The matching keys are copied with ToList first, so removing them does not change the
        // dictionary while it is still being enumerated.
        var flipForReverse = _documentBucketMaterials[SelectedCraftingProjectMaterialItem.Index]
            .Where(x => x.Key == EDocumentType.no_arrange_with_flip_to_top).Select(x => x.Key).ToList();
        foreach (var key in flipForReverse)
        {
            if (_documentBucketMaterials[SelectedCraftingProjectMaterialItem.Index].ContainsKey(key))
                _documentBucketMaterials[SelectedCraftingProjectMaterialItem.Index].Remove(key);
        }
    }

    public ICraftingDocument OriginalCraftingDocument
    {
        // A clone is stored so that later welding and layout changes stay off the caller's
        // document.
        set => _originalCraftingDocument = value.Clone();
    }

    public ObservableCollection<ICraftingDocument> CraftingDocumentsFromQuilting
    {
        get => _craftingDocumentsFromQuilting;
        set => SetProperty(ref _craftingDocumentsFromQuilting, value);
    }

    /// <summary>
    /// Label text such as "Batches (42)". The number is the total count of quilt documents, not the
    /// number of batches or of entries loaded so far.
    /// </summary>
    private string _materialCount = "";
    public string MaterialCount
    {
        get => _materialCount;
        set => SetProperty(ref _materialCount, value);
    }

    /// <summary>
    /// Documents are created lazily and cached per material index and document type. A missing
    /// material index defaults to 0.
    /// </summary>
    public ICraftingDocument CurrentCraftingDocument
    {
        get
        {
            // The type is read once, so the add and the lookup below use the same key even though
            // the property depends on two flags.
            var currentDocumentType = DocumentType;
            var materialIndex = SelectedCraftingProjectMaterialItem != null ? SelectedCraftingProjectMaterialItem.Index : 0;
            // First use for this material index: a new inner dictionary is created holding only
            // the requested type, and that new document is returned.
            if (!_documentBucketMaterials.ContainsKey(materialIndex))
            {
                _documentBucketMaterials.Add(materialIndex, new Dictionary<EDocumentType, ICraftingDocument>
                    {
                        { currentDocumentType, CreateDocumentForType(currentDocumentType) }
                    });
                return _documentBucketMaterials[materialIndex][currentDocumentType];
            }

            var materials = _documentBucketMaterials[materialIndex];
            if (materials.ContainsKey(currentDocumentType))
                return materials[currentDocumentType];

            // When the type is missing, the whole inner dictionary is replaced, so cached
            // documents of other types for this material are dropped.
            _documentBucketMaterials[materialIndex] = new Dictionary<EDocumentType, ICraftingDocument>
                    {
                        { currentDocumentType, CreateDocumentForType(currentDocumentType) }
                    };
            return _documentBucketMaterials[materialIndex][currentDocumentType];
        }
    }

    /// <summary>
    /// Every document is built from a clone of _originalCraftingDocument, so the original itself is
    /// never mutated. Cut and perforate paths are welded before layout.
    /// </summary>
    private ICraftingDocument CreateDocumentForType(EDocumentType dt)
    {
        // The cutting width always comes from the fixed 24-inch size, so it is 610 mm.
        bool isCommandsRequired = _preferences.Get("CommandsRequired", false);
        float? cuttingWidth = FindMachineMaxCuttingWidth(CraftingMachineSize);
        ICraftingDocument doc = null;
        switch (dt)
        {
            case EDocumentType.original:
                // The original type skips welding and layout, so it shows the pieces exactly as
                // the quilt document placed them.
                doc = _originalCraftingDocument.Clone();
                break;
            case EDocumentType.no_arrange_to_top:
                doc = _originalCraftingDocument.Clone();
                doc.WeldAttachedPathsOfType(CraftingPathType.cut);
                doc.WeldAttachedPathsOfType(CraftingPathType.perforated_cut);
                // The two layout types differ only in the second flag, which is false here and
                // true for the flipped layout. Both pass the current material size, orientation,
                // selected colour, cutting width, rectangle-mat and matless modes, and the
                // CommandsRequired preference.
                doc.ApplyLayoutForCutting(false, false, true, MaterialSizeWidthInMm, MaterialSizeHeightInMm,
                    IsPortraitNotLandscape(), SelectedMaterialColor, cuttingWidth, IsBoundryRectangleRequired(), IsMatlessMaterial(), isCommandsRequired);
                break;
            case EDocumentType.no_arrange_with_flip_to_top:
                doc = _originalCraftingDocument.Clone();
                doc.WeldAttachedPathsOfType(CraftingPathType.cut);
                doc.WeldAttachedPathsOfType(CraftingPathType.perforated_cut);
                doc.ApplyLayoutForCutting(false, true, true, MaterialSizeWidthInMm, MaterialSizeHeightInMm,
                    IsPortraitNotLandscape(), SelectedMaterialColor, cuttingWidth, IsBoundryRectangleRequired(), IsMatlessMaterial(), isCommandsRequired);
                break;
        }

        // Only a type value outside the three cases reaches this. Such a document is welded but
        // never laid out.
        if (doc == null)
        {
            doc = _originalCraftingDocument.Clone();
            doc.WeldAttachedPathsOfType(CraftingPathType.cut);
            doc.WeldAttachedPathsOfType(CraftingPathType.perforated_cut);
        }

        // All elements are unlocked and unhidden so the preview can show and move every piece.
        foreach (var documentElement in doc.Elements)
        {
            documentElement.IsLocked = false;
            documentElement.IsHidden = false;
        }

        // Every build clears the busy flag, including builds triggered lazily from the
        // CurrentCraftingDocument getter.
        IsInProgress = false;
        return doc;
    }

    private bool _IsInHelpMode;

    /// <summary>
    /// The two colour properties are computed from this flag, so their change notifications are
    /// raised here as well; otherwise the help button would keep its old colours.
    /// </summary>
    public bool IsInHelpMode
    {
        get => _IsInHelpMode;
        set
        {
            SetProperty(ref _IsInHelpMode, value);
            RaisePropertyChanged(nameof(HelpButtonBackgroundColor));
            RaisePropertyChanged(nameof(HelpButtonIconColor));
        }
    }

    public ICommand ToggleHelpMode => new Command(() => OnToggleHelpMode());

    private void OnToggleHelpMode()
    {
        IsInHelpMode = !IsInHelpMode;
    }

    public Color HelpButtonBackgroundColor => IsInHelpMode
        ? AppColors.EmbroideryMenuButtonIconColor
        : AppColors.GetColor("PanelBackground");

    public Color HelpButtonIconColor => IsInHelpMode
        ? AppColors.EmbroideryMenuButtonActiveIconColor
        : AppColors.PrimaryTextColor;

    /// <summary>
    /// Help targets respond only while help mode is on. The predicate reads IsInHelpMode each time
    /// the bound control queries it.
    /// </summary>
    public ICommand HelpCommand => new Command<object>(async helpViewID => await OnHelp(helpViewID),
                                        _ => IsInHelpMode);

    private async Task OnHelp(object helpViewID)
    {
        // A shared click guard drops rapid repeat taps, so a double tap opens at most one help
        // page.
        if (ClickHandler.Instance.IsDoubleClick())
        {
            return;
        }

        // Enum IDs are turned into their names, so HelpView.ID values and plain strings reach
        // OnHelpFinal in the same form. Any other argument type is ignored, and help mode then
        // stays on.
        if (helpViewID is HelpView.ID castedHelpViewID)
        {
            var id = castedHelpViewID.ToString();
            await OnHelpFinal(id);
            IsInHelpMode = false;
            return;
        }

        if(helpViewID is string sid)
        {
            await OnHelpFinal(sid);
            IsInHelpMode = false;
        }
    }

    private async Task OnHelpFinal(string sid3)
    {
        // The sentinel ID flips help mode instead of navigating. The command only runs while help
        // mode is on, so the flip turns it off, and OnHelp then sets it to false again.
        if (sid3 == "not_a_helpid_toggle_help_mode")
        {
            OnToggleHelpMode();
        }
        else
        {
            // The help ID is passed under the dialog's URL key; the dialog resolves what to show
            // from it.
            await _navigationService.NavigateAsync("HelpButtonDialog",
                new Dictionary<string, object> { [HelpButtonDialogViewModel.IdUrlKey] = sid3 });
        }
    }

    /// <summary>
    /// Each call appends the next 15 documents as materials, and the batch index then advances.
    /// Only batch 0 clears the list. Once the documents run out, the call returns without changing
    /// anything.
    /// </summary>
    public void PopulateMaterials()
    {

        string batchesTitle = _i18n.GetString2(LanguageKeys.batches_title, "Batches");
        string space = " (";
        // The count is read before the null check below, so a null collection throws here.
        int itemCount = CraftingDocumentsFromQuilting.Count;
        MaterialCount = batchesTitle + space + itemCount + ")";

        if (CraftingDocumentsFromQuilting == null || !CraftingDocumentsFromQuilting.Any()) return;

        // For example, with 40 documents batch 0 takes documents 0 to 14, batch 1 takes 15 to 29
        // and batch 2 takes 30 to 39. A fourth call finds an empty batch and returns before the
        // index advances.
        var documentsBatch = CraftingDocumentsFromQuilting
            .Skip(_currentBatchIndex * BatchSize)
            .Take(BatchSize)
            .ToList();

        if (!documentsBatch.Any())
            return;

        // The clear comes after the empty-batch check, so a first call that has documents always
        // starts from an empty list.
        if (_currentBatchIndex == 0) Materials.Clear();
        // This read also builds and caches a document for the current material index when none
        // exists yet.
        if (CurrentCraftingDocument == null)
        {
            return;
        }

        foreach (var document in documentsBatch)
        {
            // Index is 1-based and continues across batches, so the 16th document gets 16. The
            // colour comes from the first element's material colour, so a document with no
            // elements throws at First.
            var craftingProjectMaterialItem = new CraftingProjectMaterialElement()
            {
                Index = Materials.Count + 1,
                MaterialColor = Color.FromArgb(document.Elements.First().MaterialColor().Hex),
                IsAllPathElementForCutting = true,
                IsSelected = false
            };
            Materials.Add(craftingProjectMaterialItem);
        }

        foreach (var document in documentsBatch)
        {
            // Art leaf elements are paired with their material colours. Their colours decide which
            // entries receive the print icon.
            var elements = document.Elements
                .Where(x => x is ICraftingElementLeaf { Usage: CraftingUsage.Art })
                .Select(x => (x, x.MaterialColor()));
            // Path-usage elements that are also path elements are paired with their colours, and
            // each per-type query below keeps only those of one path type. These queries are
            // deferred, so they are evaluated again for every Contains call.
            var basePath = document.Elements
                .Where(x => IsPathUsageElement(x))
                .Where(x => x is ICraftingDocumentPathElement)
                .Select(x => x as ICraftingDocumentPathElement)
                .Select(x => (
                    x,
                    x.MaterialColor
                ));
            var penPath = basePath.Where(x => x.Item1.PathType == CraftingPathType.pen).Select(x => x.Item1.MaterialColor);
            var debossPath = basePath.Where(x => x.Item1.PathType == CraftingPathType.deboss).Select(x => x.Item1.MaterialColor);
            var scorePath = basePath.Where(x => x.Item1.PathType == CraftingPathType.score).Select(x => x.Item1.MaterialColor);
            var engravePath = basePath.Where(x => x.Item1.PathType == CraftingPathType.engrave).Select(x => x.Item1.MaterialColor);
            var cutPath = basePath.Where(x => x.Item1.PathType == CraftingPathType.cut).Select(x => x.Item1.MaterialColor);
            var perforateCutPath = basePath.Where(x => x.Item1.PathType == CraftingPathType.perforated_cut).Select(x => x.Item1.MaterialColor);



            // Icons are recomputed for every material loaded so far, not just this batch. Each
            // icon takes the next slot, in the order print, pen, deboss, score, engrave, cut,
            // perforate.
            foreach (var color in Materials)
            {
                // The slot counter restarts at 0 for each entry, so the first matching operation
                // for an entry always goes into slot 0.
                int index = 0;
                // The entry's colour is turned into hex and back into document RGB, so it has the
                // same type as the element colours it is compared with in Contains.
                var colorInRgb = CraftingDocumentRGB.FromHex(color.MaterialColor.ToHex());
                // The plain RGB average chooses the icon text colour. For example, (200, 200, 100)
                // averages 166, which is above 128, so light text is used.
                int avg = (colorInRgb.r + colorInRgb.g + colorInRgb.b) / 3;

                color.MaterialIconColor = avg > 128
                    ? AppColors.GetColor("LightPrimaryTextColor")
                    : AppColors.GetColor("DarkPrimaryTextColor");
                // An entry with art of its own colour is marked as printable and not cut-only.
                // SelectMaterialItem later turns flipping off for such an entry.
                if (elements.Select(x => x.Item2).Contains(colorInRgb))
                {
                    color.SetIcon(index++, FontIcons.Tab_print);
                    color.ContainsPathsToPrint = true;
                    color.IsAllPathElementForCutting = false;
                }

                if (penPath.Contains(colorInRgb))
                {
                    color.SetIcon(index++, FontIcons.Tab_pen);
                    color.ContainsPathsToSendToCutter = true;
                    color.IsAllPathElementForCutting = false;
                }

                if (debossPath.Contains(colorInRgb))
                {
                    color.SetIcon(index++, FontIcons.Tab_deboss);
                    color.ContainsPathsToSendToCutter = true;
                    color.IsAllPathElementForCutting = false;
                }

                if (scorePath.Contains(colorInRgb))
                {
                    color.SetIcon(index++, FontIcons.Tab_score);
                    color.ContainsPathsToSendToCutter = true;
                    color.IsAllPathElementForCutting = false;
                }

                if (engravePath.Contains(colorInRgb))
                {
                    color.SetIcon(index++, FontIcons.Tab_engrave);
                    color.ContainsPathsToSendToCutter = true;
                    color.IsAllPathElementForCutting = false;
                }

                // A cut path does not clear IsAllPathElementForCutting, because cutting alone
                // still counts as cutting-only.
                if (cutPath.Contains(colorInRgb))
                {
                    color.SetIcon(index++, FontIcons.Tab_cut);
                    color.ContainsPathsToSendToCutter = true;
                }

                if (perforateCutPath.Contains(colorInRgb))
                {
                    color.SetIcon(index++, FontIcons.Tab_perforated_cut);
                    color.ContainsPathsToSendToCutter = true;
                    color.IsAllPathElementForCutting = false;
                }
            }
        }
        // The index advances only after a non-empty batch has been added; the early returns above
        // leave it unchanged.
        _currentBatchIndex++;
    }

    private void OnThresholdReached()
    {
        try
        {
            // Loading is driven by the list's scroll threshold, but only once the first batch has
            // been loaded. Exceptions are ignored, so a failed load leaves the list unchanged.
            if (_currentBatchIndex != 0)
                PopulateMaterials();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The settings are looked up by the selected entry's position. With nothing selected IndexOf
    /// gives -1, which SetSelectedMaterialSettings never stores as a key, so nothing changes.
    /// </summary>
    private void ResetMaterialsArrangeManually()
    {
        var arrangeManuallyIndex = Materials.IndexOf(GetSelectedMaterialItem());
        if (_materialColorSettings.ContainsKey(arrangeManuallyIndex))
            _materialColorSettings[arrangeManuallyIndex].ArrangeManually = false;
    }

    /// <summary>
    /// Settings are keyed by the position in Materials, and the document comes from the same
    /// position in CraftingDocumentsFromQuilting. These lists must keep their orders aligned.
    /// </summary>
    private void GetSelectedMaterialSettings(CraftingProjectMaterialItem selectedMaterialItem)
    {
        // With a null entry IndexOf gives -1, and the document indexer below then throws before
        // any settings are applied.
        var selectedIndex = Materials.IndexOf(selectedMaterialItem);
        // The caches are cleared before the original is replaced, so no document built from the
        // previous entry's original can be returned afterwards.
        ResetAllCraftingDocuments();
        OriginalCraftingDocument = CraftingDocumentsFromQuilting[selectedIndex];
        // This stays true while the defaults are in use, and decides below whether
        // ArrangeOriginalDocument is forced off.
        var originalSettings = true;
        var settings = _defaultCraftingMaterialSettings;
        if (selectedMaterialItem != null && _materialColorSettings.ContainsKey(selectedIndex))
        {
            settings = _materialColorSettings[selectedIndex];
            originalSettings = false;
        }
        // The saved mat key must match an item in CraftingMatItems, because the icon and image are
        // read from the result without a null check.
        SelectedCraftingMat = CraftingMatItems
            .FirstOrDefault(x => x.Key == settings.CraftingMat);
        CraftingMatIcon = SelectedCraftingMat.MatIcon;
        CraftingMatImage = SelectedCraftingMat.MatImage;
        SelectedCraftingMaterial = CraftingMaterialItems.FirstOrDefault(x => x.Key == settings.MaterialKey);
        SelectedMaterialSize = MaterialSizeItems
            .FirstOrDefault(x => x.Key == settings.MaterialSize);
        FamilyKey = settings.FamilyKey;
        // Only entries using the defaults switch off the original arrangement. Saved settings do
        // not store this flag, so those entries keep its current value.
        if (originalSettings) ArrangeOriginalDocument = false;
        FlipForReverseCutting = settings.FlipForReverseCutting;
        MaterialSizeWidthInMm = settings.MaterialSizeWidthInMm;
        MaterialSizeHeightInMm = settings.MaterialSizeHeightInMm;
        // A preset size replaces the stored custom width and height.
        if (SelectedMaterialSize.Key != "custom")
        {
            MaterialSizeWidthInMm = SelectedMaterialSize.WidthInMm;
            MaterialSizeHeightInMm = SelectedMaterialSize.HeightInMm;
        }
        // This runs after the material and flip are restored, so a reverse-cut material overrides
        // the saved flip value.
        UpdateAutomaticallyFlipForReverseCutting();
        ResetSelectedRectangle();
    }

    /// <summary>
    /// SelectedCraftingMaterial must be set when this runs, because its CutReverse value is read
    /// without a null check.
    /// </summary>
    private void UpdateAutomaticallyFlipForReverseCutting()
    {
        var automaticallyEnabled = false;
        // Materials marked with "yes" for reverse cutting force the flip on. Others leave the
        // current flip value alone and only clear the automatic marker.
        if (SelectedCraftingMaterial.CutReverse == "yes")
        {
            FlipForReverseCutting = true;
            automaticallyEnabled = true;
        }
        FlipForReverseCuttingAutomaticallyEnabled = automaticallyEnabled;
    }

    private void ResetSelectedRectangle()
    {
        PreviewResetSelectionCounter++;
    }

    /// <summary>
    /// ArrangeCutPieces, ArrangeManually and QuickWeld are stored as fixed values.
    /// ArrangeOriginalDocument is not part of the saved settings.
    /// </summary>
    private void SetSelectedMaterialSettings(CraftingProjectMaterialItem materialItem)
    {
        if (materialItem == null) return;
        var selectedIndex = Materials.IndexOf(materialItem);
        // Settings are saved under the current list position, and any earlier settings at that
        // position are replaced.
        _materialColorSettings[selectedIndex] = new CraftingMaterialColorSettings("12-inch-by-12-inch")
        {
            CraftingMat = SelectedCraftingMat.Key,
            MaterialKey = SelectedCraftingMaterial.Key,
            MaterialSize = SelectedMaterialSize.Key,
            ArrangeCutPieces = 1,
            ArrangeManually = false,
            QuickWeld = false,
            FlipForReverseCutting = FlipForReverseCutting,
            MaterialSizeWidthInMm = MaterialSizeWidthInMm,
            MaterialSizeHeightInMm = MaterialSizeHeightInMm,
            FamilyKey = FamilyKey
        };
    }

    /// <summary>
    /// With no mat, only the width is set, to 304.8 mm or to 609.6 mm for the 24-inch size. The
    /// height keeps its previous value, and the size key stays "custom".
    /// </summary>
    private void FitMaterialInCraftingMat(CraftingMatItem craftingMat, CraftingMachineSize machineSize)
    {
        // The size key starts as custom and is replaced only when a preset matches the mat
        // exactly.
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
        // With a real mat the material takes the full mat size. For example, the 24x24 mat sets
        // 609.6 x 609.6, which then matches "24-inch-by-24-inch".
        _defaultCraftingMaterialSettings.MaterialSizeWidthInMm = craftingMat.WidthInMm;
        _defaultCraftingMaterialSettings.MaterialSizeHeightInMm = craftingMat.HeightInMm;
        // Exact float equality against the preset list picks a named size when the mat dimensions
        // match one.
        var size = MaterialSizeItems
            .FirstOrDefault(x => x.WidthInMm == craftingMat.WidthInMm && x.HeightInMm == craftingMat.HeightInMm);
        if (size != null)
        {
            _defaultCraftingMaterialSettings.MaterialSize = size.Key;
        }
    }

    /// <summary>
    /// The picker control itself is the parameter, so the handler can read its SelectedItem.
    /// </summary>
    public ICommand SelectedCraftingMachineChanged =>
        new Command<object>(control => OnSelectedCraftingMachine(control));

    public ICommand CuttingMachineButton => new Command(() => OnCuttingMachineButton());

    /// <summary>
    /// Runs OnThresholdReached. SelectNextMaterial also executes it directly when the selection
    /// nears the end of the loaded list.
    /// </summary>
    public ICommand CollectionViewThreshold =>
        new Command(() => OnThresholdReached());

    /// <summary>
    /// Holds the result of the last margin check in AnyElementOutside, true when the bounds were
    /// within the margins. CheckIfIsInBounds reads it to choose between two warning texts.
    /// </summary>
    public bool IsOutSideBoundry { get; set; }

    public ObservableCollection<CraftingProjectMaterialItem> Materials
    {
        get => _materials;
        set => SetProperty(ref _materials, value);
    }

    /// <summary>
    /// Each read copies the service's machines into a new list.
    /// </summary>
    public ICollection<CraftingMachinesItem> CraftingMachineItems =>
        _craftingMachinesService.Machines.ToList();

    /// <summary>
    /// The null test comes first, so Count is never called on a null machine list.
    /// </summary>
    public bool CraftingMachinesListIsEmpty =>
        _craftingMachinesService.Machines == null || _craftingMachinesService.Machines.Count() == 0;

    /// <summary>
    /// A send needs at least one machine and no send already running, because CanSendToCutter is
    /// false while a send is in progress.
    /// </summary>
    public bool CanPerformCut => !CraftingMachinesListIsEmpty && CanSendToCutter;

    /// <summary>
    /// The first default machine wins. Otherwise the first machine is used, and an empty list gives
    /// null.
    /// </summary>
    public CraftingMachinesItem SelectedCraftingMachine
    {
        get
        {
            if (CraftingMachineItems.Count() == 0)
                return null;
            // The loop returns on its first match, so it picks the first machine flagged as
            // default.
            foreach (var machinesItem in CraftingMachineItems.Where(x => x.IsDefault == true))
            {
                return machinesItem;
            }
            return CraftingMachineItems.First();
        }
    }

    /// <summary>
    /// The callback receives the machine with the same MAC address as _oldCurrentMachine when it is
    /// still listed. Otherwise it gets the first machine, or null when the list is empty.
    /// </summary>
    public void OnAfterChange(Action<CraftingMachinesItem> setSelectedCraftingMachine)
    {
        CraftingMachinesItem previousMachine = null;
        if (_oldCurrentMachine != null)
        {
            previousMachine = _craftingMachinesService.Machines
                .Where(x => x.MacAddress == _oldCurrentMachine.MacAddress)
                .FirstOrDefault();
        }
        setSelectedCraftingMachine(previousMachine ?? _craftingMachinesService.Machines.FirstOrDefault());
    }

    /// <summary>
    /// Raises change notifications for the machine-derived properties, so bindings read them again
    /// from the service.
    /// </summary>
    private void SetCraftingMachineItems()
    {
        OnPropertyChanged(nameof(CraftingMachineItems));
        OnPropertyChanged(nameof(CraftingMachinesListIsEmpty));
        OnPropertyChanged(nameof(SelectedCraftingMachine));
        OnPropertyChanged(nameof(CanPerformCut));
    }

    private void OnSelectedCraftingMachine(object control)
    {
        // Only a picker whose selection is a machine item is handled. The chosen machine becomes
        // the service default, and a firmware check starts without being awaited.
        if (control is PickerEx picker && picker.SelectedItem is CraftingMachinesItem machine)
        {
            _craftingMachinesService.SetDefaultMachine(machine);
            CheckForFirmwareUpdatesAsync();
        }
    }

    internal CraftProjectTouchMode _craftProjectTouchMode;

    internal CraftProjectTouchMode CraftProjectTouchMode
    {
        get => _craftProjectTouchMode;
        set => SetProperty(ref _craftProjectTouchMode, value);
    }

    public ICollection<CraftingMatItem> CraftingMatItems { get; set; }

    CraftingMatItem _selectedCraftingMat;

    public CraftingMatItem SelectedCraftingMat
    {
        get => _selectedCraftingMat;
        set => SetProperty(ref _selectedCraftingMat, value);
    }


    private string _craftingMatText;

    public string CraftingMatText
    {
        get => _craftingMatText;
        set => SetProperty(ref _craftingMatText, value);
    }

    private string _craftingMatIcon;
    public string CraftingMatIcon
    {
        get => _craftingMatIcon;
        set => SetProperty(ref _craftingMatIcon, value);
    }


    private string _craftingMatImage;
    public string CraftingMatImage
    {
        get => _craftingMatImage;
        set => SetProperty(ref _craftingMatImage, value);
    }

    public bool _isCtrlBtnPressed = false;
    public bool _isInProgress = false;

    public bool IsCtrlBtnPressed
    {
        get => _isCtrlBtnPressed;
        set => SetProperty(ref _isCtrlBtnPressed, value);
    }

    public bool IsInProgress
    {
        get => _isInProgress;
        set => SetProperty(ref _isInProgress, value);
    }

    /// <summary>
    /// Set from the navigation parameters in InitializeAsync, and replaced with the selected
    /// machine at the start of each send.
    /// </summary>
    CraftingMachinesItem CraftingMachine { get; set; }

    /// <summary>
    /// A real mat reports its own size. With no mat, matched by the key "no-cutting-mat", or with
    /// no mat selected, the material width is used instead. These values become the mat size sent
    /// to the cutter.
    /// </summary>
    public float CraftingMatWidthInMm
    {
        get
        {
            if (SelectedCraftingMat != null && SelectedCraftingMat.Key != "no-cutting-mat")
                return SelectedCraftingMat.WidthInMm;
            return MaterialSizeWidthInMm;
        }
    }

    public float CraftingMatHeightInMm
    {
        get
        {
            if (SelectedCraftingMat != null && SelectedCraftingMat.Key != "no-cutting-mat")
                return SelectedCraftingMat.HeightInMm;
            return MaterialSizeHeightInMm;
        }
    }



    /// <summary>
    /// InitializeAsync compares the connected machine's size with this value to decide whether to
    /// redraw a second time.
    /// </summary>
    private CraftingMachineSize CraftingMachineSize => CraftingMachineSize._24inch;

    private Color _checkBoxColor;
    public Color CheckBoxColor
    {
        get => _checkBoxColor;
        set => SetProperty(ref _checkBoxColor, value);
    }

    private bool _flipForReverseCutting;
    public bool FlipForReverseCutting
    {
        get => _flipForReverseCutting;
        set => SetProperty(ref _flipForReverseCutting, value);
    }

    private bool _flipForReverseCuttingAutomaticallyEnabled;
    public bool FlipForReverseCuttingAutomaticallyEnabled
    {
        get => _flipForReverseCuttingAutomaticallyEnabled;
        set => SetProperty(ref _flipForReverseCuttingAutomaticallyEnabled, value);
    }

    /// <summary>
    /// Starts true. SelectMaterialItem sets it false for entries that contain printable art.
    /// </summary>
    private bool _canFlipForReverseCutting = true;
    public bool CanFlipForReverseCutting
    {
        get => _canFlipForReverseCutting;
        set => SetProperty(ref _canFlipForReverseCutting, value);
    }

    bool _hasSelection;

    public bool HasSelection
    {
        get => _hasSelection;
        set { _hasSelection = value; }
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

    /// <summary>
    /// Its Index is the outer key of the document cache. SelectItemCommand and SelectNextMaterial
    /// set it before a selection is applied.
    /// </summary>
    public CraftingProjectMaterialItem _selectedCraftingProjectMaterialItem;

    public CraftingProjectMaterialItem SelectedCraftingProjectMaterialItem
    {
        get => _selectedCraftingProjectMaterialItem;
        set => SetProperty(ref _selectedCraftingProjectMaterialItem, value);
    }

    private bool _isUpgradeNeeded;
    public bool IsUpgradeNeeded
    {
        get => _isUpgradeNeeded;
        set => SetProperty(ref _isUpgradeNeeded, value);
    }

    private bool _showRedDotUpdateButton;

    public bool ShowRedDotUpdateButton
    {
        get => _showRedDotUpdateButton;
        set => SetProperty(ref _showRedDotUpdateButton, value);
    }

    /// <summary>
    /// Changing this flag clears no cache. The next CurrentCraftingDocument read returns the cached
    /// or a newly built document for the new type.
    /// </summary>
    private bool _arrangeOriginalDocument=true;
    public bool ArrangeOriginalDocument
    {
        get => _arrangeOriginalDocument;
        set => SetProperty(ref _arrangeOriginalDocument, value);
    }

    /// <summary>
    /// Set by the UpgradeComplete handler. OnSendToCutter clears it once a stored version above the
    /// threshold is seen.
    /// </summary>
    private bool _firmwareUpdateflag;
    public bool FirmwareUpdateflag
    {
        get => _firmwareUpdateflag;
        set => SetProperty(ref _firmwareUpdateflag, value);
    }

    /// <summary>
    /// The two drag points are sorted so that left and top are the minima. For example, points (50,
    /// 10) and (20, 40) give left 20, top 10, right 50 and bottom 40. Without stored points the
    /// result is null.
    /// </summary>
    public SKRect? RectForBoxSelect()
    {
        if (zoomToRectanglePoints.HasValue)
        {
            var (start, end) = zoomToRectanglePoints.Value;
            return new SKRect(Math.Min(start.X, end.X), Math.Min(start.Y, end.Y), Math.Max(start.X, end.X),
                Math.Max(start.Y, end.Y));
        }
        return null;
    }

    /// <summary>
    /// Flipping only asks for a redraw. The flipped document comes from DocumentType on the next
    /// document read.
    /// </summary>
    public void OnFlipForReverseCuttingToggled()
    {
        PreviewRedrawCounter++;
    }

    public ICollection<CraftingMaterialItem> CraftingMaterialItems
    {
        get; set;
    }

    private CraftingMaterialItem _selectedCraftingMaterial;

    public CraftingMaterialItem SelectedCraftingMaterial
    {
        get => _selectedCraftingMaterial;
        set => SetProperty(ref _selectedCraftingMaterial, value);
    }

    /// <summary>
    /// Filled once in InitializeAsync and changed in place by UpdateMaterials.
    /// CraftingMaterialItems refers to this same collection.
    /// </summary>
    public ObservableCollection<CraftingMaterialItem> FilteredMaterials = new ObservableCollection<CraftingMaterialItem>();

    public ICollection<MaterialSizeItem> MaterialSizeItems
    {
        get; set;
    }

    MaterialSizeItem CustomMaterialSize;

    /// <summary>
    /// OnSendToCutter reads its Key and Text, and IsPortraitNotLandscape reads its key suffix.
    /// </summary>
    public MaterialSizeItem SelectedMaterialSize
    {
        get => _selectedMaterialSize;
        set => SetProperty(ref _selectedMaterialSize, value);
    }

    MaterialSizeItem _selectedMaterialSize;

    /// <summary>
    /// Set from the selected entry in SelectMaterialItem. AnyElementOutside filters elements by
    /// this colour, and the layout receives it.
    /// </summary>
    public Color SelectedMaterialColor
    {
        get => _selectedMaterialColor;
        set => SetProperty(ref _selectedMaterialColor, value);
    }

    private Color _selectedMaterialColor;

    public float MaterialSizeWidthInMm
    {
        get => _materialSizeWidthInMm;
        set => SetProperty(ref _materialSizeWidthInMm, value);
    }

    private float _materialSizeWidthInMm;

    public float MaterialSizeHeightInMm
    {
        get => _materialSizeHeightInMm;
        set => SetProperty(ref _materialSizeHeightInMm, value);
    }

    private float _materialSizeHeightInMm;

    /// <summary>
    /// Start and end points of a box drag; null means no drag is stored.
    /// </summary>
    public (SKPoint, SKPoint)? zoomToRectanglePoints = null;

    public bool _canSendToCutter = true;

    public bool CanSendToCutter
    {
        get => _canSendToCutter;
        set
        {
            SetProperty(ref _canSendToCutter, value);
            OnPropertyChanged(nameof(this.CanPerformCut));
        }
    }

    /// <summary>
    /// The assignment goes through the UI dispatcher, so the change notification reaches bindings
    /// on the main thread wherever OnSendToCutter's awaits resume.
    /// </summary>
    void SetCanSendToCutterOnMainThread(bool b)
    {
        Application.Current.Dispatcher.Dispatch(() => CanSendToCutter = b);
    }

    /// <summary>
    /// Base top margin in mm for the rectangle mats. Each rectangle check sets it to 5 or 12.
    /// </summary>
    public float HalfInchMarginValue = 5;

    /// <summary>
    /// Added to every mat-based margin in the bounds checks.
    /// </summary>
    public const float MarginValue = 3;

    /// <summary>
    /// Matless defaults. Each matless check sets them to 18/12 or 26/15, depending on the
    /// CommandsRequired preference.
    /// </summary>
    public float MatlessMarginYValue = 18;

    public float MatlessMarginXValue = 12;

    public List<CraftingMaterialSettings> AllMaterials { get; set; }

    IEnumerable<CraftingDocumentNS.ICraftingDocumentElement> _printElements;

    public bool ShowDefaultManageMachinePopup = false;

    /// <summary>
    /// The counters signal the view to zoom, redraw or reset its selection. Only the change
    /// notification matters, not the value.
    /// </summary>
    public int PreviewZoomCounter
    {
        get => _previewZoomCounter;
        set => SetProperty(ref _previewZoomCounter, value);
    }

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

    public SKMatrix DrawMatrix
    {
        get => _drawMatrix;
        set => SetProperty(ref _drawMatrix, value);
    }


    private int _previewZoomCounter;

    private int _previewRedrawCounter;

    private ObservableCollection<CraftingProjectMaterialItem> _materials = new ObservableCollection<CraftingProjectMaterialItem>();

    Dictionary<int, CraftingMaterialColorSettings> _materialColorSettings =
        new Dictionary<int, CraftingMaterialColorSettings>();

    CraftingMaterialColorSettings _defaultCraftingMaterialSettings =
            new CraftingMaterialColorSettings("12-inch-by-12-inch");

    bool _isAllPathElementForCutting;

    public bool IsAllPathElementForCutting
    {
        get => _isAllPathElementForCutting;
        set => SetProperty(ref _isAllPathElementForCutting, value);
    }

    public ICommand CloseCraftingProject => new Command(() => OnCloseCraftingProject());

    /// <summary>
    /// Static, so it can be used directly in LINQ filters. An element that is not a leaf is never
    /// treated as path usage.
    /// </summary>
    internal static bool IsPathUsageElement(CraftingDocumentNS.ICraftingDocumentElement e)
    {
        var x = e as CraftingDocumentNS.ICraftingElementLeaf;
        return x != null && x.Usage == CraftingDocumentNS.CraftingUsage.Path;
    }

    private bool IsDefaultCraftingMat(CraftingMatItem x)
    {
        return x.Key == _defaultCraftingMaterialSettings.CraftingMat;
    }

    public ICommand SelectItemCommand =>
        new Command<CraftingProjectMaterialItem>(OnSelectItemCommand);

    /// <summary>
    /// The property is set first, so later document reads key the cache by the new entry's Index.
    /// The zoom counter then refits the view.
    /// </summary>
    private void OnSelectItemCommand(CraftingProjectMaterialItem craftingProjectMaterial)
    {
        SelectedCraftingProjectMaterialItem = craftingProjectMaterial;
        SelectMaterialItem(craftingProjectMaterial);
        PreviewZoomCounter++;
    }

    public ICommand SendToCutter => new Command(async () => await OnSendToCutter());

    public IAsyncRelayCommand ConnectionSetupButton => new AsyncRelayCommand(OnConnectionSetupButton);

    public IAsyncRelayCommand ShowMaterialOption => new AsyncRelayCommand(OnShowMaterialOption);

    /// <summary>
    /// Lays out a fresh welded clone with the current size and colour. Unlike
    /// CreateDocumentForType, it passes false for matless mode and for the commands flag.
    /// </summary>
    private void RedrawCraftingDocument()
    {
        float? craftingMatWidthInMm = FindMachineMaxCuttingWidth(CraftingMachineSize);
        ICraftingDocument doc = _originalCraftingDocument.Clone();
        doc.WeldAttachedPathsOfType(CraftingPathType.cut);
        doc.WeldAttachedPathsOfType(CraftingPathType.perforated_cut);
        doc.ApplyLayoutForCutting(false, false, false, MaterialSizeWidthInMm, MaterialSizeHeightInMm,
            IsPortraitNotLandscape(), SelectedMaterialColor, craftingMatWidthInMm, IsBoundryRectangleRequired(),
            false, false);
    }

    public void PopulateDocumentBucket()
    {
        try
        {
            // The filter keeps raster images and embedded SVGs whose usage is not Quilt, plus all
            // lettering. Each loaded entry then filters these by its own colour, comparing hex
            // values case-insensitively.
            var elements = CurrentCraftingDocument.Elements.Where(
                x =>
                {
                    if (
                        (x.ElementType() == CraftingElementType.image &&
                         x is RasterImageElement raster && raster.ContainedUsage != CraftingUsage.Quilt) ||
                        x.ElementType() == CraftingElementType.lettering ||
                        (x.ElementType() == CraftingElementType.embeddedSvg &&
                         x.ElementTypeUsage() != CraftingUsage.Quilt)
                    )
                        return true;
                    return false;
                }
            );
            foreach (var color in Materials)
            {
                var elementsWithSameColor = elements.Where(
                    x => x.MaterialColor().Hex.ToLower() == color.MaterialColor.ToHex().ToLower()
                );

                // Only material indexes that already have a bucket are replaced. Every matching
                // element maps to the same DocumentType key, so the result holds a single entry.
                // Exceptions are ignored.
                if (_documentBucketMaterials.ContainsKey(color.Index))
                    _documentBucketMaterials[color.Index] = elementsWithSameColor.ToDictionary(
                        x => DocumentType,
                        x => CurrentCraftingDocument
                    );
            }
        }
        catch (Exception)
        {
        }
    }

    private void SelectMaterialItem(CraftingProjectMaterialItem materialItem)
    {
        // The outgoing selection's settings are saved before the flags change, so they must not be
        // cleared first.
        SetSelectedMaterialSettings(GetSelectedMaterialItem());
        // Every entry is cleared first, so at most one entry is selected. GetSelectedMaterialItem
        // relies on this, since it returns the first selected entry.
        foreach (var material in Materials)
        {
            material.IsSelected = false;
        }

        materialItem.IsSelected = true;
        SelectedMaterialColor = materialItem.MaterialColor;
        // A material that has printable paths cannot be flipped.
        CanFlipForReverseCutting = !materialItem.ContainsPathsToPrint;
        GetSelectedMaterialSettings(materialItem);
        // Copied after the settings load, so the cut-only state follows the new entry.
        IsAllPathElementForCutting = materialItem.IsAllPathElementForCutting;
    }

    /// <summary>
    /// Returns the first entry flagged as selected, or null when none is selected.
    /// </summary>
    private CraftingProjectMaterialItem GetSelectedMaterialItem()
    {
        foreach (var material in Materials)
        {
            if (material.IsSelected) return material;
        }
        return null;
    }

    private void SelectNextMaterial()
    {
        if (Materials.Count == 0) return;
        var currentMaterial = GetSelectedMaterialItem();
        var indexOfMaterial = Materials.IndexOf(currentMaterial);
        indexOfMaterial = indexOfMaterial + 1;
        // Loading is triggered when the selection comes within 5 of the end of the loaded list.
        // Moving past the last item wraps back to the first.
        if(indexOfMaterial > Materials.Count - 5)
        {
            // This goes through OnThresholdReached, which loads only after the first batch and
            // ignores errors. Materials.Count is read again below, so a successful load lets the
            // index move into the new batch instead of wrapping.
            CollectionViewThreshold.Execute(null);
        }
        // For example, with 15 entries loaded and entry 12 selected, the next index 13 is above
        // 10, so another batch is requested. From entry 14 with no further batch, 15 is above 14
        // and wraps to 0.
        if (indexOfMaterial > Materials.Count - 1) indexOfMaterial = 0;
        var newMaterial = Materials.ElementAt(indexOfMaterial);
        SelectedCraftingProjectMaterialItem = newMaterial;
        SelectMaterialItem(newMaterial);
    }
    /// <summary>
    /// A custom or missing size keeps the width and height already set by the caller;
    /// OnMaterialSizeChanged relies on this when called from OnNavigatedTo.
    /// </summary>
    private void OnMaterialSizeChanged(MaterialSizeItem materialSizeItem)
    {
        SelectedMaterialSize = materialSizeItem;
        if (materialSizeItem != null && materialSizeItem.Key != "custom")
        {
            MaterialSizeWidthInMm = materialSizeItem.WidthInMm;
            MaterialSizeHeightInMm = materialSizeItem.HeightInMm;
        }

        ResetManualCraftingDocuments();

        // With a mat only the preview is redrawn; without a mat the view is re-zoomed instead.
        if (SelectedCraftingMat.Key != "no-cutting-mat")
            PreviewRedrawCounter++;
        else
            PreviewZoomCounter++;
    }

    /// <summary>
    /// Asks the view to reset its selection and redraw; no cached document changes.
    /// </summary>
    public void ResetCraftingDocument()
    {
        PreviewResetSelectionCounter++;
        PreviewRedrawCounter++;
    }

    /// <summary>
    /// Public entry for the view. Like AnyElementOutside, it also updates IsOutSideBoundry and the
    /// margin fields.
    /// </summary>
    public bool CheckElementOutSide()
    {
        return AnyElementOutside();
    }


    /// <summary>
    /// Returns false at the first failed check and true when all pass. The alerts are not awaited,
    /// so false comes back while the alert is still on screen. printType chooses between the cut
    /// check and the print-area check, and OnSendToCutter passes false.
    /// </summary>
    private bool CheckIfIsInBounds(bool printType)
    {
        if (SelectedCraftingMat.Key != "no-cutting-mat")
        {
            // Material larger than the chosen mat in either dimension is rejected before the
            // element checks run. A matless setup skips this check.
            if(_materialSizeHeightInMm > SelectedCraftingMat.HeightInMm || _materialSizeWidthInMm > SelectedCraftingMat.WidthInMm)
            {
                _dialog.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.crafting_project_warning_out_of_bounds_title, "Unable to Continue"), _i18n.GetString2(LanguageKeys.crafting_project_warning_out_of_bounds_message_material_too_large, "Your material is too large for your mat. Please select a larger mat or smaller material size."), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
                return false;
            }
        }

        // A true IsOutSideBoundry here means the margins were met but the material edge or an
        // embedded SVG was crossed, so the material-size text is shown.
        if (!printType && AnyElementOutside())
        {
            if (!IsOutSideBoundry)
            {
                _dialog.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.crafting_project_warning_out_of_bounds_title, "Unable to Continue"), _i18n.GetString2(LanguageKeys.crafting_project_warning_message_outside_cutting_area, "There are objects placed outside of the cutting area. Please rearrange or select a larger material size."), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
            }
            else
            {
                _dialog.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.crafting_project_warning_out_of_bounds_title, "Unable to Continue"), _i18n.GetString2(LanguageKeys.crafting_project_warning_out_of_bounds_message_objects_outside, "There are objects placed outside your selected material size. Please rearrange or select a larger material size."), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
            }
            return false;
        }

        if (printType && AnyPrintElementOutside())
        {
            _dialog.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.crafting_project_warning_out_of_bounds_title, "Unable to Continue"), _i18n.GetString2(LanguageKeys.crafting_project_warning_out_of_bounds_message_printable_objects_outside, "There are printable objects outside the printable area. Please rearrange."), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
            return false;
        }

        return true;
    }

    private bool AnyElementOutside()
    {
        // Only elements whose material colour matches the selected colour are checked, with the
        // hex values compared case-insensitively.
        var selectedColor = _selectedMaterialColor.ToRgbaHex(false);
        // Embedded SVGs that are not quilt usage are collected separately, because each gets its
        // own material-edge test below.
        var svgElement = CurrentCraftingDocument.Elements.Where(
            x =>
            {
                if (
                    x.ElementType() == CraftingElementType.embeddedSvg &&
                    x is EmbeddedSvgElement v &&
                    v.ContainedUsage != CraftingUsage.Quilt
                )
                    return true;
                return false;
            });
        svgElement = svgElement.Where(x => x.MaterialColor().Hex.ToLower() == selectedColor.ToLower());

        var elements = CurrentCraftingDocument.Elements.Where(
                x =>
                {
                    if (
                        (x.ElementType() == CraftingElementType.image &&
                         x is RasterImageElement raster && raster.ContainedUsage != CraftingUsage.Quilt) ||
                        x.ElementType() == CraftingElementType.lettering ||
                        (x.ElementType() == CraftingElementType.embeddedSvg &&
                         x.ElementTypeUsage() != CraftingUsage.Quilt)
                    )
                        return true;
                    return false;
                }
            );
        elements = elements.Where(x => x.MaterialColor().Hex.ToLower() == selectedColor.ToLower());

        // If no element of the selected colour is found, nothing is reported as outside.
        if (!svgElement.Any() && !elements.Any())
            return false;

        bool allInside = true;
        // One total bounding box covers every matching element, including the non-quilt embedded
        // SVGs, so a single piece near an edge decides the margin result.
        var boundary = elements.CalculateTotalTransformedBoundsWithStrokesEtc();

        // The limits come from the material size, not from the mat size.
        var width = _materialSizeWidthInMm;
        var height = _materialSizeHeightInMm;

        // Each helper returns true when the bounds are inside. A false result means a margin was
        // crossed, so the method reports that an element is outside, and IsOutSideBoundry is left
        // holding false, which picks the "cutting area" message.
        if (IsBoundryRectangleRequired())
        {
            if (!IsOutSideBoundryForRectangle(boundary)) return true;
        }
        else
        {
            if (!IsOutSideBoundryForAnyCutting(boundary)) return true;
        }

        // Crossing the edge of the material itself also counts as outside, even when the margin
        // check passed.
        if (!IsInsideMaterialBounds(boundary))
            return true;

        // Embedded SVG elements are tested one by one against the plain material edges only, not
        // against the cutting margins.
        foreach (var documentElement in svgElement)
        {
            if (documentElement is EmbeddedSvgElement e)
            {
                boundary = e.TightTransformedBoundingRect();
                if (!IsInsideMaterialBounds(boundary))
                {
                    allInside = false;
                }
            }
        }

        // Reached only when the total bounds passed both checks, so the result then depends on the
        // per-SVG tests alone.
        return !allInside;

        // A missing bounds value counts as inside.
        bool IsInsideMaterialBounds(SKRect? boundary)
        {
            if (boundary.HasValue)
            {
                var b = boundary.Value;
                return b.Left >= 0 && b.Top >= 0 && b.Right <= width && b.Bottom <= height;
            }
            return true;
        }

        bool IsOutSideBoundryForRectangle(SKRect? boundary)
        {
            bool isCommandsRequired = _preferences.Get("CommandsRequired", false);
            // This overwrites the public field as a side effect, so the field always reflects the
            // last check that ran.
            HalfInchMarginValue = isCommandsRequired ? 5 : 12;
            // For example, the 12x24 landscape material (304.8 wide, 609.6 tall) with commands
            // required accepts left from 3, top from 8, right up to 297.8 and bottom up to 604.6.
            if (boundary.HasValue)
            {
                var extraMargin = 2.0f;
                var b = boundary.Value;
                // The result is true when the bounds lie inside the margins. For the 24x12 mats
                // the top edge needs 5 + 3 = 8 mm when commands are required, and 12 + 3 = 15 mm
                // otherwise. The right edge needs width - 7 and the bottom edge height - 5.
                IsOutSideBoundry = b.Left >= MarginValue && b.Top >= HalfInchMarginValue + MarginValue &&
                b.Right <= width - (MarginValue + extraMargin + 2) && b.Bottom <= height - 5;
                return IsOutSideBoundry;
            }
            return true;
        }

        bool IsOutSideBoundryForAnyCutting(SKRect? boundary)
        {
            if (boundary.HasValue)
            {
                var extraMargin = 2.0f;
                var b = boundary.Value;
                bool isCommandsRequired = _preferences.Get("CommandsRequired", false);
                // Matless margins depend on the CommandsRequired preference: with it the minimum
                // is X 12 and Y 18, without it X 15 and Y 26. The right limit is width - 15 and
                // the bottom limit height - 3.
                MatlessMarginYValue = isCommandsRequired ? 18 : 26;
                MatlessMarginXValue = isCommandsRequired ? 12 : 15;
                if (IsMatlessMaterial())
                {
                    // For example, a 304.8 x 304.8 matless material with commands required accepts
                    // left from 12 and top from 18, with the right edge up to 289.8 and the bottom
                    // edge up to 301.8.
                    IsOutSideBoundry = b.Left >= MatlessMarginXValue && b.Top >= MatlessMarginYValue &&
                        b.Right <= width - 15 && b.Bottom <= height - 3;
                }
                else
                {
                    // With a mat the minimum is left 3 and top 3 + 2 = 5, the right limit is width
                    // - 7 and the bottom limit height - 5. For a 304.8 mm width, the right edge
                    // must be at or below 297.8.
                    IsOutSideBoundry = b.Left >= MarginValue && b.Top >= MarginValue + extraMargin &&
                    b.Right <= width - (MarginValue + extraMargin + 2) && b.Bottom <= height - 5;
                }
                
                return IsOutSideBoundry;
            }
            return true;
        }
    }

    /// <summary>
    /// The mat's display text is compared with the translated labels of the two 24x12 mats, so the
    /// mat's Text must come from the same i18n strings used in the constructor. A mat must be
    /// selected, because Text is read without a null check.
    /// </summary>
    public bool IsBoundryRectangleRequired()
    {
        var craftingMat = SelectedCraftingMat.Text;
        if(craftingMat == _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_24_inch_landscape, "12\" x 24\" Landscape") ||
            craftingMat == _i18n.GetString2(LanguageKeys.crafting_project_mat_24_inch_by_12_inch_portrait, "24\" x 12\" Portrait"))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The same text-based test, applied to the no-mat label.
    /// </summary>
    public bool IsMatlessMaterial()
    {
        var craftingMat = SelectedCraftingMat.Text;
        if (craftingMat == _i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat"))
        {
            return true;
        }

        return false;
    }

    private bool AnyPrintElementOutside()
    {
        float leftMargin() => 20;
        float topMargin() => 20;

        // _printElements is never assigned in the code shown here.
        var boundary = _printElements.CalculateTotalTransformedBoundsWithStrokesEtc();
        if (boundary.HasValue)
        {
            bool isPortraitNotLandscape = IsPortraitNotLandscape();
            // The printable area keeps 20 mm on the left and top. The extra 30 mm falls on the
            // bottom in portrait and on the right in landscape. The epsilon allows for float
            // rounding on exact edges.
            float rightMargin() => isPortraitNotLandscape ? _materialSizeWidthInMm - 20 : _materialSizeWidthInMm - 30;
            float bottomMargin() => isPortraitNotLandscape ? _materialSizeHeightInMm - 30 : _materialSizeHeightInMm - 20;

            // For example, a 300 x 400 portrait material allows the right edge up to 280 and the
            // bottom up to 370. Missing bounds give false.
            var bb = boundary.Value;
            var epsilon = 0.0001f;
            if (bb.Left < leftMargin() - epsilon) return true;
            if (bb.Top < topMargin() - epsilon) return true;
            if (bb.Right > rightMargin() + epsilon) return true;
            if (bb.Bottom > bottomMargin() + epsilon) return true;
        }
        return false;
    }

    public void TransformElement(CraftingDocumentNS.ICraftingDocumentElement element, SKMatrix M)
    {
        // The element's local transform followed by the parent's total matrix gives its world
        // transform.
        var elementTransform = element.Transform.ToSKMatrix();
        var totalTransform = element.Parent.GetTotalMatrix();
        var helper = elementTransform.PostConcat(totalTransform);
        helper = helper.PostConcat(M);
        // M is applied in total (world) space and then mapped back into the parent's local space.
        // For this, the parent matrix must be invertible.
        CraftingMatrix newTransform = CraftingMatrix.FromSKMatrix(helper.PostConcat(totalTransform.Invert()));
        element.Transform = newTransform;
    }

    SKMatrix _drawMatrix = SKMatrix.Empty;

    /// <summary>
    /// Defaults to mm when the quilting units preference is unset; any other stored value means
    /// imperial.
    /// </summary>
    public MeasurementUnitsEnum MeasurementUnits =>
        _preferences.Get(QuiltingUnitsKey, "mm") == "mm"
            ? MeasurementUnitsEnum.Metric
            : MeasurementUnitsEnum.Imperial;

    /// <summary>
    /// The ruler is shown unless the preference has been set to false.
    /// </summary>
    public bool IsRulerVisible => _preferences.Get("IsRulerVisible", true);

    private void BindPointerWheelGestures()
    {
    }

    private void UnbindPointerWheelGestures()
    {
    }

    private void PointerWheelZoomIn()
    {
        ZoomByPercentage = 110;
    }

    private void PointerWheelZoomOut()
    {
        // 90.90909 is 100/1.1, so zooming out exactly undoes a 110% zoom in.
        ZoomByPercentage = 90.90909f;
    }

    private async Task DisplayCouldntConnectError()
    {
        await _dialog.DisplayAlertAsync("Crafting Project", "Cannot establish a connection to your machine. Please check the connection and try again later.", _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
    }

    /// <summary>
    /// The current mat text is written to a static field on the prepare view model before
    /// navigating, and the selected material goes as a parameter. The choice returns through
    /// OnNavigatedTo under MaterialResultKey.
    /// </summary>
    private async Task OnShowMaterialOption()
    {
        if (ClickHandler.Instance.IsDoubleClick())
        {
            return;
        }

        PrepareProjectViewModel._selectedMat = SelectedCraftingMat.Text;
        await _navigationService.NavigateAsync("PrepareProjectMaterialOption",
            new Dictionary<string, object>
            {
                [nameof(CraftingMaterialItem)] = SelectedCraftingMaterial
            }
        );
    }

    public bool IsPortraitNotLandscape()
    {
        // A missing size counts as custom, which is treated as portrait.
        var materialSizeKey = SelectedMaterialSize?.Key ?? "custom";
        // For example, "a4-landscape" gives false, while "a4-portrait", "12-inch-by-12-inch" and
        // "custom" give true.
        return !materialSizeKey.EndsWith("-landscape");
    }



    private void OnCloseCraftingProject()
    {
        // Runs the action stored by InitializeAsync from CloneElementsBeforeMutation. Before
        // initialization the tuple holds no action, so closing only navigates back.
        if (clone.Item1 != null)
            clone.Item1();
        // The rectangle mats and matless mode reset a page-load flag on close.
        if (IsBoundryRectangleRequired() || IsMatlessMaterial())
        {
            _preferences.Set("NextPageLoaded", false);
        }
        // The navigation task is not awaited, so the method returns before the page has gone back.
        _navigationService.GoBackAsync();
    }


    private (Action, int) clone = (null, 0);

    /// <summary>
    /// CommandsRequired is forced on before any layout is built, because the layouts read it.
    /// </summary>
    public async Task InitializeAsync()
    {
        _preferences.Set("IsNextPageLoaded", false);
        _preferences.Set<bool>("CommandsRequired", true);
        var originalParameters = _navigationService.GetParameters();
        // Without this parameter the document list stays null, and none of the setup below runs.
        if (originalParameters.ContainsKey("OriginalCraftingDocument"))
        {
            // The documents are copied into a new observable collection, so later changes to the
            // caller's list are not seen here.
            var originalDocuments = originalParameters.GetValue<List<ICraftingDocument>>("OriginalCraftingDocument");
            CraftingDocumentsFromQuilting = new ObservableCollection<ICraftingDocument>(originalDocuments);
        }

        if (CraftingDocumentsFromQuilting != null)
        {
            // The first quilt document is used to seed the caches. SelectNextMaterial below then
            // moves to index 0, because nothing is selected yet.
            OriginalCraftingDocument = CraftingDocumentsFromQuilting.First();

            if (originalParameters.ContainsKey(CraftingMachineKey))
            {
                CraftingMachine = originalParameters.GetValue<CraftingMachinesItem>(CraftingMachineKey);
            }

            // The returned action is kept and run on close.
            this.clone = CurrentCraftingDocument.CloneElementsBeforeMutation();

            originalParameters.GetValue<CraftingMaterialColorSettings>("CraftingMaterialColorSettings");

            // Each optional parameter overrides one default setting. These defaults apply to every
            // entry that has no saved settings of its own.
            if (originalParameters.ContainsKey("CraftingMat"))
            {
                _defaultCraftingMaterialSettings.CraftingMat = originalParameters.GetValue<string>("CraftingMat");
            }

            if (originalParameters.ContainsKey("MaterialSize"))
            {
                _defaultCraftingMaterialSettings.MaterialSize = originalParameters.GetValue<string>("MaterialSize");
            }

            if (originalParameters.ContainsKey("MaterialKey"))
            {
                _defaultCraftingMaterialSettings.MaterialKey = originalParameters.GetValue<string>("MaterialKey");
            }

            if (originalParameters.ContainsKey("FamilyKey"))
            {
                _defaultCraftingMaterialSettings.FamilyKey = originalParameters.GetValue<string>("FamilyKey");
            }

            if (originalParameters.ContainsKey("MaterialSizeWidthInMm"))
            {
                _defaultCraftingMaterialSettings.MaterialSizeWidthInMm =
                    originalParameters.GetValue<float>("MaterialSizeWidthInMm");
            }

            if (originalParameters.ContainsKey("MaterialSizeHeightInMm"))
            {
                _defaultCraftingMaterialSettings.MaterialSizeHeightInMm =
                    originalParameters.GetValue<float>("MaterialSizeHeightInMm");
            }

            if (originalParameters.ContainsKey(CustomSettingsKey))
            {
                AllMaterials = originalParameters[CustomSettingsKey] as List<CraftingMaterialSettings>;
            }

            // Holds the fixed 24-inch size for the comparison after the first redraw.
            var cuttingWidth = CraftingMachineSize;

            var allCraftingMaterials = _craftingMaterials.GetCraftingMaterialSettings();
            // A non-empty custom material list passed in takes precedence over the service list.
            IEnumerable<CraftingMaterialSettings> itemsSource = AllMaterials != null && AllMaterials.Count > 0
                ? AllMaterials
                : allCraftingMaterials.ToList();


            // Every source entry becomes a material item. IsActive is false exactly when the
            // matless cut force is 0.
            foreach (var materials in itemsSource)
            {
                FilteredMaterials.Add(new CraftingMaterialItem()
                {
                    Key = materials.NameKey,
                    Text = materials.Name,
                    BladeKey = materials.BladeKey,
                    CutForce = materials.CutForce,
                    CutSpeed = materials.CutSpeed,
                    DebossForce = materials.DebossForce,
                    DebossSpeed = materials.DebossSpeed,
                    EngraveForce = materials.EngraveForce,
                    EngraveSpeed = materials.EngraveSpeed,
                    CutReverse = materials.CutReverse,
                    DefaultSpeed = materials.DefaultSpeed,
                    MinSpeed = materials.MinSpeed,
                    MaxSpeed = materials.MaxSpeed,
                    MinForce = materials.MinForce,
                    MaxForce = materials.MaxForce,
                    DebossMaxForce = materials.DebossMaxForce,
                    DebossMinForce = materials.DebossMinForce,
                    DebossMinSpeed = materials.DebossMinSpeed,
                    DebossMaxSpeed = materials.DebossMaxSpeed,
                    EngraveMinForce = materials.EngraveMinForce,
                    EngraveMaxForce = materials.EngraveMaxForce,
                    AllowCut = materials.Allowcut,
                    AllowDeboss = materials.AllowDeboss,
                    AllowEngrave = materials.AllowEngrave,
                    CutForceMatless = materials.CutForceMatless,
                    FamilyKey = materials.FamilyKey,
                    IsActive = materials.CutForceMatless == 0 ? false : true
                });
            }
            CraftingMaterialItems = FilteredMaterials;

            // Loads batch 0, which also clears Materials, before the first selection.
            PopulateMaterials();

            SelectNextMaterial();

            // For the 24x12 mats the view is told that values changed; other mats leave the flag
            // as it was.
            if (IsBoundryRectangleRequired())
                IsValuesUpdated = true;
            HandleArrangeCutPiecesAndRedraw();
            // A redraw is repeated when the machine's size differs from the fixed 24-inch size.
            if (CraftingMachine?.MachineSize is { } machineSize && machineSize != cuttingWidth)
                HandleArrangeCutPiecesAndRedraw();
            // The mat label is set last, after the selection has restored the mat.
            SetSelectedCraftingMat();
        }
    }

    /// <summary>
    /// Handles results from pages opened earlier: a send result, a mat, a custom material list, a
    /// chosen material and a material size, in that order, each only when its key is present. It
    /// then opens machine management once if no machines exist.
    /// </summary>
    public async Task OnNavigatedTo(Dictionary<string, object> parameters)
    {
        BindPointerWheelGestures();

        // A confirmed send result moves on to the next colour batch.
        if (parameters.TryGetValue(SendToCutterPopupPageViewModel.SendToCutterDialogResultKey, out bool arg))
            if (arg)
            {
                SelectNextMaterial();
                PreviewZoomCounter++;
            }

        // A new mat drops the flipped layout for the current material, then redraws and resets the
        // selection. The mat's key must exist in CraftingMatItems, and a material entry must be
        // selected.
        if (parameters.TryGetValue(PrepareProjectViewModel.MatResultKey, out CraftingMatItem mat))
        {
            SelectedCraftingMat = CraftingMatItems
            .FirstOrDefault(x => x.Key == mat.Key);
            SetSelectedCraftingMat();
            CraftingMatIcon = SelectedCraftingMat.MatIcon;
            CraftingMatImage = SelectedCraftingMat.MatImage;
            PreviewZoomCounter++;
            ResetManualCraftingDocuments();
            RedrawCraftingDocument();
            ResetCraftingDocument();
        }

        // Stored before the material result below, so UpdateMaterials can use a custom list passed
        // in the same navigation.
        if (parameters.ContainsKey(CustomSettingsKey))
        {
            AllMaterials = parameters[CustomSettingsKey] as List<CraftingMaterialSettings>;
        }

        if (parameters.TryGetValue(PrepareProjectViewModel.MaterialResultKey,
                out CraftingMaterialItem craftingMaterialItem))
        {
            UpdateMaterials(craftingMaterialItem.Key);
        }

        // The width and height are applied first. OnMaterialSizeChanged replaces them only when
        // the size is a preset.
        if (parameters.TryGetValue(PrepareProjectViewModel.MaterialSizeResultKey,
                out CraftingMaterialColorSettings materialSettings))
        {
            MaterialSizeWidthInMm = materialSettings.MaterialSizeWidthInMm;
            MaterialSizeHeightInMm = materialSettings.MaterialSizeHeightInMm;
            var materialSizeItem = MaterialSizeItems
                .FirstOrDefault(x => x.Key == materialSettings.MaterialSize);
            OnMaterialSizeChanged(materialSizeItem);
        }

        // The popup is tried only once per view model, because the flag is set after the first
        // attempt and also whenever machines exist. It is never shown later, even if the list
        // becomes empty.
        if (CraftingMachinesListIsEmpty && !ShowDefaultManageMachinePopup)
        {
            try
            {
                // OnCuttingMachineButton is async void, so this try only catches errors raised
                // before its first await.
                OnCuttingMachineButton();
                ShowDefaultManageMachinePopup = true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error while showing default popup for managemachine " + e.Message);
            }
        }
        else
        {
            ShowDefaultManageMachinePopup = true;
        }
    }


    public System.Collections.Generic.ICollection<ToolbarItems> ZoomToolbarItemSource { get; } =
            new[]
            {
                new ToolbarItems() { ItemIcon = FontIcons.Zoom_out, ItemClassID = Zoom_Out },
                new ToolbarItems() { ItemIcon = FontIcons.Zoom_in, ItemClassID = Zoom_In },
                new ToolbarItems() { ItemIcon = FontIcons.Zoom_to_canvas, ItemClassID = Zoom_To_Canvas }
            };

    public const string CraftingMachineKey = "CraftingMachineKey";

    public const string CustomSettingsKey = "CustomSettingsKey";

    private const string QuiltingUnitsKey = "unit_Quilting";

    private const string Zoom_In = "ZoomIn";
    private const string Zoom_Out = "ZoomOut";
    private const string Zoom_To_Canvas = "ZoomToCanvas";

    public ICommand ZoomToolbarSelectedItemCommand => new Command<ToolbarItems>(OnZoomToolbarSelectedItemCommand);

    private float _zoomByPercentage = 0;

    /// <summary>
    /// The setter raises the change notification on every assignment, even for an unchanged value,
    /// so repeated 110 steps each zoom again.
    /// </summary>
    public float ZoomByPercentage
    {
        get => _zoomByPercentage;
        private set
        {
            _zoomByPercentage = value;
            RaisePropertyChanged(nameof(ZoomByPercentage));
        }
    }

    public readonly ICanvasTransformService _canvasTransformService;

    /// <summary>
    /// Zoom in and out set a relative percentage, while zoom to canvas only bumps the zoom counter.
    /// A null or unknown item does nothing.
    /// </summary>
    void OnZoomToolbarSelectedItemCommand(ToolbarItems item)
    {
        switch (item?.ItemClassID)
        {
            case Zoom_In:
                ZoomByPercentage = 110;
                break;
            case Zoom_Out:
                ZoomByPercentage = 90.90909f;
                break;
            case Zoom_To_Canvas:
                PreviewZoomCounter++;
                break;
        }

    }

    private async Task NotImplementedYet()
    {
        await _dialog.DisplayAlertOnMainThreadAsync("Crafting Action", "Not Implemented Yet.", "OK");
    }

    private void HandleArrangeCutPieces()
    {
        PreviewRedrawCounter++;
    }

    private void HandleArrangeCutPiecesAndRedraw()
    {
        HandleArrangeCutPieces();
        PreviewRedrawCounter++;
    }

    private async void OnCuttingMachineButton()
    {
        // A double tap is ignored before navigating to machine management.
        if (ClickHandler.Instance.IsDoubleClick())
        {
            return;
        }

        await _navigationService.NavigateAsync("ManageMachines");
    }

    private async Task OnConnectionSetupButton()
    {
        if (ClickHandler.Instance.IsDoubleClick())
        {
            return;
        }

        await _navigationService.NavigateAsync("NewConnection");
    }

    public void OnNavigatedFrom(Dictionary<string, object> parameters)
    {
        UnbindPointerWheelGestures();
    }

    public void SubscribeForDeviceListUpdate()
    {
        // The subscription is keyed by this instance. A true argument triggers another firmware
        // check.
        MessagingCenter.Subscribe<object, bool>(this, "DeviceListUpdatedForQuilt", (sender, args) =>
        {
            if(args)
            {
                CheckForFirmwareUpdatesAsync();
            }
        });
    }

    private void SetupCraftingMachinesListening()
    {
        WeakReference<CraftingProjectForQuiltViewModel> weakVm =
            new WeakReference<CraftingProjectForQuiltViewModel>(this);
        WeakReference<ICraftingMachinesService> weakService =
            new WeakReference<ICraftingMachinesService>(_craftingMachinesService);
        // Weak references let the view model be collected while the service still holds this
        // handler. CanPerformCut is raised on the captured instance, though, not on vm.
        _craftingMachinesService.OnMachinesListChanged += (obj, args) =>
        {
            if (weakVm.TryGetTarget(out var vm) && weakService.TryGetTarget(out var service))
            {
                vm.OnPropertyChanged(nameof(CraftingMachineItems));
                vm.OnPropertyChanged(nameof(CraftingMachinesListIsEmpty));
                vm.OnPropertyChanged(nameof(SelectedCraftingMachine));
                OnPropertyChanged(nameof(CanPerformCut));
            }
        };
    }

    /// <summary>
    /// Probes the selected machine's last known IP address, then returns that machine. It returns
    /// null only when no machine is selected.
    /// </summary>
    async Task<CraftingMachinesItem> VerifyCraftingProjectSendMachine(bool returnNullIfCannotConnect)
    {
        var machine = SelectedCraftingMachine;
        if (machine is null)
            return null;

        await Cutter.ReachableDevices.CheckHostIsCyreRaMachine(machine.LastKnownIPAddress, true);

        return machine;
    }

    private async Task OnSendToCutter()
    {
        // Bounds are checked before anything else, so an out-of-bounds layout never opens a
        // connection or disables the send button.
        if (!CheckIfIsInBounds(false) || !CanPerformCut) return;
        // The machine is captured once here. Its connection type, address, size and name are used
        // for the rest of the send.
        CraftingMachine = SelectedCraftingMachine;
        bool cc_close = true;
        ICutterConnection cc = null;
        try
        {
            // The button is disabled through the dispatcher for the whole send. The finally block
            // always re-enables it, including on early returns.
            SetCanSendToCutterOnMainThread(false);
            if (CraftingMachine.ConnectionType == CraftingMachineConnectionType.usb)
            {
                if (!await _usbFactory.IsAvailable())
                {
                    await DisplayCouldntConnectError();
                    return;
                }

                // A USB connection can still come back null after IsAvailable reports true, so the
                // result is checked separately.
                cc = await _usbFactory.CreateConnection();
                if (cc == null)
                {
                    await DisplayCouldntConnectError();
                    return;
                }
            }
            else
            {
                // A network machine is reached over TCP at its last known IP address with a 2000
                // ms timeout.
                cc = await CutterConnectionFactory.MakeTCPIPConnection(CraftingMachine.LastKnownIPAddress, 2000);
            }

            // Catches a null TCP connection; a null USB connection has already been handled above.
            if (cc == null)
            {
                await DisplayCouldntConnectError();
                return;
            }

            var cmd = new CyreRaCommand_RSVER();
            // The version command is tried twice, each time with 500 ms timeouts, before the send
            // gives up with a connection error.
            var (haveResponse, resp) = await cc.SendRecvCmd(cmd, 500, 500);
            if (!haveResponse)
            {
                (haveResponse, resp) = await cc.SendRecvCmd(cmd, 500, 500);
                if (!haveResponse)
                {
                    await DisplayCouldntConnectError();
                    return;
                }
            }

            // This reads the preference that CollectInfo writes. The RSVER reply above only proves
            // the machine is answering; its contents are never read here.
            string softwareVersion = _preferences.Get("Software_Version", "0");

            // A stored version of "0" means no version has been collected yet, or one was reset
            // after an upgrade. The send stops and a fresh collection is started.
            if (softwareVersion == "0")
            {
                await DisplayCouldntConnectError();
                CheckForFirmwareUpdatesAsync();
                return;
            }
            else
            {
                // When an upgrade has completed and the stored version is above the threshold, the
                // flag is cleared and the check is queued again, but the send still goes ahead
                // with the current connection.
                if (FirmwareUpdateflag && IsVersionGreaterThan(softwareVersion))
                {
                    if (FirmwareUpdateflag) FirmwareUpdateflag = false;
                    CheckForFirmwareUpdatesAsync();
                }
                else
                {
                    // Firmware at or below the threshold blocks the send and shows the forced
                    // update modal. The open connection is then closed in the finally block
                    // because cc_close is still true.
                    if (!IsVersionGreaterThan(softwareVersion))
                    {
                        await ForceUpdateFirmwarePopup();
                        return;
                    }
                }
            }
            // The settings combine the selected material's force and speed limits with the mat and
            // material sizes. CanPrint is always false and ArrangeCutPieces always true on this
            // screen. MachineName is the machine object's string form.
            var sendToCutterSettings = new SendToCutterSettings()
            {
                MaterialColor = SelectedMaterialColor,
                MachineName = CraftingMachine + "",
                MachineSize = CraftingMachine.MachineSize,
                MatName = SelectedCraftingMat.Text,
                MatKey = SelectedCraftingMat.Key,
                MaterialName = SelectedCraftingMaterial.Text,
                MaterialSize = SelectedMaterialSize.Text,
                MaterialSizeWidthInMm = MaterialSizeWidthInMm,
                ArrangeCutPieces = true,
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
                CanPrint = false,
                MaterialSizeHeightInMm = MaterialSizeHeightInMm
            };

            if (SelectedCraftingMat.Key == "no-cutting-mat")
            {
                sendToCutterSettings.CutType = SendToCutterType.no_mat_normal;
                // Without a mat, the matless force replaces the normal cut force, but only when it
                // is non-zero. A zero keeps the material's normal cut force.
                if (sendToCutterSettings.CutForceMatless != 0)
                {
                    sendToCutterSettings.CutForce = sendToCutterSettings.CutForceMatless;
                }
                if (FlipForReverseCutting)
                {
                    sendToCutterSettings.CutType = SendToCutterType.no_mat_reversed;
                }
            }
            else
            {
                // A real mat gets the translated "Mat" word appended, in the same way as
                // CraftingMatText.
                sendToCutterSettings.MatName =
                    sendToCutterSettings.MatName + " " + _i18n.GetString2(LanguageKeys
                        .crafting_project_canvas_label_mat, "Mat");

                // The cut type ends as one of four values: normal, reversed, no_mat_normal or
                // no_mat_reversed, chosen by mat and flip.
                if (FlipForReverseCutting)
                {
                    sendToCutterSettings.CutType = SendToCutterType.reversed;
                }
            }

            if (SelectedMaterialSize.Key == "custom")
            {
                var isMetricUnits = _preferences.Get(QuiltingUnitsKey, "mm") == "mm";
                var precision = StringHelpers.MmOrInchPrecision.low;
                var width = StringHelpers.FormatNumberAsMmOrInch(MaterialSizeWidthInMm, precision, isMetricUnits);
                var height = StringHelpers.FormatNumberAsMmOrInch(MaterialSizeHeightInMm, precision, isMetricUnits);
                // A custom size is shown as height first, then width, in the unit chosen in the
                // quilting units preference.
                sendToCutterSettings.MaterialSize = height + " x " + width;
            }
            // From here on the connection belongs to the popup page, so the finally block must not
            // close it. Any earlier return leaves cc_close true, and the connection is closed.
            cc_close = false;
            // In landscape the margins are (9, 9, 19, 9). A 431.8 x 279.4 material then gives a
            // rectangle from (9, 9) with width 431.8 - 9 - 19 = 403.8 and height 279.4 - 9 - 9 =
            // 261.4.
            float width1 = MaterialSizeWidthInMm;
            float height1 = MaterialSizeHeightInMm;
            float w = width1;
            float h = height1;
            (float, float, float, float) tupleLandscape = (9, 9, 9, 19);
            (float, float, float, float) tuplePortrait = (9, 9, 19, 9);
            (float, float, float, float) tupleSet = IsPortraitNotLandscape() ? tupleLandscape : tuplePortrait;
            // The marker rectangle is the material inset by the margins (left, top, right,
            // bottom). For a 304.8 x 304.8 portrait material with (9, 9, 9, 19), the rectangle
            // starts at (9, 9) with width 304.8 - 9 - 9 = 286.8 and height 304.8 - 9 - 19 = 276.8.
            var rectF = new System.Drawing.RectangleF(tupleSet.Item1, tupleSet.Item2, w - tupleSet.Item1 + (-1 * tupleSet.Item3), h - tupleSet.Item2 + (-1 * tupleSet.Item4));
            // The connection is handed over here. If this navigation fails, cc_close is already
            // false, so this method does not close the connection.
            await _navigationService.NavigateAsync("SendToCutterPopupPage",
                new Dictionary<string, object>
                {
                    ["CraftingDocument"] = CurrentCraftingDocument,
                    ["SendToCutterSettings"] = sendToCutterSettings,
                    [SendToCutterPopupPageViewModel.CutterConnectionKey] = cc,
                    [SendToCutterPopupPageViewModel.PrintAndCutMarkerRectFKey] = rectF,
                    ["IsRectangleRequired"] = IsBoundryRectangleRequired(),
                    ["IsMatlessMaterial"] = IsMatlessMaterial()
                }
            );
        }
        finally
        {
            SetCanSendToCutterOnMainThread(true);
            if (cc_close)
                cc?.Close();
        }
    }

    /// <summary>
    /// No mat shows its label alone. Any other mat gets the translated "Mat" word appended after
    /// its text.
    /// </summary>
    private void SetSelectedCraftingMat()
    {
        if (SelectedCraftingMat.Text == _i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat"))
        {
            CraftingMatText = SelectedCraftingMat.Text;
        }
        else
        {
            CraftingMatText = SelectedCraftingMat.Text +
                          " " +
                          _i18n.GetString2(LanguageKeys.crafting_project_canvas_label_mat, "Mat");
        }
    }

    private readonly Cyvarix.Crafting.Services.ICraftingMaterialsService _craftingMaterials;
    private readonly INavigationService _navigationService;
    private readonly IPageDialogService _dialog;
    private readonly Microsoft.Maui.Storage.IPreferences _preferences;
    private readonly IMomentoUsbFactory _usbFactory;
    private readonly ICraftingMachinesService _craftingMachinesService;
    private readonly II18n _i18n;

    private void UpdateMaterials(string selectedKey)
    {
        // The replacement takes the material's position in FilteredMaterials, replacing the old
        // entry; a material not listed yet (e.g. a custom setting) is inserted at its position in
        // the source list. A key that is not in the source list throws.
        var previousSelectedMaterialSettings = FilteredMaterials.FirstOrDefault(materials => materials.Key == selectedKey);

        var previousMaterialIndex = FilteredMaterials.IndexOf(previousSelectedMaterialSettings);
        List<CraftingMaterialSettings> materialSource = AllMaterials != null && AllMaterials.Count > 0
            ? AllMaterials
            : _craftingMaterials.GetCraftingMaterialSettings().ToList();
        var newMaterials = materialSource.FirstOrDefault(materials => materials.NameKey == selectedKey);
        var item = new CraftingMaterialItem()
        {
            Key = newMaterials.NameKey,
            Text = newMaterials.Name,
            BladeKey = newMaterials.BladeKey,
            CutForce = newMaterials.CutForce,
            CutSpeed = newMaterials.CutSpeed,
            DebossForce = newMaterials.DebossForce,
            DebossSpeed = newMaterials.DebossSpeed,
            EngraveForce = newMaterials.EngraveForce,
            EngraveSpeed = newMaterials.EngraveSpeed,
            CutReverse = newMaterials.CutReverse,
            DefaultSpeed = newMaterials.DefaultSpeed,
            MinSpeed = newMaterials.MinSpeed,
            MaxSpeed = newMaterials.MaxSpeed,
            MinForce = newMaterials.MinForce,
            MaxForce = newMaterials.MaxForce,
            DebossMaxForce = newMaterials.DebossMaxForce,
            DebossMinForce = newMaterials.DebossMinForce,
            DebossMinSpeed = newMaterials.DebossMinSpeed,
            DebossMaxSpeed = newMaterials.DebossMaxSpeed,
            EngraveMinForce = newMaterials.EngraveMinForce,
            EngraveMaxForce = newMaterials.EngraveMaxForce,
            AllowCut = newMaterials.Allowcut,
            AllowDeboss = newMaterials.AllowDeboss,
            AllowEngrave = newMaterials.AllowEngrave,
            CutForceMatless = newMaterials.CutForceMatless,
            FamilyKey = newMaterials.FamilyKey,
            IsActive = newMaterials.CutForceMatless == 0 ? false : true
        };
        if (previousMaterialIndex >= 0)
            FilteredMaterials[previousMaterialIndex] = item;
        else
            FilteredMaterials.Insert(materialSource.IndexOf(newMaterials), item);
        CraftingMaterialItems = FilteredMaterials;
        // The new item is selected by its key, and the flip flag is then re-evaluated for that
        // material's reverse-cut setting.
        SelectedCraftingMaterial = CraftingMaterialItems.FirstOrDefault(x => x.Key == selectedKey);
        UpdateAutomaticallyFlipForReverseCutting();
    }
    /// <summary>
    /// USB machines are used directly. Other machines are first probed at their last known IP
    /// address before information is collected.
    /// </summary>
    private async Task CheckForFirmwareUpdatesAsync()
    {
        // The red dot is hidden first and shown again only if CollectInfo finds that a download is
        // needed.
        ShowRedDotUpdateButton = false;
        Func<Task<CraftingMachinesItem>> doThis;
        if (SelectedCraftingMachine != null && SelectedCraftingMachine.ConnectionType == CraftingMachineConnectionType.usb)
        {
            var selectedMachine = SelectedCraftingMachine;
            doThis = () => Task.FromResult(selectedMachine);
        }
        else
        {
            doThis = () => VerifyCraftingProjectSendMachine(false);
        }
        // With no machine selected, the USB branch is skipped, and item can then be null; it is
        // still passed to CollectInfo.
        var item = await doThis();

        await CollectInfo(item);
    }

    async Task CollectInfo(CraftingMachinesItem item)
    {
        // This is set before collection and again when the version passes the threshold, so the
        // preference always ends up true after this method.
        _preferences.Set<bool>("CommandsRequired", true);
        var result = await _craftingMachinesService.CollectMachineInfo(item);
        // If information cannot be collected, the stored version is left unchanged.
        if (result is var (status, info))
        {
            if (status == CraftingMachinesInfoStatus.errorCannotConnect)
            {
                return;
            }
            else
            {
                // The version is stored before the update request, so OnSendToCutter can use it
                // even when the request fails.
                _preferences.Set("Software_Version", info[CraftingMachinesInfoType.softwareVersion]);

                if (IsVersionGreaterThan(info[CraftingMachinesInfoType.softwareVersion])){
                    _preferences.Set<bool>("CommandsRequired", true);
                }
                // CheckForUpdates yields exactly one stage, so this loop body runs once.
                await foreach (var stage in
                               CheckForUpdates(info[CraftingMachinesInfoType.softwareVersion],
                                   info[CraftingMachinesInfoType.hardwareVersion],
                                   info[CraftingMachinesInfoType.wifiFirmwareVersion]))
                {
                    switch (stage)
                    {
                        case CraftingDownloaderStage.downloadNotNeeded:
                            ShowRedDotUpdateButton = false;
                            break;
                        case CraftingDownloaderStage.downloadNeeded:
                            ShowRedDotUpdateButton = true;
                            // Subscribing on every "download needed" result stacks handlers. After
                            // an upgrade, a stored version at or below the threshold is reset to
                            // "0", which forces a recheck before the next send.
                            MessagingCenter.Subscribe<object, bool>(this, "UpgradeComplete", (sender, args) =>
                            {
                                if (args)
                                {
                                    ShowRedDotUpdateButton = false;
                                    FirmwareUpdateflag = true;
                                    var softwareVersion = _preferences.Get("Software_Version", "0");
                                    if (!IsVersionGreaterThan(softwareVersion) && softwareVersion != "0")
                                    {
                                        _preferences.Set("Software_Version", "0");
                                    }
                                }
                            });
                            break;
                        // A failed update request leaves the red dot hidden, as set at the start
                        // of the check.
                        case CraftingDownloaderStage.errorCannotConnectToUrl:
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Compares versions as decimals, so "V2.4" parses to 2.4 and counts as greater than 2.372,
    /// while "2.3721" counts as greater and "2.372" does not. A missing value, blank input or input
    /// that does not parse always gives false.
    /// </summary>
    public bool IsVersionGreaterThan(string versionString, string compareVersionString = "2.372")
    {
        if (string.IsNullOrWhiteSpace(versionString))
            return false;
        // Only a leading capital "V" is removed before parsing. A lowercase prefix makes the parse
        // fail, so the result is false.
        if (versionString.StartsWith("V"))
            versionString = versionString.Substring(1);
        // Parsing uses the invariant culture, so the decimal separator is always a dot whatever
        // the device locale.
        if (decimal.TryParse(versionString, System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out var versionNumber) &&
            decimal.TryParse(compareVersionString, System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out var compareNumber))
        {
            return versionNumber > compareNumber;
        }
        return false;
    }

    async IAsyncEnumerable<CraftingDownloaderStage> CheckForUpdates(
        string softwareVersion,
        string hardwareVersion,
        string wifiVersion)
    {
        // Reset before the request, so every outcome except an OK reply with version data leaves
        // it false.
        IsUpgradeNeeded = false;
        // A non-OK or failed response reports an error stage. A 204 reply or empty version fields
        // in the reply report that no download is needed.
        using (var client = new HttpClient())
        {
            var url = FormUrlForDownloadCheck(softwareVersion, hardwareVersion, wifiVersion);
            HttpResponseMessage response = null;
            CraftingDownloaderStage? downloadStageToReturn;
            try
            {
                response = await client.GetAsync(url);
                response.LogIt();

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    using (var ms = new MemoryStream())
                    {
                        await response.Content.CopyToAsync(ms);
                        // The body is decoded as ASCII before the JSON is parsed. Either version
                        // field being non-null means an update exists. A body that parses to null
                        // throws on the field access, and the catch turns that into the error
                        // stage.
                        var json = JsonConvert.DeserializeObject<DownloadCheckJsonObject>(
                            System.Text.Encoding.ASCII.GetString(ms.ToArray()));
                        if (json.version_numbers == null && json.wifi_version_number == null)
                        {
                            downloadStageToReturn = CraftingDownloaderStage.downloadNotNeeded;
                            IsUpgradeNeeded = false;
                        }
                        else
                        {
                            downloadStageToReturn = CraftingDownloaderStage.downloadNeeded;
                            IsUpgradeNeeded = true;
                        }
                    }
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
                {
                    //No response body means no updates.
                    downloadStageToReturn = CraftingDownloaderStage.downloadNotNeeded;
                }
                else
                {
                    //Unable to connect
                    downloadStageToReturn = CraftingDownloaderStage.errorCannotConnectToUrl;
                }
            }
            catch (Exception)
            {
                //Unable to connect
                downloadStageToReturn = CraftingDownloaderStage.errorCannotConnectToUrl;
            }

            if (downloadStageToReturn != null)
            {
                yield return downloadStageToReturn.Value;
                yield break;
            }
        }

        // Reached only if no stage was set above. Every path in the try block sets one, so this is
        // not reached in practice.
        yield return CraftingDownloaderStage.downloadNeeded;
    }

    private string FormUrlForDownloadCheck(string softwareVersion = null, string hardwareVersion = null,
        string wifiVersion = null)
    {
        // The base address depends on the QA download switch and is passed through the shared
        // server address helper.
        var url = quasaBex.App.Shared.Utility.ServerAddress.Apply(DownloadQAService.DownloadQA
            ? "https://updates.example/qa/updatecheck/device/"
            : "https://updates.example/updatecheck/device/");
        // The later parameters are joined with "&", so they assume a software version was given
        // first.
        if (softwareVersion != null)
            url += "?SVER=" + softwareVersion;

        if (hardwareVersion != null)
            url += "&HVER=" + hardwareVersion;

        if (wifiVersion != null)
            url += "&WVER=" + wifiVersion;

        // When the developer display preference is on, a mode flag is added to the query.
        if (_preferences.Get("language_dev_default_display", false))
            url += "&mode=dev";

        return url;
    }

    private float? FindMachineMaxCuttingWidth(CraftingMachineSize machineModel)
    {
        switch (machineModel)
        {
            // Widths are rounded up to whole millimetres: 12 inch gives 305 and 24 inch gives 610.
            // Any other size returns null.
            case CraftingMachineSize._12inch: return 305;
            case CraftingMachineSize._24inch: return 610;
        }
        return null;
    }

    /// <summary>
    /// Cache keys for the three layouts that CreateDocumentForType can build.
    /// </summary>
    private enum EDocumentType
    {
        original = 0,
        no_arrange_to_top,
        no_arrange_with_flip_to_top,
    }

    /// <summary>
    /// Opens the forced firmware alert as a modal. OnSendToCutter returns right after it, which
    /// closes the connection.
    /// </summary>
    async Task ForceUpdateFirmwarePopup()
    {
        var modal = new QuickNotifyViewModel(_navigationService, "firmwareupdatealert");
        await _navigationService.PushModalAsync(new QuickNotifyModal(modal));
    }
}
