/*
 * Builds the page's XAML-defined content and binds it to the view model passed into the
 * constructor.
 */
using Cyvarix.FabricStash.ViewModels.FabricImageOptions;

namespace Cyvarix.FabricStash.Views;

public partial class FabricImageOptionsPage : BasePage
{
    readonly FabricImageOptionsViewModel ViewModel;

    public FabricImageOptionsPage(FabricImageOptionsViewModel viewModel)
    {
        // Creates the XAML-defined controls before the binding context is set.
        InitializeComponent();
        BindingContext = ViewModel = viewModel;
    }
}
