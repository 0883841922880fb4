/*
 * Page code-behind that builds its XAML layout and binds it to a view model passed in by the
 * caller.
 */
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views
{
    public partial class SaveDesignPopupPage : ContentPage
    {
        public SaveDesignPopupPage(SaveDesignPopupPageViewModel vm)
        {
            // Builds the XAML elements first, so they exist to inherit the binding context set
            // below.
            InitializeComponent();
            // Set the BindingContext.
            BindingContext = vm;
        }
    }
}
