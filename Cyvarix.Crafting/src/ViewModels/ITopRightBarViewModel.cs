/*
 * Exposes a settable top-right bar item collection and its selection command for binding.
 */
using Cyvarix.Crafting.Models;
using System.Collections.Generic;

namespace Cyvarix.Crafting.ViewModels;

public interface ITopRightBarViewModel
{
    public ICollection<ToolbarItems> TopRightBarItemSource { get; set; }
    System.Windows.Input.ICommand TopRightBarSelectedCommand { get; }
}
