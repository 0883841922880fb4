/*
 * Creates the recent-files preview control and builds its component tree on construction.
 */
using Microsoft.Maui.Controls;

namespace EmbroideryApp.Views.Controls.VaultLibrary;

public partial class RecentFilesPreview : ContentView
{
    public RecentFilesPreview()
	{
		InitializeComponent();
	}
}
