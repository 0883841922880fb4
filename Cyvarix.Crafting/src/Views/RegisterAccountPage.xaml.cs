#if WINDOWS
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Graphics;
using quasaBex.SewingAssistant.Utils;
using System.Runtime.InteropServices;

#else
#if WINDOWS
using MAppWindow = Microsoft.UI.Windowing.AppWindow;
#endif
#endif

using quasaBex.App.Shared.Utility;
using quasaBex.SewingAssistant.Services;
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views;
using System;

public partial class RegisterAccountPage : ContentPage
{
    private readonly RegisterAccountPageViewModel _registerViewModel;

    private EventHandler<AppThemeChangedEventArgs> _titlebarThemeChangeHandler;
    public RegisterAccountPage(RegisterAccountPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;


        _registerViewModel = vm;
        scrollView.SizeChanged += async (_, _) =>
        {
    
            RegisterStack.IsVisible = false;
            RegisterStack.IsVisible = true;

        };
        DeviceDisplay.MainDisplayInfoChanged += HandleOrientationChanged;
        _titlebarThemeChangeHandler = (s, e) =>
        {

            ApplyDarkTitleBar();
        };
        Application.Current.RequestedThemeChanged += _titlebarThemeChangeHandler;
    }
    private async void ApplyDarkTitleBar()
    {
        await Task.Delay(400);
#if WINDOWS
        var window = Application.Current.Windows[0].Handler.PlatformView as Microsoft.UI.Xaml.Window;
        var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(window);
        var windowId = Microsoft.UI.Win32Interop.GetWindowIdFromWindow(hwnd);
        var appWindow = AppWindow.GetFromWindowId(windowId);

        var titleBar = appWindow.TitleBar;

        // Set title bar text and icon colors
        titleBar.ForegroundColor = Microsoft.UI.Colors.White;
        titleBar.ButtonForegroundColor = Microsoft.UI.Colors.White;
        titleBar.ButtonHoverBackgroundColor = Microsoft.UI.Colors.DimGray;
        titleBar.ButtonHoverForegroundColor = Microsoft.UI.Colors.White;
        titleBar.ButtonPressedBackgroundColor = Microsoft.UI.Colors.Gray;
        titleBar.ButtonPressedForegroundColor = Microsoft.UI.Colors.White;
#endif

        await Task.CompletedTask;
    }
    private void HandleOrientationChanged(object sender, DisplayInfoChangedEventArgs e)
    {
        var orientation = e.DisplayInfo.Orientation;

        if (orientation == DisplayOrientation.Portrait)
        {
            compactImage.IsVisible = true;

        }
        else if (orientation == DisplayOrientation.Landscape)
        {
            compactImage.IsVisible = false;
        }
    }
    private void Current_Navigating(object sender, ShellNavigatingEventArgs e) 
    {
        try
        {

            var currentTarget = e.Target?.Location?.ToString();
            if (e.Source == ShellNavigationSource.Pop)
            {

                if (!string.IsNullOrEmpty(currentTarget) && currentTarget.ToLower().EndsWith("dummyrootpage"))
                {
                    e.Cancel();
                }
            }
            else
            {
                Shell.Current.Navigating -= Current_Navigating;
            }
        }
        catch(Exception ex)
        {
            Console.WriteLine("Exception in Current_Navigating Method " + ex.Message);
        }
    }
    private async void OnShowTermsClicked(object sender, EventArgs e)
    {

        await (this.BindingContext as RegisterAccountPageViewModel).OnShowTerms(null);
    }
    protected override void OnAppearing()
    {
        base.OnAppearing();

        new MauiDeviceOrientationService().SetOrientationPortrait();
        
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        Application.Current.RequestedThemeChanged -= _titlebarThemeChangeHandler;

    }
    private async void Password_EntryFocused(object sender, EventArgs e)
    {
        if(DeviceInfo.Idiom != DeviceIdiom.Desktop)
        { 
        var orientation = DeviceDisplay.MainDisplayInfo.Orientation;


        if (DisplayUtility.ViewportSize == ViewportSize.Compact)
        {
                createAccountButton.Margin = new Thickness(0, 100, 0, 0);
            }
        else if (orientation == DisplayOrientation.Landscape)
        {
            createAccountButton.Margin = new Thickness(0, 20, 0, 0);
            }
        else if (orientation == DisplayOrientation.Portrait)
        {
            createAccountButton.Margin = new Thickness(0, 150, 0, 0);
            }
            passwordInstrcutions.IsVisible = true;

            await Task.Delay(500);
            await scrollView.ScrollToAsync(0, passwordInstrcutions.Bounds.Bottom, true);

        }

        passwordInstrcutions.IsVisible = true;
    }

    private void CustomEntry_Focused(object sender, EventArgs e)
    {
        passwordInstrcutions.IsVisible = false;
        if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
        {
            createAccountButton.Margin = new Thickness(0, 45, 0, 0);
        }
        else
        {
            createAccountButton.Margin = new Thickness(0, 0, 0, 0);
        }
    }

    private void ConfirmPassword_Entry_Focused(object sender, EventArgs e)
    {
        var orientation = DeviceDisplay.MainDisplayInfo.Orientation;

        if (!string.IsNullOrEmpty(_registerViewModel.Password) && _registerViewModel.validatePassword(_registerViewModel.Password))
        {
            passwordInstrcutions.IsVisible = false;
        }
        if (orientation == DisplayOrientation.Portrait)
        {
            createAccountButton.Margin = new Thickness(0, 150, 0, 0);
        }
        else if (orientation == DisplayOrientation.Landscape)
        {
            createAccountButton.Margin = new Thickness(0, 120, 0, 0);
        }

        scrollView.ScrollToAsync(0, scrollView.ContentSize.Height, true);
    }
    private void ConfirmPassword_Entry_Unfocused(object sender, EventArgs e)
    {
        if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
        {
            createAccountButton.Margin = new Thickness(0, 45, 0, 0);
        }
        else
        {
            createAccountButton.Margin = new Thickness(0, 0, 0, 0);
        }
        _registerViewModel.ValidateConfirmPassword();
    }
    private void Confirmation_Changed(object sender, CheckedChangedEventArgs e)
    {
      _registerViewModel.ValidateOnTextChanged();
    }
    private void Email_EntryUnFocused(object sender, EventArgs e)
    {
        _registerViewModel.ValidateEmail();
    }
}
