/*
 * Shows the new-user wizard bound to its view model, and passes the parts view model to the
 * embedded parts view.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Views.ContentViews;

namespace quasaBex.SewingAssistant.Views;

public partial class NewUserWizardModalPage : BasePage
{
	public NewUserWizardModalPage(PartsViewModel partsViewModel, NewUserWizardViewModel newUserWizardViewModel)

	{
        InitializeComponent();
        BindingContext = newUserWizardViewModel;

        // PartsView is created by InitializeComponent, so this assignment must follow that call.
        PartsView.PartsViewModel = partsViewModel;
	}
}
