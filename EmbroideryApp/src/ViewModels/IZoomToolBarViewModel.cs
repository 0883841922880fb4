/*
 * Internal contract for a view model that supplies the zoom toolbar items and handles picks from
 * them.
 */
using System.Collections.Generic;
using System.Windows.Input;
using EmbroideryApp.Models;

namespace EmbroideryApp.ViewModels
{
    internal interface IZoomToolBarViewModel
    {
        ICollection<ToolbarItems> ZoomToolbarItemSource { get; }

        ICommand ZoomToolbarSelectedItemCommand { get; }
    }
}
