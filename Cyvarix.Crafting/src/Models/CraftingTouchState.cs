/*
 * Holds mutable touch-interaction state: whether a tracker is captured, the touch kind, which
 * handle was hit, and the touch point. A null means nothing is chosen.
 */
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Views;
using Cyvarix.Crafting.Views.Controls;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using SkiaSharp;

namespace Cyvarix.Crafting.Models;

public class CraftingTouchState
{
    internal bool HasCapturedTracker { get; set; } = false;
    internal TouchType? TouchType { get; set; } = null;
    internal PathHandleType? RectCorner { get; set; } = null;
    internal SKPoint TouchPoint { get; set; } = default(SKPoint);
}
