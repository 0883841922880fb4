using System;
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.WindowsSpecific;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Platform;
using System.Threading.Tasks;
#if WINDOWS
using WinRT.Interop;
#endif
using quasaBex.SewingAssistant.Services;
using Microsoft.Maui.Devices;
using DisplayOrientation = Microsoft.Maui.Devices.DisplayOrientation;
#if WINDOWS
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
#endif
using Application = Microsoft.Maui.Controls.Application;
#if WINDOWS
using UiWindow = Microsoft.UI.Xaml.Window;
#endif
namespace Cyvarix.Crafting.Views;

public partial class LoginPage : ContentPage
{
    public LoginPage(LoginPageViewModel vm)
    { 
       
        InitializeComponent();
      
        BindingContext = vm;
        DeviceDisplay.MainDisplayInfoChanged += HandleOrientationChanged;
        // The handler is kept in a field so the same delegate can be removed in OnDisappearing; a
        // new lambda there would not unsubscribe it.
        _titlebarThemeChangeHandler = (s, e) =>
        {
            ApplyDarkTitleBar();
        };
        Application.Current.RequestedThemeChanged += _titlebarThemeChangeHandler;
    }
    private EventHandler<AppThemeChangedEventArgs> _titlebarThemeChangeHandler;

    private async void ApplyDarkTitleBar() {
        // The title bar is styled only after this pause, so the native window and its title bar
        // exist when the page first appears or a theme change settles; without it the colours can
        // be set too early and lost.
        await Task.Delay(400);

#if WINDOWS
        // Only the first window is styled; a second window keeps its default title bar colours.
        var mauiWindow = Application.Current.Windows[0];
        var platformView = mauiWindow.Handler.PlatformView as UiWindow;
        var hwnd = WindowNative.GetWindowHandle(platformView);
        var winui = global::Microsoft.UI.Win32Interop.GetWindowIdFromWindow(hwnd);
        var appWindow = AppWindow.GetFromWindowId(winui);
        var titleBar = appWindow.TitleBar;
        // White text suits a dark title bar background, and hover and pressed states get grey
        // backgrounds so buttons stay visible.
        titleBar.ForegroundColor = Microsoft.UI.Colors.White;
        titleBar.ButtonForegroundColor = Microsoft.UI.Colors.White;
        titleBar.ButtonHoverBackgroundColor = Microsoft.UI.Colors.DimGray;
        titleBar.ButtonHoverForegroundColor = Microsoft.UI.Colors.White;
        titleBar.ButtonPressedBackgroundColor = Microsoft.UI.Colors.Gray;
        titleBar.ButtonPressedForegroundColor = Microsoft.UI.Colors.White;
#endif

        await Task.CompletedTask;
    }

    void HandleOrientationChanged(object sender, DisplayInfoChangedEventArgs e)
    {
        var orientation = e.DisplayInfo.Orientation;

        // Only exact Landscape and Portrait change the image; any other orientation leaves its
        // visibility as it was.
        if (orientation == DisplayOrientation.Landscape)
        {
            compactImage.IsVisible = true;

        }

        if (orientation == DisplayOrientation.Portrait)
        {
            compactImage.IsVisible = false;


        }

    }
    protected override void OnAppearing()
    {
        base.OnAppearing();
        var orientationService = new MauiDeviceOrientationService();
        orientationService.SetOrientationPortrait();
        ApplyDarkTitleBar();
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        Application.Current.RequestedThemeChanged -= _titlebarThemeChangeHandler;
    }

    private void Current_Navigating(object sender, ShellNavigatingEventArgs e)
    {
        try
        {

            // Null-conditional access leaves destination null when there is no target, and that
            // case is skipped below.
            string destination = e.Target?.Location?.ToString();

            if (e.Source == ShellNavigationSource.ShellItemChanged)
            {
                if (!string.IsNullOrEmpty(destination))
                {
                    // Only Shell item changes to a location ending in dummyrootpage are cancelled;
                    // any other kind of navigation removes this handler, so it acts until the
                    // first such navigation.
                    if (destination.ToLower().EndsWith("dummyrootpage"))
                    {
                        e.Cancel();
                    }
                }

            }
            else
            {


                Shell.Current.Navigating -= Current_Navigating;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception in Current_Navigating Method " + ex.Message);
        }

    }

    private void OnSizeChanged(object sender, EventArgs e)
    {

        // On Android, the rotation mechanism changes the size without 
        //the layout asking it to reconsider
        InvalidateMeasure();
    }
}
