/*
 * Internal contract exposing read-only zoom toolbar items and the command bound to their
 * selection.
 */
using Cyvarix.Crafting.Models;
using System.Collections.Generic;

namespace Cyvarix.Crafting.ViewModels;

internal interface IZoomToolBarViewModel
{
    public ICollection<ToolbarItems> ZoomToolbarItemSource { get; }
    System.Windows.Input.ICommand ZoomToolbarSelectedItemCommand { get; }
}
