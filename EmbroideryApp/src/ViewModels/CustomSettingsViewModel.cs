/*
 * Runs a popup where the user names a custom material setting and sets force and speed for one
 * tool. OnDialogOpened must run first: it reads the caller's parameters, loads the material list,
 * picks SelectedCraftingMaterial, builds ToolItems and fills the force/speed ranges and values
 * from that material for the chosen tool. Save reloads the stored custom list and validates the
 * name. It then writes CuttingForce and CuttingSpeed into the tool-specific fields of
 * SelectedCraftingMaterial, saves the whole list as JSON and reports the result through the action
 * given to InitialiseCloseAction. A help mode recolours the help button and opens help popups.
 */
using CommunityToolkit.Mvvm.Input;
using ImTools;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using EmbroideryApp.Extensions;
using EmbroideryApp.Models;
using EmbroideryApp.Services;
using EmbroideryApp.Utility;
using EmbroideryApp.ViewModels.Modals;
using EmbroideryApp.Views.HelpView;
using EmbroideryApp.Views.PrepareProject;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace EmbroideryApp.ViewModels;

/// <summary>
/// State is shared across OnDialogOpened, tool changes and Save. SelectedCraftingMaterial is
/// changed in place, and that same instance is what Save adds to the stored list.
/// </summary>
public class CustomSettingsViewModel : ViewModelBase
{
    private readonly INavigationService _navigation;
    private readonly II18n _i18n;
    private readonly IPreferences _preferences;
    private readonly IPageDialogService _dialog;
    private readonly ICraftingMaterialsService _craftingMaterials;
    /// <summary>
    /// Set by InitialiseCloseAction. While it is null, Save still writes to storage, but neither
    /// Save nor cancel notifies anyone.
    /// </summary>
    private Action<(AppEnums.PopupOptions, Dictionary<string, object>)>? closePopupAction;

    private string? _customSettingName;
    private CraftingMaterialItem? _selectedCraftingMaterial;
    /// <summary>
    /// MinimumSpeed through MaximumForce hold the range for the current tool. The Set*Settings
    /// methods copy them from the selected material.
    /// </summary>
    private int _minSpeed;
    private int _maxSpeed;
    private int _minForce;
    /// <summary>
    /// Backing fields for the Speed, Force and Tool values that the caller passes to
    /// OnDialogOpened.
    /// </summary>
    private int _speed;
    private int _force;
    private string? _tool;
    private int _maxForce;
    /// <summary>
    /// True when the dialog was opened with a Tool parameter. In Save it stops both stored-entry
    /// lookups from matching, so no old entry is removed before the new one is added.
    /// </summary>
    private bool _isCuttingCompleted;
    private bool _isMatlessSelected;
    private string? _errorText;
    /// <summary>
    /// Holds the normalised tool name ("cut", "deboss", "engrave" or "rotary") produced by
    /// SetToolSelected.
    /// </summary>
    private string? _previousSelectedTool;
    private CraftingProjectMatItem? _selectedCraftingMat;
    /// <summary>
    /// The name shown when the dialog opened. Save lowercases it to find the stored entry being
    /// renamed.
    /// </summary>
    public string? PreviousCustomSettingName;
    public ICollection<CraftingMaterialItem>? CraftingMaterialItems { get; set; }
    /// <summary>
    /// The persisted custom-settings list. Save and LoadMaterialSettings each reload it from
    /// storage.
    /// </summary>
    public List<CraftingMaterialItem> materialsList { get; set; }

    /// <summary>
    /// Each read of a command property creates a new command instance.
    /// </summary>
    public ICommand CloseCustomSettingsCommand => new Command(OnCloseCustomSettings);
    public IAsyncRelayCommand SaveCommand => new AsyncRelayCommand(Save);
    public ICommand ToolChanged => new Command(OnToolSelectionChanged);
    public ICommand ToggleHelpMode => new Command(() => { OnToggleHelpMode(); });
    /// <summary>
    /// Can execute only while help mode is on.
    /// </summary>
    public ICommand HelpCommand => new Command<object>(async (helpViewID) => { await OnHelp(helpViewID); }, _ => IsInHelpMode);


    /// <summary>
    /// These are dictionary keys that OnDialogOpened looks up in its parameters.
    /// </summary>
    public static string MaterialKey => "MaterialKey";
    public static string SelectedMat => "SelectedCraftingMat";
    public static string? _selectedMat;
    public static string Force => "Force";
    public static string Speed => "Speed";
    public static string Tool => "Tool";

    public CraftingMaterialItem? SelectedCraftingMaterial
    {
        get => _selectedCraftingMaterial;
        set => SetProperty(ref _selectedCraftingMaterial, value);
    }

    public int MinimumSpeed
    {
        get => _minSpeed;
        set => SetProperty(ref _minSpeed, value);
    }

    public int MaximumSpeed
    {
        get => _maxSpeed;
        set => SetProperty(ref _maxSpeed, value);
    }

    public int MinimumForce
    {
        get => _minForce;
        set => SetProperty(ref _minForce, value);
    }

    public int PreviousSpeed
    {
        get => _speed;
        set => SetProperty(ref _speed, value);
    }

    public int PreviousForce
    {
        get => _force;
        set => SetProperty(ref _force, value);
    }

    public string? PreviousTool
    {
        get => _tool;
        set => SetProperty(ref _tool, value);
    }

    public int MaximumForce
    {
        get => _maxForce;
        set => SetProperty(ref _maxForce, value);
    }

    public bool IsCuttingCompleted
    {
        get => _isCuttingCompleted;
        set => SetProperty(ref _isCuttingCompleted, value);
    }

    public bool IsMatlessSelected
    {
        get => _isMatlessSelected;
        set => SetProperty(ref _isMatlessSelected, value);
    }

    public string? ErrorText
    {
        get => _errorText;
        set => SetProperty(ref _errorText, value);
    }

    public string? PreviousSelectedTool
    {
        get => _previousSelectedTool;
        set => SetProperty(ref _previousSelectedTool, value);
    }

    public CraftingProjectMatItem? SelectedCraftingMat
    {
        get => _selectedCraftingMat;
        set => SetProperty(ref _selectedCraftingMat, value);
    }
    private ObservableCollection<BladeItem>? _bladeItems;
    public ObservableCollection<BladeItem>? ToolItems
    {
        get => _bladeItems;
        set => SetProperty(ref _bladeItems, value);
    }
    private BladeItem? _selectedTool;
    public BladeItem? SelectedTool
    {
        get => _selectedTool;
        set => SetProperty(ref _selectedTool, value);
    }

    private bool _textUnfoccus;
    public bool TextUnfoccus
    {
        get => _textUnfoccus;
        set => SetProperty(ref _textUnfoccus, value);
    }
    private bool _IsInHelpMode = false;
    /// <summary>
    /// The two colour properties are computed from this flag, so the setter raises change
    /// notifications for them as well.
    /// </summary>
    public bool IsInHelpMode
    {
        get => _IsInHelpMode;
        set
        {
            SetProperty(ref _IsInHelpMode, value);
            OnPropertyChanged(nameof(HelpButtonBackgroundColor));
            OnPropertyChanged(nameof(HelpButtonIconColor));
        }
    }
    public Color HelpButtonBackgroundColor => IsInHelpMode ? AppColors.EmbroideryMenuButtonIconColor : AppColors.GetColor("PanelBackground");
    public Color HelpButtonIconColor => IsInHelpMode ? AppColors.EmbroideryMenuButtonActiveIconColor : AppColors.PrimaryTextColor;

    /// <summary>
    /// LoadMaterialSettings appends to this collection and then exposes it as
    /// CraftingMaterialItems, so both names refer to the same instance.
    /// </summary>
    public ObservableCollection<CraftingMaterialItem> FilteredMaterials = new ObservableCollection<CraftingMaterialItem>();
    /// <summary>
    /// These defaults (1000 and 500) hold only until a Set*Settings call overwrites them with the
    /// material's values.
    /// </summary>
    private int _cuttingForce = 1000;
    private int _cuttingSpeed = 500;

    public CustomSettingsViewModel(
            INavigationService navigation,
            IPreferences preferences,
            IPageDialogService dialog,
            IAnalytics analytics,
            ICraftingMaterialsService craftingMaterials,
            II18n i18n) : base(analytics)
    {
        _navigation = navigation;
        _dialog = dialog;
        _preferences = preferences;
        _i18n = i18n;
        _craftingMaterials = craftingMaterials;
    }

    public string? CustomSettingName
    {
        get => _customSettingName;
        set => SetProperty(ref _customSettingName, value);
    }

    public int CuttingForce
    {
        get => _cuttingForce;
        set => SetProperty(ref _cuttingForce, value);
    }

    public int CuttingSpeed
    {
        get => _cuttingSpeed;
        set => SetProperty(ref _cuttingSpeed, value);
    }

    public async Task Save()
    {
        // Set first, before the awaited read, so a binding on it is updated right away.
        TextUnfoccus = true;
        // Reads the stored list fresh, so the save merges into what is on disk rather than into an
        // in-memory copy. A null result is treated as an empty list.
        materialsList = await _craftingMaterials.ReadFromClipDataFile<List<CraftingMaterialItem>>();
        if (materialsList == null)
        {
            materialsList = new List<CraftingMaterialItem>();
        }

        // With no material selected, nothing is saved or reported and the popup stays open.
        if (SelectedCraftingMaterial != null)
        {
            // Starts as a fresh item rather than null. If the stored list is empty, it is never
            // replaced, and removing it later finds nothing.
            CraftingMaterialItem previousMaterial = new CraftingMaterialItem();
            if (materialsList != null && materialsList.Count > 0)
            {
                // Finds the stored entry under the name the dialog opened with, so a rename
                // replaces it. For example, opening as "Custom - Felt" looks for key "custom -
                // felt". It matches only when editing a custom-settings material and
                // IsCuttingCompleted is false.
                previousMaterial = materialsList?.Find(cm => cm.Key == PreviousCustomSettingName.ToLower() && !IsCuttingCompleted && SelectedCraftingMaterial.FamilyKey == "custom-settings");
                // Removes the entry that shares the edited material's key before the duplicate
                // check, so the material does not clash with itself.
                var existingMaterial = materialsList?.Find(cm => cm.Key == SelectedCraftingMaterial.Key.ToLower() && SelectedCraftingMaterial.FamilyKey == "custom-settings" && !IsCuttingCompleted);
                if (existingMaterial != null)
                {
                    materialsList.Remove(existingMaterial);
                }
                // Compares display Text case-insensitively against the remaining entries, so an
                // existing "My Felt" blocks "my felt". Returning here discards the local list,
                // leaving storage unchanged while ErrorText shows the message.
                if (materialsList?.Find(cm => cm.Text.ToLower() == CustomSettingName.ToLower()) != null)
                {
                    ErrorText = _i18n.GetString2(LanguageKeys.custom_setting_duplicate, "Duplicate Name");
                    return;
                }
            }
            // Only an exactly empty string is rejected here. A name of up to 35 characters passes;
            // 36 fails.
            if (CustomSettingName == "")
            {
                ErrorText = _i18n.GetString2(LanguageKeys.custom_setting_invalid_name, "Custom Settings");
                return;
            }
            else if (CustomSettingName.Length > 35)
            {
                ErrorText = _i18n.GetString2(LanguageKeys.custom_setting_invalid_length, "Invalid length");
                return;
            }
            // The old-name entry is dropped only after validation passes, so a rename leaves one
            // entry under the new name.
            if (previousMaterial != null)
            {
                materialsList.Remove(previousMaterial);
            }
            // Values go into the fields for the current tool. Deboss and engrave have their own
            // fields. Any other tool, or none, writes the cut fields: force goes to the matless or
            // regular field according to IsMatlessSelected, while speed shares one field.
            if(SelectedTool != null && SelectedTool.Key == "deboss")
            {
                SelectedCraftingMaterial.DebossForce = CuttingForce;
                SelectedCraftingMaterial.DebossSpeed = CuttingSpeed;
            } else if (SelectedTool != null && SelectedTool.Key == "engrave")
            {
                SelectedCraftingMaterial.EngraveForce = CuttingForce;
                SelectedCraftingMaterial.EngraveSpeed = CuttingSpeed;
            } else
            {
                if (IsMatlessSelected)
                {
                    SelectedCraftingMaterial.CutForceMatless = CuttingForce;
                }
                else
                {
                    SelectedCraftingMaterial.CutForce = CuttingForce;
                }
                SelectedCraftingMaterial.CutSpeed = CuttingSpeed;
            }
            // The key is the lowercased name, so "My Felt" becomes "my felt". FamilyKey marks the
            // entry as custom for later loads and lookups.
            SelectedCraftingMaterial.Text = CustomSettingName;
            SelectedCraftingMaterial.Key = CustomSettingName.ToLower();
            SelectedCraftingMaterial.FamilyKey = "custom-settings";
            // When no tool is selected, no tool key is stored.
            SelectedCraftingMaterial.SelectedTool = SelectedTool?.Key;
            // SettingId is derived only once, from the key with spaces removed and uppercased ("my
            // felt" becomes "MYFELT"). An existing id survives renames.
            if(SelectedCraftingMaterial.SettingId == null)
            {
                SelectedCraftingMaterial.SettingId = SelectedCraftingMaterial.Key.Replace(" ", "").ToUpperInvariant();
            }
            // The list is serialised in full and passed to SaveCustomSettings as the new stored
            // content.
            materialsList.Add(SelectedCraftingMaterial);
            string? materialText = JsonConvert.SerializeObject(materialsList);
            await _craftingMaterials.SaveCustomSettings(materialText);
            // Gives the caller the new key so it can select the saved material.
            var returnValues = new Dictionary<string, object>() { { "IsCustomSaved", true }, { "NewMaterialKey", SelectedCraftingMaterial.Key } };
            closePopupAction?.Invoke((AppEnums.PopupOptions.Ok, returnValues));
        }
    }

    private void OnCloseCustomSettings()
    {
        // A cancel result carries no dictionary.
        closePopupAction?.Invoke((AppEnums.PopupOptions.Cancel, null));
    }

    /// <summary>
    /// This is async void, so callers cannot await it. MaterialKey must be present, because the
    /// indexer throws otherwise. The order matters: materials load before the lookup, and tool
    /// items are built before a tool is chosen.
    /// </summary>
    public async void OnDialogOpened(Dictionary<string, object> parameters)
    {
        var material = parameters[MaterialKey];
        if (parameters.ContainsKey(SelectedMat))
        {
            // Matless is detected by comparing the passed mat text with the localised "No Cutting
            // Mat" string, so both must come from the same language.
            if (parameters[SelectedMat].ToString() == _i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat"))
            { IsMatlessSelected = true; }
            else { IsMatlessSelected = false; }
        }
        // These are unboxing casts. The Force and Speed values must be boxed ints and Tool a
        // string, or the cast throws.
        if (parameters.ContainsKey(Force))
        {
            PreviousForce = (int)parameters[Force];
        }
        if (parameters.ContainsKey(Speed))
        {
            PreviousSpeed = (int)parameters[Speed];
        }
        if (parameters.ContainsKey(Tool))
        {
            PreviousTool = (string)parameters[Tool];
        }
        await LoadMaterialSettings();
        // The material key passed in must match a loaded item, because the lines below read from
        // the result.
        SelectedCraftingMaterial = CraftingMaterialItems.FindFirst(x => x.Key == material.ToString());
        // Built-in materials get a prefix ("Felt" becomes "Custom - Felt"). Custom ones keep their
        // own name.
        if(SelectedCraftingMaterial.FamilyKey != "custom-settings")
        {
            CustomSettingName = "Custom - " + SelectedCraftingMaterial.Text;
        }else
        {
            CustomSettingName = SelectedCraftingMaterial.Text;
        }
        PreviousCustomSettingName = CustomSettingName;
        SetToolDefaults();
        // When the caller passed a tool, its force and speed are written into the material for
        // that tool. Values and ranges are then reloaded from the material. For example, "Deboss"
        // becomes "DEBOSS", then "deboss".
        if(PreviousTool != null)
        {
            IsCuttingCompleted = true;
            PreviousSelectedTool = SetToolSelected(PreviousTool.ToUpperInvariant());
            if (PreviousSelectedTool != null)
            {
                SetSelectedSettings(PreviousSelectedTool);
                // Matches the raw tool key case-insensitively, so "BLADE_45" selects the
                // "Blade_45" item even though SetToolSelected reduced it to "cut".
                SelectedTool = ToolItems?.FirstOrDefault(item => item.Key.ToUpperInvariant() == PreviousTool.ToUpperInvariant());
            }
        }else
        {
            IsCuttingCompleted = false;
            // Without a passed tool, the first item is chosen. This is the cut item when the
            // material allows cutting, because SetToolDefaults adds it first.
            SelectedTool = ToolItems?.FirstOrDefault();
            SetToolSettings();
        }
        // A tool stored on a saved custom material overrides both branches above and reloads the
        // values for that tool.
        if(SelectedCraftingMaterial.SelectedTool != null)
        {
            SelectedTool = ToolItems?.FirstOrDefault(item => item.Key.ToUpperInvariant() == SelectedCraftingMaterial.SelectedTool.ToUpperInvariant());
            SetToolSettings();
        }
    }
    /// <summary>
    /// Copies the deboss range and current deboss values from the selected material.
    /// </summary>
    private void SetDebossSettings()
    {
        MinimumForce = SelectedCraftingMaterial.DebossMinForce;
        MaximumForce = SelectedCraftingMaterial.DebossMaxForce;
        MinimumSpeed = SelectedCraftingMaterial.DebossMinSpeed;
        MaximumSpeed = SelectedCraftingMaterial.DebossMaxSpeed;
        CuttingForce = SelectedCraftingMaterial.DebossForce;
        CuttingSpeed = SelectedCraftingMaterial.DebossSpeed;
    }
    private void SetEngraveSettings()
    {
        MinimumForce = SelectedCraftingMaterial.EngraveMinForce;
        MaximumForce = SelectedCraftingMaterial.EngraveMaxForce;
        // Unlike the other tools, the engrave speed range is fixed at 100 to 250 rather than taken
        // from the material.
        MinimumSpeed = 100;
        MaximumSpeed = 250;
        CuttingForce = SelectedCraftingMaterial.EngraveForce;
        CuttingSpeed = SelectedCraftingMaterial.EngraveSpeed;
    }
    private void SetCutSettings()
    {
        MinimumForce = SelectedCraftingMaterial.MinForce;
        MaximumForce = SelectedCraftingMaterial.MaxForce;
        MinimumSpeed = SelectedCraftingMaterial.MinSpeed;
        MaximumSpeed = SelectedCraftingMaterial.MaxSpeed;
        // Force comes from the matless field when no cutting mat is used. Speed has a single field
        // for both cases.
        CuttingForce = IsMatlessSelected ? SelectedCraftingMaterial.CutForceMatless : SelectedCraftingMaterial.CutForce;
        CuttingSpeed = SelectedCraftingMaterial.CutSpeed;
    }

    /// <summary>
    /// Expects an uppercased key and maps it to one of four tool names. Anything unmatched,
    /// including both blade keys, falls back to "cut".
    /// </summary>
    private string? SetToolSelected(string toolAttachment)
    {
        string? selectedTool = "cut";
        switch (toolAttachment)
        {
            case "DEBOSS":
                selectedTool = "deboss";
                break;
            case "ENGRAVE":
                selectedTool = "engrave";
                break;
            case "ROTARY":
                selectedTool = "rotary";
                break;
            case "BLADE_45":
            case "BLADE_60":
                selectedTool = "cut";
                break;
        }

        return selectedTool;
    }
    /// <summary>
    /// The Contains checks are case-sensitive, so the "Blade_45" and "Blade_60" item keys from
    /// AddToolItems match here. With no tool selected, nothing changes.
    /// </summary>
    public void SetToolSettings()
    {
        var bladekey = SelectedCraftingMaterial.BladeKey;
        var selectedTool = SelectedTool;
        if (selectedTool != null && (selectedTool.Key.Contains("cut") || selectedTool.Key == "rotary" || selectedTool.Key.Contains("Blade_45") || selectedTool.Key.Contains("Blade_60") || selectedTool.Key.Contains("rotary")))
        {
            SetCutSettings(); 
        } else if (selectedTool != null && selectedTool.Key == "deboss")
        {
            SetDebossSettings();
        }
        else if (selectedTool != null && selectedTool.Key == "engrave") {
            SetEngraveSettings();
        }
    }
    /// <summary>
    /// Any tool name other than deboss or engrave writes the passed values into the cut fields. The
    /// view values are then reloaded through SetDefaultForceSpeed.
    /// </summary>
    private void SetSelectedSettings(string selectedTool)
    {
        if (selectedTool == "deboss")
        {
            SelectedCraftingMaterial.DebossForce = PreviousForce;
            SelectedCraftingMaterial.DebossSpeed = PreviousSpeed;
        }
        else if (selectedTool == "engrave")
        {
            SelectedCraftingMaterial.EngraveForce = PreviousForce;
            SelectedCraftingMaterial.EngraveSpeed = PreviousSpeed;
        }
        else
        {
            SelectedCraftingMaterial.CutForce = PreviousForce;
            SelectedCraftingMaterial.CutSpeed = PreviousSpeed;
        }
        SetDefaultForceSpeed(selectedTool);
    }
    private void SetDefaultForceSpeed(string selectedTool)
    {
        // "cut" and "rotary" both load the cut settings. An unknown name or null leaves the
        // current values untouched.
        if (selectedTool != null && selectedTool == "cut" || selectedTool == "rotary")
        {
            SetCutSettings();
        }
        else if (selectedTool != null && selectedTool == "deboss")
        {
            SetDebossSettings();
        }
        else if (selectedTool != null && selectedTool == "engrave")
        {
            SetEngraveSettings();
        }
    }
    /// <summary>
    /// Adds one tool item per flag set to "yes", in the order cut, deboss, engrave. The cut item is
    /// chosen by the material's BladeKey.
    /// </summary>
    public void SetToolDefaults()
    {
        var bladekey = SelectedCraftingMaterial.BladeKey;
        var selectedTool = SelectedTool;
        if (SelectedCraftingMaterial.AllowCut == "yes")
        {
            AddToolItems(SelectedCraftingMaterial.BladeKey);
        }
        if (SelectedCraftingMaterial.AllowDeboss == "yes")
        {
            bladekey = "deboss";
            AddToolItems(bladekey);
        }
        if (SelectedCraftingMaterial.AllowEngrave == "yes")
        {
            bladekey = "engrave";
            AddToolItems(bladekey);
        }
    }

    /// <summary>
    /// Converts a stored custom item into the settings shape, forcing FamilyKey to
    /// "custom-settings" whatever the item held.
    /// </summary>
    public CraftingMaterialSettings MapToSettings(CraftingMaterialItem item)
    {
        return new CraftingMaterialSettings()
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
    private async Task LoadMaterialSettings()
    {
        // Reuses the static material list held by PrepareProjectViewModel when it is set.
        // Otherwise the list is built here from built-in settings plus stored custom items.
        List<CraftingMaterialSettings> craftingMaterialSettings = PrepareProjectViewModel.Materials;
        if (craftingMaterialSettings == null)
        {
            craftingMaterialSettings = _craftingMaterials.GetCraftingMaterialSettings().ToList();
            materialsList = await _craftingMaterials.ReadFromClipDataFile<List<CraftingMaterialItem>>();
            if (materialsList == null)
            {
                materialsList = new List<CraftingMaterialItem>();
            }
            materialsList = materialsList.OrderBy(item => item.Key).ToList();
            craftingMaterialSettings = craftingMaterialSettings.ToList();
            // Stored custom items are appended only when the built-in list is non-empty.
            if(craftingMaterialSettings != null && craftingMaterialSettings.Count > 0)
            {
                foreach (var item in materialsList)
                {
                    craftingMaterialSettings.Add(MapToSettings(item));
                }
            }

            // Sorts custom settings first (rank 0), then other families (1), then "tool" (2), then
            // by FamilyKey. OrderBy is stable, so custom items keep the key order set earlier.
            craftingMaterialSettings = craftingMaterialSettings.OrderBy(m => m.FamilyKey == "tool" ? 2 : (m.FamilyKey == "custom-settings" ? 0 : 1)).ThenBy(m => m.FamilyKey).ToList();
        }

        if (craftingMaterialSettings != null)
        {
            if (craftingMaterialSettings.Count > 0)
            {
                foreach (CraftingMaterialSettings settings in craftingMaterialSettings)
                {
                    // Each settings entry becomes an item. IsActive is true when the matless force
                    // is non-zero.
                    FilteredMaterials.Add(new CraftingMaterialItem()
                    {
                        Key = settings.NameKey,
                        Text = settings.Name,
                        BladeKey = settings.BladeKey,
                        CutForce = settings.CutForce,
                        CutSpeed = settings.CutSpeed,
                        DebossForce = settings.DebossForce,
                        DebossSpeed = settings.DebossSpeed,
                        EngraveForce = settings.EngraveForce,
                        EngraveSpeed = settings.EngraveSpeed,
                        CutReverse = settings.CutReverse,
                        DefaultSpeed = settings.DefaultSpeed,
                        MinSpeed = settings.MinSpeed,
                        MaxSpeed = settings.MaxSpeed,
                        MinForce = settings.MinForce,
                        MaxForce = settings.MaxForce,
                        DebossMaxForce = settings.DebossMaxForce,
                        DebossMinForce = settings.DebossMinForce,
                        DebossMinSpeed = settings.DebossMinSpeed,
                        DebossMaxSpeed = settings.DebossMaxSpeed,
                        EngraveMinForce = settings.EngraveMinForce,
                        EngraveMaxForce = settings.EngraveMaxForce,
                        AllowCut = settings.Allowcut,
                        AllowDeboss = settings.AllowDeboss,
                        AllowEngrave = settings.AllowEngrave,
                        CutForceMatless = settings.CutForceMatless,
                        FamilyKey = settings.FamilyKey,
                        SettingId = settings.SettingId,
                        SelectedTool = settings.SelectedTool,
                        IsActive = settings.CutForceMatless != 0,
                    });
                }
                // Assigned only for a non-empty list. Otherwise CraftingMaterialItems keeps its
                // earlier value, which is null on a first open.
                CraftingMaterialItems = FilteredMaterials;
            }
        }
    }
    /// <summary>
    /// Both paths reload force and speed from the material for the new tool. Unsaved edits made
    /// under the previous tool are not written back.
    /// </summary>
    private void OnToolSelectionChanged()
    {
        if (PreviousTool != null)
        {
            var str = SelectedTool.Key.ToString();
            // For example, "Blade_60" becomes "BLADE_60", which maps to "cut" and then to
            // SetCutSettings.
            var selectedTool = SetToolSelected(str.ToUpperInvariant());
            SetDefaultForceSpeed(selectedTool);
        }
        else { SetToolSettings(); }
    }
    /// <summary>
    /// Maps a blade key to a tool item; for example, "cut40" becomes the "Blade_45" item. Unknown
    /// keys add nothing, but ToolItems is still replaced with a new copy, which raises a change
    /// notification.
    /// </summary>
    public void AddToolItems(string bladekey)
    {
        if (_bladeItems == null)
        {
            _bladeItems = new ObservableCollection<BladeItem>();
        }
        switch (bladekey)
        {
            case "cut40":
                _bladeItems.Add(new BladeItem("Blade_45", _i18n.GetString2(LanguageKeys.custom_material_basic_blade, "Basic Blade")));
                break;
            case "cut60":
                _bladeItems.Add(new BladeItem("Blade_60", _i18n.GetString2(LanguageKeys.custom_material_deepcut_blade, "Deep Cut")));
                break;
            case "rotary":
                _bladeItems.Add(new BladeItem("rotary", _i18n.GetString2(LanguageKeys.custom_material_rotary, "Rotary")));
                break;
            case "deboss":
                _bladeItems.Add(new BladeItem("deboss", _i18n.GetString2(LanguageKeys.crafting_project_path_deboss, "Deboss")));
                break;
            case "engrave":
                _bladeItems.Add(new BladeItem("engrave", _i18n.GetString2(LanguageKeys.crafting_project_path_engrave, "Engrave")));
                break;
        }
        ToolItems = new ObservableCollection<BladeItem>(_bladeItems);
    }

    /// <summary>
    /// Must be called before Save or close can report a result.
    /// </summary>
    public void InitialiseCloseAction(Action<(AppEnums.PopupOptions, Dictionary<string, object>)> action) => closePopupAction = action;

    private void OnToggleHelpMode() => IsInHelpMode = !IsInHelpMode;
    /// <summary>
    /// Ignores a repeated click reported by ClickHandler. It accepts an ID or a string and ignores
    /// other types. Help mode is switched off after the help page is shown.
    /// </summary>
    private async Task OnHelp(object helpViewID)
    {
        if (ClickHandler.Instance.IsDoubleClick())
        {
            return;
        }

        if (helpViewID is ID id)
        {
            var helpID = id.ToString();
            await DisplayHelpPage(helpID);
            IsInHelpMode = false;
        }
        else if (helpViewID is string helpText)
        {
            await DisplayHelpPage(helpText);
            IsInHelpMode = false;
        }
    }

    private async Task DisplayHelpPage(string sid3)
    {
        // This id toggles help mode instead of opening a popup.
        if (sid3.Equals("not_a_helpid_toggle_help_mode")) { OnToggleHelpMode(); return; }

        // Resolves IPreferences from the app's service provider. Any exception is swallowed, so a
        // failed popup shows nothing.
        try { await HelpButtonPopupViewModel.GenerateVM(App.Current!.Handler.MauiContext!.Services
                .GetService<IPreferences>()!).GeneratePopup(new Dictionary<string, object>()
                { { HelpButtonDialogViewModel.IdUrlKey, sid3 } }); } catch { }
    }

    /// <summary>
    /// Key is what tool matching and saving use; Text is the localised label.
    /// </summary>
    public class BladeItem
    {
        public string? Key { get; set; }
        public string? Text { get; set; }
        public BladeItem(string key, string text)
        {
            Key = key;
            Text = text;
        }
    }
}
