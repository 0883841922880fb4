/*
 * Hosts the crafting machine library page. The constructor's view model becomes the binding
 * context, which caches a typed reference. Each time the page appears, that reference is
 * initialized and then sets up its left panel, in that order.
 */
namespace Cyvarix.Crafting.Views.Controls.Vault_Library
{
    /// <summary>
    /// Represents the CraftingMachineLibraryPage view.
    /// </summary>
    public partial class CraftingMachineLibraryPage : ContentPage
    {
        private Cyvarix.Crafting.ViewModels.Vault_Library.CraftingMachineLibraryPageViewModel? _viewModel;
        /// <summary>
        /// Initializes a new instance of the <see cref="CraftingMachineLibraryPage"/> class.
        /// </summary>
        /// <param name="vm">The ViewModel associated with this page.</param>
        public CraftingMachineLibraryPage(ViewModels.Vault_Library.CraftingMachineLibraryPageViewModel vm)
        {
            InitializeComponent();
            // Assigning the binding context triggers OnBindingContextChanged, which fills
            // _viewModel before OnAppearing reads it.
            BindingContext = vm;
        }

        private void Current_Navigating(object sender, ShellNavigatingEventArgs e)
        {
            try
            {
                // The null-conditional chain yields null when the navigation has no target or
                // location.
                string? location = e.Target?.Location?.ToString();
                if (e.Source == ShellNavigationSource.Pop)
                {
                    Console.WriteLine("Current_Navigating Method " + location);
                }
                else
                {
                    // Any non-pop navigation detaches this handler from Shell.Current, so it
                    // receives no later events; pops leave it attached.
                    Shell.Current.Navigating -= Current_Navigating;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception in Current_Navigating Method " + ex.Message);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The as cast leaves _viewModel null when the context is another type.
            _viewModel = BindingContext as Cyvarix.Crafting.ViewModels.Vault_Library.CraftingMachineLibraryPageViewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await _viewModel.InitializeAsync();
            await _viewModel.SetUpLeftPanel();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
