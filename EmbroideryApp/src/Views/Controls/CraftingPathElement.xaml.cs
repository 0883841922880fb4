/*
 * Forwards colour and thickness change events from this view's controls to the canvas page view
 * model that is read from its binding context.
 */
using EmbroideryApp.Models;
using EmbroideryApp.ViewModels;
using EmbroideryApp.Views.Controls.Crafting;
using Microsoft.Maui.Controls.Xaml;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;
namespace EmbroideryApp.Views.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CraftingPathElement : ContentView
{
    /// <summary>
    /// This is null whenever the binding context is not a CraftingMachineCanvasPageViewModel, and
    /// it always reflects the current binding context.
    /// </summary>
    private CraftingMachineCanvasPageViewModel? ViewModel => BindingContext as CraftingMachineCanvasPageViewModel;

    public CraftingPathElement()
	{
		InitializeComponent();
	}

    private void CraftingPathStrokeColorChanged(object sender, EventArgs e)
    {
        ViewModel.OnCraftingPathStrokeColorChanged();
    }

    private void CraftingPathFillColorChanged(object sender, EventArgs e)
    {
        ViewModel.OnCraftingPathFillColorChanged();
    }

    private void CraftingPathMaterialColorChanged(object sender, EventArgs e)
    {
        ViewModel.OnCraftingPathMaterialColorChanged();
    }

    private void CraftingPathThicknessChanged(object sender, EventArgs e)
    {
        // Does nothing without that view model, and passes true whenever the event carried event
        // arguments.
        ViewModel?.PathThicknessChanged(e != null);
    }
}
