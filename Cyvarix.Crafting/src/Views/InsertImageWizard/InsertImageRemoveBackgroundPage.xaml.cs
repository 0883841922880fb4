/*
 * A .NET MAUI content view that builds its XAML-declared layout in the constructor and attaches a
 * handler to its Loaded event, which has an empty body.
 */
using CommunityToolkit.Maui.Views;
using Cyvarix.Crafting.Views.Controls;
using Cyvarix.Crafting.Views.Modals;
using SkiaSharp;
namespace Cyvarix.Crafting.Views.InsertImageWizard;

public partial class InsertImageRemoveBackgroundPage : ContentView
{
	public InsertImageRemoveBackgroundPage()
	{
		InitializeComponent();
		Loaded += InsertImageRemoveBackgroundPage_Loaded;
	}

	/// <summary>
	/// Runs when the view is loaded into the visual tree; its empty body means loading does no
	/// extra work.
	/// </summary>
	private void InsertImageRemoveBackgroundPage_Loaded(object sender, EventArgs e)
	{
	}
}
