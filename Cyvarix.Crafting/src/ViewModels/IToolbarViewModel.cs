/*
 * Exposes a settable toolbar item collection, read-only collections for the selection, clipboard,
 * final and top-left groups, and one command that views bind for selecting an item.
 */
using Cyvarix.Crafting.Models;
using System.Collections.Generic;

namespace Cyvarix.Crafting.ViewModels;

public interface IToolbarViewModel
{
    public ICollection<ToolbarItems> ToolbarItemSource { get; set; }
    ICollection<ToolbarItems> SelectionToolgroupItemSource { get; }
    ICollection<ToolbarItems> ClipboardToolgroupItemSource { get; }
    ICollection<ToolbarItems> FinalToolgroupItemSource { get; }
    ICollection<ToolbarItems> TopLeftToolbarItemSource { get; }
    System.Windows.Input.ICommand ToolbarSelectedItemCommand { get; }
}
