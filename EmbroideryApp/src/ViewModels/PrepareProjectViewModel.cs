/*
 * Drives a multi-step project-preparation screen. The user picks a cutting mat, then a material,
 * which can be a built-in setting or a custom one, and can also pick a material size; each choice
 * is handed back to the calling page as navigation result parameters. Initialize reads the
 * incoming parameters, builds the mat list filtered by machine size, and merges the service's
 * material settings with custom entries from the clip data file. It then restores the prior
 * selection. Command handlers refilter the observable lists, reselect an item, recompute the
 * Continue, Customize and Delete flags, and raise change notices for the computed Can* properties.
 * Saving or deleting a custom setting sets IsRefreshed and reruns Initialize, and several steps
 * check that flag so a rerun keeps the current mat list and selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using EmbroideryApp.Models;
using EmbroideryApp.Services;
using EmbroideryApp.Utility;
using EmbroideryApp.Views.PrepareProject;
using Microsoft.Maui.Storage;
using Mopups.Interfaces;
using quasaBex.App.Shared.Services;
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using System.Timers;
using CommunityToolkit.Mvvm.Input;
using EmbroideryApp.ViewModels.Modals;
using PopupOptions = EmbroideryApp.Utility.AppEnums.PopupOptions;

namespace EmbroideryApp.ViewModels
{
    public class PrepareProjectViewModel : BindableBaseEx
    {
        /// <summary>
        /// Navigation parameter key for a CraftingMachinesItem; its MachineSize decides which
        /// cutting mats Initialize keeps in the list.
        /// </summary>
        public const string CraftingMachineKey = "CraftingMachineKey";
        
        private readonly IPageDialogService _dialog;
        private readonly IPopupService _dialogueService;
        private readonly IPreferences _preferences;
        private readonly ICraftingMaterialsService _craftingMaterials;
        private readonly II18n _i18n;
        /// <summary>
        /// Pushes the CustomSettings popup in CustomizeClicked and pops it again in
        /// ClosePopupActions.
        /// </summary>
        private readonly IPopupNavigation _popupNavigation;
        /// <summary>
        /// Snapshot of the three button flags, taken by OnHelpActivated and written back by OnHelp,
        /// so help mode can force all three on and then undo it.
        /// </summary>
        private (bool IsContinueEnabled, bool IsCustomizeAvailable, bool IsDeleteVisible) ValueSToredTuple;
        /// <summary>
        /// Backing collection for the mat list, and the object CraftingMatItems points to.
        /// Initialize fills it only while IsRefreshed is false, so a rerun does not add the mats a
        /// second time and the items keep their IsSelected marks.
        /// </summary>
        public readonly ObservableCollection<CraftingProjectMatItem> FilteredCraftingMatItems = new ObservableCollection<CraftingProjectMatItem>();

        private PrepareProjectPage _visiblePage;
        public PrepareProjectPage VisiblePage
        {
            get => _visiblePage;
            set => SetProperty(ref _visiblePage, value);
        } 
        public ICollection<CraftingProjectMatItem> CraftingMatItems { get; set; }

        private CraftingProjectMatItem _selectedCraftingMat;
        public CraftingProjectMatItem SelectedCraftingMat
        {
            get => _selectedCraftingMat;
            set => SetProperty(ref _selectedCraftingMat, value);
        }

        /// <summary>
        /// Starts as true, but Initialize sets it to false on every call. Only a tap on a material
        /// item or SelectCustomMaterial sets it back to true.
        /// </summary>
        private bool _isSelected = true;

        /// <summary>
        /// Hides the base class member of the same name with new. Throughout this class it is
        /// tested together with IsPrePareProjectSelected as the "a material selection is in effect"
        /// flag.
        /// </summary>
        public new bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
        /// <summary>
        /// Static, so its value is shared by every instance of this view model. OnMaterialsChanged
        /// compares it with the localized no-cutting-mat text when IsPrePareProjectSelected is
        /// true.
        /// </summary>
        public static string _selectedMat;
        private string _craftingProjectMatIcon;
        public string CraftingProjectMatIcon
        {
            get => _craftingProjectMatIcon;
            set => SetProperty(ref _craftingProjectMatIcon, value);
        }

        private string _nextButtonText;

        /// <summary>
        /// The setter also raises a change notice for NextButtonHelpId, because that value is
        /// worked out from this text and has no setter of its own.
        /// </summary>
        public string NextButtonText
        {
            get => _nextButtonText;
            set
            {
                SetProperty(ref _nextButtonText, value);
                OnPropertyChanged(nameof(NextButtonHelpId));
            }
        }

        /// <summary>
        /// Key of a custom setting just saved in the CustomSettings popup. When it is non-null,
        /// Initialize uses it as the material key and SelectCustomMaterial selects the matching
        /// custom-settings entry.
        /// </summary>
        private string _newCustomMaterial;
        public string NewCustomMaterial {
            get => _newCustomMaterial;
            set => SetProperty(ref _newCustomMaterial, value);
        }

        private bool _isBackButtonVisible;
        public bool IsBackButtonVisible
        {
            get => _isBackButtonVisible;
            set => SetProperty(ref _isBackButtonVisible, value);
        }

        private bool _isDeleteVisible;
        public bool IsDeleteVisible
        {
            get => _isDeleteVisible;
            set => SetProperty(ref _isDeleteVisible, value);
        }

        private bool _isCustomizeAvailable;
        public bool IsCustomizeAvailable
        {
            get => _isCustomizeAvailable;
            set => SetProperty(ref _isCustomizeAvailable, value);
        }

        /// <summary>
        /// Within this class, only SetMaterialOption sets this to true. When it is true, material
        /// lists are built in matless mode whenever _selectedMat holds the no-mat text, and
        /// selection and delete logic treat a selection as being in effect.
        /// </summary>
        private bool _isPrePareProjectSelected;
        public bool IsPrePareProjectSelected {
            get => _isPrePareProjectSelected;
            set => SetProperty(ref _isPrePareProjectSelected, value);
        }

        /// <summary>
        /// Set to true after a custom setting is saved or deleted, just before Initialize runs
        /// again. No code in this class sets it back to false, so every later Initialize keeps the
        /// existing mats, button text and mat selection.
        /// </summary>
        private bool _isRefreshed;
        public bool IsRefreshed {
            get => _isRefreshed;
            set => SetProperty(ref _isRefreshed, value);
        }
        
        /// <summary>
        /// Display text of the selected mat. Several steps compare it with the localized "No
        /// Cutting Mat" text to decide whether materials with a zero matless cut force become
        /// inactive.
        /// </summary>
        private string _craftingProjectMat;
        public string CraftingProjectMat
        {
            get => _craftingProjectMat;
            set => SetProperty(ref _craftingProjectMat, value);
        }
        
        private MaterialItem _selectedMaterial;
        public MaterialItem SelectedMaterial {
            get => _selectedMaterial;
            set => SetProperty(ref _selectedMaterial, value);
        }

        private ICollection<MaterialItem> _materialItems;
        public ICollection<MaterialItem> MaterialItems {
            get => _materialItems;
            set => SetProperty(ref _materialItems, value);
        }

        private string _materialSearchText;
        public string MaterialSearchText {
            get => _materialSearchText;
            set => SetProperty(ref _materialSearchText, value);
        }

        /// <summary>
        /// Maps the current button text to a help id by comparing it with the localized "Next" and
        /// "Continue" strings. Any other text, such as "Select" in fill-mat mode, falls back to the
        /// Next help id.
        /// </summary>
        public Views.HelpView.ID NextButtonHelpId
        {
            get
            {
                if (NextButtonText == _i18n.GetString2(LanguageKeys.emb_btn_next, "Next"))
                {
                    return Views.HelpView.ID.helpid_craft_prepare_proj_next;
                }

                if (NextButtonText == _i18n.GetString2(LanguageKeys.cyvarix_onboarding_continue, "Continue"))
                {
                    return Views.HelpView.ID.helpid_craft_prepare_proj_continue;
                }

                return Views.HelpView.ID.helpid_craft_prepare_proj_next;
            }
        }

        /// <summary>
        /// Cleared and refilled by OnMaterialsChanged and EnableDisableMaterial.
        /// CraftingMaterialItems is pointed at this same collection, so bindings see each rebuild.
        /// </summary>
        public ObservableCollection<CraftingMaterialItem> FilteredMaterials = new ObservableCollection<CraftingMaterialItem>();
        /// <summary>
        /// Built-in settings followed by the custom entries mapped from the clip data file, then
        /// reordered so the custom-settings family comes first and the tool family comes last.
        /// </summary>
        public List<CraftingMaterialSettings> AllMaterials { get; set; }
        /// <summary>
        /// Static, so it is shared across instances. Initialize assigns it the same list instance
        /// as AllMaterials.
        /// </summary>
        public static List<CraftingMaterialSettings> Materials { get; set; }

        public ICollection<CraftingMaterialItem> CraftingMaterialItems { get; set; }
        
        public CraftingMaterialItem SelectedCraftingMaterial {
            get => _selectedCraftingMaterial;
            set => SetProperty(ref _selectedCraftingMaterial, value);
        }

        /// <summary>
        /// Key recorded by the first pass of OnMaterialsChanged while a selection is in effect.
        /// EnableDisableDelete hides Delete for the custom setting with this key.
        /// </summary>
        private string _materialKeyInCraftProject = "";
        public string MaterialKeyInCraftProject {
            get => _materialKeyInCraftProject;
            set => SetProperty(ref _materialKeyInCraftProject, value);
        }

        /// <summary>
        /// Copy of SelectedCraftingMaterial, refreshed after each list rebuild and each
        /// custom-material selection.
        /// </summary>
        private CraftingMaterialItem _bookmark;
        public CraftingMaterialItem Bookmark {
            get => _bookmark;
            set => SetProperty(ref _bookmark, value);
        }

        /// <summary>
        /// Built once in the constructor and not changed afterwards. The "custom" entry comes
        /// first, followed by presets given in millimetres.
        /// </summary>
        public ICollection<MaterialSizeItem> MaterialSizeItems { get; set; }
        
        /// <summary>
        /// Entry with the key "custom" and -1 for both dimensions. The width and height handlers
        /// select it when the typed size matches no preset.
        /// </summary>
        private MaterialSizeItem CustomPresetMaterialSize;

        private MaterialSizeItem _selectedMaterialSize;
        public MaterialSizeItem SelectedMaterialSize {
            get => _selectedMaterialSize;
            set => SetProperty(ref _selectedMaterialSize, value);
        }

        /// <summary>
        /// Preset inch sizes are converted at 25.4 mm per inch, so 12 inches is stored as 304.8 and
        /// 24 inches as 609.6.
        /// </summary>
        private float _materialSizeWidthInMm;
        public float MaterialSizeWidthInMm {
            get => _materialSizeWidthInMm;
            set => SetProperty(ref _materialSizeWidthInMm, value);
        }

        private float _materialSizeHeightInMm;
        public float MaterialSizeHeightInMm {
            get => _materialSizeHeightInMm;
            set => SetProperty(ref _materialSizeHeightInMm, value);
        }
        
        private bool _isContinueEnabled;
        public bool IsContinueEnabled {
            get => _isContinueEnabled;
            set => SetProperty(ref _isContinueEnabled, value);
        }

        public static readonly string ForPrintingKey = "PrepareProjectForPrinting";
        public static readonly string ProjectResultKey = "PrepareProjectResultKey";
        public static readonly string MatResultKey = "PrepareMatResultKey";
        public static readonly string MaterialResultKey = "PrepareMaterialResultKey";
        public static readonly string MaterialSizeResultKey = "PrepareMaterialSizeResultKey";
        public static readonly string CustomSettingsKey = "CustomSettingsKey";
        public static readonly string ForFillMatSelection = "ForFillMatSelection";
        public static readonly string FillMatResultKey = "FillMatResultKey";

        /// <summary>
        /// Set to true just before the material size is returned to the previous page.
        /// </summary>
        private bool _isMaterialSizeActionCompleted;
        public bool IsMaterialSizeActionCompleted
        {
            get => _isMaterialSizeActionCompleted;
            set => SetProperty(ref _isMaterialSizeActionCompleted, value);
        }
        
        private CraftingMaterialItem _selectedCraftingMaterial;

        private bool _isMaterialPageLoaded;
        public bool IsMaterialPageLoaded
        {
            get => _isMaterialPageLoaded;
            set=> SetProperty(ref _isMaterialPageLoaded, value);
        }

        private readonly string HelpIdPrefix = "helpid_craft_prepare_proj_";
        
        private const string CraftingUnitsKey = "unit_Crafting";

        /// <summary>
        /// Reads the preference each time it is accessed. A stored value of "mm", or no value at
        /// all because of the "mm" default, gives Metric; any other stored string gives Imperial.
        /// </summary>
        public MeasurementUnitsEnum MeasurementUnits
        {
            get
            {
                string unit = _preferences.Get(CraftingUnitsKey, "mm"); 
                return unit == "mm" ? MeasurementUnitsEnum.Metric : MeasurementUnitsEnum.Imperial;
            }
        }

        /// <summary>
        /// Stores the services and builds the fixed preset size list. For example,
        /// "letter-portrait" is 279.4 x 215.9, which is 11 x 8.5 inches times 25.4, and
        /// "a4-portrait" is 297 x 210 mm.
        /// </summary>
        public PrepareProjectViewModel(INavigationService navigation, IPopupService dialogService, IPageDialogService dialog, IPreferences preferences, ICraftingMaterialsService craftingMaterials, II18n i18n, IPopupNavigation popupNavigation) : base(navigation)
        {
            _dialog = dialog;
            _preferences = preferences;
            _craftingMaterials = craftingMaterials;
            _i18n = i18n;
            _dialogueService = dialogService;
            _popupNavigation = popupNavigation;
            
            // Points the bindable interface property at the observable collection, so items added
            // by Initialize show up without a new assignment.
            CraftingMatItems = FilteredCraftingMatItems;

            // The -1 dimensions mean this entry can never match a positive typed width and height
            // in the size-changed handlers, so it is only picked as their fallback.
            CustomPresetMaterialSize = new MaterialSizeItem("custom", -1f, -1f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_custom, "Custom"));
            MaterialSizeItems = new List<MaterialSizeItem>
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
                new MaterialSizeItem("tabloid-landscape", 279.4f, 431.8f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_tabloid_landscape, "Tabloid - Landscape")),
                
                new MaterialSizeItem("a3-portrait", 420f, 297f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_a3_portrait, "A3 - Portrait")),
                new MaterialSizeItem("a3-landscape", 297f, 420f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_a3_landscape, "A3 - Landscape")),

                new MaterialSizeItem("a4-portrait", 297f, 210f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_a4_portrait, "A4 - Portrait")),
                new MaterialSizeItem("a4-landscape", 210f, 297f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_a4_landscape, "A4 - Landscape")),
                
                new MaterialSizeItem("a5-portrait", 210f, 148f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_a5_portrait, "A5 - Portrait")),
                new MaterialSizeItem("a5-landscape", 148f, 210f, _i18n.GetString2(LanguageKeys.crafting_project_material_size_a5_landscape, "A5 - Landscape")),
            };
            // CraftingMaterialItems starts out as FilteredMaterials, and later rebuilds keep it
            // pointed there.
            CraftingMaterialItems = FilteredMaterials;
        }

        private bool ForPrinting { get; set; }

        private bool _fill_a_mat = false;
        public bool FillMatSelection {
            get => _fill_a_mat;
            set => SetProperty(ref _fill_a_mat, value);
        }

        /// <summary>
        /// Runs when the page opens, and again after a custom setting is saved or deleted. It
        /// resets the selection flags, reads the navigation parameters, rebuilds the lists, and
        /// restores the mat, material size and material selection from the passed settings.
        /// </summary>
        public async Task Initialize()
        {
             IsCustomizeAvailable = false;
             IsSelected=false;
            FillMatSelection = false;

            var parameters = _navigation.GetParameters();

            ForPrinting = false;
            // nameof(ForPrintingKey) gives the literal "ForPrintingKey", not the value of the
            // ForPrintingKey field, so the parameter must be passed under that literal name.
            if (parameters.ContainsKey(nameof(ForPrintingKey))) {
                ForPrinting = parameters.GetValue<bool>(nameof(ForPrintingKey));
            }

            // Default settings are used when the caller passes none. In that case MaterialKey,
            // CraftingMat and MaterialSize keep whatever the constructor sets.
            var settings = new CraftingMaterialColorSettings("12-inch-by-12-inch");
            if (parameters.ContainsKey("CraftingMaterialColorSettings")) {
                settings = parameters.GetValue<CraftingMaterialColorSettings>("CraftingMaterialColorSettings");
            }

            // When the caller passes a material item, the page opens on the MaterialType step. A
            // pending NewCustomMaterial takes priority over the item's own key.
            if (parameters.ContainsKey("CraftingMaterialItem"))
            {
                var materialTypeItem = parameters.GetValue<CraftingMaterialItem>("CraftingMaterialItem");

                if (NewCustomMaterial != null)
                {
                    settings.MaterialKey = NewCustomMaterial;
                }
                else
                {
                    settings.MaterialKey = materialTypeItem.Key;
                }

                VisiblePage = PrepareProjectPage.MaterialType;
            }
            
            // Stays unknown when no machine is passed or the value is null. Each mat is kept only
            // if its FitsMachineSize accepts this value.
            CraftingMachineSize machineSize = CraftingMachineSize.unknown;
            if (parameters.ContainsKey(CraftingMachineKey))
            {
                var machine = parameters.GetValue<CraftingMachinesItem>(CraftingMachineKey);
                if (machine != null) {
                    machineSize = machine.MachineSize.GetValueOrDefault();
                }
            }
            // Cutting mat actual size in mm
            bool metric = MeasurementUnits == MeasurementUnitsEnum.Metric;
            // The mm labels appear only in metric units and show rounded sizes, such as 304.8
            // shown as 305. The no-cutting-mat entry has -1 dimensions and an empty icon.
            var list = new List<CraftingProjectMatItem>
            {
                new CraftingProjectMatItem("24-inch-by-12-inch-landscape", 304.8f, 609.6f, FontIcons.Label_mat_24x12_ls, "Mat_24x12_Ls", _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_24_inch_landscape, "12\" x 24\" Landscape"), (metric ? "(305 x 610mm)" : "")),
                new CraftingProjectMatItem("24-inch-by-12-inch-portrait", 609.6f, 304.8f, FontIcons.Label_mat_24x12_pt, "Mat_24x12_Pt", _i18n.GetString2(LanguageKeys.crafting_project_mat_24_inch_by_12_inch_portrait, "24\" x 12\" Portrait"), (metric ? "(610 x 305mm)" : "")),
                new CraftingProjectMatItem("12-inch-by-12-inch", 304.8f, 304.8f, FontIcons.Label_mat_12x12, "Mat_12x12", _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_12_inch, "12\" x 12\""), (metric ? "(305 x 305mm)" : "")),
                new CraftingProjectMatItem("24-inch-by-24", 609.6f, 609.6f, FontIcons.Label_mat_24x24, "Mat_24x24", _i18n.GetString2(LanguageKeys.crafting_project_mat_24_inch_by_24_inch, "24\" x 24\""), (metric ? "(610 x 610mm)" : "")),
                new CraftingProjectMatItem("no-cutting-mat", -1f, -1f, "" ,"" , _i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat"), ""),
            }.Where(x => x.FitsMachineSize(machineSize)).ToList();
            // Skipped on a rerun, so the collection is not filled a second time.
            if (!IsRefreshed)
            {
                foreach (CraftingProjectMatItem matItem in list)
                {
                    FilteredCraftingMatItems.Add(matItem);
                }
            }
            CraftingMatItems = FilteredCraftingMatItems;
            
            string craftingMat = settings.CraftingMat;
            string materialSize = settings.MaterialSize;
            // For "custom", the width and height come from the passed settings. For a preset, they
            // come from the list; for example, "a4-landscape" gives 210 x 297.
            SelectedMaterialSize = MaterialSizeItems.FirstOrDefault(x => x.Key == materialSize);
            MaterialSizeWidthInMm = materialSize == "custom" ? settings.MaterialSizeWidthInMm : SelectedMaterialSize.WidthInMm;
            MaterialSizeHeightInMm = materialSize == "custom" ? settings.MaterialSizeHeightInMm : SelectedMaterialSize.HeightInMm;

            var craftingMaterialSettings = _craftingMaterials.GetCraftingMaterialSettings();
            // Custom settings are read from the clip data file, and a null result is treated as an
            // empty list.
            List<CraftingMaterialItem> clipList = await this._craftingMaterials.ReadFromClipDataFile<List<CraftingMaterialItem>>();

            if (clipList == null) {
                clipList = new List<CraftingMaterialItem> ();
            }

            clipList = clipList.OrderBy(item => item.Key).ToList();
            // ToList makes a new list, so adding the mapped custom entries does not add them to
            // the collection the service returned.
            this.AllMaterials = craftingMaterialSettings.ToList();
      
            if (clipList != null && clipList.Count > 0) {
                foreach (var item in clipList) {
                  this.AllMaterials.Add(this.MapToSettings(item));
                }
            }

            // Move the custom settings family to first
            this.AllMaterials = this.AllMaterials
                .OrderBy(m => (m.FamilyKey == "custom-settings") ? 0 : 1)
                .ThenBy(m => m.FamilyKey == "tool" ? 2 : 1)
                .ThenBy(m => m.FamilyKey)
                .ToList();

            // Shares the same list instance through the static property.
            Materials = AllMaterials;

            // The filter list always starts with "all" and "custom-settings". After those comes
            // each built-in family once, in the order it first appears; the Find check skips a
            // family already listed.
            List<MaterialItem> materialItemList = new List<MaterialItem>
            {
                new MaterialItem("all", _i18n.GetString2(LanguageKeys.crafting_material_family_all_materials, "All Materials")),
                new MaterialItem("custom-settings", _i18n.GetString2(LanguageKeys.crafting_material_family_custom_settings, "Custom  Settings")),
            };

            foreach (var materialSettings in craftingMaterialSettings)
            {
                if (materialItemList.Find(x => x.Key == materialSettings.FamilyKey) == null)
                {
                    materialItemList.Add(new MaterialItem(materialSettings.FamilyKey, materialSettings.Family));
                }
            }

            MaterialItems = materialItemList;
            // The family filter is reset to "all" on every Initialize.
            SelectedMaterial = MaterialItems.First();
            
            // A placeholder that carries only the key. SetSelectedMaterialItem swaps it for the
            // list entry with the same key when the list does not contain the placeholder itself.
            if (!string.IsNullOrEmpty(settings.MaterialKey))
            {
                SelectedCraftingMaterial = new CraftingMaterialItem
                {
                    Key = settings.MaterialKey
                };
            }
            
            // On a rerun, the current button text is kept, whether that is Next, Continue or
            // Select.
            if (!IsRefreshed)
            {
                NextButtonText = _i18n.GetString2(LanguageKeys.emb_btn_next, "Next");
            }

            IsContinueEnabled = true;

            // Fill-mat mode only picks a mat: the button reads "Select", and applying returns the
            // mat key under FillMatResultKey instead of moving on to the material step.
            if (parameters.ContainsKey(ForFillMatSelection)) {
                FillMatSelection = true;
                NextButtonText = "Select";
                VisiblePage = PrepareProjectPage.Mat;
            }
           
            // Rebuilds FilteredMaterials for the current family, which is "all" at this point,
            // and, when a selection is in effect, reselects the material.
            OnMaterialTypeChanged();
            if(NewCustomMaterial != null)
            {
                SelectCustomMaterial();
            }

            // On first load, the mat whose key matches the passed settings is selected. On a
            // rerun, SelectedCraftingMat keeps its current value.
            if (!IsRefreshed)
            {
                if (this.AllMaterials != null && this.AllMaterials.Count > 0)
                    SelectedCraftingMat = CraftingMatItems.FirstOrDefault(x => x.CraftingMat.Key == craftingMat);
            }
                
            // Marks the chosen mat in the list and updates the icon and display text. That display
            // text controls matless filtering in the later steps.
            OnCraftingMatChanged(SelectedCraftingMat);
            BumpControlVsibilityForMaterialType();
        }
        
        /// <summary>
        /// Each getter returns a new Command that wraps the handler.
        /// </summary>
        public ICommand CraftingMatChanged => new Command<CraftingProjectMatItem>(matItem =>
        {
            OnCraftingMatChanged(matItem);
        });

        public ICommand MaterialSearchTextChanged => new Command(() =>
        {
            OnMaterialSearchTextChanged();
        });

        public ICommand MaterialSizeChanged => new Command(() =>
        {
            OnMaterialSizeChanged();
        });

        public ICommand ClosePrepareProjectCommand => new Command(() =>
        {
            OnClosePrepareProject();
        });

        public ICommand SelectMatCommand => new Command(() =>
        {
            OnSelectMat(); 
        });

        public ICommand SelectMaterialTypeCommand => new Command(() =>
        {
            OnSelectMaterialType();
        });

        public ICommand SelectedMaterialChanged => new Command(() =>
        {
            OnMaterialTypeChanged();
        });

        public ICommand ApplyPrepareProjectCommand => new Command(() =>
        {
            OnApplyPrepareProject();
        });

        public ICommand ApplyMatOnProject => new Command(() => 
        {
            OnApplyMat();
        });

        public ICommand ApplyMaterialOnProject => new Command(() =>
        {
            OnApplyMaterial();
        });

        public ICommand ApplyMaterialSizeOnProject => new Command(() =>
        {
            OnApplyMaterialSize();
        });
        
        /// <summary>
        /// Runs the popup flow asynchronously through AsyncRelayCommand.
        /// </summary>
        public ICommand CustomizeCommand => new AsyncRelayCommand((() => CustomizeClicked()));

        public ICommand DeleteCommand => new AsyncRelayCommand(() => DeleteClicked());

       /// <summary>
       /// Refills FilteredMaterials from the given list. In matless mode, a material whose
       /// CutForceMatless is zero is marked inactive; otherwise every item is active. When a
       /// selection is in effect, it then reselects SelectedCraftingMaterial in the new list and
       /// updates Bookmark.
       /// </summary>
       private void OnMaterialsChanged(List<CraftingMaterialSettings> sortedList)
        {
            FilteredMaterials.Clear();
            // Matless mode applies when the displayed mat is the no-mat text, or when
            // IsPrePareProjectSelected is true and the shared _selectedMat holds that text.
            if (CraftingProjectMat == _i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat") || (IsPrePareProjectSelected && _selectedMat != null && _selectedMat == _i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat")))
            {
                foreach (CraftingMaterialSettings item in sortedList)
                {
                    FilteredMaterials.Add(new CraftingMaterialItem
                    {
                        Key = item.NameKey,
                        Text = item.Name,
                        FamilyKey = item.FamilyKey,
                        IsActive = !(item.CutForceMatless == 0),
                    });
                }
            }
            else
            {
                foreach (CraftingMaterialSettings item in sortedList)
                {
                    FilteredMaterials.Add(new CraftingMaterialItem
                    {
                        Key = item.NameKey,
                        Text = item.Name,
                        FamilyKey = item.FamilyKey,
                        IsActive = true,
                    });
                }
            }

            CraftingMaterialItems = FilteredMaterials;
            // This condition works out to IsPrePareProjectSelected || IsSelected.
            if (IsPrePareProjectSelected || (IsSelected && !IsPrePareProjectSelected))
            {
                // Only the first pass records the key. The counter keeps increasing after that and
                // is not reset by Initialize, so later passes leave MaterialKeyInCraftProject
                // unchanged.
                if (_materialKeyUpdateFlag == 0)
                {
                    MaterialKeyInCraftProject = SelectedCraftingMaterial.Key;
                }
                _materialKeyUpdateFlag++;

                SetSelectedMaterialItem(SelectedCraftingMaterial);
                if(SelectedCraftingMaterial != null)
                    IsMaterialPageLoaded = true;
                Bookmark = SelectedCraftingMaterial;
            }
        }

        /// <summary>
        /// Copies a custom entry from the clip data file into a settings object. The item's Text
        /// becomes NameEn and its Key becomes NameKey. FamilyKey is always forced to
        /// "custom-settings", so every mapped entry falls in that family whatever it held before.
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
            SelectedTool = item.SelectedTool
          };
        }

        /// <summary>
        /// Filters AllMaterials by the selected family unless it is "all". When the custom-settings
        /// family is empty, Customize is turned off before the list is rebuilt.
        /// </summary>
        private void OnMaterialTypeChanged()
        {
            var list = AllMaterials.ToList();
            if (SelectedMaterial != null && SelectedMaterial.Key != "all")
            {
                list = list.Where(x => x.FamilyKey == SelectedMaterial.Key).ToList();
                if (SelectedMaterial.Key == "custom-settings" && list != null && list.Count == 0)
                {
                    IsCustomizeAvailable = false;
                }
            }
            OnMaterialsChanged(list);
        }

        /// <summary>
        /// Runs for a user tap on a material. It sets IsSelected first so the selection logic in
        /// SetSelectedMaterialItem marks the item.
        /// </summary>
        public void OnMaterialTypeItemCommand(CraftingMaterialItem materialTypeItem)
        {
            IsSelected = true;
            SetSelectedMaterialItem(materialTypeItem);
        }

        public void SetMaterialOption()
        {
            IsPrePareProjectSelected = true;
        }

        /// <summary>
        /// Selects an item without changing IsSelected, so the item is only marked if a selection
        /// is already in effect.
        /// </summary>
        public void OnMaterialTypeOptionItemCommand(CraftingMaterialItem materialTypeItem)
        {
            SetSelectedMaterialItem(materialTypeItem);
        }

        /// <summary>
        /// The condition reduces to IsActive || IsSelected || IsPrePareProjectSelected. Customize
        /// is off only for an inactive item when neither selection flag is set; for example, an
        /// inactive item with IsSelected true still enables it.
        /// </summary>
        private void EnableDisableCustomize(CraftingMaterialItem materialTypeItem)
        {
            if ((materialTypeItem.IsActive && !IsPrePareProjectSelected) || (!IsPrePareProjectSelected && IsSelected || IsPrePareProjectSelected))
            {
                IsCustomizeAvailable = true;
            }
            else
            {
                IsCustomizeAvailable = false;
            }
        }

        /// <summary>
        /// Clears the three button flags, then resolves the item. An empty list gives null; an item
        /// not in the list is replaced by the entry with the same key; a null item falls back to
        /// the first entry. When a selection is in effect, only the resolved item is marked
        /// selected, and only if it is active. The method then recomputes Continue, Customize and
        /// Delete.
        /// </summary>
        private void SetSelectedMaterialItem(CraftingMaterialItem? materialTypeItem)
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
              if (!CraftingMaterialItems.Contains(materialTypeItem))
              {
                // This is the same as finding the first list entry whose Key equals the given
                // item's key, or null if none does.
                materialTypeItem = ((IEnumerable<CraftingMaterialItem>) CraftingMaterialItems).Where<CraftingMaterialItem>((Func<CraftingMaterialItem, bool>) (x => x.Key == materialTypeItem.Key)).ToList<CraftingMaterialItem>().FirstOrDefault<CraftingMaterialItem>();
              }
            }
            if (materialTypeItem == null)
            {
              materialTypeItem = CraftingMaterialItems.FirstOrDefault<CraftingMaterialItem>();
            }
            if (IsPrePareProjectSelected || IsSelected && !IsPrePareProjectSelected)
            {
              foreach (CraftingMaterialItem materialTypeOptionItem in (IEnumerable<CraftingMaterialItem>) CraftingMaterialItems)
                materialTypeOptionItem.IsSelected = materialTypeOptionItem == materialTypeItem && materialTypeOptionItem.IsActive;
            }
          }
          this.SelectedCraftingMaterial = materialTypeItem;
          // Because && binds tighter than ||, the buttons are disabled either for an inactive item
          // while the MaterialType page is shown, or whenever neither selection flag is set. In
          // every other case Continue is enabled.
          if (this.SelectedCraftingMaterial != null && !this.SelectedCraftingMaterial.IsActive && this.VisiblePage == PrepareProjectPage.MaterialType || !this.IsSelected && !this.IsPrePareProjectSelected)
            this.DisableButtons();
          else
            this.IsContinueEnabled = true;
          // After a rerun, Customize is worked out again even if DisableButtons just cleared it.
          if (this.IsRefreshed && materialTypeItem != null)
          {
            this.EnableDisableCustomize(materialTypeItem);
          }
          this.EnableDisableDelete();
          this.BumpControlVsibilityForMaterialType();
        }

        /// <summary>
        /// Delete is shown only for an active custom-settings entry while a selection is in effect.
        /// It stays hidden for the custom setting whose key was recorded in
        /// MaterialKeyInCraftProject.
        /// </summary>
        private void EnableDisableDelete()
        {

          if (SelectedCraftingMaterial != null && SelectedCraftingMaterial.FamilyKey == "custom-settings")
          {
            
            if (SelectedCraftingMaterial.Key.Equals(MaterialKeyInCraftProject)) {
                IsDeleteVisible = false;
                return;
            }

            if (SelectedCraftingMaterial.IsActive)
            {
              IsDeleteVisible = IsPrePareProjectSelected || (IsSelected && !IsPrePareProjectSelected);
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

        /// <summary>
        /// Mats are matched by Text rather than by reference. The passed item is also marked, in
        /// case it is a different object from the list entry with the same text.
        /// </summary>
        private void OnCraftingMatChanged(CraftingProjectMatItem matItem)
        {
            foreach(CraftingProjectMatItem item in this.CraftingMatItems)
            {
                if(item.Text == matItem.Text) 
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

        /// <summary>
        /// Opens the CustomSettings popup with the selected material key and the mat text.
        /// ClosePopupActions is passed in as its close callback.
        /// </summary>
        public async Task CustomizeClicked()
        {
            var parameters = new Dictionary<string, object>
            {
                { "MaterialKey", SelectedCraftingMaterial.Key },
                { "SelectedCraftingMat", SelectedCraftingMat.Text }
            };

            await _popupNavigation.PushAsync(new CustomSettings(parameters, ClosePopupActions));
        }
        /// <summary>
        /// async void callback from the popup. It always pops the popup first. Only
        /// SaveButtonClicked with a non-null result sets IsRefreshed, stores any NewMaterialKey,
        /// and reruns Initialize; other options just close.
        /// </summary>
        public async void ClosePopupActions((PopupOptions, Dictionary<string, object>) actionParams)
        {
            await _popupNavigation.PopAsync();
            switch (actionParams.Item1) {
                case PopupOptions.SaveButtonClicked:
                    Dictionary<string, object> result = actionParams.Item2;
                    if (result != null) {
                        IsRefreshed = true;
                        if (result.ContainsKey("NewMaterialKey"))
                        {
                            NewCustomMaterial = result["NewMaterialKey"].ToString();
                        }
                        await Initialize();
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns false with no changes when the user does not confirm. Otherwise it deletes the
        /// setting, reruns Initialize as a refresh, and then tries to select NewCustomMaterial; if
        /// no custom entry has that key, the fallback in SetSelectedMaterialItem picks the first
        /// item.
        /// </summary>
        public async Task<bool> DeleteClicked()
        {
            if (await ConfirmDeleteAsync() == false) {
                return false;
            }
            await _craftingMaterials.DeleteCustomSetting(SelectedCraftingMaterial);
            IsRefreshed = true;
            await Initialize();
            SelectCustomMaterial();
            return true;
        }

        /// <summary>
        /// Resets the family filter to "all" and then filters names case-insensitively by
        /// substring, so "CARD" matches any name containing "card". A null search shows every
        /// material, and an empty string also matches all, because Contains("") is true.
        /// </summary>
        public void OnMaterialSearchTextChanged()
        {
            SelectedMaterial = MaterialItems.First(x => x.Key.Equals("all"));
            var list = AllMaterials.ToList();
            if (MaterialSearchText != null)
            {
                var searchTextLower = MaterialSearchText.ToLower();
                list = list.Where(a => a.Name.ToLower().Contains(searchTextLower)).ToList();
            }
            OnMaterialsChanged(list);
        }

        /// <summary>
        /// For the custom entry, the typed width and height are kept unchanged.
        /// </summary>
        private void OnMaterialSizeChanged()
        {
            if (SelectedMaterialSize.Key != "custom")
            {
                MaterialSizeWidthInMm = SelectedMaterialSize.WidthInMm;
                MaterialSizeHeightInMm = SelectedMaterialSize.HeightInMm;
            }
        }

        /// <summary>
        /// Looks for an exact float match on both dimensions. For example, 304.8 x 304.8 selects
        /// "12-inch-by-12-inch", while 300 x 300 matches no preset and selects the custom entry.
        /// </summary>
        public void OnMaterialSizeWidthChanged()
        {
            var materialSize = MaterialSizeItems.FirstOrDefault(x => x.HeightInMm == MaterialSizeHeightInMm && x.WidthInMm == MaterialSizeWidthInMm);
            SelectedMaterialSize = materialSize ?? CustomPresetMaterialSize;
        }

        public void OnMaterialSizeHeightChanged()
        {
            var materialSize = MaterialSizeItems.FirstOrDefault(x => x.HeightInMm == MaterialSizeHeightInMm && x.WidthInMm == MaterialSizeWidthInMm);
            SelectedMaterialSize = materialSize ?? CustomPresetMaterialSize;
        }

        /// <summary>
        /// While the back button is visible, closing returns to the Mat step and restores the Next
        /// text instead of leaving the page.
        /// </summary>
        private void OnClosePrepareProject()
        {
            if(IsBackButtonVisible)
            {
                IsBackButtonVisible = false;
                NextButtonText = _i18n.GetString2(LanguageKeys.emb_btn_next, "Next");
                OnSelectMat();
            }
            else
            _navigation.GoBackAsync();
        }
        
        private void OnSelectMat() {
            VisiblePage = PrepareProjectPage.Mat;
            BumpVisiblePage();

            IsContinueEnabled = true;
            BumpControlVsibilityForMaterialType();
        }
        
        private void OnSelectMaterialType() {
            VisiblePage = PrepareProjectPage.MaterialType;
            BumpVisiblePage();
            
            BumpControlVsibilityForMaterialType();
        }

        /// <summary>
        /// OnMaterialSearchTextChanged resets the family filter to "all" and rebuilds the material
        /// list before the chosen mat's settings are returned under MatResultKey.
        /// </summary>
        private void OnApplyMat()
        {
            //We need to keep the material type selection as per the selection in crafting page
            //not the selection to which we are navigating from crafting page.
            OnMaterialSearchTextChanged();
            _navigation.GoBackAsync(new Dictionary<string, object> {
                { MatResultKey, SelectedCraftingMat.CraftingMat }
            });
        }

        /// <summary>
        /// Returns the selected material together with the full AllMaterials list, so the caller
        /// also receives the custom entries.
        /// </summary>
        private void OnApplyMaterial()
        {
            _navigation.GoBackAsync(new Dictionary<string, object> {
                { MaterialResultKey, SelectedCraftingMaterial },
                { CustomSettingsKey, AllMaterials }
            });
        }

        /// <summary>
        /// The returned settings object carries only the material size key and dimensions; the
        /// other fields keep their constructor defaults.
        /// </summary>
        private async void OnApplyMaterialSize()
        {
            IsMaterialSizeActionCompleted = true;
            await _navigation.GoBackAsync(new Dictionary<string, object> {
                { MaterialSizeResultKey,  new CraftingMaterialColorSettings("12-inch-by-12-inch") {
                    MaterialSize = SelectedMaterialSize.Key,
                    MaterialSizeWidthInMm = MaterialSizeWidthInMm,
                    MaterialSizeHeightInMm = MaterialSizeHeightInMm,
                } }
            });
        }
        
        /// <summary>
        /// Works like OnMaterialsChanged, but always over all of AllMaterials, with no family or
        /// search filter and only the displayed-mat matless check. It always reselects the material
        /// and updates Bookmark.
        /// </summary>
        private void EnableDisableMaterial()
        {
            FilteredMaterials.Clear();
            if(CraftingProjectMat == _i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat"))
            {
                foreach (CraftingMaterialSettings item in AllMaterials)
                {
                    FilteredMaterials.Add(new CraftingMaterialItem
                    {
                        Key = item.NameKey,
                        Text = item.Name,
                    IsActive = !(item.CutForceMatless == 0),
                    FamilyKey = item.FamilyKey,
                    });
                }
            }
            else
            {
                foreach (CraftingMaterialSettings item in AllMaterials)
                {
                    FilteredMaterials.Add(new CraftingMaterialItem
                    {
                        Key = item.NameKey,
                        Text = item.Name,
                        IsActive = true,
                    FamilyKey = item.FamilyKey,
                    });
                }
            }
            
            CraftingMaterialItems = FilteredMaterials;
            
            SetSelectedMaterialItem(SelectedCraftingMaterial);
            Bookmark =  SelectedCraftingMaterial;
        }
        
        /// <summary>
        /// A TaskCompletionSource links the popup result to the returned task. It completes with
        /// true only when the popup result holds a Status of true, and with false for a null result
        /// or any other status.
        /// </summary>
        private Task<bool> ConfirmDeleteAsync()
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();
            var commonDialogMessage = _i18n.GetString2(LanguageKeys.custom_setting_confirm_delete, "Delete Custom Settings");
            var commonDialogueTitle = _i18n.GetString2(LanguageKeys.common_label_delete, "Delete");
            Task.Factory.StartNew(async () =>
            {
                var parameters = new Dictionary<string, object>
                {
                    { "CommonDialogMessage", commonDialogMessage},{ "Title", commonDialogueTitle},{ "Force", null},{ "Speed", null}
                };

                var generateClassVM = CustomConfirmationPoupViewModel.GenerateVM();
                var result = await generateClassVM.GeneratePopup(parameters);

                if (result!=null && (result.GetValue<bool>("Status") == true))
                {
                    taskCompletionSource.TrySetResult(result.GetValue<bool>("Status"));
                }
                else
                {
                    taskCompletionSource.SetResult(false);
                }
            });

            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Acts only after a rerun. It finds the custom-settings entry whose key is
        /// NewCustomMaterial and sets IsSelected so that SetSelectedMaterialItem marks it.
        /// </summary>
        private void SelectCustomMaterial()
        {
            if (IsRefreshed)
            {
                SelectedCraftingMaterial = CraftingMaterialItems.FirstOrDefault(item => item.Key == NewCustomMaterial && item.FamilyKey == "custom-settings");
                IsSelected = true;
                SetSelectedMaterialItem(SelectedCraftingMaterial);
                Bookmark = SelectedCraftingMaterial;
            }
        }

        /// <summary>
        /// Does nothing unless CanChooseNextPage is true. On the Mat step it either returns the mat
        /// key in fill-mat mode or moves on to MaterialType. On the MaterialType step it returns
        /// the full project settings after a 500 ms delay.
        /// </summary>
        private void OnApplyPrepareProject()
        {
            if (!CanChooseNextPage)
            {
                return;
            }
            PrepareProjectPage currentPage = VisiblePage;

            switch (VisiblePage)
            {
                case PrepareProjectPage.Mat:
                    if (FillMatSelection == true) {
                        _navigation.GoBackAsync(new Dictionary<string, object> {
                            { FillMatResultKey, SelectedCraftingMat.CraftingMat.Key }
                        });
                    } else {
                        currentPage = PrepareProjectPage.MaterialType;
                        IsBackButtonVisible = true;
                        NextButtonText = _i18n.GetString2(LanguageKeys.cyvarix_onboarding_continue, "Continue");
                        // In matless mode, an inactive material is replaced by the first list item
                        // when moving to the material step.
                        if (SelectedCraftingMaterial != null && !SelectedCraftingMaterial.IsActive && CraftingProjectMat == _i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat"))
                        {
                            SelectedCraftingMaterial = CraftingMaterialItems.FirstOrDefault();
                            SelectedCraftingMaterial.IsSelected = true;
                        }
                    }
                    break;
                case PrepareProjectPage.MaterialType:
                    // CraftProjectLoading blocks repeated taps from scheduling a second return
                    // while the timer is pending.
                    if (!CraftProjectLoading) {
                        CraftProjectLoading = true;
                        // The callback clears CraftProjectLoading even when navigation throws,
                        // because the catch block swallows the exception.
                        Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>  {
                          try {
                              _navigation.GoBackAsync(new Dictionary<string, object> {
                                  { ProjectResultKey, new CraftingMaterialColorSettings("12-inch-by-12-inch")  {
                                          CraftingMat = SelectedCraftingMat.CraftingMat.Key,
                                          MaterialKey = SelectedCraftingMaterial.Key,
                                          MaterialSize = SelectedMaterialSize.Key,
                                          MaterialSizeWidthInMm = MaterialSizeWidthInMm,
                                          MaterialSizeHeightInMm = MaterialSizeHeightInMm,
                                FamilyKey = SelectedCraftingMaterial.FamilyKey,
                                      }
                                  },
                            { CustomSettingsKey, AllMaterials }
                              });
                          }
                          catch (Exception) {
                          }
                          CraftProjectLoading = false;
                          return false; // True = Repeat again, False = Stop the timer
                        });
                    }
                    break;
            }
            // For the MaterialType case currentPage is unchanged; for the Mat case it is the next
            // step, unless fill-mat mode is on.
            VisiblePage = currentPage;

            // EnableDisableMaterial rebuilds the list, and its call to SetSelectedMaterialItem
            // recomputes the same three flags from the rebuilt list.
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
            IsContinueEnabled = false;
            IsCustomizeAvailable = false;
            IsDeleteVisible = false;
        }

        /// <summary>
        /// Zero means MaterialKeyInCraftProject has not been recorded yet.
        /// </summary>
        private int _materialKeyUpdateFlag = 0;

        /// <summary>
        /// Saves the three flags and then forces all of them on. OnHelp must follow this call, or
        /// it restores the default tuple, which is all false.
        /// </summary>
        protected override void OnHelpActivated()
        {
            //Flag store properties
            ValueSToredTuple = (IsContinueEnabled, IsCustomizeAvailable, IsDeleteVisible);

            IsContinueEnabled = true;
            IsCustomizeAvailable = true;
            IsDeleteVisible = true;
        }

        protected override Task OnHelp(object helpViewID)
        {
            IsContinueEnabled = ValueSToredTuple.IsContinueEnabled;
            IsCustomizeAvailable = ValueSToredTuple.IsCustomizeAvailable;
            IsDeleteVisible = ValueSToredTuple.IsDeleteVisible;
            return base.OnHelp(helpViewID);
        }

        /// <summary>
        /// True while the delayed project return in OnApplyPrepareProject is pending.
        /// </summary>
        private bool CraftProjectLoading = false;

        /// <summary>
        /// CanEditMatPage and CanChooseNextPage are computed properties with no setters, so their
        /// change notices have to be raised by hand after VisiblePage or the selection changes.
        /// </summary>
        public void BumpVisiblePage()
        {
            OnPropertyChanged(nameof(CanEditMatPage));
            OnPropertyChanged(nameof(CanChooseNextPage));
        }
        /// <summary>
        /// Raises the computed material-type state, and raises IsContinueEnabled again for bindings
        /// that read it together with CanChooseNextPage.
        /// </summary>
        public void BumpControlVsibilityForMaterialType()
        {
          OnPropertyChanged(nameof (CanChangeMaterialType));
          OnPropertyChanged(nameof (CanChooseNextPage));
          OnPropertyChanged(nameof (IsContinueEnabled));
        }

        /// <summary>
        /// Always false while Continue is disabled. On the Mat step it is true; on any other step
        /// it needs a non-null SelectedCraftingMaterial.
        /// </summary>
        public bool CanChooseNextPage {
            get {
                if (IsContinueEnabled == false) {
                    return false;
                }

                if (VisiblePage == PrepareProjectPage.Mat) {
                    return true;
                } else {
                    if (SelectedCraftingMaterial != null) {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool CanEditMatPage {
            get {
                if (VisiblePage == PrepareProjectPage.MaterialType) {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The family picker is usable only while the search text is null or empty, because
        /// searching resets the family to "all".
        /// </summary>
        public bool CanChangeMaterialType
        {
            get {
                if (String.IsNullOrEmpty (MaterialSearchText)) {
                    return true;
                } else {
                    return false;
                }
            }
        }
    }
}
