using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views;

/// <summary>
/// The shop's cart in a web view; the view model tells loading from loaded.
/// </summary>
public partial class CartPage : ContentPage
{
    private readonly CartPageViewModel _viewModel;

    public CartPage(CartPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = _viewModel = vm;
        vm.Initialize();
    }

    private void WebView_Navigating(object sender, WebNavigatingEventArgs e) => _viewModel.OnPageLoading();

    private void WebView_Navigated(object sender, WebNavigatedEventArgs e) => _viewModel.OnPageLoaded();
}
