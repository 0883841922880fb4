using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views;
using Plugin.Maui.AppRating;
using SkiaSharp.Views.Maui;

namespace Cyvarix.Crafting.Views;

public partial class CraftingProjectForQuilt : ContentPage, ITouchCanvasViewHandlerDelegate
{
}
