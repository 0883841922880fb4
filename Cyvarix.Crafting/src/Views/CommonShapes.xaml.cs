using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views;

/// <summary>
/// Picks a basic shape, or shapes it further on the advanced tab; the view model returns it to the canvas.
/// </summary>
public partial class CommonShapes : ContentPage
{
    private readonly CommonShapesViewModel _viewModel;

    public CommonShapes(CommonShapesViewModel vm)
    {
        InitializeComponent();
        BindingContext = _viewModel = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.InitializeAsync();
    }
}
