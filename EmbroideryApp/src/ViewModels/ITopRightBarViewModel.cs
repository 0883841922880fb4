/*
 * Declares the items and selection command that a view model exposes for the top-right toolbar.
 */
using System.Collections.Generic;
using System.Windows.Input;
using EmbroideryApp.Models;

namespace EmbroideryApp.ViewModels
{
    public interface ITopRightBarViewModel
    {
        #region Properties
        /// <summary>
        /// This collection is settable, so the whole collection can be swapped out rather than only
        /// edited.
        /// </summary>
        ICollection<ToolbarItems> TopRightBarItemSource { get; set; }
        #endregion

        #region Commands
        ICommand TopRightBarSelectedCommand { get; }
        #endregion
    }
}
