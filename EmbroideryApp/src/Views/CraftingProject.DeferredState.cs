/*
 * Declares, as part of the partial CraftingProject class that also takes on
 * ITouchCanvasViewHandlerDelegate, a private nested DeferredState type whose only member is an
 * empty constructor.
 */
using EmbroideryApp.Utilities;
using EmbroideryApp.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Platform;
using Mopups.Services;
using quasaBex.App.Shared.Features.Catalog;
using quasaBex.App.Shared.Features.Projects;
using quasaBex.Crafting.Document;
using quasaBex.Crafting.Document.Boundaries;
using quasaBex.Crafting.Document.Selection;
using quasaBex.Graphics.Geometry;
using quasaBex.Machine.Manufacturing;
using quasaBex.Machine.Manufacturing.Thread;
using quasaBex.Machine.Manufacturing.Settings;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using quasaBex.Crafting.Document.Interpolator;
using quasaBex.Crafting.Document.Strokes.PathFillEffectSolid;
using quasaBex.Crafting.Document.Strokes.PathFillEffectBarberpole;
using quasaBex.Crafting.Document.Strokes.PathFillEffectBarberpoleGradient;
using quasaBex.Crafting.Document.Strokes.PathFillEffectDots;
using quasaBex.Crafting.Document.Strokes.PathFillEffectGradient;
using quasaBex.Crafting.Document.Strokes.PathFillEffectSpiral;
using quasaBex.Crafting.Document.Strokes.SatinRail;
using quasaBex.Crafting.Document.Strokes.SatinRailSplit;
using quasaBex.Crafting.Document.Strokes.SatinRailSpiral;
using quasaBex.App.Shared.Features.Projects.Document.CanvasEditor;

namespace EmbroideryApp.Views;

public partial class CraftingProject : ITouchCanvasViewHandlerDelegate
{
    /// <summary>
    /// Being private and sealed, this type can be named and created only from code inside
    /// CraftingProject, and no other class can derive from it.
    /// </summary>
    private sealed class DeferredState
    {
        /// <summary>
        /// The constructor takes no arguments and sets nothing, so every instance carries no data
        /// of its own.
        /// </summary>
        public DeferredState()
        {
        }
    }
}
