using Cyvarix.Crafting.ViewModels;
using SkiaSharp;
using System.Numerics;

namespace Cyvarix.Crafting.Views;

/// <summary>
/// A Page that serves as the outermost container for the Shape Cut Layer.
/// </summary>
public partial class CraftingProject : ContentPage, ITouchCanvasViewHandlerDelegate
{
}
