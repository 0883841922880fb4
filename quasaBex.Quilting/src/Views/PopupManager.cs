using Mopups.Pages;
using Mopups.Services;

namespace quasaBex.Quilting.Views;

/// <summary>Shows one overlay (e.g. the busy indicator) above the app.</summary>
public static class PopupManager
{
    /// <summary>
    /// Starts as an empty overlay, so Popup is never null before the first push.
    /// </summary>
    public static OverlayPopup Popup { get; private set; } = new(null);

    public static async Task PushAsync(View content)
    {
        // Each push replaces Popup, so Close on it reaches only the latest overlay.
        Popup = new OverlayPopup(content);
        await MopupService.Instance.PushAsync(Popup);
    }
}

public class OverlayPopup : PopupPage
{
    public OverlayPopup(View content) => Content = content;

    public void Close()
    {
        // Closing an overlay that is not on the popup stack does nothing.
        if (MopupService.Instance.PopupStack.Contains(this))
            _ = MopupService.Instance.RemovePageAsync(this);
    }
}
