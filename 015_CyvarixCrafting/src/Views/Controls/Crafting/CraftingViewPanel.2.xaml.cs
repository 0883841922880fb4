using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Helpers;
using Cyvarix.Crafting.ServiceInterfaces;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views.Controls.Canvas.Templates;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using System.ComponentModel.DataAnnotations;

namespace Cyvarix.Crafting.Views.Controls.Crafting;

#pragma warning disable CS8602
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CraftingViewPanel : ContentView
{
    /// <summary>
    /// Code-behind for the canvas settings panel; the layout and bindings are defined in the paired
    /// XAML file.
    /// </summary>
    public CraftingViewPanel()
    {
        // Builds the XAML-defined controls; named elements stay null until this call completes.
        InitializeComponent();
    }
}
