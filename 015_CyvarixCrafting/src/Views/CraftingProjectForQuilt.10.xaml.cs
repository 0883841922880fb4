using Cyvarix.Crafting.Core;
using Cyvarix.Crafting.Utilities;
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Controls.Xaml;

namespace Cyvarix.Crafting.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CraftingProjectForQuilt : ContentPage, ITouchCanvasViewHandlerDelegate
{
    public BindableProperty ProjectViewModelProperty = BindableProperty.Create(nameof(ProjectViewModel), typeof(ProjectViewModel), typeof(CraftingProject), null, BindingMode.OneWay);

    public CraftingProjectForQuilt()
    {
        // Builds the controls declared in this page's XAML; fields for named elements stay null
        // until it runs.
        InitializeComponent();
    }
}
