namespace Cyvarix.Crafting.Views.Modals;

internal static class ScrollViewExtensions
{
    /// <summary>
    /// Turns vertical scrolling of the view on or off.
    /// </summary>
    public static void EnableScrolling(this ScrollView scrollView, bool enable) =>
        scrollView.Orientation = enable ? ScrollOrientation.Vertical : ScrollOrientation.Neither;
}
