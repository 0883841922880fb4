/*
 * Adds a private sealed nested class, with no fields or members besides a constructor, to the
 * CraftingProject page.
 */
using Camera.MAUI;
using Cyvarix.Crafting;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels;
using CommunityToolkit.Maui.Views;
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.Views.Modals;
using SkiaSharp;

namespace Cyvarix.Crafting.Views;

public partial class CraftingProject : ContentPage, ITouchCanvasViewHandlerDelegate
{
  private sealed partial class axn
  {
    /// <summary>
    /// Takes no arguments and sets no state, so creating an instance does nothing else.
    /// </summary>
    public axn()
    {
    }
  }
}
