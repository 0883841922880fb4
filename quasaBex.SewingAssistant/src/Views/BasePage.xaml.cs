/*
 * Base page that, every time it appears, creates a new MauiDeviceOrientationService and asks it to
 * set portrait orientation.
 */
using quasaBex.SewingAssistant.Services;

namespace quasaBex.SewingAssistant.Views;

public partial class BasePage : ContentPage
{
    public BasePage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        var MauiDeviceOrientationService = new MauiDeviceOrientationService();
        MauiDeviceOrientationService.SetOrientationPortrait();
    }
}
