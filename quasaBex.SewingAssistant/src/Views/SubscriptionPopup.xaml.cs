/*
 * Loads the subscription page's XAML layout and binds it to the view model passed in.
 */
using quasaBex.SewingAssistant.ViewModels;

namespace quasaBex.SewingAssistant.Views;

public partial class SubscriptionPopup : ContentPage
{
	public SubscriptionPopup(SubscriptionPopupViewModel viewModel)
	{
		InitializeComponent();
		BindingContext = viewModel;
	}
}
