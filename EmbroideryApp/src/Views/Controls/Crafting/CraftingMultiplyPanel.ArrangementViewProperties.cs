/*
 * Registers two bindable properties on the panel, one for a horizontal and one for a vertical
 * View, both defaulting to null with no callbacks.
 */
using EmbroideryApp.Models;
using EmbroideryApp.ViewModels;
namespace EmbroideryApp.Views.Controls.Crafting;

public partial class CraftingMultiplyPanel : ContentView
{
    /// <summary>
    /// With the null default, each view stays unset until a binding or setter assigns one.
    /// </summary>
    public static readonly BindableProperty CraftingMultiplyHorizontalViewProperty = BindableProperty.Create("CraftingMultiplyHorizontalView", typeof(View), typeof(CraftingMultiplyPanel), null, propertyChanged: null, coerceValue: null, defaultValueCreator: null);
    public static readonly BindableProperty CraftingMultiplyVerticalViewProperty = BindableProperty.Create("CraftingMultiplyVerticalView", typeof(View), typeof(CraftingMultiplyPanel), null, propertyChanged: null, coerceValue: null, defaultValueCreator: null);
}
