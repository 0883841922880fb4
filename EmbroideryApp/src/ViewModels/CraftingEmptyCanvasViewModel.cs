/*
 * Lets the user choose the size of a new empty canvas, either from a preset list or by typing a
 * width and height in millimetres. The preset list is built in the constructor with Letter -
 * Portrait preselected, and the canvas fields start at its dimensions. Picking a preset copies its
 * size into the width and height, and editing either field selects the preset that matches both
 * values exactly, or the custom item otherwise. Apply closes the modal and passes the size as
 * "NewProjectSize", while Close broadcasts "CancelAction" before closing.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CraftingDocumentNS;
using EmbroideryApp.Models;
using EmbroideryApp.Services;
using EmbroideryApp.Utility;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Services;

namespace EmbroideryApp.ViewModels;

public class CraftingEmptyCanvasViewModel : BindableBaseEx
{
    private readonly IPreferences _preferences;
    private readonly II18n _i18n;
    private readonly ICraftingLastUsedColors _lastUsedColors;

    /// <summary>
    /// Kept separately so the width and height handlers can fall back to it when no preset matches.
    /// </summary>
    private MaterialSizeItem CustomPresetCanvasSize;
    private MaterialSizeItem _selectedPresetCanvasSize;
    private float _canvasWidth;
    private float _canvasHeight;
    private const string CraftingUnitsKey = "unit_Crafting";

    public CraftingEmptyCanvasViewModel(INavigationService navigation, IPreferences preferences,
        ICraftingLastUsedColors lastUsedColors, II18n i18n)
        : base(navigation)
    {
        _preferences = preferences;
        _i18n = i18n;
        _lastUsedColors = lastUsedColors;
        SetPresetCanvasSizes();
    }

    /// <summary>
    /// Set once in SetPresetCanvasSizes; the custom item is its first entry.
    /// </summary>
    public ICollection<MaterialSizeItem> PresetCanvasSizes { get; set; }
    public MaterialSizeItem SelectedPresetCanvasSize
    {
        get => _selectedPresetCanvasSize;
        set => SetProperty(ref _selectedPresetCanvasSize, value);
    }

    public float CanvasWidth
    {
        get => _canvasWidth;
        set => SetProperty(ref _canvasWidth, value);
    }

    public float CanvasHeight
    {
        get => _canvasHeight;
        set => SetProperty(ref _canvasHeight, value);
    }
    /// <summary>
    /// A missing setting or "mm" means Metric; any other stored string means Imperial.
    /// </summary>
    public MeasurementUnitsEnum MeasurementUnits => _preferences.Get(CraftingUnitsKey, "mm") == "mm" ? MeasurementUnitsEnum.Metric : MeasurementUnitsEnum.Imperial;

    /// <summary>
    /// Copies the selected preset's size into the fields; it needs a selected item, and one is set
    /// at construction.
    /// </summary>
    public ICommand SelectedCanvasSizeChanged => new Command(OnCanvasSizeChanged);

    public IAsyncRelayCommand CloseCommand => new AsyncRelayCommand(() => OnCloseAsync());

    public IAsyncRelayCommand ApplyCommand => new AsyncRelayCommand(() => OnApplyAsync());

    /// <summary>
    /// IsInHelpMode comes from the base class.
    /// </summary>
    private void OnToggleHelpMode()
    {
        IsInHelpMode = !IsInHelpMode;
    }

    private async Task OnCloseAsync()
    {
        // Other listeners learn of the cancel through the default weak messenger before the modal
        // is popped.
        WeakReferenceMessenger.Default.Send("CancelAction");
        await _navigation.PopModalAsync();
    }
    
    /// <summary>
    /// A double tap returns a completed task without navigating. Otherwise it announces that
    /// navigation is in progress, then pops the modal on the main thread. The width and height are
    /// read only when that call runs, not when Apply is tapped.
    /// </summary>
    private Task OnApplyAsync()
    {
        if (ClickHandler.Instance.IsDoubleClick())
            return Task.CompletedTask;

        WeakReferenceMessenger.Default.Send(new NavigationMessage { NavigationInProgress = true });
        return Task.Run(async () =>
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await _navigation.PopModalAsync(new()
                {
                    ["NewProjectSize"] = new NewProjectSize { WidthInMm = this.CanvasWidth, HeightInMm = this.CanvasHeight },
                });
			});
        });
    }

    private void OnCanvasSizeChanged()
    {
        this.CanvasWidth = SelectedPresetCanvasSize.WidthInMm;
        this.CanvasHeight = SelectedPresetCanvasSize.HeightInMm;
    }

    /// <summary>
    /// Sizes are compared with exact float equality. The custom item comes first and shares 297 ×
    /// 210 with A4 - Portrait, so those values select the custom item.
    /// </summary>
    public void OnCanvasWidthChanged()
    {
        var presetExists = this.PresetCanvasSizes.FirstOrDefault(x => x.HeightInMm == this.CanvasHeight && x.WidthInMm == this.CanvasWidth);
        SelectedPresetCanvasSize = presetExists ?? CustomPresetCanvasSize;
    }

    /// <summary>
    /// Uses the same matching as OnCanvasWidthChanged, so editing either field leads to the same
    /// selection.
    /// </summary>
    public void OnCanvasHeightChanged()
    {
        var presetExists = this.PresetCanvasSizes.FirstOrDefault(x => x.HeightInMm == this.CanvasHeight && x.WidthInMm == this.CanvasWidth);
        SelectedPresetCanvasSize = presetExists ?? CustomPresetCanvasSize;
    }

    private void SetPresetCanvasSizes()
    {
        // The custom item starts at 297 × 210 mm. Each display name comes from GetString2 with an
        // English fallback.
        this.CustomPresetCanvasSize = new MaterialSizeItem(key: "custom",
            widthInMm: 297, heightInMm: 210, displayName: _i18n.GetString2(LanguageKeys.crafting_project_material_size_custom, "Custom"));
        this.PresetCanvasSizes = new MaterialSizeItem[]
        {
            this.CustomPresetCanvasSize,
            new MaterialSizeItem(key: "12-inch-by-24-inch",
                widthInMm: 304.8f, heightInMm: 609.6f, displayName: _i18n.GetString2(LanguageKeys.crafting_project_material_size_12_inch_by_24_inch, "12” x 24”")),
            new MaterialSizeItem(key: "24-inch-by-12-inch",
                widthInMm: 609.6f, heightInMm: 304.8f, displayName: _i18n.GetString2(LanguageKeys.crafting_project_material_size_24_inch_by_12_inch, "24” x 12”")),
            new MaterialSizeItem(key: "12-inch-by-12-inch",
                widthInMm: 304.8f, heightInMm: 304.8f, displayName: _i18n.GetString2(LanguageKeys.crafting_project_material_size_12_inch_by_12_inch, "12\" x 12\"")),
            new MaterialSizeItem(key: "24-inch-by-24-inch",
                widthInMm: 609.6f, heightInMm: 609.6f, displayName: _i18n.GetString2(LanguageKeys.crafting_project_material_size_24_inch_by_24_inch, "24” x 24”")),
            new MaterialSizeItem(key: "18-inch-by-21-inch",
                widthInMm: 457.2f, heightInMm: 533.4f, displayName: _i18n.GetString2(LanguageKeys.crafting_project_material_size_18_inch_by_21_inch, "18\" x 21\" (Fat Quarter)")),
            new MaterialSizeItem(key: "letter-portrait",
                widthInMm: 279.4f, heightInMm: 215.9f, displayName: _i18n.GetString2(LanguageKeys.crafting_project_material_size_letter_portrait, "Letter - Portrait")),
            new MaterialSizeItem(key: "letter-landscape",
                widthInMm: 215.9f, heightInMm: 279.4f, displayName: _i18n.GetString2(LanguageKeys.crafting_project_material_size_letter_landscape, "Letter - Landscape")),
            new MaterialSizeItem(key: "legal-portrait",
                widthInMm: 355.6f, heightInMm: 215.9f, displayName: _i18n.GetString2(LanguageKeys.crafting_project_material_size_legal_portrait, "Legal - Portrait")),
            new MaterialSizeItem(key: "legal-landscape",
                widthInMm: 215.9f, heightInMm: 355.6f, displayName: _i18n.GetString2(LanguageKeys.crafting_project_material_size_legal_landscape, "Legal - Landscape")),
            new MaterialSizeItem(key: "tabloid-portrait",
                widthInMm: 431.8f, heightInMm: 279.4f, displayName: _i18n.GetString2(LanguageKeys.crafting_project_material_size_tabloid_portrait, "Tabloid - Portrait")),
            new MaterialSizeItem(key: "tabloid-landscape",
                widthInMm: 279.4f, heightInMm: 431.8f, displayName: _i18n.GetString2(LanguageKeys.crafting_project_material_size_tabloid_landscape, "Tabloid - Landscape")),
            new MaterialSizeItem(key: "a3-portrait",
                widthInMm: 420, heightInMm: 297, displayName: _i18n.GetString2(LanguageKeys.crafting_project_material_size_a3_portrait, "A3 - Portrait")),
            new MaterialSizeItem(key: "a3-landscape",
                widthInMm: 297, heightInMm: 420, displayName: _i18n.GetString2(LanguageKeys.crafting_project_material_size_a3_landscape, "A3 - Landscape")),
            new MaterialSizeItem(key: "a4-portrait",
                widthInMm: 297, heightInMm: 210, displayName: _i18n.GetString2(LanguageKeys.crafting_project_material_size_a4_portrait, "A4 - Portrait")),
            new MaterialSizeItem(key: "a4-landscape",
                widthInMm: 210, heightInMm: 297, displayName: _i18n.GetString2(LanguageKeys.crafting_project_material_size_a4_landscape, "A4 - Landscape")),
            new MaterialSizeItem(key: "a5-portrait",
                widthInMm: 210, heightInMm: 148, displayName: _i18n.GetString2(LanguageKeys.crafting_project_material_size_a5_portrait, "A5 - Portrait")),
            new MaterialSizeItem(key: "a5-landscape",
                widthInMm: 148, heightInMm: 210, displayName: _i18n.GetString2(LanguageKeys.crafting_project_material_size_a5_landscape, "A5 - Landscape")),
        };
        // Sets the starting selection and size. First throws if no item has the "letter-portrait"
        // key, so that key must stay in the list.
        this.SelectedPresetCanvasSize = this.PresetCanvasSizes.First(x => x.Key == "letter-portrait");
        this.CanvasWidth = this.SelectedPresetCanvasSize.WidthInMm;
        this.CanvasHeight = this.SelectedPresetCanvasSize.HeightInMm;
    }
}
