/*
 * Holds settable flags about quitting, such as unsaved changes or a running print-and-cut, with no
 * logic of its own.
 */
namespace Cyvarix.Crafting.Services
{
    public class QuitConfirmationService : IQuitConfirmationService
    {
        public bool HasUnsavedChanges { get; set; }
        public bool CheckIfUserPressedCloseButton { get; set; }
        public bool BringToFrontFromDock { get; set; }
        public bool IsPrintAndCutInProgress { get; set; }
        public bool AppExitWithoutAutoSave { get; set; }
    }
}
