using CommunityToolkit.Mvvm.ComponentModel;
using Cyvarix.Crafting.Views;

namespace Cyvarix.Crafting.Models;

/// <summary>
/// One entry of a toolbar's sub menu as SubMenuView binds it. ItemClassID holds the menu's own enum value
/// (the canvas casts it back to ESubMenuItemID).
/// </summary>
public class SubMenuItem : ObservableObject
{
    private bool _itemEnabled = true;

    public string ItemIcon { get; set; }
    public Enum ItemClassID { get; set; }
    public Color ItemColor { get; set; }
    public string ItemText { get; set; }
    public HelpView.ID HelpID { get; set; }
    public bool ItemEnabled { get => _itemEnabled; set => SetProperty(ref _itemEnabled, value); }
}
