/*
 * Code-behind for a content view whose layout is declared in XAML.
 */
namespace EmbroideryApp.Views.NewConnection
{
  public partial class NewConnectionScanSuccessful : ContentView
  {
    public NewConnectionScanSuccessful()
    {
      // Builds the controls declared in the XAML, so they exist only after this call.
      InitializeComponent();
    }
  }
}
