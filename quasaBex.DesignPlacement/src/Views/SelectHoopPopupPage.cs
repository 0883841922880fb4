using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views;

/// <summary>
/// Hoop picker reached by the route "SelectHoopPopupPage": lists the machine's hoops, a tap returns the hoop.
/// </summary>
public class SelectHoopPopupPage : ContentPage
{
	private readonly SelectHoopPopupPageViewModel _viewModel;

	public SelectHoopPopupPage(SelectHoopPopupPageViewModel vm)
	{
		// The view model serves as the binding context and is also kept for OnAppearing.
		BindingContext = _viewModel = vm;
		var list = new CollectionView { SelectionMode = SelectionMode.Single, ItemTemplate = new DataTemplate(() =>
		{
			var label = new Label { Padding = 12 };
			label.SetBinding(Label.TextProperty, nameof(Hoop.Size));
			return label;
		}) };
		list.SetBinding(ItemsView.ItemsSourceProperty, nameof(vm.Hoops));
		// Selecting the hoop that is already selected raises no change. A cleared selection passes
		// null to Selected.
		list.SelectionChanged += (_, e) => vm.Selected.Execute(e.CurrentSelection.FirstOrDefault() as Hoop);
		var back = new Button { Text = "<" };
		back.SetBinding(Button.CommandProperty, nameof(vm.GoBackCommand));
		// The back button takes the Auto row, and the list fills the rest.
		Content = new Grid { RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) }, Children = { back } };
		((Grid)Content).Add(list, 0, 1);
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();
		// The hoops reload every time the page appears, after the base call.
		await _viewModel.InitializeAsync();
	}
}
