/*
 * Builds the registration page, binds it to the shared view model and prefills name and email from
 * the cloud user where present.
 */
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views;

public partial class RegisterAccountPage : ContentPage
{
	public RegisterAccountPage()
	{
		InitializeComponent();

        ICloudUser user;
        try
        {
            BindingContext = _registerViewModel = this.GetSingleton<RegisterAccountPageViewModel>();
            user = this.GetSingleton<ICloudUser>();

            // Only non-null user fields are copied, so any values already in the view model are
            // kept otherwise.
            if (user.CloudUserFirstName != null) _registerViewModel.FirstName = user.CloudUserFirstName;
            if (user.CloudUserLastName != null) _registerViewModel.LastName = user.CloudUserLastName;
            if (user.CloudUserEmail != null) _registerViewModel.Email = user.CloudUserEmail;
        }
        catch
        {

        }
    }
}
