namespace Cyvarix.Crafting.Views.Controls.VaultLibrary;
/// <summary>
/// The <see cref="RecentFilesPreview"/> class is a content view that is used to display the recently opened files in the library view.
/// </summary>
public partial class RecentFilesPreview : ContentView
{
	/// <summary>
	/// The <see cref="RecentFilesPreview"/> class is a content view that is used to display the recently opened files in the library view.
	/// </summary>
	public RecentFilesPreview()
	{
        // Initialize component
        InitializeComponent();

    }
}
