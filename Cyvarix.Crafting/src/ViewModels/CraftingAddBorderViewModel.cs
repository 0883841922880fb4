/*
 * Backs the add-border popup. It holds the border options the user edits: margin in millimetres,
 * hole exclusion, corner style, material colour and grouping. Most of these are saved to
 * preferences as they change and restored in the constructor. The host calls InitialiseCloseAction
 * to supply the popup-closing callback, and calls InitializeAsync with the crafting document,
 * whose selection picks the grouping label text and, through it, the help id for that toggle.
 * OnCreateBorder packs the current options under "BorderSettings" and closes with Ok, while
 * OnCloseAddBorder closes with Cancel and no data.
 */
using System.Windows.Input;
using CommunityToolkit.Maui.Core;
using CraftingDocumentNS;
using Microsoft.Extensions.DependencyInjection;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.ViewModels.Modals;
using HelpView = Cyvarix.Crafting.Views.HelpView;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using static Cyvarix.Crafting.Utility.AppEnums;

namespace Cyvarix.Crafting.ViewModels;

public class CraftingAddBorderViewModel: ViewModelBase
{
    /// <summary>
    /// Not persisted, unlike the other options, so each new instance starts with grouping on.
    /// </summary>
    private bool _isAddborderGroupedToggled = true;
    private bool _excludeHolesSwitch = true;
    private readonly IPreferences _preferences;
    private readonly INavigationService _navigation;
    private readonly II18n _i18n;
    /// <summary>
    /// Supplied through InitialiseCloseAction and null until then, so the create and close commands
    /// do nothing before it is set.
    /// </summary>
    private Action<(PopupOptions, Dictionary<string, object?>?)>? ClosePopupAction;
    public ICraftingDocument? Document;
    private double _addBorderMarginInMm;
    private bool _IsInHelpMode;
    private bool _isRoundCornerSelected = true;
    /// <summary>
    /// Preference key read by MeasurementUnits; "mm" means metric and any other stored value means
    /// imperial.
    /// </summary>
    private const string CraftingUnitsKey = "unit_Crafting";
    private int _RowSpacingGrid = 32;
    private Color _materialColor = Colors.White;
    private string? _isAddborderGroupedToggledText;
    readonly WeakEventManager finishedEventManager = new();

    /// <summary>
    /// Handlers are kept by a WeakEventManager, so subscribing alone does not keep the subscriber
    /// alive.
    /// </summary>
    public event EventHandler<PopupClosedEventArgs> Finished
    {
        add => finishedEventManager.AddEventHandler(value);
        remove => finishedEventManager.RemoveEventHandler(value);
    }
    public CraftingAddBorderViewModel(IAnalytics analytics, IPreferences preferences, INavigationService navigation, II18n i18n)
        : base(analytics)
    {
        _preferences = preferences;
        _navigation = navigation;
        _i18n = i18n;
        // Called after the services are assigned because the property setters used inside write to
        // _preferences.
        GetPreferences();
    }
    
    /// <summary>
    /// Reads saved options with defaults (holes off, 2.5 mm, round corners, white) and assigns them
    /// through the properties so bindings are notified; since those setters save, loading writes
    /// the same values straight back to preferences.
    /// </summary>
    private void GetPreferences()
    {
        var excludeHolesSwitch =_preferences.Get("ExcludeHolesSwitch", false);
        var addBorderMarginInMm =_preferences.Get("AddBorderMarginInMm", 2.5);
        var isRoundCornerSelected = _preferences.Get("IsRoundCornerSelected", true);
        
        var materialColor =  _preferences.Get("MaterialColor", "#ffffff");
        MaterialColor = Color.FromArgb(materialColor);
        ExcludeHolesSwitch = excludeHolesSwitch;
        AddBorderMarginInMm = addBorderMarginInMm;
        IsRoundCornerSelected = isRoundCornerSelected;
        
        // For example, culture "de" is not "en", so row spacing drops from 32 to 24; any English
        // culture keeps 32.
        if (!System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLowerInvariant().Equals("en"))
        {
            RowSpacingGrid = 24;
        }
    }

    public bool IsAddborderGroupedToggled
    {
        get => _isAddborderGroupedToggled;
        set => SetProperty(ref _isAddborderGroupedToggled, value);
    }
    
    public bool ExcludeHolesSwitch
    {
        get => _excludeHolesSwitch;
        set
        {
            SetProperty(ref _excludeHolesSwitch, value);
            _preferences.Set("ExcludeHolesSwitch", value);
        }
    }
    
    /// <summary>
    /// Saved as a double preference with no range check, so any value the view binds in is stored
    /// as-is.
    /// </summary>
    public double AddBorderMarginInMm
    {
        get => _addBorderMarginInMm;
        set { SetProperty(ref _addBorderMarginInMm, value);
            _preferences.Set("AddBorderMarginInMm", value);
        }
    }
    
    public bool IsRoundCornerSelected
    {
        get => _isRoundCornerSelected;
        set
        {
            SetProperty(ref _isRoundCornerSelected, value);
            _preferences.Set("IsRoundCornerSelected", value);
        }
    }

    /// <summary>
    /// The two help-button colours are computed from this flag and have no backing field, so their
    /// change notices must be raised here by hand.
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
    
    public int RowSpacingGrid
    {
        get => _RowSpacingGrid;
        set { SetProperty(ref _RowSpacingGrid , value);
        }
    }
    
    public Color HelpButtonBackgroundColor =>
        IsInHelpMode ? AppColors.EmbroideryMenuButtonIconColor : AppColors.GetColor("PanelBackground");

    public Color HelpButtonIconColor =>
        IsInHelpMode ? AppColors.EmbroideryMenuButtonActiveIconColor : AppColors.PrimaryTextColor;
    
    /// <summary>
    /// Can execute only while help mode is on; the parameter may be a HelpView.ID or a plain string
    /// id.
    /// </summary>
    public ICommand HelpCommand => new Command<Object>( 
        async helpViewID => await OnHelp(helpViewID),
        _ => IsInHelpMode);
    
    public ICommand ToggleHelpMode => new Command(() => OnToggleHelpMode());

    private void OnToggleHelpMode()
    {
        IsInHelpMode = !IsInHelpMode;
    }
    
    public HelpView.ID AttachBorderGroupedToggleButtonHelpId
    {
        get
        {
            // Matches the current label against the localized strings that InitializeAsync chose
            // between; a null or unmatched label falls back to the keep-grouped help id.
            if (IsAddborderGroupedToggledText == _i18n.GetString("crafting_machine_add_border_popup_label_keep_grouped"))
            {
                return HelpView.ID.helpid_add_border_popup_check_button_keep_grouped;
            }
            else if (IsAddborderGroupedToggledText == _i18n.GetString("crafting_machine_add_border_popup_label_attach_border"))
            {
                return HelpView.ID.helpid_craft_edit_group_addborder_attachborder;
            }
            return HelpView.ID.helpid_add_border_popup_check_button_keep_grouped;
        }
    }
    
    public MeasurementUnitsEnum MeasurementUnits => _preferences.Get(CraftingUnitsKey, "mm") == "mm" ? MeasurementUnitsEnum.Metric : MeasurementUnitsEnum.Imperial;
    
    public ICommand RoundOrSharpCommand => new Command(() => RoundOrSharpCornersSelected());
    
    public Color MaterialColor
    {
        get => _materialColor;
        set
        {
            SetProperty(ref _materialColor, value);
            // Saved as a hex string, which GetPreferences turns back into a colour with
            // Color.FromArgb, defaulting to "#ffffff".
            _preferences.Set("MaterialColor", value.ToHex());
        }
    }
    
    public string? IsAddborderGroupedToggledText
    {
        get => _isAddborderGroupedToggledText;
        set
        {
            SetProperty(ref _isAddborderGroupedToggledText, value);
            OnPropertyChanged(nameof(AttachBorderGroupedToggleButtonHelpId)); // Refresh the ID when text changes
        }
    }
    
    public ICommand CloseAddBorder => new Command(OnCloseAddBorder);

    public ICommand CreateBorder => new Command(OnCreateBorder);

    private void OnCreateBorder(object obj)
    {
        // Snapshot of the current options under the "BorderSettings" key, handed to the close
        // callback for the caller to apply.
        var parameters = new Dictionary<string, object?>
        {
            {
                "BorderSettings", new CraftingMachineCanvasPageViewModel.CraftingBorderSettings
                {
                    AddBorderMarginInMm = AddBorderMarginInMm,
                    ExcludeHolesSwitch = ExcludeHolesSwitch,
                    IsAddborderGroupedToggled = IsAddborderGroupedToggled,
                    IsRoundCornerSelected = IsRoundCornerSelected,
                    MaterialColor = MaterialColor,
                }
            },
        };
        
        ClosePopupAction?.Invoke((PopupOptions.Ok, parameters));
    }

    public ICommand ToggleKeepGrouped => new Command(OnToggleKeepGrouped);
    public ICommand ToggleExcludeHoles => new Command(OnToggleExcludeHoles);
    
    private void OnToggleKeepGrouped()
    {
        IsAddborderGroupedToggled = !IsAddborderGroupedToggled;
    }
    
    private void OnToggleExcludeHoles()
    {
        ExcludeHolesSwitch = !ExcludeHolesSwitch;
    }

    
    private void OnCloseAddBorder()
    {
        // Cancel passes a null dictionary, so the caller receives no settings.
        ClosePopupAction?.Invoke( (PopupOptions.Cancel, null));
    }

    public void RoundOrSharpCornersSelected()
    {
        IsRoundCornerSelected = !IsRoundCornerSelected;
    }
    
    protected async Task OnHelp(Object helpViewID)
    {
        // Ignores a tap that ClickHandler reports as a double click.
        if (ClickHandler.Instance.IsDoubleClick()) return;
        
        if (helpViewID is HelpView.ID id)
        {
            // The enum member name is used as the help id string.
            await ShowHelpButtonModal(id.ToString());
            // Exit current mode (we are here only when help mode was on) automatically after each OnHelp call
            IsInHelpMode = false;
        }

        if (helpViewID is string sid)
        {
            await ShowHelpButtonModal(sid);
            IsInHelpMode = false;
        }
    }
    
    /// <summary>
    /// Runs synchronously. If the document key is absent, any Document set earlier is kept; with no
    /// selection the label stays null and the help id falls back to keep-grouped.
    /// </summary>
    public void InitializeAsync(Dictionary<string, object?>? parameters)
    {
        if (parameters.TryGetValue("CraftingDocument", out CraftingDocument? value))
        {
            Document = value;
        }
        
        if (Document?.SelectedObjects == null)
        {
            return;
        }

        var elements = GetElements();
        var allSelectedElementsHaveCutType = CheckIfAllSelectedElementsAreCutType(elements);
        // True picks the attach-border label, false the keep-grouped label.
        IsAddborderGroupedToggledText =allSelectedElementsHaveCutType
            ?_i18n.GetString("crafting_machine_add_border_popup_label_attach_border")
            : _i18n.GetString("crafting_machine_add_border_popup_label_keep_grouped");
    }
    
    private bool CheckIfAllSelectedElementsAreCutType(IEnumerable<ICraftingDocumentElement> elements)
    {
        // Only leaf elements are checked, and the cast yields null for a leaf that is not a path
        // element.
        var pathElements = elements.Where(x => x is ICraftingElementLeaf).Select(x => x as ICraftingDocumentPathElement);

        foreach (var pathElement in pathElements)
        {
            // Returns true on the first checked element whose path type is not cut; a null element
            // also counts, because its null path type is not cut. An empty sequence returns false.
            if (pathElement?.PathType != CraftingPathType.cut &&
                pathElement?.PathType != CraftingPathType.cut &&
                pathElement?.PathType != CraftingPathType.cut)
            {
                return true;
            }
        }

        return false;
    }
    
    public void InitialiseCloseAction(Action<(PopupOptions, Dictionary<string, object?>?)> action)
    {
        ClosePopupAction = action;
    }
    
    /// <summary>
    /// Collects the selected elements that matter for the label. These are embedded SVG and image
    /// elements whose usage is neither stitch type nor reference, plus lettering or path elements
    /// whose path type is not cut.
    /// </summary>
    private IEnumerable<ICraftingDocumentElement?> GetElements()
    {
        List<ICraftingDocumentElement?>? elements = new List<ICraftingDocumentElement?>();

        if (Document?.SelectedObjects?.Any(y => y.ElementType() == CraftingDocumentNS.CraftingElementType.embeddedSvg) == true)
        {
            elements.AddRange(Document.SelectedObjects.Where(x =>
                x is CraftingDocumentNS.EmbeddedSvgElement svgElement &&
                svgElement.ContainedUsage != CraftingDocumentNS.CraftingUsage.StichType &&
                svgElement.ContainedUsage != CraftingDocumentNS.CraftingUsage.Reference)!);
        }

        if (Document?.SelectedObjects?.Any(y => y.ElementType() == CraftingDocumentNS.CraftingElementType.embeddedSvg) == true)
        {
            elements.AddRange(Document.SelectedObjects.Where(x =>
                x is CraftingDocumentNS.ICraftingDocumentImageElement embedded &&
                embedded.ContainedUsage != CraftingDocumentNS.CraftingUsage.StichType &&
                embedded.ContainedUsage != CraftingDocumentNS.CraftingUsage.Reference)!);
        }

        if (Document?.SelectedObjects?.Any(y => y.ElementType() == CraftingDocumentNS.CraftingElementType.image) == true)
        {
            elements.AddRange(Document.SelectedObjects.Where(x =>
                x is CraftingDocumentNS.ICraftingDocumentImageElement embedded &&
                embedded.ContainedUsage != CraftingDocumentNS.CraftingUsage.StichType &&
                embedded.ContainedUsage != CraftingDocumentNS.CraftingUsage.Reference)!);
        }

        if (Document?.SelectedObjects?.Any(x =>
                CraftingDocumentNS.CraftingElementType.lettering.Equals(x.ElementType()) ||
                CraftingDocumentNS.CraftingElementType.path.Equals(x.ElementType())
            ) == true)
        {
            elements.AddRange(Document.SelectedObjects.Where(x =>
                x is CraftingDocumentNS.ICraftingDocumentPathElement path &&
                path.PathType != CraftingDocumentNS.CraftingPathType.cut &&
                path.PathType != CraftingDocumentNS.CraftingPathType.cut)!);
        }

        // When nothing qualifies, the whole selection is used instead, so an empty result only
        // comes from an empty selection.
        if (elements.Count == 0)
        {
            elements.AddRange(Document?.SelectedObjects ?? System.Linq.Enumerable.Empty<ICraftingDocumentElement>());
        }

        return elements;
    }
    
    async Task ShowHelpButtonModal(string? sid3)
    {
        // This special id toggles help mode instead of opening a popup; OnHelp only runs in help
        // mode, so here the toggle switches it off.
        if (sid3?.Equals("not_a_helpid_toggle_help_mode") == true)
        {
            ToggleHelpMode.Execute(null);
            return;
        }

        // Preferences are resolved from the running app's service container rather than the
        // injected instance, so Application.Current and its handler must already exist.
        var modalInfo = HelpButtonPopupViewModel.GenerateVM(Application.Current!.Handler.MauiContext!.Services.GetService<IPreferences>()!);
        await modalInfo!.GeneratePopup(new Dictionary<string, object?>()
        {
            {HelpButtonDialogViewModel.IdUrlKey, sid3},
        });
    }
}
