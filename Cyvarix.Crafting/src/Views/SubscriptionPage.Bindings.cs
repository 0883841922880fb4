/*
 * Wires the subscription screen's controls to its view model in code rather than in markup. Each
 * binding names only a property path taken from SubscriptionPageViewModel, so it resolves only
 * when an instance of that view model is the page's BindingContext. The three plan cards share one
 * select command and are told apart by a string parameter. Labels that act as buttons get
 * single-tap recognizers bound to view-model commands, and one busy flag drives an overlay, a
 * spinner and a hint together.
 */
using CommunityToolkit.Maui.Converters;
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views;

public partial class SubscriptionPage : ContentPage
{
	public SubscriptionPage()
	{
		// This must run first, because it creates the named elements that every later SetBinding
		// call uses.
		InitializeComponent();
		BackButton.SetBinding(Button.CommandProperty, nameof(SubscriptionPageViewModel.GoBackCommand));
		PlanAudience.SetBinding(Border.StrokeProperty, nameof(SubscriptionPageViewModel.PlanAudienceBorder));
		PlanAudience.SetBinding(BackgroundColorProperty, nameof(SubscriptionPageViewModel.PlanAudienceBg));
		PlanAudienceText.SetBinding(Label.TextColorProperty, nameof(SubscriptionPageViewModel.PlanAudienceTextColor));
		PlanAudienceText.SetBinding(Label.TextProperty, nameof(SubscriptionPageViewModel.PlanAudienceLabel));
		SelectedPlanIconLabel.SetBinding(Label.TextProperty, nameof(SubscriptionPageViewModel.SelectedPlanIcon));
		SelectedPlanName.SetBinding(Label.TextProperty, nameof(SubscriptionPageViewModel.SelectedPlan));
		SelectedPlanPrice.SetBinding(Label.TextProperty, nameof(SubscriptionPageViewModel.SelectedPlanPriceText));
		SelectedPlanDesc.SetBinding(Label.TextProperty, nameof(SubscriptionPageViewModel.PlanDescription));
		PreviousPlanLabel.SetBinding(Label.TextProperty, nameof(SubscriptionPageViewModel.PreviousTier));
		FeaturesList.SetBinding(ItemsView.ItemsSourceProperty, nameof(SubscriptionPageViewModel.SelectedFeatureList));

		// Pressing the card passes this string to SelectPlanCommand. The Extra and Elite cards
		// below follow the same pattern with their own names.
		EssentialCard.CommandParameter = "Essential";
		EssentialCard.SetBinding(Button.CommandProperty, nameof(SubscriptionPageViewModel.SelectPlanCommand));
		EssentialPrice.SetBinding(Label.TextProperty, nameof(SubscriptionPageViewModel.EssentialPrice));
		// The card is visible only while IsEssentialSelected is true.
		EssentialCard.SetBinding(IsVisibleProperty, nameof(SubscriptionPageViewModel.IsEssentialSelected));
		// The converter compares ActivePlan with "Essential". If ActivePlan is "Essential" it
		// yields false and hides the element. Any other value, such as "Extra", yields true.
		EssentialCharacter.SetBinding(IsVisibleProperty, new Binding(nameof(SubscriptionPageViewModel.ActivePlan), converter: new IsNotEqualConverter(), converterParameter: "Essential"));

		ExtraCard.CommandParameter = "Extra";
		ExtraCard.SetBinding(Button.CommandProperty, nameof(SubscriptionPageViewModel.SelectPlanCommand));
		ExtraPrice.SetBinding(Label.TextProperty, nameof(SubscriptionPageViewModel.ExtraPrice));
		ExtraCard.SetBinding(IsVisibleProperty, nameof(SubscriptionPageViewModel.IsExtraSelected));
		ExtraCharacter.SetBinding(IsVisibleProperty, new Binding(nameof(SubscriptionPageViewModel.ActivePlan), converter: new IsNotEqualConverter(), converterParameter: "Extra"));
		
		EliteCard.CommandParameter = "Elite";
		EliteCard.SetBinding(Button.CommandProperty, nameof(SubscriptionPageViewModel.SelectPlanCommand));
		ElitePrice.SetBinding(Label.TextProperty, nameof(SubscriptionPageViewModel.ElitePrice));
		EliteCard.SetBinding(IsVisibleProperty, nameof(SubscriptionPageViewModel.IsEliteSelected));
		EliteCharacter.SetBinding(IsVisibleProperty, new Binding(nameof(SubscriptionPageViewModel.ActivePlan), converter: new IsNotEqualConverter(), converterParameter: "Elite"));

		// This runs after the cards exist, since it sets automation names on them and on the
		// tappable labels.
		DisableAccessibility();

		AutoRenewLabel.SetBinding(Label.TextProperty, nameof(SubscriptionPageViewModel.AutoRenewText));
		ContinueButtonLabel.SetBinding(Label.TextProperty, nameof(SubscriptionPageViewModel.PurchaseText));
		// Labels have no Command property, so a tap recognizer carries PurchaseCommand instead.
		// The terms, privacy and restore labels below use the same approach.
		var purchaseTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
		purchaseTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(SubscriptionPageViewModel.PurchaseCommand));
		ContinueButtonLabel.GestureRecognizers.Add(purchaseTap);
		var termsTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
		termsTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(SubscriptionPageViewModel.OpenTermsCommand));
		TermsLabel.GestureRecognizers.Add(termsTap);
		var privacyTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
		privacyTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(SubscriptionPageViewModel.OpenPrivacyCommand));
		PrivacyLabel.GestureRecognizers.Add(privacyTap);
		var restoreTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
		restoreTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(SubscriptionPageViewModel.RestoreCommand));
		RestoreLabel.GestureRecognizers.Add(restoreTap);

		// The overlay border, the indicator and the leave hint all bind to IsBusy, so they always
		// appear and disappear together.
		IsBusyBorder.SetBinding(IsVisibleProperty, nameof(SubscriptionPageViewModel.IsBusy));
		IsBusyIndicator.SetBinding(IsVisibleProperty, nameof(SubscriptionPageViewModel.IsBusy));
		TapToLeaveLabel.SetBinding(IsVisibleProperty, nameof(SubscriptionPageViewModel.IsBusy));
	}

	/// <summary>
	/// Sets the automation name of the three plan cards and the four tappable labels to the literal
	/// text "none". Assistive technology then reports that text instead of a name derived from each
	/// control's content.
	/// </summary>
	private void DisableAccessibility()
	{
		Button[] tapGestured = [EssentialCard, ExtraCard,EliteCard];
		foreach (Button button in tapGestured)
		{
			AutomationProperties.SetName(button, "none");
		}

		AutomationProperties.SetName(ContinueButtonLabel, "none");

		AutomationProperties.SetName(TermsLabel, "none");

		AutomationProperties.SetName(PrivacyLabel, "none");

		AutomationProperties.SetName(RestoreLabel, "none");
	}
}
