/*
 * Carries the selected tab, and optionally a technique, with a Learning Center home change.
 */
namespace quasaBex.SewingAssistant.Views.ContentViews;

using quasaBex.SewingAssistant.Models;

public class LearningCenterHomeChangedEventArgs(TabModel selectedItem) : EventArgs
{
    public TabModel SelectedItem { get; } = selectedItem;
    public Technique? SelectedTechnique { get; }
    /// <summary>
    /// Chains to the primary constructor; with the one-argument form, SelectedTechnique stays null.
    /// </summary>
    public LearningCenterHomeChangedEventArgs(TabModel selectedItem, Technique? technique) : this(selectedItem)
    {
        SelectedTechnique = technique;
    }
}
