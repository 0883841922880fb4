using System.Windows.Input;

namespace Cyvarix.FabricStash.Views;

/// <summary>
/// The fabric stash pages: a header with back and help buttons and the <see cref="PageTitle"/> above the page's <see cref="Body"/>.
/// </summary>
public class BasePage : ContentPage
{
	public static readonly BindableProperty BackCommandProperty = BindableProperty.Create(nameof(BackCommand), typeof(ICommand), typeof(BasePage));
	public static readonly BindableProperty HelpCommandProperty = BindableProperty.Create(nameof(HelpCommand), typeof(ICommand), typeof(BasePage));
	public static readonly BindableProperty PageTitleProperty = BindableProperty.Create(nameof(PageTitle), typeof(string), typeof(BasePage));
	/// <summary>
	/// The whole layout is built when Body is set. Setting Body again rebuilds header and body, and
	/// until then the page has no content.
	/// </summary>
	public static readonly BindableProperty BodyProperty = BindableProperty.Create(nameof(Body), typeof(View), typeof(BasePage), propertyChanged: (b, o, n) => ((BasePage)b).ShowBody((View)n));

	public ICommand BackCommand { get => (ICommand)GetValue(BackCommandProperty); set => SetValue(BackCommandProperty, value); }
	public ICommand HelpCommand { get => (ICommand)GetValue(HelpCommandProperty); set => SetValue(HelpCommandProperty, value); }
	public string PageTitle { get => (string)GetValue(PageTitleProperty); set => SetValue(PageTitleProperty, value); }
	public View Body { get => (View)GetValue(BodyProperty); set => SetValue(BodyProperty, value); }

	private void ShowBody(View body)
	{
		var back = new Button { Text = "<" };
		// The header bindings use the page as source, not BindingContext. This way they follow
		// BackCommand, HelpCommand and PageTitle while BindingContext is a view model.
		back.SetBinding(Button.CommandProperty, new Binding(nameof(BackCommand), source: this));
		var help = new Button { Text = "?", HorizontalOptions = LayoutOptions.End };
		help.SetBinding(Button.CommandProperty, new Binding(nameof(HelpCommand), source: this));
		var title = new Label { HorizontalOptions = LayoutOptions.Center };
		title.SetBinding(Label.TextProperty, new Binding(nameof(PageTitle), source: this));
		// The header grid has one cell, so the three children overlap. Their HorizontalOptions
		// place them: back at the default, title centred, help at the end.
		var header = new Grid { Children = { back, title, help } };
		Content = new Grid { RowDefinitions = [new(GridLength.Auto), new(GridLength.Star)], Children = { header, body } };
		// Row 1 is the star row, so the body fills the space below the auto-sized header.
		Grid.SetRow(body, 1);
	}

	protected virtual void Dispose(bool disposing) { }
}

/// <summary>The fabric stash: the list and the selected fabric's details.</summary>
public class StashPage : BasePage
{
	public StashPage(ViewModels.StashHomeContentViewModel viewModel)
	{
		BindingContext = viewModel;
		var details = new Controls.FabricDetailsView();
		// These are paths on BindingContext, the view model set just above.
		details.SetBinding(Controls.FabricDetailsView.FabricDetailsProperty, nameof(viewModel.FabricDetails));
		details.SetBinding(Controls.FabricDetailsView.EditFabricCommandProperty, nameof(viewModel.EditFabricCommand));
		details.SetBinding(Controls.FabricDetailsView.DeleteFabricCommandProperty, nameof(viewModel.DeleteFabricCommand));
		details.SetBinding(Controls.FabricDetailsView.RestoreFabricCommandProperty, nameof(viewModel.RestoreFabricCommand));
		Body = details;
	}
}
