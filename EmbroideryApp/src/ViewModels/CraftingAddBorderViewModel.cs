/*
 * Collects the settings for adding a border around the selected crafting elements and hands them
 * back to whoever opened the popup. The constructor loads the margin, hole exclusion, corner style
 * and material colour from preferences, and each of those setters writes its value back, so the
 * choices carry over to the next popup. InitializeAsync reads the selected elements of a passed
 * document and picks the label text for the grouping toggle, which in turn decides the help id for
 * that toggle. The Create and Close commands report Ok with a settings dictionary, or Cancel with
 * null, through the action registered by InitialiseCloseAction. A help mode lets the help command
 * open a help popup for a view id and then leave help mode.
 */
using System.Windows.Input;
using CommunityToolkit.Maui.Core;
using CraftingDocumentNS;
using EmbroideryApp.Resources.Languages;
using EmbroideryApp.Services;
using EmbroideryApp.Utility;
using EmbroideryApp.ViewModels.Modals;
using EmbroideryApp.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;

namespace EmbroideryApp.ViewModels;

public class CraftingAddBorderViewModel : ViewModelBase
{
    private readonly IPreferences _preferences;
    private readonly INavigationService _navigation;
    private readonly II18n _i18n;
    /// <summary>
    /// Holds Finished subscribers weakly, so a subscribed view is not kept alive by this view
    /// model.
    /// </summary>
    private readonly WeakEventManager finishedEventManager = new();
    /// <summary>
    /// Receives the result of Create and Close; while unset, both commands do nothing because of
    /// the null-conditional invoke.
    /// </summary>
    private Action<(AppEnums.PopupOptions option, Dictionary<string, object>? response)>? ClosePopupAction;
    public ICraftingDocument? Document;
	double _addBorderMarginInMm;
    /// <summary>
    /// Starts as true and is only changed by the keep-grouped toggle; unlike the other options it
    /// is not saved to preferences.
    /// </summary>
    bool _isAddborderGroupedToggled = true;
    /// <summary>
    /// This initial value is replaced at construction by the stored preference, which defaults to
    /// false.
    /// </summary>
    bool _excludeHolesSwitch = true;
    bool _isRoundCornerSelected = true;
    private bool _IsInHelpMode;
    private const string CraftingUnitsKey = "unit_Crafting";
    private string _isAddborderGroupedToggledText;
    /// <summary>
    /// Defaults to 32 and drops to 24 for non-English cultures in GetPreferences.
    /// </summary>
    private int _RowSpacingGrid = 32;
    private Color _materialColor = Colors.White;

    public CraftingAddBorderViewModel(IAnalytics analytics, IPreferences preferences, INavigationService navigation, II18n i18n)
        : base(analytics)
    {
        _preferences = preferences;
        _navigation = navigation;
        _i18n = i18n;
        GetPreferences();
    }

    public event EventHandler<PopupClosedEventArgs> Finished
    {
        add { this.finishedEventManager.AddEventHandler(value); }
        remove { this.finishedEventManager.RemoveEventHandler(value); }
    }

    /// <summary>
    /// Assigns through the public setters rather than the fields, so each loaded value is also
    /// written back to preferences and raises its change notification. Defaults when nothing is
    /// stored: exclude holes false, margin 2.5 mm, round corners true, colour white.
    /// </summary>
    private void GetPreferences()
    {
        var excludeHolesSwitch = _preferences.Get(nameof(ExcludeHolesSwitch), false);
        var addBorderMarginInMm = _preferences.Get(nameof(AddBorderMarginInMm), 2.5);
        var isRoundCornerSelected = _preferences.Get(nameof(IsRoundCornerSelected), true);
        var materialColor = _preferences.Get(nameof(MaterialColor), "#ffffff");
        MaterialColor = Color.FromArgb(materialColor);
        ExcludeHolesSwitch = excludeHolesSwitch;
        AddBorderMarginInMm = addBorderMarginInMm;
        IsRoundCornerSelected = isRoundCornerSelected;

        // Only the two-letter language is checked, so "en-GB" and "en-US" both keep spacing 32,
        // while "de-DE" gets 24.
        var isEnglish = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLowerInvariant().Equals("en");
        if (!isEnglish)
            RowSpacingGrid = 24;
    }

    public bool IsAddborderGroupedToggled
    {
        get => _isAddborderGroupedToggled;
        set => SetProperty(ref _isAddborderGroupedToggled, value);
    }

    /// <summary>
    /// Every assignment persists under the property name, including the load in GetPreferences.
    /// </summary>
    public bool ExcludeHolesSwitch
    {
        get => _excludeHolesSwitch;
        set
        {
            SetProperty(ref _excludeHolesSwitch, value);
            _preferences.Set(nameof(ExcludeHolesSwitch), value);
        }
    }

    public double AddBorderMarginInMm
    {
        get => _addBorderMarginInMm;
        set
        {
            SetProperty(ref _addBorderMarginInMm, value);
            _preferences.Set(nameof(AddBorderMarginInMm), value);
        }
    }
 
    public bool IsRoundCornerSelected
    {
        get => _isRoundCornerSelected;
        set
        {
            SetProperty(ref _isRoundCornerSelected, value);
            _preferences.Set(nameof(IsRoundCornerSelected), value);
        }
    }

    /// <summary>
    /// HelpButtonBackgroundColor and HelpButtonIconColor are computed from this flag, so they are
    /// raised here explicitly.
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
        set => SetProperty(ref _RowSpacingGrid, value);
    }

    public Color HelpButtonBackgroundColor
    {
        get
        {
            if (IsInHelpMode)
                return AppColors.EmbroideryMenuButtonIconColor;
            return AppColors.GetColor(nameof(AppColors.PanelBackground));
        }
    }

    public Color HelpButtonIconColor
    {
        get
        {
            if (IsInHelpMode)
                return AppColors.EmbroideryMenuButtonActiveIconColor;
            return AppColors.PrimaryTextColor;
        }
    }

    /// <summary>
    /// A new Command is built on each read; its can-execute reads IsInHelpMode at the moment it is
    /// queried, so help only runs while help mode is on.
    /// </summary>
    public ICommand HelpCommand
    {
        get
        {
            return new Command(
            async helpViewID =>
            {
                await OnHelp(helpViewID);
            },
            _ => IsInHelpMode);
        }
    }

    public ICommand ToggleHelpMode
    {
        get
        {
            return new Command(
            () =>
            {
                OnToggleHelpMode();
            });
        }
    }

    private void OnToggleHelpMode()
    {
        IsInHelpMode = !IsInHelpMode;
    }

    /// <summary>
    /// Matches the current label text against the localized strings: the attach-border text gives
    /// the attach-border help id, and any other text, including null, gives the keep-grouped id.
    /// </summary>
    public HelpView.ID AttachBorderGroupedToggleButtonHelpId
    {
        get
        {
            if (IsAddborderGroupedToggledText == _i18n.GetString(LanguageKeys.crafting_machine_add_border_popup_label_keep_grouped))
            {
                return HelpView.ID.helpid_add_border_popup_check_button_keep_grouped;
            }
            if (IsAddborderGroupedToggledText == _i18n.GetString(LanguageKeys.crafting_machine_add_border_popup_label_attach_border))
            {
                return HelpView.ID.helpid_craft_edit_group_addborder_attachborder;
            }
            return HelpView.ID.helpid_add_border_popup_check_button_keep_grouped;
        }
    }

    /// <summary>
    /// A missing setting or "mm" means Metric; any other stored string means Imperial.
    /// </summary>
    public MeasurementUnitsEnum MeasurementUnits => _preferences.Get(CraftingUnitsKey, "mm") == "mm" ? MeasurementUnitsEnum.Metric : MeasurementUnitsEnum.Imperial;

    public ICommand RoundOrSharpCommand
    {
        get
        {
            return new Command(() =>
            {
                this.RoundOrSharpCornersSelected();
            });
        }
    }

    /// <summary>
    /// Stored as a hex string and parsed back with Color.FromArgb in GetPreferences.
    /// </summary>
    public Color MaterialColor
    {
        get => _materialColor;
        set
        {
            SetProperty(ref _materialColor, value);
            _preferences.Set(nameof(MaterialColor), value.ToHex());
        }
    }

    /// <summary>
    /// Raises a change for AttachBorderGroupedToggleButtonHelpId because that id is derived from
    /// this text.
    /// </summary>
    public string IsAddborderGroupedToggledText
    {
        get => _isAddborderGroupedToggledText;
        set
        {
            SetProperty(ref _isAddborderGroupedToggledText, value);
            OnPropertyChanged(nameof(AttachBorderGroupedToggleButtonHelpId));
        }
    }

	public ICommand CloseAddBorder => new Command(OnCloseAddBorder);

	public ICommand CreateBorder => new Command(OnCreateBorder);

	/// <summary>
	/// Packs the five current settings into one CraftingBorderSettings under the "BorderSettings"
	/// key, which the receiver reads from the response dictionary.
	/// </summary>
	private void OnCreateBorder(object obj)
	{
        var addBorderSettings = new Dictionary<string, object>
        {
            {"BorderSettings", new CraftingMachineCanvasPageViewModel.CraftingBorderSettings
            {
                AddBorderMarginInMm = this.AddBorderMarginInMm,
                ExcludeHolesSwitch = this.ExcludeHolesSwitch,
                IsAddborderGroupedToggled = this.IsAddborderGroupedToggled,
                IsRoundCornerSelected = this.IsRoundCornerSelected,
                MaterialColor = this.MaterialColor
            } }
        };
        ClosePopupAction?.Invoke((AppEnums.PopupOptions.Ok, addBorderSettings));
    }

	public ICommand ToggleKeepGrouped => new Command(OnToggleKeepGrouped);
	public ICommand ToggleExcludeHoles => new Command(OnToggleExcludeHoles);
	private void OnToggleKeepGrouped()
	{
		this.IsAddborderGroupedToggled = !this.IsAddborderGroupedToggled;
	}
	private void OnToggleExcludeHoles()
	{
		this.ExcludeHolesSwitch = !this.ExcludeHolesSwitch;
	}

	/// <summary>
	/// Cancel is reported with a null response, so no settings are passed back.
	/// </summary>
	private void OnCloseAddBorder()
	{
        ClosePopupAction?.Invoke((AppEnums.PopupOptions.Cancel, null));
    }

	public void RoundOrSharpCornersSelected()
    {
        IsRoundCornerSelected = !IsRoundCornerSelected;
    }

    /// <summary>
    /// A second tap caught by the double-click guard is ignored. A HelpView.ID is turned into its
    /// enum name, while a string is used as it is. Any other argument type shows nothing and leaves
    /// help mode on.
    /// </summary>
    protected async Task OnHelp(object helpViewID)
    {
        if (ClickHandler.Instance.IsDoubleClick())
            return;

        if (helpViewID is HelpView.ID helpviewID)
        {
            var sid3 = helpviewID.ToString();
            await ShowHelp(sid3);
            // Help mode is switched off only after the popup call has completed.
            IsInHelpMode = false;
            return;
        }

        if (helpViewID is string sid3b)
        {
            await ShowHelp(sid3b);
            IsInHelpMode = false;
            return;
        }
    }

    /// <summary>
    /// Runs synchronously. If the parameters have no "CraftingDocument", the Document set earlier
    /// stays in place.
    /// </summary>
    public void InitializeAsync(Dictionary<string, object> parameters)
    {
        if (parameters.TryGetValue("CraftingDocument", out CraftingDocument? document))
        {
            Document = document;
        }
        // With no document or no selection, the label text stays unset, so the help id falls back
        // to keep-grouped.
        if (Document is null || Document.SelectedObjects is null) return;

        var elements = GetElements();
        var hasallCutElements = CheckIfAllSelectedElementsAreCutType(elements);
        // The attach-border label is chosen when the check below finds a qualifying element, and
        // the keep-grouped label otherwise.
        IsAddborderGroupedToggledText = (hasallCutElements)
            ? _i18n.GetString(LanguageKeys.crafting_machine_add_border_popup_label_attach_border)
            : _i18n.GetString(LanguageKeys.crafting_machine_add_border_popup_label_keep_grouped);
    }

    /// <summary>
    /// Looks only at leaf elements and returns true at the first one whose path type is neither
    /// FillStitchTo nor Applique. A leaf that is not a path element gives a null path type, which
    /// also counts as differing. With no leaves the result is false.
    /// </summary>
    private bool CheckIfAllSelectedElementsAreCutType(IEnumerable<ICraftingDocumentElement> elements)
    {
        var pathElements = elements
            .Where(x => x is ICraftingElementLeaf)
            .Select(x => x as ICraftingDocumentPathElement);
        foreach (ICraftingDocumentPathElement? pe in pathElements)
        {
            if (pe?.PathType != CraftingPathType.FillStitchTo
                && pe?.PathType != CraftingPathType.Applique
                )
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Must be called before Create or Close can report anything.
    /// </summary>
    public void InitialiseCloseAction(Action<(AppEnums.PopupOptions option, Dictionary<string, object>? response)> action)
    {
        this.ClosePopupAction = action;
    }
    /// <summary>
    /// Gathers non-appliqué SVGs, images and path elements from the selection, each group only when
    /// an element of the matching type is selected. When none of these filters yields anything, the
    /// whole selection is returned instead. For example, a selection made only of appliqué SVGs
    /// falls back to all of its elements.
    /// </summary>
    private IEnumerable<ICraftingDocumentElement> GetElements()
    {
        var elements = new List<ICraftingDocumentElement>();

        if (Document?.SelectedObjects?.Any(y => CraftingElementTypeExtension.ElementType(y) == CraftingElementType.EmbeddedSvg) == true)
        {
            var ssvg = Document.SelectedObjects
                ?.Where(x => x is EmbeddedSvgElement element && element.ContainedUsage != CraftingUsage.Applique);
            elements.AddRange(ssvg);
        }
        //Images
        if (Document?.SelectedObjects?.Any(y => CraftingElementTypeExtension.ElementType(y) == CraftingElementType.EmbeddedImage) == true)
        {
            var simg = Document.SelectedObjects
                ?.Where(x => x is ICraftingDocumentImageElement element && element.ContainedUsage != CraftingUsage.Applique);
            elements.AddRange(simg);
        }
        //Text
        if (Document?.SelectedObjects?.Any(x => CraftingElementTypeExtension.ElementType(x) == CraftingElementType.Text
               || CraftingElementTypeExtension.ElementType(x) == CraftingElementType.CenterName) == true)
        {
            var stxt = Document.SelectedObjects
                ?.Where(x => x is ICraftingDocumentPathElement element && element.PathType != CraftingPathType.Applique);
            elements.AddRange(stxt);
        }

        if (elements.Count == 0)
            elements.AddRange((IEnumerable<ICraftingDocumentElement>)(Document?.SelectedObjects ?? Enumerable.Empty<ICraftingDocumentElement>()));

        return elements;
    }
 
    /// <summary>
    /// The id "not_a_helpid_toggle_help_mode" flips help mode instead of opening a popup.
    /// </summary>
    private async Task ShowHelp(string? sid3)
    {
        if (sid3?.Equals("not_a_helpid_toggle_help_mode") == true)
        {
            ToggleHelpMode.Execute(null);
            return;
        }

        // Gets IPreferences from the running app's service provider to build the help popup, which
        // receives the id under IdUrlKey.
        var modalVM = HelpButtonPopupViewModel.GenerateVM(Microsoft.Maui.Controls.Application.Current!.Handler.MauiContext!.Services.GetService<IPreferences>()!);
        await modalVM.GeneratePopup(new()
        {
            [HelpButtonDialogViewModel.IdUrlKey] = sid3!
        });
    }
}
