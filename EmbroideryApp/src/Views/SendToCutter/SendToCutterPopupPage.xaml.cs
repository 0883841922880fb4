/*
 * Code-behind for a XAML-defined page that builds its controls in the constructor and keeps one
 * static string-keyed cache of WidthHeight values shared by every instance.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Maui.Views;
using Plugin.Maui.AppRating;
using EmbroideryApp.Models;
using EmbroideryApp.Services;
using EmbroideryApp.ViewModels;
using HAL.Momento;
using quasaBex;
using quasaBex.Crafting;
using quasaBex.Crafting.Cutter;
using quasaBex.Crafting.Document.Element;
using quasaBex.Crafting.Settings.Mat;
using quasaBex.Crafting.Technique;
using quasaBex.SewingAssistant.Analytics;
using quasaBex.SewingAssistant.Background;
using quasaBex.SewingAssistant.Installation;
using quasaBex.SewingAssistant.Parser;
using quasaBex.SewingAssistant.Tray;
using quasaBex.SewingAssistant.Updates;
using quasaBex.SewingAssistant.Update;
using quasaBex.SewingAssistant.Utils;
using quasaBex.SewingAssistant.WebServices;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using ColorPicker;
using ColorPicker.Converters;
using Microsoft.Maui.Layouts;
using Color = Microsoft.Maui.Graphics.Color;
using quasaBex.SewingAssistant.Gestures.Hotkeys;
using static System.Runtime.InteropServices.JavaScript.JSType;
using Mopups.Pages;
using Mopups.Services;

namespace EmbroideryApp.Views.SendToCutter;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SendToCutterPopupPage : ContentPage
{
    public SendToCutterPopupPage()
    {
        // Creates the controls declared in the page's XAML, which the XamlCompilation attribute
        // compiles at build time; named elements are not usable before this call.
        InitializeComponent();
    }

    /// <summary>
    /// Static, so a single cache outlives each page instance and is shared by all of them; keys use
    /// the default ordinal, case-sensitive string comparison.
    /// </summary>
    private static Dictionary<string, WidthHeight> _widthHeightCache = new Dictionary<string, WidthHeight>();
}
