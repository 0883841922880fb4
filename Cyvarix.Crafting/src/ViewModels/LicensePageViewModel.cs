/*
 * Shows the license page for the running platform in a web view and offers back navigation.
 * Initialize must run before Source is set. It picks the platform's license address and raises the
 * change notification that the view binds to.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui;
using Microsoft.Maui.Devices;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Views;
using quasaBex.App.Shared.Views.Controls;
using Application = Microsoft.Maui.Controls.Application;

namespace Cyvarix.Crafting.ViewModels;

public class LicensePageViewModel : ViewModelBase
{
    private readonly INavigationService _navigationService;

    public LicensePageViewModel(IAnalytics analytics, INavigationService navigation)
        : base(analytics, navigation)
    {
        _navigationService = navigation;
    }

    /// <summary>
    /// The address is recomputed on each read. Android, iOS, Mac Catalyst and WinUI each map to
    /// their own page, and any other platform throws ArgumentException out of Initialize.
    /// </summary>
    private static string LicenseUrl =>
        DeviceInfo.Platform switch
        {
            var platform when platform.Equals(DevicePlatform.Android) =>
                "https://help.vendor.example/license/app/android_2-0.html",
            var platform when platform.Equals(DevicePlatform.iOS) =>
                "https://help.vendor.example/license/app/ios_2-0.html",
            var platform when platform.Equals(DevicePlatform.MacCatalyst) =>
                "https://help.vendor.example/license/app/mac1-0.html",
            var platform when platform.Equals(DevicePlatform.WinUI) =>
                "https://help.vendor.example/license/app/uwp_1-0.html",
            _ => throw new ArgumentException($"Unexpected platform {DeviceInfo.Platform}")
        };

    public IAsyncRelayCommand GoBackCommand => new AsyncRelayCommand(OnGoBackCommand);

    public Microsoft.Maui.Controls.WebViewSource Source { get; private set; }

    protected override string ScreenName => "License";

    public override void Initialize()
    {
        base.Initialize();

        Source = new Microsoft.Maui.Controls.UrlWebViewSource { Url = LicenseUrl };
        // Source has a plain auto-property setter, so a bound view only sees the new value because
        // of this explicit notification.
        OnPropertyChanged(nameof(Source));
    }

    private async Task OnGoBackCommand()
    {
        try
        {
            // Exceptions from navigating back are written to the console instead of propagating
            // out of the command.
            await _navigationService.NavigateAsync("..");
        }
        catch (Exception e)
        {
            Console.WriteLine("Exception in OnNavigatedTo " + e.Message);
        }
    }
}
