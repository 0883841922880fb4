/*
 * Registers two bindable properties of type View on this panel, so each can be set or data-bound
 * from XAML or code.
 */
using System.Runtime.CompilerServices;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views.Controls.Crafting;

public partial class CraftingMultiplyPanel : ContentView
{
    /// <summary>
    /// Defaults to null and binds two-way unless a binding says otherwise; the trailing nulls mean
    /// no value validation and no change callback.
    /// </summary>
    public static readonly BindableProperty CraftingMultiplyHorizontalViewProperty =
        BindableProperty.Create("CraftingMultiplyHorizontalView", typeof(View), typeof(CraftingMultiplyPanel),
            default(View), BindingMode.TwoWay, null, null);

    /// <summary>
    /// Registered like the horizontal property but under its own name, so the two views bind
    /// independently.
    /// </summary>
    public static readonly BindableProperty CraftingMultiplyVerticalViewProperty =
        BindableProperty.Create("CraftingMultiplyVerticalView", typeof(View), typeof(CraftingMultiplyPanel),
            default(View), BindingMode.TwoWay, null, null);
}
