/*
 * Builds the final account-deletion confirmation page and binds its XAML to the injected view
 * model.
 */
namespace EmbroideryApp.Views;

public partial class FinalDeleteAccountConfirmationPopup : ContentPage
{
    public FinalDeleteAccountConfirmationPopup(ViewModels.FinalDeleteAccountConfirmationPopupViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
