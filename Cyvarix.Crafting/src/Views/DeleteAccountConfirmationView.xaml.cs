/*
 * Builds the page from its XAML markup and binds it to the view model passed into its constructor.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;


using Microsoft.Maui.Controls.Xaml;


using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;

namespace Cyvarix.Crafting.Views;

public partial class DeleteAccountConfirmationView : ContentPage
{
	public DeleteAccountConfirmationView(DeleteAccountConfirmationViewModel vm)
	{
		InitializeComponent();
		// Bindings declared in the XAML resolve against this view model once it is set here.
		BindingContext = vm;
	}
}
