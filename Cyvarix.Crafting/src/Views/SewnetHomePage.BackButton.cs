using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.Modals;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
#if WINDOWS
using Microsoft.UI.Xaml.Controls;
#endif
using quasaBex.SewingAssistant;
using quasaBex.SewingAssistant.Models;
using SharpHook.Native;
using SkiaSharp;
using Svg.Skia;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace Cyvarix.Crafting.Views;

public partial class SewnetHomePage : ContentPage
{
    /// <summary>
    /// Overrides the back button to open Home Page on press
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        // On the start page itself nothing is sent; elsewhere the app is asked to switch here
        // instead of navigating back.
        if(MauiProgram.CurrentWorkspace != Startup.WorkSpaceState.SewnetHomePage)
            MauiProgram.ReceiveMessage(Startup.WorkSpaceMessage.HomePage);
        // Returning true marks the back press as handled, so the platform never closes the app or
        // pops this page, even when no message is sent.
        return true;
    }
}
