/*
 * Exposes the top-left bar's read-only item collection and the command bound to selecting one of
 * its items.
 */
using Cyvarix.Crafting.Models;
using System.Collections.Generic;

namespace Cyvarix.Crafting.ViewModels;

public interface ITopLeftBarViewModel
{
    System.Collections.Generic.ICollection<Cyvarix.Crafting.Models.ToolbarItems> TopLeftBarItemSource { get; }
    System.Windows.Input.ICommand TopLeftBarSelectedCommand { get; }
}
