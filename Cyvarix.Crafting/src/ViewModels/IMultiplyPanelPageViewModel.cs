/*
 * Binds a multiply panel: the toolbar items to show, a command for picking one, and the cancel and
 * apply commands.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Cyvarix.Crafting.Models;

namespace Cyvarix.Crafting.ViewModels;

internal interface IMultiplyPanelPageViewModel
{
    ICollection<ToolbarItems> MultiplyPanelItemSource { get; }
    ICommand MultiplyPanelSelectedCommand { get; }
    ICommand CancelMultiplyCommand { get; }
    ICommand ApplyMultiplyCommand { get; }
}
