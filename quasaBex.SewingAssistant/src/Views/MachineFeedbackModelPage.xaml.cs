/*
 * Shows a feedback page whose templated card slides in from the right while a backdrop fades in,
 * on viewports other than Compact, and reverses both when the page disappears. OnApplyTemplate
 * finds the card and backdrop and hooks SizeChanged. That handler snaps the card on or off screen
 * according to the isShown flag, which the appearing and disappearing handlers set.
 */
using quasaBex.App.Shared.Utility;
using quasaBex.SewingAssistant.ViewModels;


namespace quasaBex.SewingAssistant.Views;

public partial class MachineFeedbackModelPage : BasePage
{
      private bool isShown = false;
  public bool IsShown => isShown;

      /// <summary>
      /// Last measured card width, used as the off-screen X offset; null until the first
      /// SizeChanged, when 1000 is used instead.
      /// </summary>
      private double? contentCardWidth;

      private global::Microsoft.Maui.Controls.BoxView newUserWizardModalPageBackgroundOverlay;
      private global::Microsoft.Maui.Controls.Border newUserWizardModalPageMainBorder;
    public MachineFeedbackModelPage(MachineFeedbackViewModel machineFeedbackViewModel)
	{
		InitializeComponent();
		
		BindingContext = machineFeedbackViewModel;
	}
  	
	protected override async void OnAppearing()
	{
		base.OnAppearing();

		// On Compact viewports nothing animates and isShown keeps its previous value.
		if (DisplayUtility.ViewportSize != ViewportSize.Compact)
		{
			isShown = true;

			if (newUserWizardModalPageMainBorder is not null && newUserWizardModalPageBackgroundOverlay is not null)
			{
				await Task.WhenAll(
					newUserWizardModalPageMainBorder.TranslateTo(0, 0, 100, Easing.CubicIn),
					newUserWizardModalPageBackgroundOverlay.FadeTo(0.25, 100, Easing.CubicIn)
				);
				// The backdrop becomes enabled only after both 100 ms animations finish.
				newUserWizardModalPageBackgroundOverlay.IsEnabled = true;
			}
		}
	}

	protected override async void OnDisappearing()
	{
		base.OnDisappearing();

		if (DisplayUtility.ViewportSize != ViewportSize.Compact)
		{
			isShown = false;

			if (newUserWizardModalPageMainBorder is not null && newUserWizardModalPageBackgroundOverlay is not null)
			{
				// The backdrop is disabled before the slide-out starts.
				newUserWizardModalPageBackgroundOverlay.IsEnabled = false;
				await Task.WhenAll(
					newUserWizardModalPageMainBorder.TranslateTo(contentCardWidth ?? 1000, 0, 100, Easing.CubicIn),
					newUserWizardModalPageBackgroundOverlay.FadeTo(0, 100, Easing.CubicIn)
				);
			}
		}
	}
  	
    protected override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      newUserWizardModalPageMainBorder = (global::Microsoft.Maui.Controls.Border)GetTemplateChild("newUserWizardModalPageMainBorder");
      newUserWizardModalPageBackgroundOverlay = (global::Microsoft.Maui.Controls.BoxView)GetTemplateChild("newUserWizardModalPageBackgroundOverlay");
      		// A zero-length translate re-places the card after each resize, so a hidden card 400
      		// wide moves to X 400.
      		newUserWizardModalPageMainBorder.SizeChanged += async (_, _) =>
      		{
      		    contentCardWidth = newUserWizardModalPageMainBorder.Width;

      		    if (contentCardWidth is not null)
      		      if (IsShown)
      		        await newUserWizardModalPageMainBorder.TranslateTo(0, 0, 0, Easing.Linear);
      		      else
      		        await newUserWizardModalPageMainBorder.TranslateTo(contentCardWidth ?? 1000, 0, 0, Easing.Linear);
      		};
    }
}
