/*
 * Compiled XAML data template whose canvas paint handler passes drawing to a shared static routine
 * on the filmstrip element template base.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using SkiaSharp.Views.Maui.Controls;
using SkiaSharp.Views.Maui;
using System.Runtime.CompilerServices;

namespace Cyvarix.Crafting.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CraftingFilmstripGroupHeader : DataTemplate
    {
        public CraftingFilmstripGroupHeader()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Passes sender and event args through unchanged, so the drawing logic for this template
        /// lives in the base's static method.
        /// </summary>
        private void SKCanvasViewPaintSurfaceForFilmstripItem(object sender, SKPaintSurfaceEventArgs e)
        {
            CraftingFilmstripElementTemplateBase.SKCanvasViewPaintSurfaceForFilmstripItem(sender, e);
        }
    }
}
