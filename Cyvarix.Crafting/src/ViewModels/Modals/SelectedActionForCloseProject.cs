/*
 * Possible outcomes when closing a project, with None as the zero default.
 */
namespace Cyvarix.Crafting.ViewModels.Modals;

public enum SelectedActionForCloseProject
{
    None,
    Save,
    CloseWithoutSaving,
    SaveWithNewName,
    Close
}
