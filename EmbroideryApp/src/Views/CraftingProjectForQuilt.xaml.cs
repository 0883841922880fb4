using Embroidery2KApp;
using EmbroideryApp.Models;
using EmbroideryApp.Services;
using quasaBex.Crafting.Document.Models;
using CraftingDoc = quasaBex.Crafting.Document;
using SkiaSharp;
using System.Threading.Channels;
using CommunityToolkit.Mvvm.Input;

namespace EmbroideryApp.Views;

public partial class CraftingProjectForQuilt : ContentPage, ITouchCanvasViewHandlerDelegate
{
}
