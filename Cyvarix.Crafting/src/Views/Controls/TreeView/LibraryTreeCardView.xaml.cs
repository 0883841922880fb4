/*
 * Code-behind for a library tree header card that loads its XAML, then binds to the library page
 * view model taken from the app's service container.
 */
using Cyvarix.Crafting.ViewModels.Vault_Library;
using Microsoft.Extensions.DependencyInjection;

namespace Cyvarix.Crafting.Views.Controls.TreeView;

public partial class LibraryTreeCardView : ContentView
{
	public LibraryTreeCardView()
	{
		InitializeComponent();
		// The main page must already have a handler attached, because the services are reached
		// through its MauiContext.
		BindingContext = ((Application.Current.MainPage as VisualElement).Handler.MauiContext.Services.GetService<CraftingMachineLibraryPageViewModel>());
    }
}
