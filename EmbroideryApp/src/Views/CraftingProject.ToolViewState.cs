using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

using quasaBex.Crafting.Converters;
using quasaBex.Crafting.Converters.Options;
using quasaBex.Crafting.Document;
using quasaBex.Crafting.Document.File;
using quasaBex.Crafting.Document.File.JSON;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.ViewModels;

using SkiaSharp;

using SkiaSharp.Views.Windows;

#if WINDOWS
using Microsoft.UI.ViewManagement;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Controls;
using Windows.Graphics;
using Windows.System;
using Windows.UI.ViewManagement;
using WinRT.Interop;
#endif

namespace EmbroideryApp.Views;

public partial class CraftingProject : ContentPage, ITouchCanvasViewHandlerDelegate
{
    private sealed partial class ToolViewState
    {
    }
}
