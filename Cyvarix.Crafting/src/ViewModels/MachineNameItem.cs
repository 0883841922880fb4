/*
 * Pairs a name string with a Services.CraftingMachinesItem and an IsSelected flag that notifies
 * bindings only when its value actually changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Cyvarix.Crafting.ViewModels;

public class MachineNameItem : ObservableObject
{
    private bool _isSelected;
    
    public string Name { get; set; }
    public Services.CraftingMachinesItem MachineItem { get; set; }
    
    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }
}
