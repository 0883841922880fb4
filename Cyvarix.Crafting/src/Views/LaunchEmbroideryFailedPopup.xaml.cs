/*
 * Page that builds its XAML layout, then binds it to the view model passed to its constructor.
 */
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.ViewModels;



namespace Cyvarix.Crafting.Views;

public partial class LaunchEmbroideryFailedPopup : ContentPage
{
	public LaunchEmbroideryFailedPopup(LaunchEmbroideryFailedPopupViewModel vm) {
		InitializeComponent();
		BindingContext = vm;
	}
}
