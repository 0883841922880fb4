
/*
 * Adds a nullable view-model field to this page's partial class.
 */
namespace Cyvarix.Crafting.Views
{
    public partial class RegisterAccountPage : ContentPage
    {
        /// <summary>
        /// Starts as null, so any code reading it must handle that.
        /// </summary>
        private ViewModels.RegisterAccountPageViewModel? viewModel;
    }
}
