
/*
 * Page whose XAML bindings resolve against the CategoryPageViewModel passed into its constructor
 * and set as BindingContext.
 */
using quasaBex.SewingAssistant.ViewModels;

namespace quasaBex.SewingAssistant.Views.Pages
{
    public partial class CategoryPage : ContentPage
    {
        public CategoryPage(CategoryPageViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
        }
    }
}
