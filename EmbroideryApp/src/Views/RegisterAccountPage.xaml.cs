/*
 * Builds the registration page from its XAML and binds it to a supplied view model.
 */
using Microsoft.Maui.Controls;
using EmbroideryApp.ViewModels;

namespace EmbroideryApp.Views
{
    public partial class RegisterAccountPage : ContentPage
    {
        public RegisterAccountPage(RegisterAccountPageViewModel viewModel)
        {
            InitializeComponent();
            // XAML bindings on this page and its child elements resolve against this view model.
            BindingContext = viewModel;
        }
    }
}
