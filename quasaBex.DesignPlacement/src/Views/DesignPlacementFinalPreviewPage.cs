using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views;

/// <summary>
/// Last placement step, reached by the route "DesignPlacementFinalPreviewPage": the placed picture over the
/// hoop outline and the button that sends it to the machine.
/// </summary>
public class DesignPlacementFinalPreviewPage : ContentPage
{
	private readonly DesignPlacementFinalPreviewPageViewModel _viewModel;

	public DesignPlacementFinalPreviewPage(DesignPlacementFinalPreviewPageViewModel vm)
	{
		BindingContext = _viewModel = vm;
		var hoop = new Image { Aspect = Aspect.AspectFit };
		hoop.SetBinding(Image.SourceProperty, nameof(vm.HoopImage));
		var preview = new Image { Aspect = Aspect.AspectFit };
		preview.SetBinding(Image.SourceProperty, nameof(vm.PreviewImagePath));
		var back = new Button { Text = "<" };
		back.SetBinding(Button.CommandProperty, nameof(vm.GoBackCommand));
		var send = new Button { Text = "OK" };
		send.SetBinding(Button.CommandProperty, nameof(vm.SendImage));
		var grid = new Grid { RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto) } };
		grid.Add(back, 0, 0);
		grid.Add(preview, 0, 1);
		grid.Add(hoop, 0, 1);
		grid.Add(send, 0, 2);
		Content = grid;
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();
		await _viewModel.InitializeAsync();
	}
}
