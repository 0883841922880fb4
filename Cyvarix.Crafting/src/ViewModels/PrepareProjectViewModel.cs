/*
 * Runs a step-by-step prepare-project screen: the user picks a cutting mat, then a material
 * filtered by family or search text, or a material size, and the choice goes back to the calling
 * page in keyed GoBackAsync result dictionaries. Initialize reads the navigation parameters,
 * builds the mat list for the machine size, merges built-in and stored custom material settings,
 * and restores the earlier selection. It runs again with IsRefreshed set after custom settings are
 * saved or deleted. Each material list rebuild refills the shared FilteredMaterials collection,
 * then SetSelectedMaterialItem resolves the selection and sets the Continue, Customize and Delete
 * states.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Mopups.Interfaces;
using Mopups.Pages;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.Views;
using Cyvarix.Crafting.Views.PrepareProject;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using CustomConfirmationPoupViewModel = Cyvarix.Crafting.ViewModels.Modals.CustomConfirmationPoupViewModel;

namespace Cyvarix.Crafting.ViewModels;

/// <summary>
/// The bound list properties point at the same FilteredCraftingMatItems and FilteredMaterials
/// instances for the screen's lifetime. FilteredMaterials is cleared and refilled in place, and
/// FilteredCraftingMatItems is added to only when IsRefreshed is false. The UI therefore follows
/// both through collection notifications, not property change notices.
/// </summary>
public class PrepareProjectViewModel : BindableBaseEx
{
    /// <summary>
    /// Keys for navigation dictionaries. The result keys, CustomSettingsKey and FillMatResultKey
    /// tag the values this screen returns through GoBackAsync. ForFillMatSelection, HasCaptureMat
    /// and CraftingMachineKey are looked up in the incoming parameters.
    /// </summary>
    public static readonly string ForPrintingKey = "PrepareProjectForPrinting";
    public static readonly string ProjectResultKey = "PrepareProjectResultKey";
    public static readonly string MatResultKey = "PrepareMatResultKey";
    public static readonly string MaterialResultKey = "PrepareMaterialResultKey";
    public static readonly string MaterialSizeResultKey = "PrepareMaterialSizeResultKey";

    public static readonly string CustomSettingsKey = "CustomSettingsKey";
    public static readonly string ForFillMatSelection = "ForFillMatSelection";
    public static readonly string HasCaptureMat = "HasCaptureMat";
    public static readonly string FillMatResultKey = "FillMatResultKey";
    public const string CraftingMachineKey = "CraftingMachineKey";
    private readonly string HelpIdPrefix = "helpid_craft_prepare_proj_";
    /// <summary>
    /// Set from the HasCaptureMat parameter. When it is true on a non-refresh Initialize, the mat
    /// step is applied automatically.
    /// </summary>
    private bool hasCapturedMat = false;
    private readonly IPageDialogService _dialog;
    private readonly IPopupService _dialogueService;
    private readonly IPreferences _preferences;
    private readonly ICraftingMaterialsService _craftingMaterials;
    private readonly II18n _i18n;
    private readonly IPopupNavigation _popupNavigation;
    /// <summary>
    /// Snapshot of the Continue, Customize and Delete states. OnHelpActivated takes it and OnHelp
    /// restores it.
    /// </summary>
    private (bool nextButton, bool customizeBtn, bool deleteBtn) ValueSToredTuple;
    private PrepareProjectPage _visiblePage;
    private CraftingProjectMatItem _selectedCraftingMat;
    /// <summary>
    /// Static, so every instance shares one value. OnMaterialsChanged compares it with the
    /// localized "No Cutting Mat" label when IsPrePareProjectSelected is set.
    /// </summary>
    public static string _selectedMat;
    private string _craftingProjectMatIcon;
    private string _nextButtonText;
    private string _newCustomMaterial;
    private bool _isBackButtonVisible;
    private bool _isDeleteVisible;
    private bool _isCustomizeAvailable;
    private bool _isPrePareProjectSelected;
    private bool _isRefreshed;
    /// <summary>
    /// While false, the CraftingMatChanged command cannot execute, so a mat matched from a captured
    /// mat stays locked.
    /// </summary>
    public bool _enableMatSelection = true;
    private string _craftingProjectMat;
    private MaterialItem _selectedMaterial;
    private ICollection<MaterialItem> _materialItems;
    private bool _fill_a_mat;

    public PrepareProjectViewModel(
        INavigationService navigation,
        IPopupService dialogService,
        IPageDialogService dialog,
        IPreferences preferences,
        ICraftingMaterialsService craftingMaterials,
        II18n i18n,
        IPopupNavigation popupNavigation) : base(navigation)
    {
        _dialog = dialog;
        _preferences = preferences;
        _craftingMaterials = craftingMaterials;
        _i18n = i18n;
        _dialogueService = dialogService;
        _popupNavigation = popupNavigation;

        // Field initializers run before this body, so FilteredCraftingMatItems already exists
        // here. The list property aliases it, and it stays empty until Initialize adds the mats.
        CraftingMatItems = FilteredCraftingMatItems;
        // The custom entry has -1 for both dimensions, so it is chosen only as the fallback in the
        // width and height handlers, when typed values match no preset.
        CustomPresetMaterialSize = new MaterialSizeItem("custom", -1, -1, _i18n.GetString2(LanguageKeys.crafting_project_material_size_custom, "Custom"));
        // Preset sizes in millimetres, converted from inches at 25.4 mm each: 12 in becomes 304.8
        // and 18 in becomes 457.2, while the A-series values are metric already. Each key is what
        // callers receive as SelectedMaterialSize.Key, and Initialize resolves a stored size by
        // this key.
        MaterialSizeItems = new MaterialSizeItem[]
        {
                CustomPresetMaterialSize,
                new MaterialSizeItem("12-inch-by-24-inch", 304.8f, 609.6f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_12_inch_by_24_inch, "12” x 24”")),
                new MaterialSizeItem("24-inch-by-12-inch", 609.6f, 304.8f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_24_inch_by_12_inch, "24” x 12”")),
                new MaterialSizeItem("12-inch-by-12-inch", 304.8f, 304.8f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_12_inch_by_12_inch, "12\" x 12\"")),
                new MaterialSizeItem("24-inch-by-24-inch", 609.6f, 609.6f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_24_inch_by_24_inch, "24” x 24”")),
                new MaterialSizeItem("18-inch-by-21-inch", 457.2f, 533.4f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_18_inch_by_21_inch, "18\" x 21\" (Fat Quarter)")),
                new MaterialSizeItem("letter-portrait", 279.4f, 215.9f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_letter_portrait, "Letter - Portrait")),
                new MaterialSizeItem("letter-landscape", 215.9f, 279.4f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_letter_landscape, "Letter - Landscape")),
                new MaterialSizeItem("legal-portrait", 355.6f, 215.9f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_legal_portrait, "Legal - Portrait")),
                new MaterialSizeItem("legal-landscape", 215.9f, 355.6f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_legal_landscape, "Legal - Landscape")),
                new MaterialSizeItem("tabloid-portrait", 431.8f, 279.4f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_tabloid_portrait, "Tabloid - Portrait")),
                new MaterialSizeItem("tabloid-landscape",279.4f, 431.8f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_tabloid_landscape, "Tabloid - Landscape")),
                new MaterialSizeItem("a3-portrait", 420f, 297f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_a3_portrait, "A3 - Portrait")),
                new MaterialSizeItem("a3-landscape", 297, 420f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_a3_landscape, "A3 - Landscape")),
                new MaterialSizeItem("a4-portrait", 297f, 210f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_a4_portrait, "A4 - Portrait")),
                new MaterialSizeItem("a4-landscape", 210, 297f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_a4_landscape, "A4 - Landscape")),
                new MaterialSizeItem("a5-portrait", 210f, 148f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_a5_portrait, "A5 - Portrait")),
                new MaterialSizeItem("a5-landscape",148, 210f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_a5_landscape, "A5 - Landscape"))
        };

        // Aliases the same ObservableCollection that OnMaterialsChanged and EnableDisableMaterial
        // clear and refill.
        CraftingMaterialItems = FilteredMaterials;
    }

    /// <summary>
    /// Read from the navigation parameters in Initialize.
    /// </summary>
    private bool ForPrinting { get; set; }

    public PrepareProjectPage VisiblePage
    {
        get => _visiblePage;
        set => SetProperty(ref _visiblePage, value);
    }

    public bool EnableMatSelection
    {
        get => _enableMatSelection;
        set => SetProperty(ref _enableMatSelection, value);
    }

    public ICollection<CraftingProjectMatItem> CraftingMatItems { get; set; }

    public CraftingProjectMatItem SelectedCraftingMat
    {
        get => _selectedCraftingMat;
        set => SetProperty(ref _selectedCraftingMat, value);
    }

    public string CraftingProjectMatIcon
    {
        get => _craftingProjectMatIcon;
        set => SetProperty(ref _craftingProjectMatIcon, value);
    }

    public string NextButtonText
    {
        get => _nextButtonText;
        set
        {
            SetProperty(ref _nextButtonText, value);
            // NextButtonHelpId is computed from this text, so its change notice is raised here.
            OnPropertyChanged(nameof(NextButtonHelpId));
        }
    }

    public string NewCustomMaterial
    {
        get => _newCustomMaterial;
        set => SetProperty(ref _newCustomMaterial, value);
    }

    public bool IsBackButtonVisible
    {
        get => _isBackButtonVisible;
        set => SetProperty(ref _isBackButtonVisible, value);
    }

    public bool IsDeleteVisible
    {
        get => _isDeleteVisible;
        set => SetProperty(ref _isDeleteVisible, value);
    }

    public bool IsCustomizeAvailable
    {
        get => _isCustomizeAvailable;
        set => SetProperty(ref _isCustomizeAvailable, value);
    }

    private bool _isSelected = true;

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    /// <summary>
    /// Set by SetMaterialOption. Together with IsSelected it decides whether the material list is
    /// in selection mode, where highlights, Customize and Delete can turn on.
    /// </summary>
    public bool IsPrePareProjectSelected
    {
        get => _isPrePareProjectSelected;
        set => SetProperty(ref _isPrePareProjectSelected, value);
    }

    /// <summary>
    /// True while Initialize reruns after the custom settings popup or a delete. It stops the mat
    /// list from being refilled and the Next text and initial mat from being reset, and it is the
    /// only state in which SelectCustomMaterial acts.
    /// </summary>
    public bool IsRefreshed
    {
        get => _isRefreshed;
        set => SetProperty(ref _isRefreshed, value);
    }


    /// <summary>
    /// Display text of the chosen mat, set by OnCraftingMatChanged. The no-mat checks compare it
    /// with the localized "No Cutting Mat" label.
    /// </summary>
    public string CraftingProjectMat
    {
        get => _craftingProjectMat;
        set => SetProperty(ref _craftingProjectMat, value);
    }

    public MaterialItem SelectedMaterial
    {
        get => _selectedMaterial;
        set => SetProperty(ref _selectedMaterial, value);
    }

    public ICollection<MaterialItem> MaterialItems
    {
        get => _materialItems;
        set => SetProperty(ref _materialItems, value);
    }

    public string MaterialSearchText
    {
        get => _materialSearchText;
        set => SetProperty(ref _materialSearchText, value);
    }


    public Views.HelpView.ID NextButtonHelpId
    {
        get
        {
            // The comparisons use localized labels. A text that matches neither, such as the
            // literal "Select" set for fill-mat selection, falls through to the Next help id.
            if (NextButtonText == _i18n.GetString2(LanguageKeys.emb_btn_next, "Next"))
            {
                return Views.HelpView.ID.helpid_craft_prepare_proj_next;
            }
            else if (NextButtonText == _i18n.GetString2(LanguageKeys.cyvarix_onboarding_continue, "Continue"))
            {
                return Views.HelpView.ID.helpid_craft_prepare_proj_continue;
            }

            return Views.HelpView.ID.helpid_craft_prepare_proj_next;
        }
    }

    /// <summary>
    /// When set, applying on the mat page returns only the mat key under FillMatResultKey instead
    /// of moving on to materials.
    /// </summary>
    public bool FillMatSelection { get => _fill_a_mat; set { SetProperty(ref _fill_a_mat, value); } }

    public List<CraftingMaterialSettings> AllMaterials { get; set; }
    /// <summary>
    /// Static copy of the last merged material list, shared by every instance.
    /// </summary>
    public static List<CraftingMaterialSettings> Materials { get; set; }
    public ICollection<CraftingMaterialItem> CraftingMaterialItems { get; set; }

    public CraftingMaterialItem SelectedCraftingMaterial
    {
        get => _selectedCraftingMaterial;
        set => SetProperty(ref _selectedCraftingMaterial, value);
    }

    private string _materialKeyInCraftProject = "";

    /// <summary>
    /// Key of the selected material on the first selection-mode list rebuild. EnableDisableDelete
    /// hides Delete for this material.
    /// </summary>
    public string MaterialKeyInCraftProject
    {
        get => _materialKeyInCraftProject;
        set => SetProperty(ref _materialKeyInCraftProject, value);
    }

    /// <summary>
    /// Mirrors SelectedCraftingMaterial after list rebuilds and custom selections.
    /// </summary>
    public CraftingMaterialItem Bookmark
    {
        get => _bookmark;
        set => SetProperty(ref _bookmark, value);
    }


    public ICollection<MaterialSizeItem> MaterialSizeItems { get; set; }

    public MaterialSizeItem SelectedMaterialSize
    {
        get => _selectedMaterialSize;
        set => SetProperty(ref _selectedMaterialSize, value);
    }

    public float MaterialSizeWidthInMm
    {
        get => _materialSizeWidthInMm;
        set => SetProperty(ref _materialSizeWidthInMm, value);
    }

    public float MaterialSizeHeightInMm
    {
        get => _materialSizeHeightInMm;
        set => SetProperty(ref _materialSizeHeightInMm, value);
    }


    private bool _isContinueEnabled;

    public bool IsContinueEnabled
    {
        get => _isContinueEnabled;
        set => SetProperty(ref _isContinueEnabled, value);
    }

    public bool IsMaterialSizeActionCompleted
    {
        get => _isMaterialSizeActionCompleted;
        set => SetProperty(ref _isMaterialSizeActionCompleted, value);
    }

    public bool IsMaterialPageLoaded { get => _isMaterialPageLoaded; set => SetProperty(ref _isMaterialPageLoaded, value); }

    private const string CraftingUnitsKey = "unit_Crafting";

    /// <summary>
    /// An unset preference defaults to "mm", and any other stored value counts as imperial. Here it
    /// only decides whether mat labels get a millimetre hint.
    /// </summary>
    public MeasurementUnitsEnum MeasurementUnits =>
        _preferences.Get(CraftingUnitsKey, "mm") == "mm" ? MeasurementUnitsEnum.Metric : MeasurementUnitsEnum.Imperial;

    public bool CanChooseNextPage
    {
        get
        {
            // Continue must be enabled. On the material page a material must also be picked, while
            // other pages need nothing more. The property is computed, so the Bump methods raise
            // its change notice.
            if (IsContinueEnabled == false)
            {
                return false;
            }

            switch (VisiblePage)
            {
                case PrepareProjectPage.MaterialType:
                    {
                        if (SelectedCraftingMaterial != null)
                        {
                            return true;
                        }
                        else return false;
                    }
                default:
                    {
                        return true;
                    }
            }
        }
    }

    public bool CanEditMatPage
    {
        get
        {
            // True only on the material page.
            switch (VisiblePage)
            {
                case PrepareProjectPage.MaterialType:
                    {
                        return true;
                    }

                default:
                    {
                        return false;
                    }
            }
        }
    }

    public bool CanChangeMaterialType
    {
        get
        {
            // The family can be changed only while the search text is null or empty. A search
            // already spans all families and resets the family to "all".
            if (string.IsNullOrEmpty(MaterialSearchText))
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Builds or rebuilds the screen state from the navigation parameters. It runs on entry and
    /// again, with IsRefreshed true, from ClosePopupActions and DeleteClicked. On reruns the mat
    /// list is not refilled, and the stored mat, the Next text and the captured-mat auto-advance
    /// are not reapplied.
    /// </summary>
    public async Task Initialize()
    {
        // Starts outside selection mode. User commands and SelectCustomMaterial set the selection
        // flags later.
        IsCustomizeAvailable = false;
        IsSelected = false;
        FillMatSelection = false;
        var parameters = _navigation.GetParameters();

        ForPrinting = false;
        if (parameters.ContainsKey("ForPrintingKey"))
        {
            ForPrinting = parameters.GetValue<bool>("ForPrintingKey");
        }

        // Default settings when the caller passes none.
        var settings = new CraftingMaterialColorSettings("12-inch-by-12-inch");
        if (parameters.ContainsKey("CraftingMaterialColorSettings"))
        {
            settings = parameters.GetValue<CraftingMaterialColorSettings>("CraftingMaterialColorSettings");
        }

        if (parameters.ContainsKey("CraftingMaterialItem"))
        {
            var passedMaterial = parameters.GetValue<CraftingMaterialItem>("CraftingMaterialItem");
            // A key from a just-saved custom material wins over the passed material's key. Either
            // way the screen opens on the material page.
            settings.MaterialKey = NewCustomMaterial != null ? NewCustomMaterial : passedMaterial.Key;
            VisiblePage = PrepareProjectPage.MaterialType;
        }

        // Stays unknown when no machine is passed, and a null MachineSize becomes the enum
        // default.
        var machineSize = CraftingMachineSize.unknown;
        if (parameters.ContainsKey(CraftingMachineKey))
        {
            var machine = parameters.GetValue<CraftingMachinesItem>(CraftingMachineKey);
            if (machine != null)
            {
                machineSize = machine.MachineSize.GetValueOrDefault();
            }
        }

        bool isMetric = MeasurementUnits == MeasurementUnitsEnum.Metric;
        // The millimetre hint appears only for metric units, for example "(305 x 610mm)" on the 12
        // x 24 mat. The no-mat entry has -1 sizes and no icon.
        var matItems = new List<CraftingProjectMatItem>
        {
            new CraftingProjectMatItem("24-inch-by-12-inch-landscape", 304.8f, 609.6f, FontIcons.Label_mat_24x12_ls, "Mat_24x12_Ls", _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_24_inch_landscape, "12\" x 24\" Landscape"), isMetric ? "(305 x 610mm)" : ""),
            new CraftingProjectMatItem("24-inch-by-12-inch-portrait", 609.6f, 304.8f, FontIcons.Label_mat_24x12_pt, "Mat_24x12_Pt", _i18n.GetString2(LanguageKeys.crafting_project_mat_24_inch_by_12_inch_portrait, "24\" x 12\" Portrait"), isMetric ? "(610 x 305mm)" : ""),
            new CraftingProjectMatItem("12-inch-by-12-inch", 304.8f, 304.8f, FontIcons.Label_mat_12x12, "Mat_12x12", _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_12_inch, "12\" x 12\""), isMetric ? "(305 x 305mm)" : ""),
            new CraftingProjectMatItem("24-inch-by-24", 609.6f, 609.6f, FontIcons.Label_mat_24x24, "Mat_24x24", _i18n.GetString2(LanguageKeys.crafting_project_mat_24_inch_by_24_inch, "24\" x 24\""), isMetric ? "(610 x 610mm)" : ""),
            new CraftingProjectMatItem("no-cutting-mat", -1f, -1f, "", "", _i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat"), "")
        };
        // Drops mats that do not fit the machine size.
        matItems = matItems.Where(x => x.FitsMachineSize(machineSize)).ToList();

        // The mat collection persists across Initialize calls, so adding again on a rerun would
        // duplicate every mat.
        if (!IsRefreshed)
        {
            foreach (var matItem in matItems)
            {
                FilteredCraftingMatItems.Add(matItem);
            }
        }
        CraftingMatItems = FilteredCraftingMatItems;

        string craftingMat = settings.CraftingMat;
        string materialSize = settings.MaterialSize;
        // A size key other than "custom" must match a preset, because the next lines dereference
        // SelectedMaterialSize. For "custom", the dimensions come from the settings instead.
        SelectedMaterialSize = MaterialSizeItems.FirstOrDefault(x => x.Key == materialSize);
        MaterialSizeWidthInMm = materialSize == "custom" ? settings.MaterialSizeWidthInMm : SelectedMaterialSize.WidthInMm;
        MaterialSizeHeightInMm = materialSize == "custom" ? settings.MaterialSizeHeightInMm : SelectedMaterialSize.HeightInMm;

        var craftingMaterialSettings = _craftingMaterials.GetCraftingMaterialSettings();
        // A null read result becomes an empty list, and custom materials are sorted by key before
        // they are mapped.
        var customMaterials = await _craftingMaterials.ReadFromClipDataFile<List<CraftingMaterialItem>>() ?? new List<CraftingMaterialItem>();
        customMaterials = customMaterials.OrderBy(item => item.Key).ToList();

        AllMaterials = craftingMaterialSettings.ToList();
        if (customMaterials != null && customMaterials.Count > 0)
        {
            foreach (var customMaterial in customMaterials)
            {
                // MapToSettings puts each custom item in the "custom-settings" family.
                AllMaterials.Add(MapToSettings(customMaterial));
            }
        }

        // Puts custom settings first, tools last and every other family in between, then orders by
        // family key. OrderBy is stable, so items in one family keep their source order. For
        // example, families tool, paper, custom-settings and fabric come out as custom-settings,
        // fabric, paper, tool.
        AllMaterials = AllMaterials
            .OrderBy(m => m.FamilyKey == "tool" ? 2 : m.FamilyKey == "custom-settings" ? 0 : 1)
            .ThenBy(m => m.FamilyKey)
            .ToList();
        Materials = AllMaterials;

        // Family filter options: "all" and "custom-settings" come first, then each built-in family
        // once, in first-seen order. Custom materials add no family here because MapToSettings
        // puts them all in custom-settings.
        var materialFamilies = new List<MaterialItem>
        {
            new MaterialItem("all", _i18n.GetString2(LanguageKeys.crafting_material_family_all_materials, "All Materials")),
            new MaterialItem("custom-settings", _i18n.GetString2(LanguageKeys.crafting_material_family_custom_settings, "Custom  Settings"))
        };
        foreach (var materialSettings in craftingMaterialSettings)
        {
            if (materialFamilies.Find(x => x.Key == materialSettings.FamilyKey) == null)
            {
                materialFamilies.Add(new MaterialItem(materialSettings.FamilyKey, materialSettings.Family));
            }
        }
        MaterialItems = materialFamilies;
        // Starts on "all", which OnMaterialSearchTextChanged also expects to find.
        SelectedMaterial = MaterialItems.First();

        if (!string.IsNullOrEmpty(settings.MaterialKey))
        {
            // A placeholder that carries only the key. Because this instance is not in the list,
            // SetSelectedMaterialItem swaps it for the list item with the same key.
            SelectedCraftingMaterial = new CraftingMaterialItem { Key = settings.MaterialKey };
        }

        // On reruns the text is left alone, so a "Continue" label set by the mat step survives.
        if (!IsRefreshed)
        {
            NextButtonText = _i18n.GetString2(LanguageKeys.emb_btn_next, "Next");
        }

        IsContinueEnabled = true;

        // Fill-mat mode jumps straight to the mat page with a fixed "Select" label.
        if (parameters.ContainsKey(ForFillMatSelection))
        {
            FillMatSelection = true;
            NextButtonText = "Select";
            VisiblePage = PrepareProjectPage.Mat;
        }

        // Rebuilds the material list for the current family, which also runs a selection pass when
        // selection mode is on.
        OnMaterialTypeChanged();

        // After a save, the new custom material is selected. SelectCustomMaterial does nothing
        // unless IsRefreshed is set.
        if (NewCustomMaterial != null)
        {
            SelectCustomMaterial();
        }

        if (!IsRefreshed && AllMaterials != null && AllMaterials.Count > 0)
        {
            // Restores the mat stored in the settings by key. If none matches, the selection is
            // null.
            SelectedCraftingMat = CraftingMatItems.FirstOrDefault(x => x.CraftingMat.Key == craftingMat);
            EnableMatSelection = true;
        }

        if (parameters.ContainsKey(HasCaptureMat))
        {
            // The value is cast directly, so the parameter must hold a bool.
            hasCapturedMat = (bool)parameters[HasCaptureMat];
            if (hasCapturedMat && parameters.ContainsKey("CraftingMaterialColorSettings"))
            {
                var capturedSettings = parameters.GetValue<CraftingMaterialColorSettings>("CraftingMaterialColorSettings");
                float canvasWidthInMm = capturedSettings.MaterialSizeWidthInMm;
                float canvasHeightInMm = capturedSettings.MaterialSizeHeightInMm;
                // The captured mat is matched by exact float equality of both dimensions. If one
                // is found it is selected and locked; otherwise the earlier mat stays selected and
                // can still be changed.
                var capturedMat = CraftingMatItems.FirstOrDefault(m => m.CraftingMat.WidthInMm == canvasWidthInMm && m.CraftingMat.HeightInMm == canvasHeightInMm);
                if (capturedMat != null)
                {
                    SelectedCraftingMat = capturedMat;
                    EnableMatSelection = false;
                }
            }
        }

        // Syncs highlights, icon and mat label to the current mat. A mat must be selected by now,
        // because the method dereferences it.
        OnCraftingMatChanged(SelectedCraftingMat);
        BumpControlVsibilityForMaterialType();

        // With a captured mat on a non-refresh entry, the mat step is applied at once and Back is
        // hidden, so the user cannot return to it.
        if (hasCapturedMat && !IsRefreshed)
        {
            OnApplyPrepareProject();
            IsBackButtonVisible = false;
        }
    }

    /// <summary>
    /// Refills FilteredMaterials from the given settings. When the chosen mat is "No Cutting Mat",
    /// judged by localized display text, a material is active only if its matless cut force is
    /// non-zero; otherwise every material is active. In selection mode it then records the
    /// project's material key once, resolves the selection and bookmarks it.
    /// </summary>
    private void OnMaterialsChanged(List<CraftingMaterialSettings> sortedList)
    {
        FilteredMaterials.Clear();
        if (CraftingProjectMat == _i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat") || (IsPrePareProjectSelected && _selectedMat != null && _selectedMat == _i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat")))
        {
            foreach (var materialSettings in sortedList)
            {
                FilteredMaterials.Add(new CraftingMaterialItem
                {
                    Key = materialSettings.NameKey,
                    Text = materialSettings.Name,
                    FamilyKey = materialSettings.FamilyKey,
                    IsActive = materialSettings.CutForceMatless != 0
                });
            }
        }
        else
        {
            foreach (var materialSettings in sortedList)
            {
                FilteredMaterials.Add(new CraftingMaterialItem
                {
                    Key = materialSettings.NameKey,
                    Text = materialSettings.Name,
                    FamilyKey = materialSettings.FamilyKey,
                    IsActive = true
                });
            }
        }

        CraftingMaterialItems = FilteredMaterials;

        // The condition reduces to IsPrePareProjectSelected or IsSelected.
        if (IsPrePareProjectSelected || (IsSelected && !IsPrePareProjectSelected))
        {
            // Only the first selection-mode pass records the key, so later rebuilds keep the
            // material the project started with. That first pass reads Key, so a material must be
            // selected by then.
            if (_materialKeyUpdateFlag == 0)
            {
                MaterialKeyInCraftProject = SelectedCraftingMaterial.Key;

            }
            _materialKeyUpdateFlag++;
            SetSelectedMaterialItem(SelectedCraftingMaterial);
            if (SelectedCraftingMaterial != null)
            {
                // The material page counts as loaded only once a material is selected.
                IsMaterialPageLoaded = true;
            }
            Bookmark = SelectedCraftingMaterial;
        }
    }

    /// <summary>
    /// Converts a stored custom material item into the settings shape of the built-in list so the
    /// two can be merged. The family is forced to "custom-settings" whatever the item holds, and
    /// the item's Text goes to NameEn.
    /// </summary>
    public CraftingMaterialSettings MapToSettings(CraftingMaterialItem item)
    {
        return new CraftingMaterialSettings
        {
            NameEn = item.Text,
            NameKey = item.Key,
            BladeKey = item.BladeKey,
            CutForce = item.CutForce,
            CutSpeed = item.CutSpeed,
            DebossForce = item.DebossForce,
            DebossSpeed = item.DebossSpeed,
            EngraveForce = item.EngraveForce,
            EngraveSpeed = item.EngraveSpeed,
            CutReverse = item.CutReverse,

            DefaultSpeed = item.DefaultSpeed,
            MinSpeed = item.MinSpeed,
            MaxSpeed = item.MaxSpeed,

            MinForce = item.MinForce,
            MaxForce = item.MaxForce,

            DebossMinForce = item.DebossMinForce,
            DebossMaxForce = item.DebossMaxForce,

            DebossMinSpeed = item.DebossMinSpeed,
            DebossMaxSpeed = item.DebossMaxSpeed,

            EngraveMinForce = item.EngraveMinForce,
            EngraveMaxForce = item.EngraveMaxForce,

            Allowcut = item.AllowCut,
            AllowEngrave = item.AllowEngrave,
            AllowDeboss = item.AllowDeboss,
            CutForceMatless = item.CutForceMatless,
            FamilyKey = "custom-settings",
            SettingId = item.SettingId,
            SelectedTool = item.SelectedTool,


        };
    }

    private void OnMaterialTypeChanged()
    {
        // Filters by the selected family unless it is "all", then rebuilds the list. An empty
        // custom-settings family turns Customize off here.
        var materials = AllMaterials.ToList();
        if (SelectedMaterial != null && SelectedMaterial.Key != "all")
        {
            materials = materials.Where(x => x.FamilyKey == SelectedMaterial.Key).ToList();
            if (SelectedMaterial.Key == "custom-settings" && materials != null && materials.Count == 0)
            {
                IsCustomizeAvailable = false;
            }
        }

        OnMaterialsChanged(materials);
    }

    /// <summary>
    /// Marks a user pick, which turns selection mode on, then resolves the pick.
    /// </summary>
    public void OnMaterialTypeItemCommand(CraftingMaterialItem materialTypeItem)
    {
        IsSelected = true;
        SetSelectedMaterialItem(materialTypeItem);
    }
    /// <summary>
    /// Turns on the IsPrePareProjectSelected form of selection mode. It does not change the current
    /// selection.
    /// </summary>
    public void SetMaterialOption()
    {
        IsPrePareProjectSelected = true;
    }
    /// <summary>
    /// Resolves a pick without setting IsSelected, so the buttons end up disabled unless selection
    /// mode is already on.
    /// </summary>
    public void OnMaterialTypeOptionItemCommand(CraftingMaterialItem materialTypeItem)
    {
        SetSelectedMaterialItem(materialTypeItem);
    }


    private void EnableDisableCustomize(CraftingMaterialItem materialTypeItem)
    {
        // The condition reduces to IsPrePareProjectSelected, IsSelected or the item being active.
        // For example, with both flags false an inactive item leaves Customize off.
        if ((materialTypeItem.IsActive && !IsPrePareProjectSelected) || (!IsPrePareProjectSelected && IsSelected) || IsPrePareProjectSelected)
        {
            IsCustomizeAvailable = true;
        }
        else
        {
            IsCustomizeAvailable = false;
        }
    }

    /// <summary>
    /// Selection step used after list rebuilds and picks. It clears the three button states and
    /// picks null for an empty list; otherwise it maps the request to the list item with the same
    /// key, or falls back to the first item, and highlights it in selection mode. It then decides
    /// whether Continue comes back on.
    /// </summary>
    private void SetSelectedMaterialItem(CraftingMaterialItem materialTypeItem)
    {
        IsCustomizeAvailable = false;
        IsContinueEnabled = false;
        IsDeleteVisible = false;

        if (CraftingMaterialItems.Count() == 0)
        {
            materialTypeItem = null;
        }
        else
        {
            if (materialTypeItem != null)
            {
                EnableDisableCustomize(materialTypeItem);
                // Items are rebuilt on every refill, so an item from an earlier list is not
                // contained and is matched by key instead.
                if (!CraftingMaterialItems.Contains(materialTypeItem))
                {
                    materialTypeItem = CraftingMaterialItems.Where(x => x.Key == materialTypeItem.Key).ToList().FirstOrDefault();
                }
            }

            if (materialTypeItem == null)
            {
                materialTypeItem = CraftingMaterialItems.FirstOrDefault();
            }

            if (IsPrePareProjectSelected || (IsSelected && !IsPrePareProjectSelected))
            {
                foreach (var item in CraftingMaterialItems)
                {
                    // An inactive chosen item is not highlighted, and every other item is cleared.
                    item.IsSelected = (item == materialTypeItem && item.IsActive);
                }
            }
        }

        SelectedCraftingMaterial = materialTypeItem;

        // Buttons stay off for an inactive material on the material page, or when neither
        // selection flag is set. For example, an inactive item picked with IsSelected true on the
        // material page still disables Continue.
        if ((SelectedCraftingMaterial != null && !SelectedCraftingMaterial.IsActive && VisiblePage == PrepareProjectPage.MaterialType) || (!IsSelected && !IsPrePareProjectSelected))
        {
            DisableButtons();
        }
        else
        {
            IsContinueEnabled = true;
        }

        // On reruns, Customize is recomputed from the resolved item rather than the requested one.
        if (IsRefreshed && materialTypeItem != null)
        {
            EnableDisableCustomize(materialTypeItem);
        }

        EnableDisableDelete();

        BumpControlVsibilityForMaterialType();
    }

    private void EnableDisableDelete()
    {
        // Delete is shown only for an active custom-settings material in selection mode that
        // differs from MaterialKeyInCraftProject. Materials of other families never show it.
        if (SelectedCraftingMaterial != null && SelectedCraftingMaterial.FamilyKey == "custom-settings")
        {
            if (SelectedCraftingMaterial.Key.Equals(MaterialKeyInCraftProject))
            {
                IsDeleteVisible = false;
            }
            else if (SelectedCraftingMaterial.IsActive)
            {
                IsDeleteVisible = (IsSelected && !IsPrePareProjectSelected) || IsPrePareProjectSelected; ;
            }
            else
            {
                IsDeleteVisible = false;
            }
        }
        else
        {
            IsDeleteVisible = false;
        }
    }


    private void OnCraftingMatChanged(CraftingProjectMatItem matItem)
    {
        // Highlights the list item whose display text equals the chosen mat's, clears the rest,
        // and copies the mat's icon and label.
        foreach (var item in CraftingMatItems)
        {
            if (item.Text == matItem.Text)
            {
                item.IsSelected = true;
                matItem.IsSelected = true;
            }
            else
            {
                item.IsSelected = false;
            }
        }
        SelectedCraftingMat = matItem;
        CraftingProjectMatIcon = SelectedCraftingMat.CraftingMat.MatIcon;
        CraftingProjectMat = SelectedCraftingMat.CraftingMat.Text;
    }

    public ICommand CraftingMatChanged
    {
        get
        {
            // Each read builds a new command. Its can-execute test reads EnableMatSelection, so a
            // locked captured mat cannot be changed.
            return new Command<CraftingProjectMatItem>(
                this.OnCraftingMatChanged,
                (matItem) => EnableMatSelection);
        }
    }

    public ICommand MaterialSearchTextChanged
    {
        get
        {
            return new Command(() => { OnMaterialSearchTextChanged(); });
        }
    }

    public ICommand MaterialSizeChanged
    {
        get
        {
            return new Command(() => { OnMaterialSizeChanged(); });
        }
    }

    public ICommand ClosePrepareProjectCommand
    {
        get
        {
            return new Command(() => { OnClosePrepareProject(); });
        }
    }

    public ICommand SelectMatCommand
    {
        get
        {
            return new Command(() => { OnSelectMat(); });
        }
    }

    public ICommand SelectMaterialTypeCommand
    {
        get
        {
            return new Command(() => { OnSelectMaterialType(); });
        }
    }

    public ICommand SelectedMaterialChanged
    {
        get
        {
            return new Command(this.OnMaterialTypeChanged);
        }
    }

    public ICommand ApplyPrepareProjectCommand
    {
        get
        {
            return new Command(() => { OnApplyPrepareProject(); });
        }
    }

    public ICommand ApplyMatOnProject
    {
        get
        {
            return new Command(() => { OnApplyMat(); });
        }
    }

    public ICommand ApplyMaterialOnProject
    {
        get
        {
            return new Command(() => { OnApplyMaterial(); });
        }
    }


    public ICommand ApplyMaterialSizeOnProject
    {
        get
        {
            return new Command(() => { OnApplyMaterialSize(); });
        }
    }

    /// <summary>
    /// Each read creates a new command, as the other command properties here also do.
    /// </summary>
    public ICommand CustomizeCommand => new AsyncRelayCommand(() => CustomizeClicked());

    public ICommand DeleteCommand => new AsyncRelayCommand(() => DeleteClicked());

    /// <summary>
    /// Opens the custom settings popup for the selected material and mat, so both must be non-null.
    /// The popup reports back through ClosePopupActions.
    /// </summary>
    public async Task CustomizeClicked()
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            { "MaterialKey", SelectedCraftingMaterial.Key },
            { "SelectedCraftingMat", SelectedCraftingMat.Text }
        };
        await _popupNavigation.PushAsync(new CustomSettings(parameters, ClosePopupActions), true);
    }

    /// <summary>
    /// Popup callback. It closes the popup first, and only a Done result with parameters reloads
    /// the screen, carrying any new material key into Initialize so that material gets selected.
    /// </summary>
    public async void ClosePopupActions((AppEnums.PopupOptions action, Dictionary<string, object> parameters) actionParams)
    {
        await _popupNavigation.PopAsync(true);
        if (actionParams.action == AppEnums.PopupOptions.Done)
        {
            var dictionary = actionParams.parameters;
            if (dictionary != null)
            {
                IsRefreshed = true;
                if (dictionary.ContainsKey("NewMaterialKey"))
                {
                    NewCustomMaterial = dictionary["NewMaterialKey"].ToString();
                }
                await Initialize();
            }
        }
    }

    /// <summary>
    /// Asks for confirmation, deletes the selected custom setting, reruns Initialize in refresh
    /// mode and reselects NewCustomMaterial. If that key is gone, the lookup gives null and
    /// SetSelectedMaterialItem falls back to the first material. Returns false when the user
    /// declines.
    /// </summary>
    public async Task<bool> DeleteClicked()
    {
        bool status = await ConfirmDeleteAsync();
        if (status == false)
        {
            return false;
        }

        await _craftingMaterials.DeleteCustomSetting(SelectedCraftingMaterial);

        IsRefreshed = true;
        await Initialize();

        SelectCustomMaterial();

        return true;
    }

    /// <summary>
    /// Resets the family to "all" and keeps materials whose name contains the search text, ignoring
    /// case. Null text keeps them all. Initialize must have run first to supply MaterialItems and
    /// AllMaterials.
    /// </summary>
    public void OnMaterialSearchTextChanged()
    {
        SelectedMaterial = MaterialItems.First(x => x.Key.Equals("all"));
        var materials = AllMaterials.ToList();
        if (MaterialSearchText != null)
        {
            var searchTextLower = MaterialSearchText.ToLower();
            materials = materials.Where(a => a.Name.ToLower().Contains(searchTextLower)).ToList();
        }

        OnMaterialsChanged(materials);
    }

    private void OnMaterialSizeChanged()
    {
        // A preset copies its dimensions, while the custom preset keeps the typed values.
        if (SelectedMaterialSize.Key != "custom")
        {
            MaterialSizeWidthInMm = SelectedMaterialSize.WidthInMm;
            MaterialSizeHeightInMm = SelectedMaterialSize.HeightInMm;
        }
    }

    public void OnMaterialSizeWidthChanged()
    {
        // Reselects the preset whose two dimensions both equal the entered ones, otherwise the
        // custom preset. For example, entering a preset's exact pair gives that preset, and
        // changing one value by 0.1 mm gives Custom. The height handler below works the same way.
        var size = MaterialSizeItems.FirstOrDefault(x => x.HeightInMm == MaterialSizeHeightInMm && x.WidthInMm == MaterialSizeWidthInMm);
        SelectedMaterialSize = size != null ? size : CustomPresetMaterialSize;
    }

    public void OnMaterialSizeHeightChanged()
    {
        var size = MaterialSizeItems.FirstOrDefault(x => x.HeightInMm == MaterialSizeHeightInMm && x.WidthInMm == MaterialSizeWidthInMm);
        SelectedMaterialSize = size != null ? size : CustomPresetMaterialSize;
    }

    private string _materialSearchText;

    private float _materialSizeWidthInMm;
    private float _materialSizeHeightInMm;
    private CraftingMaterialItem _selectedCraftingMaterial;
    /// <summary>
    /// Counts selection-mode list rebuilds. Only zero matters: it lets MaterialKeyInCraftProject be
    /// recorded once.
    /// </summary>
    private int _materialKeyUpdateFlag = 0;
    private CraftingMaterialItem _bookmark;
    private bool _isMaterialSizeActionCompleted;
    private bool _isMaterialPageLoaded;
    public ObservableCollection<CraftingProjectMatItem> FilteredCraftingMatItems = new ObservableCollection<CraftingProjectMatItem>();

    public ObservableCollection<CraftingMaterialItem> FilteredMaterials = new ObservableCollection<CraftingMaterialItem>();

    private MaterialSizeItem CustomPresetMaterialSize;
    private MaterialSizeItem _selectedMaterialSize;

    private void OnClosePrepareProject()
    {
        // Back is visible only after the mat step was applied. In that case closing returns to the
        // mat step with the Next label; otherwise the page is left.
        if (IsBackButtonVisible)
        {
            IsBackButtonVisible = false;
            NextButtonText = _i18n.GetString2(LanguageKeys.emb_btn_next, "Next");
            OnSelectMat();
        }
        else
        {
            _ = _navigation.GoBackAsync();
        }
    }

    private void OnSelectMat()
    {
        // Shows the mat page, turns Continue back on and notifies the computed states.
        this.VisiblePage = PrepareProjectPage.Mat;
        BumpVisiblePage();

        IsContinueEnabled = true;
        BumpControlVsibilityForMaterialType();
    }

    private void OnSelectMaterialType()
    {
        this.VisiblePage = PrepareProjectPage.MaterialType;
        BumpVisiblePage();
        BumpControlVsibilityForMaterialType();
    }

    private void OnApplyMat()
    {
        // Resets the family through the search handler, then returns the chosen mat under
        // MatResultKey. A mat must be selected.
        OnMaterialSearchTextChanged();
        _ = _navigation.GoBackAsync(new Dictionary<string, object> { { MatResultKey, SelectedCraftingMat.CraftingMat } });
    }

    private void OnApplyMaterial()
    {
        // Returns the selected material together with the full merged list, so the caller also
        // receives the custom settings.
        _ = _navigation.GoBackAsync(new Dictionary<string, object> { { MaterialResultKey, SelectedCraftingMaterial }, { CustomSettingsKey, AllMaterials } });
    }

    private async void OnApplyMaterialSize()
    {
        // Sets the completion flag before awaiting navigation back. Only the size fields are
        // filled on the fresh settings object.
        IsMaterialSizeActionCompleted = true;
        await _navigation.GoBackAsync(new Dictionary<string, object>
        {
            {
                MaterialSizeResultKey,
                new CraftingMaterialColorSettings("12-inch-by-12-inch")
                {
                    MaterialSize = SelectedMaterialSize.Key,
                    MaterialSizeWidthInMm = MaterialSizeWidthInMm,
                    MaterialSizeHeightInMm = MaterialSizeHeightInMm
                }
            }
        });
    }

    /// <summary>
    /// Works like OnMaterialsChanged but over the unfiltered AllMaterials, and it checks only the
    /// current mat label. It resolves and bookmarks the selection whatever the selection flags are.
    /// </summary>
    private void EnableDisableMaterial()
    {
        FilteredMaterials.Clear();
        if (CraftingProjectMat == _i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat"))
        {
            foreach (var materialSettings in AllMaterials)
            {
                FilteredMaterials.Add(new CraftingMaterialItem
                {
                    Key = materialSettings.NameKey,
                    Text = materialSettings.Name,
                    IsActive = materialSettings.CutForceMatless != 0,
                    FamilyKey = materialSettings.FamilyKey
                });
            }
        }
        else
        {
            foreach (var materialSettings in AllMaterials)
            {
                FilteredMaterials.Add(new CraftingMaterialItem
                {
                    Key = materialSettings.NameKey,
                    Text = materialSettings.Name,
                    IsActive = true,
                    FamilyKey = materialSettings.FamilyKey
                });
            }
        }
        CraftingMaterialItems = FilteredMaterials;

        SetSelectedMaterialItem(SelectedCraftingMaterial);
        Bookmark = SelectedCraftingMaterial;
    }

    private Task<bool> ConfirmDeleteAsync()
    {

        // Shows the confirmation popup on a separate task and completes the returned task with the
        // popup's "Status" value. A null popup result counts as declined.
        var tcs = new TaskCompletionSource<bool>();
        var commonDialogMessage = $"{_i18n.GetString2(LanguageKeys.custom_setting_confirm_delete, "Delete Custom Settings")}";
        var commonDialogueTitle = _i18n.GetString2(LanguageKeys.common_label_delete, "Delete");
        _ = Task.Factory.StartNew(async () =>
        {
            Dictionary<string, object> info = new Dictionary<string, object>
            {
                {"CommonDialogMessage", commonDialogMessage},
                {"Title", commonDialogueTitle},
                {"Force", null },
                {"Speed", null }
            };

            var confirmationDialogueResult = await CustomConfirmationPoupViewModel.GenerateVM().GeneratePopup(info);
            if (confirmationDialogueResult != null)
            {
                tcs.TrySetResult(confirmationDialogueResult.GetValue<bool>(key: "Status"));
            }
            else
            {
                tcs.SetResult(false);
            }
        });
        return tcs.Task;
    }

    private void SelectCustomMaterial()
    {
        // Acts only in refresh mode. It selects the custom-settings item whose key is
        // NewCustomMaterial, or null when none matches, and marks it as a user pick;
        // SetSelectedMaterialItem turns null into the first item.
        if (IsRefreshed)
        {
            SelectedCraftingMaterial = CraftingMaterialItems.FirstOrDefault(item => item.Key == NewCustomMaterial && item.FamilyKey == "custom-settings");
            IsSelected = true;
            SetSelectedMaterialItem(SelectedCraftingMaterial);
            Bookmark = SelectedCraftingMaterial;
        }
    }

    /// <summary>
    /// Guards the delayed project return, so repeated applies on the material page queue only one
    /// navigation at a time.
    /// </summary>
    private bool CraftProjectLoading = false;

    private void OnApplyPrepareProject()
    {
        // Advances the steps. From the mat page it moves to materials, or returns the mat key in
        // fill-mat mode; from the material page it schedules the final return. Nothing happens
        // while CanChooseNextPage is false.
        if (!CanChooseNextPage)
        {
            return;
        }

        var nextPage = VisiblePage;
        switch (VisiblePage)
        {
            case PrepareProjectPage.Mat:
                {
                    if (FillMatSelection)
                    {
                        _ = _navigation.GoBackAsync(new Dictionary<string, object> { { FillMatResultKey, SelectedCraftingMat.CraftingMat.Key } });
                        break;
                    }
                    nextPage = PrepareProjectPage.MaterialType;
                    IsBackButtonVisible = true;
                    NextButtonText = _i18n.GetString2(LanguageKeys.cyvarix_onboarding_continue, "Continue");
                    // With no cutting mat, a current material that cannot be cut without one is
                    // replaced by the first list item.
                    if (SelectedCraftingMaterial != null && !SelectedCraftingMaterial.IsActive && CraftingProjectMat == _i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat"))
                    {
                        SelectedCraftingMaterial = CraftingMaterialItems.FirstOrDefault();
                        SelectedCraftingMaterial.IsSelected = true;
                    }
                    break;
                }
            case PrepareProjectPage.MaterialType:
                {
                    if (CraftProjectLoading is false)
                    {
                        CraftProjectLoading = true;
                        // The return runs once after 500 ms, because returning false stops the
                        // timer. The result is built from the selections at that moment, and any
                        // failure is swallowed so the flag is still reset.
                        Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                        {
                            try
                            {
                                _ = _navigation.GoBackAsync(new Dictionary<string, object>
                                {
                                {
                                    ProjectResultKey,
                                    new CraftingMaterialColorSettings("12-inch-by-12-inch")
                                    {
                                        CraftingMat = SelectedCraftingMat.CraftingMat.Key,
                                        MaterialKey = SelectedCraftingMaterial.Key,
                                        MaterialSize = SelectedMaterialSize.Key,
                                        MaterialSizeWidthInMm = MaterialSizeWidthInMm,
                                        MaterialSizeHeightInMm = MaterialSizeHeightInMm,
                                        FamilyKey = SelectedCraftingMaterial.FamilyKey,
                                    }
                                }, { CustomSettingsKey, AllMaterials }
                                }); ;
                            }
                            catch (Exception)
                            {

                            }
                            CraftProjectLoading = false;
                            return false;
                        });
                    }
                    break;
                }
        }
        // In fill-mat mode nextPage is still Mat, so the page stays put. Whenever the result is
        // the material page, the list is rebuilt from all materials, ignoring the selected family.
        VisiblePage = nextPage;
        if (VisiblePage == PrepareProjectPage.MaterialType)
        {
            if (!IsSelected || (SelectedCraftingMaterial != null && !SelectedCraftingMaterial.IsActive && CraftingProjectMat == _i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat")))
            {
                DisableButtons();
            }

            EnableDisableMaterial();
        }
        BumpVisiblePage();
    }

    private void DisableButtons()
    {
        // Turns the three action buttons off together.
        IsContinueEnabled = false;
        IsCustomizeAvailable = false;
        IsDeleteVisible = false;
    }

    protected override void OnHelpActivated()
    {
        // Saves the button states and enables all three, so each can be reached while help is
        // active.
        ValueSToredTuple = new(IsContinueEnabled, IsCustomizeAvailable, IsDeleteVisible);
        IsContinueEnabled = true;
        IsCustomizeAvailable = true;
        IsDeleteVisible = true;
    }

    protected override async Task OnHelp(object helpViewID)
    {
        // Restores the states saved by OnHelpActivated before the base handling. If that method
        // did not run first, all three come back false from the default tuple.
        IsContinueEnabled = ValueSToredTuple.nextButton;
        IsCustomizeAvailable = ValueSToredTuple.customizeBtn;
        IsDeleteVisible = ValueSToredTuple.deleteBtn;
        await base.OnHelp(helpViewID);
    }

    public void BumpVisiblePage()
    {
        // These computed properties have no setters, so their change notices are raised by hand
        // after page changes.
        OnPropertyChanged(nameof(CanEditMatPage));
        OnPropertyChanged(nameof(CanChooseNextPage));
    }

    public void BumpControlVsibilityForMaterialType()
    {
        OnPropertyChanged(nameof(CanChangeMaterialType));
        OnPropertyChanged(nameof(CanChooseNextPage));
        // IsContinueEnabled is re-raised here along with the computed properties.
        OnPropertyChanged(nameof(IsContinueEnabled));
    }
}
