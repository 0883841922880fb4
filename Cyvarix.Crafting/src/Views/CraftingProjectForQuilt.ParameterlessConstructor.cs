/*
 * Gives the quilt project page a parameterless constructor that builds its XAML layout.
 */
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Controls.Xaml;

namespace Cyvarix.Crafting.Views;

public partial class CraftingProjectForQuilt : ContentPage, ITouchCanvasViewHandlerDelegate
{
    /// <summary>
    /// Registers a one-way "ProjectViewModel" property holding a quilt view model, defaulting to
    /// null.
    /// </summary>
    public BindableProperty ProjectViewModelProperty = BindableProperty.Create("ProjectViewModel", typeof(CraftingProjectForQuiltViewModel), typeof(CraftingProjectForQuilt), null, BindingMode.OneWay);

    public CraftingProjectForQuilt()
    {
        // Loads the XAML-declared controls of the page.
        InitializeComponent();
    }
}
