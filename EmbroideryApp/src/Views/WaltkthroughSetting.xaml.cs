/*
 * Shows the walkthrough settings screen, lets a tap restart the walkthrough, and hides the
 * crafting option on small screens. A tap clears the stored walkthrough preference, removes this
 * page from navigation, raises the view-model event and starts navigation to the home page. Each
 * size allocation checks the main display's size in device-independent units again to decide
 * whether crafting_setting is visible.
 */
using EmbroideryApp.Models;
using EmbroideryApp.Singleton;
using EmbroideryApp.ViewModels;
using quasaBex.App.Shared.Services;
using quasaBex.Services.Session;
using CommunityToolkit.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using Microsoft.Extensions.DependencyInjection;
using quasaBex.App.Shared.Services.Http;
using quasaBex.Services;
using quasaBex.Services.Http;
using Color = Microsoft.Maui.Graphics.Color;
using EmbroideryApp.Helpers;
using EmbroideryApp.Views;
using System.ComponentModel.Design;
using EmbroideryApp.NavigationParameter;
using EmbroideryApp.Services;
using quasaBex.Services.Request;
using Microsoft.Maui.Controls.Xaml;
using Mopups.Pages;
using EmbroideryApp.Exporters;
using Svg.Skia;
using Svg.Custom;
using static EmbroideryApp.Singleton.SewnetUIStateSingleton;
using System.Drawing;
using EmbroideryApp.Helpers.Analytics;
using Microsoft.Maui.Controls.Shapes;
using EmbroideryApp.Services.Sewing;
using EmbroideryApp.Resources;
using Svg.Model;
using SkiaSharp;
using Svg.Model.Primitive;

namespace EmbroideryApp.Views;

public partial class WalkthroughSetting : ContentPage
{
    private readonly INavigationService _navigationService;
    WalkthroughSettingsViewModel _walkthroughSettingsViewModel;
    private readonly IWalkthroughPreference _walkthroughPreference;

    public WalkthroughSetting(WalkthroughSettingsViewModel walkthroughSettingsViewModel,
        INavigationService navigationService, IWalkthroughPreference walkthroughPreference)
    {
        InitializeComponent();
        BindingContext = walkthroughSettingsViewModel;
        _walkthroughSettingsViewModel = walkthroughSettingsViewModel;
        _navigationService = navigationService;
        _walkthroughPreference = walkthroughPreference;
    }

    void TapGestureRecognizer_Tapped(System.Object sender, Microsoft.Maui.Controls.TappedEventArgs e)
    {
        // The preference is reset and this page removed before navigating, so the home page opens
        // with the walkthrough state already cleared. The NavigateAsync task is discarded, so the
        // handler returns without waiting for it.
        _walkthroughPreference.Reset();
        _navigationService.RemoveCurrentPage();
        _walkthroughSettingsViewModel.TriggerSettingsWalkthroughViewEvent();
        _ = _navigationService.NavigateAsync("SewnetHomePage");
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        // Visibility is set before the base layout pass and uses the main display's full size, not
        // the width and height passed in here.
        CheckCraftingCompatibility();
        base.OnSizeAllocated(width, height);
    }

    void CheckCraftingCompatibility()
    {

        DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
        int width = PixelsToDp((float)displayInfo.Width);
        int height = PixelsToDp((float)displayInfo.Height);

        // Both dimensions must reach 640 dp, so rotating the device does not change the result.
        // For example, 1800 px at density 3 gives 600 dp and hides the setting.
        if (DeviceInfo.Idiom.Equals(DeviceIdiom.Phone) || width < 640 || height < 640)
        {
            crafting_setting.IsVisible = false;
        }
        else
        {
            crafting_setting.IsVisible = true;
        }
    }

    /// <summary>
    /// Divides by the display density and truncates toward zero, so 1000 px at density 2.625 gives
    /// 380 dp.
    /// </summary>
    public static int PixelsToDp(float pixelValue) =>
    (int)(pixelValue / DeviceDisplay.MainDisplayInfo.Density);

}
