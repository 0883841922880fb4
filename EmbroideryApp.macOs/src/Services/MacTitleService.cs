/*
 * Shows a title on the app's main window; when no window is main the call does nothing, and a null
 * title shows as an empty one.
 */
using AppKit;
using EmbroideryApp.Services;
using EmbroideryApp.macOs.CustomControls;

namespace EmbroideryApp.macOs.Services
{
    public class MacTitleService : IWindowsToolbarTitleService
    {
        public void SetTitle(string title)
        {
            var window = NSApplication.SharedApplication.MainWindow;
            if (window != null)
            {
                window.Title = title ?? "";
                window.TitleVisibility = NSWindowTitleVisibility.Visible;
            }
        }
    }
}
