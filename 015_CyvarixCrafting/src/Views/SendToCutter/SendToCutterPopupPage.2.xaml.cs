namespace Cyvarix.Crafting.Views.SendToCutter
{
    /// <summary>
    /// Interaction logic for SendToCutterPopupPage.xaml
    /// </summary>
    public partial class SendToCutterPopupPage : ContentPage
    {
        /// <summary>
        /// Static, so one cache is shared by every page instance; Dictionary is not thread-safe.
        /// </summary>
        private static Dictionary<string, WidthHeight> _widthHeightCache = new();
    }
}
