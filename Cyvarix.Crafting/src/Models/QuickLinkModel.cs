using CommunityToolkit.Mvvm.ComponentModel;

namespace Cyvarix.Crafting.Models;

/// <summary>
/// A quick-link tile (library, vault, ...): its name and icon glyph; IsSelected marks the open one.
/// </summary>
public partial class QuickLinkModel : ObservableObject
{
    [ObservableProperty] string name;
    [ObservableProperty] string image;
    [ObservableProperty] bool isSelected;
}
