/*
 * Builds this MAUI page's XAML layout and binds it to the view model passed into its constructor.
 */
namespace Cyvarix.Crafting.Views;

public partial class FinalDeleteAccountConfirmationPopup : global::Microsoft.Maui.Controls.ContentPage
{
	/// <summary>
	/// The XAML layout is built first, then the given view model becomes its data-binding source.
	/// </summary>
	public FinalDeleteAccountConfirmationPopup(Cyvarix.Crafting.ViewModels.FinalDeleteAccountConfirmationPopupViewModel vm) { InitializeComponent(); BindingContext = vm; }
}
