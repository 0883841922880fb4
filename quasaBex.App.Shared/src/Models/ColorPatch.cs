using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace quasaBex.App.Shared.Models;

public enum ColorPickMode
{
    Normal,
    AppBackground,
    AppPrimarySwap,
    ProjectBackground,
    ProjectPrimarySwap,
    Cancel
}

/// <summary>
/// One colour cell of the picker; IsSelected drives its selection frame.
/// </summary>
public partial class ColorPatch : ObservableObject
{
    [ObservableProperty]
    private Color _color;

    [ObservableProperty]
    private bool _isSelected;

    public ColorPickMode? PickMode { get; set; }
}

public class ColorPatchRow
{
    public ObservableCollection<ColorPatch> Patches { get; set; } = new();
}

/// <summary>
/// Sent through WeakReferenceMessenger when the picker closes (Mode Cancel) or a colour is chosen.
/// </summary>
public class ColorPickerResult
{
    public ColorPatch ColorPatch { get; set; }
    public ColorPickMode Mode { get; set; }
}
