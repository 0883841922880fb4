/*
 * A MAUI page that receives its view model by constructor, keeps a typed reference whenever the
 * binding context changes, and has it initialize asynchronously each time the page appears.
 */
using Cyvarix.Crafting.ViewModels;
namespace Cyvarix.Crafting.Views;
public partial class DesignPlacementMachineListPage : ContentPage
{
	private DesignPlacementMachineListPageViewModel _viewModel;
	public DesignPlacementMachineListPage(DesignPlacementMachineListPageViewModel vm)
	{
		InitializeComponent();
		// Assigning the binding context runs OnBindingContextChanged, which sets _viewModel before
		// OnAppearing uses it.
		BindingContext = vm;
	}
	protected override void OnBindingContextChanged()
	{
		base.OnBindingContextChanged();
		_viewModel = BindingContext as DesignPlacementMachineListPageViewModel;
	}
	protected async override void OnAppearing()
	{
		base.OnAppearing();
		await _viewModel.InitializeAsync();
	}
}
