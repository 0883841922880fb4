using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;

namespace quasaBex.App.Shared.Services
{
    /// <summary>
    /// DisplayAlertAsync run on the main thread, for callers on background threads.
    /// </summary>
    public static class PageDialogServiceExtensions
    {
        /// <summary>
        /// The returned task completes when the alert is dismissed, not merely when it has been
        /// queued on the main thread.
        /// </summary>
        public static Task DisplayAlertOnMainThreadAsync(this IPageDialogService dialog, string title, string message, string cancelButton)
            => MainThread.InvokeOnMainThreadAsync(() => dialog.DisplayAlertAsync(title, message, cancelButton));

        /// <summary>
        /// The result is true when the accept button is pressed.
        /// </summary>
        public static Task<bool> DisplayAlertOnMainThreadAsync(this IPageDialogService dialog, string title, string message, string acceptButton, string cancelButton)
            => MainThread.InvokeOnMainThreadAsync(() => dialog.DisplayAlertAsync(title, message, acceptButton, cancelButton));
    }
}
