using Cyvarix.Crafting.Converters;
using Cyvarix.Crafting.Events;
using Cyvarix.Crafting.Handlers;
using Cyvarix.Crafting.Messengers;
using Cyvarix.Crafting.Managers;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Models.Database;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.Modals;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using CommunityToolkit.Maui.Views;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.Crafting.Document;
using quasaBex.Crafting.Elements;
using SharpHook;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace Cyvarix.Crafting.Views;

public partial class CraftingProject : ContentPage, ITouchCanvasViewHandlerDelegate
{
}
