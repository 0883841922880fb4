/*
 * Wraps a crafting mat as a selectable list item whose icon and selection changes notify bound
 * views, and filters mats by width against a chosen machine size.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using EmbroideryApp.Services;

namespace EmbroideryApp.Views.PrepareProject;

public class CraftingProjectMatItem : ObservableObject
{
    private string _matIcon;
    private bool _isSelected;

    public ViewModels.CraftingMatItem CraftingMat { get; set; }

    public CraftingProjectMatItem(string key, float height, float width, string matIcon, string matImage, string text, string metricText)
    {
        // The inner mat record gets the key, both dimensions, icon, image and text, while
        // MetricText is kept only on this item.
        CraftingMat = new(key, height, width, matIcon, matImage, text);

        MatIcon = matIcon;
        Text = text;
        MetricText = metricText;
    }

    public string MatIcon
    {
        get => _matIcon;
        set => SetProperty(ref _matIcon, value);
    }

    public string Text { get; set; }
    public string MetricText { get; set; }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    /// <summary>
    /// Only the mat's width is compared, never its height, and Any accepts every mat.
    /// </summary>
    public bool FitsMachineSize(CraftingMachineSize machineSize)
    {
        if (machineSize is CraftingMachineSize.Any)
        {
            return true;
        }

        // 304.8 mm is 12 inches and doubled it is 24 inches, so a 400 mm wide mat fits _24inch but
        // not _12inch.
        float maxMatWidth = 304.8f;
        if (machineSize == CraftingMachineSize._12inch && CraftingMat.WidthInMm <= maxMatWidth)
        {
            return true;
        }

        maxMatWidth *= 2;
        if (machineSize == CraftingMachineSize._24inch && CraftingMat.WidthInMm <= maxMatWidth)
        {
            return true;
        }

        return false;
    }
}
