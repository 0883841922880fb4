using System.Runtime.CompilerServices;

namespace Cyvarix.Crafting.Views.PrepareProject;

public partial class PrepareProjectMaterialOption
    : ContentPage
{

    /// <summary>
    /// Sets up the page's view model with the fixed list of materials; each item pairs a display
    /// name with whether it can currently be picked.
    /// </summary>
    public PrepareProjectMaterialOption()
    {
        // BindingContext is assigned before InitializeComponent, so bindings declared in the XAML
        // resolve against this view model as they are created.
        BindingContext = new MaterialOptionViewModel()
        {
            MaterialOptions = [
                new CraftingMaterialItem("Cotton", true),
                new CraftingMaterialItem("Linen", true),
                new CraftingMaterialItem("Wool", true),
                new CraftingMaterialItem("Polyester", true),
                new CraftingMaterialItem("Denim", true),
                new CraftingMaterialItem("Silk", false),
                new CraftingMaterialItem("Velvet", true),
            ]
        };
        InitializeComponent();
    }
}
