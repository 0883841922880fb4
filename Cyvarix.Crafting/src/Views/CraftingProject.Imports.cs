using Cyvarix.Crafting.Converters;
using Cyvarix.Crafting.Handlers;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.Modals;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using CommunityToolkit.Maui.Views;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using SharpHook;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace Cyvarix.Crafting.Views;

public partial class CraftingProject : ContentPage, ITouchCanvasViewHandlerDelegate
{
}
