/*
 * Code-behind for a XAML content view; it adds no behaviour beyond loading its markup-defined
 * layout.
 */
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Controls.Xaml;
using System.Runtime.CompilerServices;

namespace Cyvarix.Crafting.Views.InsertImageWizard;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class InsertImageCreateCutBorderpage : ContentView
{
	public InsertImageCreateCutBorderpage()
	{
		// Loads the XAML-defined layout, so named elements stay null until this call has run.
		InitializeComponent();
	}
}
