/*
 * Binds the page to its onboarding view model, holds the device in portrait while the page is
 * shown and resets orientation when it leaves, and numbers onboarding title and description labels
 * with automation ids.
 */
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.ViewModels;

namespace quasaBex.SewingAssistant.Views;

public partial class SewingAssistantOnboardingPage : ContentPage
{
    /// <summary>
    /// Both counters start at 1 and advance per label given an id, so the first title gets
    /// "lblOnboardingTitle1" and the next "lblOnboardingTitle2".
    /// </summary>
    int titleIndex = 1;
    int descriptionIndex = 1;
    public SewingAssistantOnboardingPage(SewingAssistantOnboardingViewModel sewingAssistantOnboardingViewModel)
    {
        InitializeComponent();
        BindingContext = sewingAssistantOnboardingViewModel;
    }
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        var deviceOrientationService = new MauiDeviceOrientationService();
        deviceOrientationService.SetOrientationPortrait();
    }
    protected override async void OnDisappearing()
    {
        base.OnDisappearing();
        var deviceOrientationService = new MauiDeviceOrientationService();
        deviceOrientationService.ResetOrientation();
    }

    private void SetOnboardingTitleAutomationId(object sender, EventArgs e)
    {
        var label = (Label)sender;
        // A label that already has an id keeps it and does not advance the counter.
        if (label.AutomationId == null)
        {
            label.AutomationId = "lblOnboardingTitle" + titleIndex.ToString();
            titleIndex++;
        }
    }

    private void SetOnboardingDescriptionAutomationId(object sender, EventArgs e)
    {
        var label = (Label)sender;
        if (label.AutomationId == null)
        {
            label.AutomationId = "lblOnboardingDescription" + descriptionIndex.ToString();
            descriptionIndex++;
        }
    }
}
