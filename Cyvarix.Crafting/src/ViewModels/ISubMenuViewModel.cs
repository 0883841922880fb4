/*
 * Extends the help view model contract with submenu items and the command they invoke.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Cyvarix.Crafting.Models;

namespace Cyvarix.Crafting.ViewModels;

public interface ISubMenuViewModel : IHelpViewModel
{
    ICollection<SubMenuItem> SubMenuItemSource { get; }
    ICommand SubMenuItemCommand { get; }
}
