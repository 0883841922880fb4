using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Controls;

namespace Cyvarix.Crafting.Views
{
    public partial class SubscriptionSuccessPage : ContentPage
    {
        public SubscriptionSuccessPage()
        {
            // Must run first so the XAML controls exist before bindings attach.
            InitializeComponent();

            // The page builds its own view model, so each new page starts with fresh state.
            BindingContext = new SubscriptionSuccessViewModel();
        }
    }
}
