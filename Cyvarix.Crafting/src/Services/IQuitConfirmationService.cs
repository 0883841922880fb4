/*
 * Shared flags for unsaved changes and for whether the user pressed the close button.
 */
namespace Cyvarix.Crafting.Services;

public interface IQuitConfirmationService
{
    public bool HasUnsavedChanges { get; set; }
    public bool CheckIfUserPressedCloseButton { get; set; }
}
