using AppKit;
using EmbroideryApp.Services;

namespace EmbroideryApp.macOs.Services
{
    /// <summary>
    /// Plain flags that other code sets and reads to decide how quitting is confirmed.
    /// </summary>
    public class QuitConfirmationService : IQuitConfirmationServiceMac
    {
        public bool HasUnsavedChanges { get; set; }
        public bool BringToFrontFromDock { get; set; }
        public bool IsPrintAndCutInProgress { get; set; }
        public bool AppExitWithoutAutoSave { get; set; }
    }
}
