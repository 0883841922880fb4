using System.Windows.Input;

namespace Cyvarix.Crafting.ViewModels;

// Interface extensions of IHelpViewModel will be scanned and the HelpCommand will be added to the view's CommandItemSource entries that have input source type isHelpTypeCommand
// The CommandItemSource must pass "default" as its CommandParameter
public interface IHelpViewModel
{
    ICommand HelpCommand { get; }
    
    /// <summary>
    /// This is a writable flag beside the read-only HelpCommand.
    /// </summary>
    bool IsHelpModeActivated { get; set; }
}
