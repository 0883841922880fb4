/*
 * Shows the loading screen bound to its view model and forces portrait orientation whenever the
 * page appears. A Shell navigation handler cancels back-navigation onto a route ending in
 * dummyrootpage and detaches itself on the first navigation that is not a pop.
 */
using quasaBex.SewingAssistant.Services;

namespace Cyvarix.Crafting.Views;

public partial class LoadingPage : ContentPage
{
    public LoadingPage(ViewModels.LoadingPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    private void Current_Navigating(object sender, ShellNavigatingEventArgs e)
    {
        try
        {
            string currentRouteName = e.Target?.Location?.ToString();
            if (e.Source == ShellNavigationSource.Pop)
            {
                // ToLower makes the suffix match case-insensitive, and a null or empty target
                // location skips the check.
                if (!string.IsNullOrEmpty(currentRouteName) && currentRouteName.ToLower().EndsWith("dummyrootpage"))
                {
                    e.Cancel();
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

    protected override void OnAppearing()
    {
        base.OnAppearing();

        var orientationService = new MauiDeviceOrientationService();
        orientationService.SetOrientationPortrait();
    }
}
