/*
 * Holds a name plus an IsSelected flag that raises property-changed notifications only when its
 * value changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Cyvarix.Crafting.ViewModels;

public class SSIDEntry : ObservableObject
{
    private bool _isSelected;
    
    public string Name { get; set; }
    
    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }
}
