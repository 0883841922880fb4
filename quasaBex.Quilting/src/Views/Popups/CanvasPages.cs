using quasaBex.Quilting.ViewModels;

namespace quasaBex.Quilting.Views.Popups;

/// <summary>The block design settings of the canvas.</summary>
public class ActiveSizePage : ContentPage
{
	public ActiveSizePage(CanvasPageViewModel viewModel)
	{
		BindingContext = viewModel;
		var name = new Label();
		name.SetBinding(Label.TextProperty, "SelectedQuiltDesign.QuiltBlock.Name");
		Content = name;
	}
}

/// <summary>The subscription plans; none can be bought here.</summary>
public class PurchasesPage : ContentPage
{
	public PurchasesPage() => Content = new Label { Text = "Subscriptions are not available." };
}
