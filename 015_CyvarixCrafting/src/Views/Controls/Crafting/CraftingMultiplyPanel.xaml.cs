using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Views.Modals;
using Cyvarix.Crafting.Converters;
using Cyvarix.Crafting.Views.Controls.ToolbarItems;
using Cyvarix.Crafting.Views.BottomNav;
using Microsoft.Maui.Layouts;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using quasaBex.Crafting.Document;

namespace Cyvarix.Crafting.Views.Controls.Crafting;

public partial class CraftingMultiplyPanel : ContentView
{
    /// <summary>
    /// No BindingContext is set here; the bindings expect CraftingMachineCanvasPageViewModel from
    /// the parent.
    /// </summary>
    public CraftingMultiplyPanel()
    {
        // Builds the XAML tree, so named fields such as the public outputPanel stay null until
        // this returns.
        InitializeComponent();
    }
}
