/*
 * Declares what a view model exposes to fill the top-left toolbar and react when one of its items
 * is picked.
 */
using System.Collections.Generic;
using System.Windows.Input;
using EmbroideryApp.Models;

namespace EmbroideryApp.ViewModels;

public interface ITopLeftBarViewModel
{
    ICollection<ToolbarItems> TopLeftBarItemSource { get; }

    ICommand TopLeftBarSelectedCommand { get; }
}
