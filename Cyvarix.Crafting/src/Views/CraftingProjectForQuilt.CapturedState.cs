/*
 * Declares a private, sealed nested class inside the quilt crafting page and gives it a public
 * parameterless constructor that runs no statements.
 */
using Microsoft.Maui.Graphics;
using SharpHook.Data;
using System.Text.Json;
using Microsoft.Maui.Controls.Shapes;
using quasaBex;
using Plugin.Maui.AppRating;
using SkiaSharp.Views.Maui;
using Application = Microsoft.Maui.Controls.Application;
using Color = Microsoft.Maui.Graphics.Color;
using PanGestureRecognizer = Microsoft.Maui.Controls.PanGestureRecognizer;
using PinchGestureUpdatedEventArgs = Microsoft.Maui.Controls.PinchGestureUpdatedEventArgs;
using TapGestureRecognizer = Microsoft.Maui.Controls.TapGestureRecognizer;
using Microsoft.Maui.ApplicationModel;
using Cyvarix.Crafting.ViewModels.Modals;
using Plugin.Maui.AppRating.Interfaces;
using SkiaSharp;
using CommunityToolkit.Maui.Alerts;
using Cyvarix.Crafting.Models;
using CommunityToolkit.Maui.Storage;
using Mopups.PreloadPages;
using MR.Gestures;
using Mopups.Services;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Controls.Xaml;
using SharpHook;
using CommunityToolkit.Maui.ImageSources;
using Cyvarix.Crafting.Services;
using Svg.Skia;

namespace Cyvarix.Crafting.Views;

public partial class CraftingProjectForQuilt : Microsoft.Maui.Controls.ContentPage, ITouchCanvasViewHandlerDelegate
{
    private sealed partial class CapturedState
    {
        /// <summary>
        /// Although the constructor is public, the class is private to CraftingProjectForQuilt, so
        /// only code within that page type can create instances. Construction takes no arguments
        /// and does no work beyond the language's own field setup.
        /// </summary>
        public CapturedState()
        {
        }
    }
}
