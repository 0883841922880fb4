/*
 * Names which edit panel tab is shown: none, multi-selection, path, lettering, transform or image.
 */
using SkiaSharp;
using SkiaSharp.Extended.UI.Controls;
using System.Runtime.CompilerServices;
using Cyvarix.Crafting.Models;

namespace Cyvarix.Crafting.ViewModels;

public enum CraftingEditPanelTabType
{
    none,
    multiSelection,
    path,
    lettering,
    transform,
    image
}
