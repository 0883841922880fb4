/*
 * Backs a modal where the user picks a canvas size in millimetres, either from a fixed list of
 * presets or by typing a width and height. The constructor builds the preset list and starts on
 * the "letter-portrait" entry, copying its size into CanvasWidth and CanvasHeight. Picking a
 * preset copies its size into the two fields. Editing a field looks for a preset with exactly that
 * width and height, and falls back to the shared custom entry. Apply closes the modal and returns
 * a NewProjectSize; Close sends "CancelAction" and closes with no result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Cyvarix.Crafting.Utility;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Services;

namespace Cyvarix.Crafting.ViewModels;

public class CraftingEmptyCanvasViewModel : BindableBaseEx
{
    /// <summary>
    /// Stores the services, then builds the presets. SetPresetCanvasSizes must run after _i18n is
    /// assigned, because it fetches every preset label through it.
    /// </summary>
    public CraftingEmptyCanvasViewModel(INavigationService navigation, IPreferences preferences,
        ICraftingLastUsedColors lastUsedColors, II18n i18n) : base(navigation)
    {
        _preferences = preferences;
        this._i18n = i18n;
        this._lastUsedColors = lastUsedColors;
        this.SetPresetCanvasSizes();
    }

    private readonly IPreferences _preferences;
    private readonly II18n _i18n;
    private readonly ICraftingLastUsedColors _lastUsedColors;
    /// <summary>
    /// Array order matters: the size lookups in OnCanvasWidthChanged and OnCanvasHeightChanged
    /// return the first match.
    /// </summary>
    public ICollection<MaterialSizeItem> PresetCanvasSizes { get; set; }
    /// <summary>
    /// The same instance is both the first list item and the fallback selection, so a custom
    /// selection is the list's own item.
    /// </summary>
    private MaterialSizeItem CustomPresetCanvasSize;

    private MaterialSizeItem _selectedPresetCanvasSize;

    /// <summary>
    /// The setter only raises the change; the width and height are copied from the preset by the
    /// SelectedCanvasSizeChanged command, not here.
    /// </summary>
    public MaterialSizeItem SelectedPresetCanvasSize
    {
        get => this._selectedPresetCanvasSize;
        set => this.SetProperty(ref this._selectedPresetCanvasSize, value);
    }

    private float _canvasWidth;

    /// <summary>
    /// Millimetres, passed out as WidthInMm on Apply. Setting it does not reselect a preset;
    /// OnCanvasWidthChanged must be called for that.
    /// </summary>
    public float CanvasWidth
    {
        get => this._canvasWidth;
        set => this.SetProperty(ref this._canvasWidth, value);
    }

    private float _canvasHeight;

    public float CanvasHeight
    {
        get => this._canvasHeight;
        set => this.SetProperty(ref this._canvasHeight, value);
    }

    private const string CraftingUnitsKey = "unit_Crafting";

    /// <summary>
    /// Read from preferences on every get, with "mm" as the default when unset; only the exact
    /// string "mm" gives Metric, any other stored value gives Imperial.
    /// </summary>
    public MeasurementUnitsEnum MeasurementUnits
    {
        get
        {
            string unitSaved = this._preferences.Get(CraftingEmptyCanvasViewModel.CraftingUnitsKey, "mm");
            return unitSaved == "mm" ? MeasurementUnitsEnum.Metric : MeasurementUnitsEnum.Imperial;
        }
    }

    /// <summary>
    /// Each get builds a new command object.
    /// </summary>
    public ICommand SelectedCanvasSizeChanged => new Command(this.OnCanvasSizeChanged);
    public IAsyncRelayCommand CloseCommand => new AsyncRelayCommand(() => this.OnCloseAsync());
    public IAsyncRelayCommand ApplyCommand => new AsyncRelayCommand(() => this.OnApplyAsync());

    private void OnToggleHelpMode()
    {
        this.IsInHelpMode = !this.IsInHelpMode;
    }

    private async Task OnCloseAsync()
    {
        // Sent before the modal is popped.
        WeakReferenceMessenger.Default.Send("CancelAction");
        await this._navigation.PopModalAsync();
    }

    private Task OnApplyAsync()
    {
        // A second tap caught as a double click returns at once, so the modal is not popped twice.
        if (ClickHandler.Instance.IsDoubleClick())
            return Task.CompletedTask;
        
        // Tells listeners a navigation has begun before the pop is queued.
        WeakReferenceMessenger.Default.Send<NavigationMessage>(new NavigationMessage
        {
            NavigationInProgress = true,
        });
        
        // The pop runs on the main thread, and CanvasWidth and CanvasHeight are read when that
        // delegate runs, not when the command fired.
        return Task.Run(async () =>
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // The receiving page must read the result under the same "NewProjectSize" key.
                await this._navigation.PopModalAsync(new Dictionary<string, object>
                {
                    {
                        "NewProjectSize", new NewProjectSize
                        {
                            WidthInMm = this.CanvasWidth,
                            HeightInMm = this.CanvasHeight
                        }
                    }
                });
            });
        });
    }

    private void OnCanvasSizeChanged()
    {
        // Needs a non-null selection, or this throws NullReferenceException. Choosing the custom
        // entry resets both fields to its 297 x 210.
        this.CanvasWidth = this.SelectedPresetCanvasSize.WidthInMm;
        this.CanvasHeight = this.SelectedPresetCanvasSize.HeightInMm;
    }

    public void OnCanvasWidthChanged()
    {
        // Exact float match on both sizes, first hit in array order. For example, 304.8 x 609.6
        // gives "12-inch-by-24-inch", and swapping the two values gives "24-inch-by-12-inch".
        // Because the custom entry comes first with 297 x 210, those values select it rather than
        // "a4-portrait".
        var preset = this.PresetCanvasSizes.FirstOrDefault(x =>
            x.HeightInMm == this.CanvasHeight
            && x.WidthInMm == this.CanvasWidth);
        // With no match, the custom entry is selected; its own stored size stays 297 x 210 and is
        // not updated to the typed values.
        this.SelectedPresetCanvasSize = preset ?? this.CustomPresetCanvasSize;
    }

    public void OnCanvasHeightChanged()
    {
        // Same lookup as the width handler, so either field edit reselects from both current
        // values.
        var preset = this.PresetCanvasSizes.FirstOrDefault(x =>
            x.HeightInMm == this.CanvasHeight
            && x.WidthInMm == this.CanvasWidth);
        this.SelectedPresetCanvasSize = preset ?? this.CustomPresetCanvasSize;
    }

    private void SetPresetCanvasSizes()
    {
        // The custom entry starts at 297 x 210 mm, and its label is localized with "Custom" as the
        // fallback text.
        this.CustomPresetCanvasSize = new MaterialSizeItem(
            "custom",
            297, 210,
            this._i18n.GetString2(LanguageKeys.crafting_project_material_size_custom, "Custom"));

        // Inch presets are stored in millimetres at 25.4 mm per inch, for example 12 in → 304.8
        // and 21 in → 533.4.
        this.PresetCanvasSizes = new[]
        {
            this.CustomPresetCanvasSize,
            new MaterialSizeItem(
                "12-inch-by-24-inch",
                304.8f, 609.6f,
                this._i18n.GetString2(LanguageKeys.crafting_project_material_size_12_inch_by_24_inch, "12” x 24”")),
            new MaterialSizeItem(
                "24-inch-by-12-inch",
                609.6f, 304.8f,
                this._i18n.GetString2(LanguageKeys.crafting_project_material_size_24_inch_by_12_inch, "24” x 12”")),
            new MaterialSizeItem(
                "12-inch-by-12-inch",
                304.8f, 304.8f,
                this._i18n.GetString2(LanguageKeys.crafting_project_material_size_12_inch_by_12_inch, "12\" x 12\"")),
            new MaterialSizeItem(
                "24-inch-by-24-inch",
                609.6f, 609.6f,
                this._i18n.GetString2(LanguageKeys.crafting_project_material_size_24_inch_by_24_inch, "24” x 24”")),
            new MaterialSizeItem(
                "18-inch-by-21-inch",
                457.2f, 533.4f,
                this._i18n.GetString2(LanguageKeys.crafting_project_material_size_18_inch_by_21_inch,
                    "18\" x 21\" (Fat Quarter)")),
            new MaterialSizeItem(
                "letter-portrait",
                279.4f, 215.9f,
                this._i18n.GetString2(LanguageKeys.crafting_project_material_size_letter_portrait, "Letter - Portrait")),
            new MaterialSizeItem(
                "letter-landscape",
                215.9f, 279.4f,
                this._i18n.GetString2(LanguageKeys.crafting_project_material_size_letter_landscape, "Letter - Landscape")),

            new MaterialSizeItem(
                "legal-portrait",
                355.6f, 215.9f,
                this._i18n.GetString2(LanguageKeys.crafting_project_material_size_legal_portrait, "Legal - Portrait")),
            new MaterialSizeItem(
                "legal-landscape",
                215.9f, 355.6f,
                this._i18n.GetString2(LanguageKeys.crafting_project_material_size_legal_landscape, "Legal - Landscape")),

            new MaterialSizeItem(
                "tabloid-portrait",
                431.8f, 279.4f,
                this._i18n.GetString2(LanguageKeys.crafting_project_material_size_tabloid_portrait,
                    "Tabloid - Portrait")),
            new MaterialSizeItem(
                "tabloid-landscape",
                279.4f, 431.8f,
                this._i18n.GetString2(LanguageKeys.crafting_project_material_size_tabloid_landscape,
                    "Tabloid - Landscape")),

            new MaterialSizeItem(
                "a3-portrait",
                420, 297,
                this._i18n.GetString2(LanguageKeys.crafting_project_material_size_a3_portrait, "A3 - Portrait")),
            new MaterialSizeItem(
                "a3-landscape",
                297, 420,
                this._i18n.GetString2(LanguageKeys.crafting_project_material_size_a3_landscape, "A3 - Landscape")),

            new MaterialSizeItem(
                "a4-portrait",
                297, 210,
                this._i18n.GetString2(LanguageKeys.crafting_project_material_size_a4_portrait, "A4 - Portrait")),
            new MaterialSizeItem(
                "a4-landscape",
                210, 297,
                this._i18n.GetString2(LanguageKeys.crafting_project_material_size_a4_landscape, "A4 - Landscape")),

            new MaterialSizeItem(
                "a5-portrait",
                210, 148,
                this._i18n.GetString2(LanguageKeys.crafting_project_material_size_a5_portrait, "A5 - Portrait")),
            new MaterialSizeItem(
                "a5-landscape",
                148, 210,
                this._i18n.GetString2(LanguageKeys.crafting_project_material_size_a5_landscape, "A5 - Landscape"))
        };

        // First throws InvalidOperationException if no entry has this key, so the key must stay in
        // the list.
        this.SelectedPresetCanvasSize = this.PresetCanvasSizes.First(x => x.Key == "letter-portrait");
        // Copies the starting size the same way OnCanvasSizeChanged does.
        this.CanvasWidth = this.SelectedPresetCanvasSize.WidthInMm;
        this.CanvasHeight = this.SelectedPresetCanvasSize.HeightInMm;
    }
}
