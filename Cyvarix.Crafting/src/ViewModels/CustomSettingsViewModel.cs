/*
 * Lets the user adjust force and speed for one crafting material and tool, then save the result as
 * a named custom setting. The host first supplies a close callback through InitialiseCloseAction,
 * then calls OnDialogOpened with a parameter dictionary. That call loads the material list, picks
 * the requested material, builds the tool list, and applies force and speed ranges for the chosen
 * tool. Changing the tool reapplies values from the material's fields. Save validates the name,
 * merges the edited item into the custom list read from the clip data file, writes it as JSON and
 * reports Done with the new key. A help-mode toggle gates HelpCommand.
 */
using Cyvarix.Crafting.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using static Cyvarix.Crafting.Utility.AppEnums;
using Cyvarix.Crafting.ViewModels.Modals;
using static Cyvarix.Crafting.Views.HelpView;
using Cyvarix.Crafting.Views.PrepareProject;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Views;
using Newtonsoft.Json;

namespace Cyvarix.Crafting.ViewModels
{
    /// <summary>
    /// Edits act on SelectedCraftingMaterial, which is a copy built in LoadMaterialSettings, so
    /// unsaved changes do not touch the source settings objects.
    /// </summary>
    public class CustomSettingsViewModel : ViewModelBase
    {
        private readonly INavigationService _navigation;
        private readonly II18n _i18n;
        private readonly IPreferences _preferences;
        private readonly IPageDialogService _dialog;
        private readonly ICraftingMaterialsService _craftingMaterials;
        /// <summary>
        /// Stays null until InitialiseCloseAction runs; cancel and save both invoke it with ?., so
        /// without it they finish silently.
        /// </summary>
        private Action<(PopupOptions, Dictionary<string, object>)> closePopupAction;

        private string _customSettingName;
        private CraftingMaterialItem _selectedCraftingMaterial;
        private int _minSpeed;
        private int _maxSpeed;
        private int _minForce;
        private int _speed;
        private int _force;
        private string _tool;
        private int _maxForce;
        /// <summary>
        /// Starting force and speed values shown before OnDialogOpened applies any tool's settings;
        /// every Set...Settings call replaces both.
        /// </summary>
        private int _cuttingForce = 1000;
        private int _cuttingSpeed = 500;
        /// <summary>
        /// Set to true in OnDialogOpened when a previous tool was passed in; Save then skips the
        /// lookups that replace an existing custom entry.
        /// </summary>
        private bool _isCuttingCompleted;
        private bool _isMatlessSelected;
        private string _errorText;
        /// <summary>
        /// Holds the tool family returned by SetToolSelected: "cut", "deboss", "engrave" or
        /// "rotary".
        /// </summary>
        private string _previousSelectedTool;
        private CraftingProjectMatItem _selectedCraftingMat;
        public static string _selectedMat;
        private ObservableCollection<BladeItem> _bladeItems;
        private BladeItem _selectedTool;
        private bool _textUnfoccus;
        /// <summary>
        /// Custom items read from the clip data file; LoadMaterialSettings and Save both read it
        /// again, so it reflects the file at the time of each call.
        /// </summary>
        public List<CraftingMaterialItem> materialsList { get; set; }

        /// <summary>
        /// The name captured when the dialog opened; Save uses its lower-cased form to find the
        /// custom entry being renamed.
        /// </summary>
        public string PreviousCustomSettingName;
        private bool _IsInHelpMode;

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

        public ICollection<CraftingMaterialItem> CraftingMaterialItems { get; set; }
        /// <summary>
        /// Each read of these expression-bodied properties builds a new command object; HelpCommand
        /// reports it can execute only while IsInHelpMode is true.
        /// </summary>
        public ICommand CloseCustomSettingsCommand => new Command(OnCloseCustomSettings);
        public IAsyncRelayCommand SaveCommand => new AsyncRelayCommand(Save);
        public ICommand ToolChanged => new Command(OnToolSelectionChanged);

        public ICommand ToggleHelpMode => new Command(() => OnToggleHelpMode());

        public ICommand HelpCommand => new Command<object>(async (helpViewID) => await OnHelp(helpViewID),
            _ => IsInHelpMode);

        public string CustomSettingName
        {
            get => _customSettingName;
            set => SetProperty(ref _customSettingName, value);
        }

        public CraftingMaterialItem SelectedCraftingMaterial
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

        /// <summary>
        /// PreviousSpeed, PreviousForce and PreviousTool hold the values passed to OnDialogOpened
        /// under the Speed, Force and Tool keys.
        /// </summary>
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

        public string PreviousTool
        {
            get => _tool;
            set => SetProperty(ref _tool, value);
        }

        public int MaximumForce
        {
            get => _maxForce;
            set => SetProperty(ref _maxForce, value);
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

        public string ErrorText
        {
            get => _errorText;
            set => SetProperty(ref _errorText, value);
        }

        public string PreviousSelectedTool
        {
            get => _previousSelectedTool;
            set => SetProperty(ref _previousSelectedTool, value);
        }

        public CraftingProjectMatItem SelectedCraftingMat
        {
            get => _selectedCraftingMat;
            set => SetProperty(ref _selectedCraftingMat, value);
        }
        public ObservableCollection<BladeItem> ToolItems
        {
            get => _bladeItems;
            set => SetProperty(ref _bladeItems, value);
        }

        public BladeItem SelectedTool
        {
            get => _selectedTool;
            set => SetProperty(ref _selectedTool, value);
        }

        public bool TextUnfoccus
        {
            get => _textUnfoccus;
            set => SetProperty(ref _textUnfoccus, value);
        }

        public bool IsInHelpMode
        {
            get { return _IsInHelpMode; }
            set
            {
                // Both colour properties are computed from IsInHelpMode and have no setters, so
                // their change notices must be raised here for the bindings to refresh.
                SetProperty(ref _IsInHelpMode, value);
                OnPropertyChanged(nameof(HelpButtonBackgroundColor));
                OnPropertyChanged(nameof(HelpButtonIconColor));
            }
        }

        public Color HelpButtonBackgroundColor => 
            IsInHelpMode ? 
                AppColors.EmbroideryMenuButtonIconColor : 
                AppColors.GetColor("PanelBackground");

        public Color HelpButtonIconColor => 
            IsInHelpMode ? 
                AppColors.EmbroideryMenuButtonActiveIconColor : 
                AppColors.PrimaryTextColor;

        /// <summary>
        /// LoadMaterialSettings only appends to this collection, and CraftingMaterialItems is then
        /// pointed at this same instance.
        /// </summary>
        public ObservableCollection<CraftingMaterialItem> FilteredMaterials = new ObservableCollection<CraftingMaterialItem>();

        /// <summary>
        /// Keys OnDialogOpened reads from its parameter dictionary; MaterialKey is read with the
        /// indexer and so must be present (otherwise KeyNotFoundException), while the other keys
        /// are optional.
        /// </summary>
        public static string MaterialKey => "MaterialKey";
        public static string SelectedMat => "SelectedCraftingMat";
        public static string Force => "Force";
        public static string Speed => "Speed";
        public static string Tool => "Tool";

        /// <summary>
        /// Uses PrepareProjectViewModel.Materials when it is set. Otherwise it combines the
        /// service's built-in settings with the file's custom items, which MapToSettings converts
        /// with FamilyKey "custom-settings". The combined list is sorted custom-settings first,
        /// "tool" last and everything else in between, then by FamilyKey. For example, the families
        /// tool, custom-settings and vinyl come out as custom-settings, vinyl, tool.
        /// </summary>
        private async Task LoadMaterialSettings()
        {
            var localMaterials = PrepareProjectViewModel.Materials;
            if (localMaterials == null)
            {
                var craftingMaterialSettings = _craftingMaterials.GetCraftingMaterialSettings();
                materialsList = await _craftingMaterials.ReadFromClipDataFile<List<CraftingMaterialItem>>() ?? new List<CraftingMaterialItem>();
                materialsList = materialsList.OrderBy(item => item.Key).ToList();
                craftingMaterialSettings = craftingMaterialSettings.ToList();
                // Custom items are added only when the built-in list has entries; an empty
                // built-in list yields an empty result, and CraftingMaterialItems is then left as
                // it was.
                if (craftingMaterialSettings != null && craftingMaterialSettings.Count > 0)
                {
                    foreach (var item in materialsList)
                    {
                        craftingMaterialSettings.Add(MapToSettings(item));
                    }
                }
                localMaterials = craftingMaterialSettings
                    .OrderBy(m => m.FamilyKey == "tool" ? 2 : m.FamilyKey == "custom-settings" ? 0 : 1)
                    .ThenBy(m => m.FamilyKey)
                    .ToList();
            }
            if (localMaterials != null && localMaterials.Count > 0)
            {
                foreach (var crafting in localMaterials)
                {
                    // Key comes from NameKey and Text from Name. IsActive is true only when
                    // CutForceMatless is non-zero, so an item with CutForceMatless 0 is inactive.
                    FilteredMaterials.Add(new CraftingMaterialItem
                    {
                        Key = crafting.NameKey,
                        Text = crafting.Name,
                        BladeKey = crafting.BladeKey,
                        CutForce = crafting.CutForce,
                        CutSpeed = crafting.CutSpeed,
                        DebossForce = crafting.DebossForce,
                        DebossSpeed = crafting.DebossSpeed,
                        EngraveForce = crafting.EngraveForce,
                        EngraveSpeed = crafting.EngraveSpeed,
                        CutReverse = crafting.CutReverse,
                        DefaultSpeed = crafting.DefaultSpeed,
                        MinSpeed = crafting.MinSpeed,
                        MaxSpeed = crafting.MaxSpeed,
                        MinForce = crafting.MinForce,
                        MaxForce = crafting.MaxForce,
                        DebossMaxForce = crafting.DebossMaxForce,
                        DebossMinForce = crafting.DebossMinForce,
                        DebossMinSpeed = crafting.DebossMinSpeed,
                        DebossMaxSpeed = crafting.DebossMaxSpeed,
                        EngraveMinForce = crafting.EngraveMinForce,
                        EngraveMaxForce = crafting.EngraveMaxForce,
                        AllowCut = crafting.Allowcut,
                        AllowDeboss = crafting.AllowDeboss,
                        AllowEngrave = crafting.AllowEngrave,
                        CutForceMatless = crafting.CutForceMatless,
                        FamilyKey = crafting.FamilyKey,
                        SettingId = crafting.SettingId,
                        SelectedTool = crafting.SelectedTool,
                        IsActive = crafting.CutForceMatless != 0
                    });
                }
                CraftingMaterialItems = FilteredMaterials;
            }
        }

        private void OnCloseCustomSettings()
        {
            // Cancel sends no parameters, so the receiver gets null rather than an empty
            // dictionary.
            closePopupAction?.Invoke((PopupOptions.Cancel, null));
        }

        /// <summary>
        /// Being async void, this method cannot be awaited by its caller; everything after the
        /// load, including tool setup, runs once LoadMaterialSettings completes.
        /// </summary>
        public async void OnDialogOpened(Dictionary<string, object> parameters)
        {
            var material = parameters[MaterialKey];

            if (parameters.ContainsKey(SelectedMat))
            {
                // A mat counts as matless only when its text exactly matches the localized
                // no-cutting-mat string. That flag later selects CutForceMatless in SetCutSettings
                // and in Save.
                if (parameters[SelectedMat].ToString() == _i18n.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat"))
                {
                    IsMatlessSelected = true;
                }
                else
                    IsMatlessSelected = false;
            }

            if (parameters.ContainsKey(Force))
            {
                // These are unboxing casts, so each value must be stored as a boxed int or string
                // of exactly that type, or an InvalidCastException is thrown.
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
            // Matches the string form of the MaterialKey value against Key, which
            // LoadMaterialSettings filled from NameKey.
            SelectedCraftingMaterial = CraftingMaterialItems.FirstOrDefault((x) => x.Key == material.ToString());
            // A built-in material gets a prefixed name, for example "Cardstock" becomes "Custom -
            // Cardstock"; an existing custom-settings entry keeps its own name.
            if (SelectedCraftingMaterial.FamilyKey != "custom-settings")
            {
                CustomSettingName = "Custom - " + SelectedCraftingMaterial.Text;
            }
            else
            {
                CustomSettingName = SelectedCraftingMaterial.Text;
            }

            PreviousCustomSettingName = CustomSettingName;
            // Must run before any SelectedTool lookup, because it fills ToolItems from the
            // material's Allow flags.
            SetToolDefaults();
            // Example: with PreviousTool "deboss", force 300 and speed 50, SetToolSelected gives
            // "deboss". SetSelectedSettings then stores 300 and 50 in DebossForce and DebossSpeed,
            // and SetDebossSettings shows them as CuttingForce and CuttingSpeed. SelectedTool is
            // matched case-insensitively against the keys in ToolItems.
            if (PreviousTool != null)
            {
                IsCuttingCompleted = true;
                PreviousSelectedTool = SetToolSelected(PreviousTool.ToUpperInvariant());

                if (PreviousSelectedTool != null)
                {
                    SetSelectedSettings(PreviousSelectedTool);
                    SelectedTool = ToolItems?.FirstOrDefault(item => item.Key.ToUpperInvariant() == PreviousTool.ToUpperInvariant());
                }
            }
            else
            {
                // With no previous tool, the first tool in the list is chosen and its default
                // values from the material are shown.
                IsCuttingCompleted = false;
                SelectedTool = ToolItems?.FirstOrDefault();
                SetToolSettings();
            }

            // A saved custom entry's own tool is applied last, so it overrides either branch above
            // and reloads that tool's values from the material.
            if(SelectedCraftingMaterial.SelectedTool != null)
            {
                SelectedTool = ToolItems?.FirstOrDefault(item => item.Key.ToUpperInvariant() == SelectedCraftingMaterial.SelectedTool.ToUpperInvariant());
                SetToolSettings();
            }
        }

        /// <summary>
        /// Adds tools in a fixed order: cut blade, then deboss, then engrave, each only when its
        /// Allow field is exactly "yes" (case-sensitive). For example, AllowCut "yes" with BladeKey
        /// "cut60" and AllowEngrave "yes" gives Blade_60 followed by engrave. Since AddToolItems
        /// appends, calling this twice on the same instance lists each tool twice.
        /// </summary>
        public void SetToolDefaults()
        {
            var bladeKey = SelectedCraftingMaterial.BladeKey;
            var item = SelectedTool;

            if (SelectedCraftingMaterial.AllowCut == "yes")
            {
                AddToolItems(SelectedCraftingMaterial.BladeKey);
            }
            if(SelectedCraftingMaterial.AllowDeboss == "yes")
            {
                bladeKey = "deboss";
                AddToolItems(bladeKey);
            }
            if(SelectedCraftingMaterial.AllowEngrave == "yes")
            {
                bladeKey = "engrave";
                AddToolItems(bladeKey);
            }      
        }

        /// <summary>
        /// Keys from AddToolItems map as follows: Blade_45, Blade_60 and rotary load cut settings,
        /// deboss loads deboss settings and engrave loads engrave settings. The Contains checks are
        /// case-sensitive. A null SelectedTool or an unmatched key leaves all values unchanged.
        /// </summary>
        public void SetToolSettings()
        {
            var bladeKey = SelectedCraftingMaterial.BladeKey;
            var item = SelectedTool;

            if (item != null && (item.Key.Contains("cut") || item.Key == "rotary" || item.Key.Contains("Blade_45") || item.Key.Contains("Blade_60") || item.Key.Contains("rotary")))
            {
                SetCutSettings();
            }

            else if (item != null && item.Key == "deboss")
            {
                SetDebossSettings();
            }
            else if (item != null && item.Key == "engrave")
            {
                SetEngraveSettings();
            }
        }

        private void SetDebossSettings()
        {
            MinimumForce = SelectedCraftingMaterial.DebossMinForce;
            MaximumForce = SelectedCraftingMaterial.DebossMaxForce;
            MinimumSpeed = SelectedCraftingMaterial.DebossMinSpeed;
            MaximumSpeed = SelectedCraftingMaterial.DebossMaxSpeed;
            CuttingForce = SelectedCraftingMaterial.DebossForce;
            CuttingSpeed = SelectedCraftingMaterial.DebossSpeed;
        }

        /// <summary>
        /// The speed range here is fixed at 100 to 250 whatever the material holds, while the force
        /// range and current values still come from the material.
        /// </summary>
        private void SetEngraveSettings()
        {
            MinimumForce = SelectedCraftingMaterial.EngraveMinForce;
            MaximumForce = SelectedCraftingMaterial.EngraveMaxForce;
            MinimumSpeed = 100;
            MaximumSpeed = 250;
            CuttingForce = SelectedCraftingMaterial.EngraveForce;
            CuttingSpeed = SelectedCraftingMaterial.EngraveSpeed;
        }

        /// <summary>
        /// Only the current force depends on the mat: matless reads CutForceMatless, otherwise
        /// CutForce. The ranges and speed are the same in both cases.
        /// </summary>
        private void SetCutSettings()
        {
            MinimumForce = SelectedCraftingMaterial.MinForce;
            MaximumForce = SelectedCraftingMaterial.MaxForce;
            MinimumSpeed = SelectedCraftingMaterial.MinSpeed;
            MaximumSpeed = SelectedCraftingMaterial.MaxSpeed;
            CuttingForce = IsMatlessSelected ? SelectedCraftingMaterial.CutForceMatless : SelectedCraftingMaterial.CutForce;
            CuttingSpeed = SelectedCraftingMaterial.CutSpeed;
        }

        /// <summary>
        /// Expects an upper-cased key and reduces it to a tool family; anything unmatched falls
        /// back to "cut". For example, "Blade_60" upper-cased is "BLADE_60", which gives "cut", and
        /// "ROTARY" gives "rotary".
        /// </summary>
        private string SetToolSelected(string toolAttachment)
        {
            string selectedTool = "cut";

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
        /// Any family other than deboss or engrave, rotary included, writes into the cut fields.
        /// When IsMatlessSelected is true, SetCutSettings then shows CutForceMatless, not the
        /// CutForce just written here.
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
        /// <summary>
        /// "cut" and "rotary" share the cut settings; any other string, or null, changes nothing.
        /// </summary>
        private void SetDefaultForceSpeed(string selectedTool)
        {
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

        public async Task Save()
        {
            // Raised before the awaited file read so the view sees it first.
            TextUnfoccus = true;

            // The list is read from the file again on every save, so removals made below before a
            // validation failure are never persisted.
            var items = await _craftingMaterials.ReadFromClipDataFile<List<CraftingMaterialItem>>();
            materialsList = items ?? new List<CraftingMaterialItem>();

            if (SelectedCraftingMaterial != null)
            {
                CraftingMaterialItem cm = new CraftingMaterialItem();

                if (materialsList != null && materialsList.Count > 0)
                {
                    // Finds the entry under the name the dialog opened with, so a renamed custom
                    // setting replaces its old entry. It matches only when editing a
                    // custom-settings item with no previous tool; on an empty list cm stays the
                    // blank item created above.
                    cm = materialsList?.Find(cm => cm.Key == PreviousCustomSettingName.ToLower() && !IsCuttingCompleted && SelectedCraftingMaterial.FamilyKey == "custom-settings");
                    // Removing the edited entry before the duplicate check lets a custom setting
                    // be saved again under its own name. With IsCuttingCompleted true nothing is
                    // removed, so reusing the same name is reported as a duplicate.
                    var existingItem = materialsList?.Find(cm => cm.Key == SelectedCraftingMaterial.Key.ToLower() && SelectedCraftingMaterial.FamilyKey == "custom-settings" && !IsCuttingCompleted);

                    if (existingItem != null)
                    {
                        materialsList.Remove(existingItem);
                    }
                    // The comparison ignores case, so "My Vinyl" clashes with an existing "my
                    // vinyl".
                    var duplicate = materialsList?.Find(cm => cm.Text.ToLower() == CustomSettingName.ToLower());
                    if (duplicate != null)
                    {
                        ErrorText = _i18n.GetString2(LanguageKeys.custom_setting_duplicate, "Duplicate Name");
                        return;
                    }
                }

                // Checks run in this order: duplicate, empty, then length. A 36-character name is
                // rejected, and each failure sets ErrorText and leaves the popup open.
                if (CustomSettingName == "")
                {
                    ErrorText = _i18n.GetString2(LanguageKeys.custom_setting_invalid_name, "Custom Settings");
                    return;
                }
                if (CustomSettingName.Length > 35)
                {
                    ErrorText = _i18n.GetString2(LanguageKeys.custom_setting_invalid_length, "Invalid length");
                    return;
                }
                if (cm != null)
                {
                    materialsList.Remove(cm);
                }

                // Writes the edited values into the fields of the selected tool's family. A null
                // or unmatched tool goes to the cut fields, and a matless cut writes
                // CutForceMatless instead of CutForce.
                if(SelectedTool != null && SelectedTool.Key == "deboss")
                {
                    SelectedCraftingMaterial.DebossForce = CuttingForce;
                    SelectedCraftingMaterial.DebossSpeed = CuttingSpeed;
                }
                else if(SelectedTool != null && SelectedTool.Key == "engrave")
                {
                    SelectedCraftingMaterial.EngraveForce = CuttingForce;
                    SelectedCraftingMaterial.EngraveSpeed = CuttingSpeed;
                }
                else
                {
                    if (IsMatlessSelected)
                        SelectedCraftingMaterial.CutForceMatless = CuttingForce;
                    else
                        SelectedCraftingMaterial.CutForce = CuttingForce;
                    SelectedCraftingMaterial.CutSpeed = CuttingSpeed;
                }

                // Key is the lower-cased name. SettingId is built only when missing, so renaming
                // keeps the first one; for example, "Custom - Cardstock" gives the key "custom -
                // cardstock" and the SettingId "CUSTOM-CARDSTOCK".
                SelectedCraftingMaterial.Text = CustomSettingName;
                SelectedCraftingMaterial.Key = CustomSettingName.ToLower();
                SelectedCraftingMaterial.FamilyKey = "custom-settings";
                SelectedCraftingMaterial.SelectedTool = SelectedTool?.Key;
                if (SelectedCraftingMaterial.SettingId == null)
                {
                    SelectedCraftingMaterial.SettingId = SelectedCraftingMaterial.Key.Replace(" ", "").ToUpperInvariant();
                }
                materialsList.Add(SelectedCraftingMaterial);
                // The whole custom list, not just this item, is serialized with Newtonsoft.Json
                // and handed to SaveCustomSettings.
                var CustomMaterialToAddToJson = JsonConvert.SerializeObject(materialsList);


                await _craftingMaterials.SaveCustomSettings(CustomMaterialToAddToJson);

                // The popup is closed only after the save is awaited, and NewMaterialKey gives the
                // receiver the key to select.
                var parameters = new Dictionary<string, object>
                {
                    { "IsCustomSaved", true },
                    { "NewMaterialKey", SelectedCraftingMaterial.Key }
                };
                closePopupAction?.Invoke((PopupOptions.Done, parameters));
            }
        }

        /// <summary>
        /// FamilyKey is forced to "custom-settings" whatever the item holds, which places every
        /// file entry first in LoadMaterialSettings' ordering.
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
        /// With a previous tool, the key goes through the SetToolSelected family mapping; otherwise
        /// SetToolSettings matches the key directly. Both paths reload values from the material, so
        /// CuttingForce or CuttingSpeed edits not yet saved are replaced.
        /// </summary>
        private void OnToolSelectionChanged()
        {
            if (PreviousTool != null)
            {
                var currentTool = SelectedTool.Key.ToString();
                var toolString = SetToolSelected(currentTool.ToUpperInvariant());
                SetDefaultForceSpeed(toolString);
            }
            else
            {
                SetToolSettings();
            }
        }

        /// <summary>
        /// Maps a blade key to a localized tool entry, for example "cut40" to Blade_45; an unknown
        /// key adds nothing. ToolItems is then replaced with a new copy on every call, so its
        /// binding receives a property change even though _bladeItems itself is modified in place.
        /// </summary>
        public void AddToolItems(string bladekey)
        {
            if(_bladeItems == null)
            {
                _bladeItems = new ObservableCollection<BladeItem>();
            }
            switch (bladekey)
            {
                case "cut40":
                    _bladeItems.Add(new BladeItem(key: "Blade_45", text: _i18n.GetString2(LanguageKeys.custom_material_basic_blade, "Basic Blade")));
                    break;

                case "cut60":
                    _bladeItems.Add(new BladeItem(key: "Blade_60", text: _i18n.GetString2(LanguageKeys.custom_material_deepcut_blade, "Deep Cut")));
                    break;

                case "rotary":
                    _bladeItems.Add(new BladeItem(key: "rotary", text: _i18n.GetString2(LanguageKeys.custom_material_rotary, "Rotary")));
                    break;

                case "deboss":
                    _bladeItems.Add(new BladeItem(key: "deboss", text: _i18n.GetString2(LanguageKeys.crafting_project_path_deboss, "Deboss")));
                    break;

                case "engrave":
                    _bladeItems.Add(new BladeItem(key: "engrave", text: _i18n.GetString2(LanguageKeys.crafting_project_path_engrave, "Engrave")));
                    break;
            }
            ToolItems = new ObservableCollection<BladeItem>(_bladeItems);
        }


        /// <summary>
        /// Must be called before the popup can report Cancel or Done.
        /// </summary>
        public void InitialiseCloseAction(Action<(PopupOptions result, Dictionary<string, object> parameters)> action)
        {
            closePopupAction = action;
        }

        /// <summary>
        /// Key drives the tool matching in SetToolSettings, OnDialogOpened and Save; Text is the
        /// localized label.
        /// </summary>
        public class BladeItem
        {
            public string Key { get; set; }
            public string Text { get; set; }

            public BladeItem(string key, string text)
            {
                Key = key;
                Text = text;
            }
        }

        private void OnToggleHelpMode()
        {
            IsInHelpMode = !IsInHelpMode;
        }

        private async Task OnHelp(object helpViewID)
        {
            // A second tap in quick succession is ignored. Any argument that is neither an ID nor
            // a string does nothing.
            if (ClickHandler.Instance.IsDoubleClick()) return;
            if (helpViewID is ID)
            {
                ID id = (ID)helpViewID;
                string sid = id.ToString();
                await GenerateAndShowModal(sid); 
                // Help mode is switched off only after the awaited modal returns.
                IsInHelpMode = false;
            }
            else if (helpViewID is string sid2)
            {
                await GenerateAndShowModal(sid2);
                IsInHelpMode = false;
            }
        }

        private async Task GenerateAndShowModal(string helpId)
        {
            // This sentinel id toggles help mode instead of opening a popup. Because OnHelp then
            // sets help mode to false, reaching it through OnHelp always ends with help mode off.
            if (helpId == "not_a_helpid_toggle_help_mode")
            {
                OnToggleHelpMode();
                return;
            }
            try
            {
                // Preferences are resolved from the running application's service provider rather
                // than the injected field, and any exception from building or showing the popup is
                // swallowed.
                await HelpButtonPopupViewModel.GenerateVM(Application.Current.Handler.MauiContext.Services.GetService<IPreferences>()).GeneratePopup(new Dictionary<string, object>
                {
                    { HelpButtonDialogViewModel.IdUrlKey, helpId }
                });
            }
            catch
            {
                // ignored
            }
        }
    }
}
