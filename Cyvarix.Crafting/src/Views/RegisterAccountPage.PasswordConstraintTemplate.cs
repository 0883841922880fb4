/*
 * Builds the registration page: the constructor wires up the dialog service, a messenger-backed
 * account view model and the page's binding context. A static template factory draws one row per
 * password rule, showing an icon and a caption. Each row recolors and swaps its icon as the rule's
 * IsConstraintMet flag changes.
 */
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views.Controls;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Maui.Views;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Views;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using Cyvarix.Crafting.Models;
using Mopups.Services;
using Cyvarix.Crafting.ViewModels.Modals;
using quasaBex.App.Shared.Extensions;
using CommunityToolkit.Maui.Layouts;
using quasaBex.SewingAssistant.Services;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace Cyvarix.Crafting.Views;

public partial class RegisterAccountPage : ContentPage
{
	private IDialogService DialogService { get; set; }
	private IMessenger messenger { get; set; }
	private AccountPageViewModel ViewModel { get; set; }
	
	/// <summary>
	/// Builds the view model on the shared app messenger so messages it sends and receives go
	/// through the same channel as the rest of the app; the dialog service is kept for the page
	/// itself. The page binds to the registration view model, as its XAML and handlers expect.
	/// </summary>
	public RegisterAccountPage(IDialogService dialogService)
	{
		// The XAML elements must exist before BindingContext is set, so their bindings resolve
		// against the view model.
		InitializeComponent();

		this.DialogService = dialogService;

		messenger = MessageService.Shared.Messenger;
		ViewModel = new AccountPageViewModel(messenger);

		// The chained assignment makes the stored reference and the binding context the same
		// instance.
		this.BindingContext = _registerViewModel = this.GetSingleton<RegisterAccountPageViewModel>();
	}

	private static DataTemplate CreatePasswordConstraintTemplate()
	{
		// The factory runs once per item, so every row gets its own layout and triggers; it reads
		// no page state.
		return new DataTemplate(() =>
		{
			var constraintLayout = new HorizontalStackLayout
			{
				Margin = new Thickness(0, 8, 0, 0)
			};

			// Only a row whose text equals this exact string gets a zero margin; any other text
			// keeps the 8-unit top gap, and rewording the rule would break the match.
			var firstConstraintTrigger = new DataTrigger(typeof(HorizontalStackLayout))
			{
				Binding = new Binding(nameof(PasswordConstraint.ConstraintText)),
				Value = "At least 8 characters"
			};
			firstConstraintTrigger.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0) });
			constraintLayout.Triggers.Add(firstConstraintTrigger);

			var iconLabel = new Label
			{
				StyleClass = new List<string> { "Icon-18" },
				Margin = new Thickness(0, 0, 2, 0)
			};

			// The true and false triggers each set the glyph; with a null flag neither applies and
			// the label shows no icon.
			var iconMetTrigger = new DataTrigger(typeof(Label))
			{
				Binding = new Binding(nameof(PasswordConstraint.IsConstraintMet)),
				Value = true
			};
			iconMetTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = FontIcons.Check_circle_24 });
			iconMetTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromArgb("#42DC82") });
			iconLabel.Triggers.Add(iconMetTrigger);

			var iconNotMetTrigger = new DataTrigger(typeof(Label))
			{
				Binding = new Binding(nameof(PasswordConstraint.IsConstraintMet)),
				Value = false
			};
			iconNotMetTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = FontIcons.Cancel_16 });
			// A dynamic resource looks the color up at runtime, so it follows resource changes.
			iconNotMetTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new Microsoft.Maui.Controls.Internals.DynamicResource("TintGrey-4") });
			iconLabel.Triggers.Add(iconNotMetTrigger);

			constraintLayout.Children.Add(iconLabel);

			var textLabel = new Label
			{
				VerticalOptions = LayoutOptions.Center,
				StyleClass = new List<string> { "LabelCaptionLight" }
			};
			// Only the text is bound; its color comes solely from the two triggers below.
			textLabel.SetBinding(Label.TextProperty, nameof(PasswordConstraint.ConstraintText));

			var textMetTrigger = new DataTrigger(typeof(Label))
			{
				Binding = new Binding(nameof(PasswordConstraint.IsConstraintMet)),
				Value = true
			};
			textMetTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromArgb("#42DC82") });
			textLabel.Triggers.Add(textMetTrigger);

			var textNotMetTrigger = new DataTrigger(typeof(Label))
			{
				Binding = new Binding(nameof(PasswordConstraint.IsConstraintMet)),
				Value = false
			};
			// Unmet captions use TintGrey-2, while the icon above uses TintGrey-4.
			textNotMetTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new Microsoft.Maui.Controls.Internals.DynamicResource("TintGrey-2") });
			textLabel.Triggers.Add(textNotMetTrigger);

			constraintLayout.Children.Add(textLabel);

			// The row takes its binding context from the item it displays.
			return constraintLayout;
		});
	}
}
