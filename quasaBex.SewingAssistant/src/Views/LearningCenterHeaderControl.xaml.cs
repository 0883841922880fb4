/*
 * Event arguments that carry one selected TabModel, fixed when the object is built.
 */
using System;
using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Views;

public class LearningCenterTabChangedEventArgs : EventArgs
{
    public LearningCenterTabChangedEventArgs(TabModel selectedItem)
    {
        SelectedItem = selectedItem;
    }

    /// <summary>
    /// Read-only after construction; a null argument is stored as is.
    /// </summary>
    public TabModel SelectedItem { get; }
}
