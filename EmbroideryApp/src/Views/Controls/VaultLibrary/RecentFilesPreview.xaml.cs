using CommunityToolkit.Maui.Core;
using EmbroideryApp.Managers;
using EmbroideryApp.Services;
using EmbroideryApp.ViewModels;

namespace EmbroideryApp.Views.Controls.VaultLibrary;

public partial class RecentFilesPreview : ContentView
{
	public RecentFilesPreview()
	{
		// Builds the XAML-declared elements; named fields stay null until this runs.
		InitializeComponent();
	}
}
