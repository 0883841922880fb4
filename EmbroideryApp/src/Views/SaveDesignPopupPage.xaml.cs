/*
 * Builds the page's XAML layout and binds it to the supplied view model.
 */
using EmbroideryApp.ViewModels;

namespace EmbroideryApp.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SaveDesignPopupPage : ContentPage
{
    public SaveDesignPopupPage(SaveDesignPopupPageViewModel vm)
    {
        InitializeComponent();
        // XAML bindings resolve against this view model.
        BindingContext = vm;
    }
}
