/*
 * Forwards change events from the crafting path controls in its XAML to the crafting machine
 * canvas page view model taken from the binding context, so the styling logic stays in the view
 * model.
 */
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using System;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;

namespace Cyvarix.Crafting.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CraftingPathElement : global::Microsoft.Maui.Controls.ContentView
    {
        /// <summary>
        /// Cast again on every access, so it follows binding context changes and is null when no
        /// context, or one of another type, is set.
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
            // Passes true whenever event data is present and false only when e is null; the call
            // is skipped when no view model is bound.
            ViewModel?.PathThicknessChanged(e is null ? false : true);
        }
    }
}
