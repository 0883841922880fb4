/*
 * Wraps a crafting mat for a project-preparation list by building a CraftingMatItem from the same
 * inputs and exposing icon, text and selection state to bindings. FitsMachineSize compares that
 * mat's WidthInMm against a width limit for the chosen machine size.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Services;

namespace Cyvarix.Crafting.Views.PrepareProject;

public class CraftingProjectMatItem : ObservableObject
{
    public CraftingMatItem CraftingMat { get; set; }

    public CraftingProjectMatItem(string key, float height, float width, string matIcon, string matImage, string text, string metricText)
    {
        CraftingMat = new CraftingMatItem(key,height, width, matIcon, matImage, text);

        MatIcon = matIcon;
        Text = text;
        MetricText = metricText;
    }

    private string _matIcon;
    public string MatIcon
    {
        get => _matIcon;
        set => SetProperty(ref _matIcon, value);
    }

    /// <summary>
    /// Text and MetricText are plain auto-properties, so later changes raise no notification,
    /// unlike MatIcon and IsSelected.
    /// </summary>
    public string Text { get; set; }
    public string MetricText { get; set; }

    private bool _isSelected;
    public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }

    public bool FitsMachineSize(CraftingMachineSize machineSize)
    {
        // An unknown machine size accepts every mat.
        if(machineSize == CraftingMachineSize.unknown)
        {
            return true;
        }

        var threadHolderWidth = 304.8f; //12inch
        if (machineSize == CraftingMachineSize._12inch && CraftingMat.WidthInMm <= threadHolderWidth)
        {
            return true;
        }

        // The limit doubles from 304.8 to 609.6 mm, so a 400 mm mat fits a 24-inch machine but not
        // a 12-inch one.
        threadHolderWidth *= 2; //24inch
        if (machineSize == CraftingMachineSize._24inch && CraftingMat.WidthInMm <= threadHolderWidth)
        {
            return true;
        }

        // Any other size value, or a mat too wide for its size, lands here.
        return false;
    }
}
