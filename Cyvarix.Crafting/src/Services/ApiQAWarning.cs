/*
 * Shows a one-time "Using QA APIs" alert on the main thread and returns true on every call.
 */
using quasaBex.App.Shared.Services;

namespace Cyvarix.Crafting.Services
{
    internal static class ApiQAWarning
    {
        /// <summary>
        /// Static and shared by all callers. It is set before the alert is queued, so repeat calls
        /// return at once even if the alert has not appeared yet.
        /// </summary>
        internal static bool _hasShownWarningFlag = false;
        internal static bool ShowQAWarningOnce()
        {
            if (_hasShownWarningFlag)
                return true;

            _hasShownWarningFlag = true;

            // Because constructor may be called from any thread,
            // need to use BeginInvokeOnMainThread here
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.Handler.MauiContext.Services.GetService<IPageDialogService>()
                             .DisplayAlertAsync("Using QA APIs!", "Do not release this version!", "OK");
            });

            return true;
        }
    }
}
