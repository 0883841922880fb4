using EmbroideryApp.Services;
using EmbroideryApp.ViewModels;
using quasaBex.Crafting.Base;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Hosting;
#if WINDOWS
using Svg.Skia;
using SkiaSharp;
using SkiaSharp.Views.Maui.Controls;
using SkiaSharp.Extended.UI.Controls;
using EmbroideryApp.Controls.Tutorial_System;
using Mopups.Pages;
using MR.Gestures;
using EmbroideryApp.Views.Controls.AutodigitizeView;
using Microsoft.Maui.Controls.Shapes;
using EmbroideryApp.Wizards.Controls;
using Rect = Microsoft.Maui.Graphics.Rect;
using Point = Microsoft.Maui.Graphics.Point;
#endif

namespace EmbroideryApp.Views.Controls.VaultLibrary;

public partial class RecentFilesView : ContentView
{
    public RecentFilesView()
    {
        #if WINDOWS
        try { this.SetDynamicResource(VisualElement.BackgroundColorProperty, "ContainerBackground"); } catch {}
        #endif
        InitializeComponent();
    }
}
