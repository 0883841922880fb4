/*
 * Backs a modal for choosing a mat size. Initialize fills the mat collection with four fixed mats,
 * labelled with localized text and, in metric mode, millimetre sizes, then selects the first. Once
 * the list is filled, OnNavigatedTo can switch the selection to the mat whose key arrives under
 * ForFillMatSelection, and it records a requester id. Every selection change goes through
 * OnCraftingMatChanged, which keeps the IsSelected flags, the icon and the label in step. Apply
 * closes the modal and returns the chosen mat's key under ForCapturingKey; Close pops it without
 * that key.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Services;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.Views.PrepareProject;
using Cyvarix.Crafting.Models;

namespace Cyvarix.Crafting.ViewModels;

public class PrepareCaptureViewModel : BindableBaseEx, INavigationParameterReceiver
{
    public ICollection<CraftingProjectMatItem> CraftingMatItems { get; set; }

    /// <summary>
    /// This is a public field, not a property; the constructor points CraftingMatItems at this same
    /// instance, so items added here appear under both names and raise collection-changed events
    /// for bindings.
    /// </summary>
    public ObservableCollection<CraftingProjectMatItem> FilteredCraftingMatItems = new();

    private readonly IPreferences _preferences;
    private readonly Cyvarix.Crafting.Services.II18n _i18n;

    private CraftingProjectMatItem _selectedCraftingMat;

    public static string _selectedMat;
    /// <summary>
    /// Because this field is static, the last requester id received from the "KEY_CAPTURE"
    /// parameter is shared by every instance.
    /// </summary>
    public static string _requesterId;

    public CraftingProjectMatItem SelectedCraftingMat
    {
        get => _selectedCraftingMat;
        set => SetProperty(ref _selectedCraftingMat, value);
    }

    private string _craftingProjectMatIcon;
    public string CraftingProjectMatIcon
    {
        get => _craftingProjectMatIcon;
        set => SetProperty(ref _craftingProjectMatIcon, value);
    }

    private string _craftingProjectMat;
    public string CraftingProjectMat
    {
        get => _craftingProjectMat;
        set => SetProperty(ref _craftingProjectMat, value);
    }

    private const string CraftingUnitsKey = "unit_Crafting";

    /// <summary>
    /// The preference is read on every access: the stored value defaults to "mm", so with nothing
    /// saved the units are Metric, and any other stored string gives Imperial.
    /// </summary>
    public MeasurementUnitsEnum MeasurementUnits =>
        _preferences.Get(CraftingUnitsKey, "mm") == "mm"
            ? MeasurementUnitsEnum.Metric
            : MeasurementUnitsEnum.Imperial;

    public static readonly string ForCapturingKey = "PrepareProjectForCapturing";
    public static readonly string ForFillMatSelection = "ForFillMatSelection";
    public PrepareCaptureViewModel(INavigationService navigation, IPreferences preferences, Cyvarix.Crafting.Services.II18n i18n) : base(navigation)
    {
        _preferences = preferences;
        _i18n = i18n;
        CraftingMatItems = FilteredCraftingMatItems;
    }

    public void Initialize()
    {
        try
        {
            _navigation.GetParameters();

            // This is read once here, so the millimetre labels reflect the unit preference at the
            // moment Initialize runs; in Imperial mode every metricText is left blank.
            var isMetric = MeasurementUnits == MeasurementUnitsEnum.Metric;

            // Heights and widths are in millimetres: 12 in × 25.4 = 304.8 and 24 in × 25.4 =
            // 609.6, which round to the 305 and 610 shown in the metric labels.
            var itemList = new List<CraftingProjectMatItem>
            {
                new CraftingProjectMatItem(
                    key: "24-inch-by-12-inch-landscape",
                    height: 304.8f,
                    width: 609.6f,
                    matIcon: FontIcons.Label_mat_24x12_ls,
                    matImage: "Mat_24x12_Ls",
                    text: _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_24_inch_landscape, "12\" x 24\" Landscape"),
                    metricText: isMetric ? "(305 x 610mm)" : ""
                ),
                new CraftingProjectMatItem(
                    key: "24-inch-by-12-inch-portrait",
                    height: 609.6f,
                    width: 304.8f,
                    matIcon: FontIcons.Label_mat_24x12_pt,
                    matImage: "Mat_24x12_Pt",
                    text: _i18n.GetString2(LanguageKeys.crafting_project_mat_24_inch_by_12_inch_portrait, "24\" x 12\" Portrait"),
                    metricText: isMetric ? "(610 x 305mm)" : ""
                ),
                new CraftingProjectMatItem(
                    key: "12-inch-by-12-inch",
                    height: 304.8f,
                    width: 304.8f,
                    matIcon: FontIcons.Label_mat_12x12,
                    matImage: "Mat_12x12",
                    text: _i18n.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_12_inch, "12\" x 12\""),
                    metricText: isMetric ? "(305 x 305mm)" : ""
                ),
                new CraftingProjectMatItem(
                    key: "24-inch-by-24",
                    height: 609.6f,
                    width: 609.6f,
                    matIcon: FontIcons.Label_mat_24x24,
                    matImage: "Mat_24x24",
                    text: _i18n.GetString2(LanguageKeys.crafting_project_mat_24_inch_by_24_inch, "24\" x 24\""),
                    metricText: isMetric ? "(610 x 610mm)" : ""
                )
            };

            foreach (var item in itemList)
            {
                FilteredCraftingMatItems.Add(item);
            }

            CraftingMatItems = FilteredCraftingMatItems;

            // The first mat, the 24-inch-by-12-inch-landscape entry, is selected through
            // OnCraftingMatChanged, which also sets its IsSelected flag and fills the icon and
            // label properties.
            if (CraftingMatItems.Count > 0)
            {
                SelectedCraftingMat = CraftingMatItems.FirstOrDefault();
                OnCraftingMatChanged(SelectedCraftingMat);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("xception in PrepareCapture Initialize " + ex.Message);
        }
    }

    /// <summary>
    /// Each of these getters builds a new Command object on every read.
    /// </summary>
    public ICommand CraftingMatChanged => new Command<CraftingProjectMatItem>(OnCraftingMatChanged);
    public ICommand ClosePrepareCaptureCommand => new Command(OnClosePrepareCapture);
    public ICommand ApplyPrepareCaptureCommand => new Command(OnApplyPrepareCapture);

    /// <summary>
    /// Items are matched by display Text rather than by key, so two mats with the same text would
    /// both be flagged; matItem must not be null, because its Text and CraftingMat are read.
    /// </summary>
    private void OnCraftingMatChanged(CraftingProjectMatItem matItem)
    {
        foreach (var item in CraftingMatItems)
        {
            item.IsSelected = item.Text == matItem.Text;
        }

        SelectedCraftingMat = matItem;
        CraftingProjectMatIcon = SelectedCraftingMat.CraftingMat.MatIcon;
        CraftingProjectMat = SelectedCraftingMat.CraftingMat.Text;
    }

    private void OnClosePrepareCapture()
    {
        if (ClickHandler.Instance.IsDoubleClick())
        {
            return;
        }

        _navigation.PopModalAsync(new Dictionary<string, object> { { "", "" } });
    }

    private void OnApplyPrepareCapture()
    {
        try
        {
            if (ClickHandler.Instance.IsDoubleClick())
            {
                return;
            }

            // Only the mat's key is sent back, under ForCapturingKey; if no mat is selected, the
            // resulting exception is caught below and only written to the console.
            _navigation.PopModalAsync(new Dictionary<string, object> { { ForCapturingKey, SelectedCraftingMat.CraftingMat.Key } });
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception in OnApplyPrepareCapture: " + ex.Message);
        }
    }

    /// <summary>
    /// This is an explicit implementation, so it can only be reached through the
    /// INavigationParameterReceiver interface; the work is synchronous, so it returns an already
    /// completed task.
    /// </summary>
    Task INavigationParameterReceiver.OnNavigatedTo(Dictionary<string, object> parameters)
    {
        if (parameters.ContainsKey(ForFillMatSelection))
        {
            // Pre-select the mat from project settings
            var preFillMat = (string)parameters[ForFillMatSelection];
            // An empty key, an empty list or a key that matches no mat leaves the current
            // selection unchanged; the cast above throws if the value is not a string.
            if (!string.IsNullOrEmpty(preFillMat) && CraftingMatItems.Count > 0)
            {
                var matchingMat = CraftingMatItems.FirstOrDefault(m => m.CraftingMat.Key == preFillMat);
                if (matchingMat != null)
                {
                    SelectedCraftingMat = matchingMat;
                    OnCraftingMatChanged(SelectedCraftingMat);
                }
            }
        }

        if (parameters.ContainsKey("KEY_CAPTURE"))
        {
            _requesterId = (string)parameters["KEY_CAPTURE"];
        }

        return Task.CompletedTask;
    }
}
