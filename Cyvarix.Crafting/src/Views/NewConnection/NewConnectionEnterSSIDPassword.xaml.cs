/*
 * A XAML content view whose constructor only loads its markup-defined UI.
 */
namespace Cyvarix.Crafting.Views.NewConnection;

using CommunityToolkit.Maui.Core.Extensions;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.ViewModels;

public partial class NewConnectionEnterSSIDPassword : ContentView
{
    public NewConnectionEnterSSIDPassword()
	{
		// XAML-named elements exist only after this call.
		InitializeComponent();
	}
}
