namespace Cyvarix.Crafting.Views.SendToCutter
{
    /// <summary>
    /// Interaction logic for SendToCutterPopupPage.xaml
    /// </summary>
    public partial class SendToCutterPopupPage : ContentPage
    {
    }
}
