/*
 * Content page that shows its XAML layout, bound to the view model it is given.
 */
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Controls;

namespace Cyvarix.Crafting.Views;

public partial class CantFindMachinePopupPage : ContentPage
{
	public CantFindMachinePopupPage(CantFindMachinePopupPageViewModel vm)
	{
		InitializeComponent();
		BindingContext = vm;
	}
}
