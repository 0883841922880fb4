/*
 * Supplies a default list-item template: each item becomes a ViewCell holding a bordered label
 * that shows the item's Text, with text and background colors switched by data triggers on the
 * item's IsSelected and IsActive values. The bindings resolve against each item's own binding
 * context, not the page's.
 */
using EmbroideryApp.ViewModels;
using EmbroideryApp.ViewModels.PrepareProject;
using Microsoft.Maui.Controls.Internals;

namespace EmbroideryApp.Views.PrepareProject;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PrepareProjectMaterialOption : ContentPage
{
	PrepareProjectMaterialOptionViewModel selectedViewModel;

	public PrepareProjectMaterialOption()
	{
		selectedViewModel = BindingContext as PrepareProjectMaterialOptionViewModel;
		InitializeComponent();
	}

	/// <summary>
	/// Every read of this property builds a new DataTemplate, and its factory runs once for each
	/// cell created.
	/// </summary>
	DataTemplate DefaultDataTemplate =>
		new DataTemplate(() =>
		{
			Label text = new Label
			{
				AutomationId = "automation_Label_lbl_prepareprojectmaterialoption",
				StyleClass = new List<string> { "LabelBody2" },
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				LineBreakMode = LineBreakMode.TailTruncation,
				HorizontalTextAlignment = TextAlignment.Start,
				Margin = new Thickness(8, 0),
				Triggers =
				{
					new DataTrigger(typeof(Label))
					{
						// A true IsSelected switches the text to the active color, while the next
						// trigger gives inactive text when IsActive is false.
						Binding = new Binding("IsSelected"),
						Value = true,
						Setters =
						{
							new Setter
							{
								Property = Label.TextColorProperty,
								Value = new DynamicResource("EmbroideryMenuButtonActiveIconColor"),
							},
						}
					},
					new DataTrigger(typeof(Label))
					{
						Binding = new Binding("IsActive"),
						Value = false,
						Setters =
						{
							new Setter
							{
								Property = Label.TextColorProperty,
								Value = new DynamicResource("PanelButtonInactiveText"),
							},
						}
					},
				}
			};
			text.SetBinding(Label.TextProperty, "Text");

			// Each cell is a fixed 44 units tall with a 4-unit margin on every side.
			Border label = new Border
			{
				HeightRequest = 44,
				Margin = new Thickness(4),
				Padding = new Thickness(0),
				Triggers =
				{
					new DataTrigger(typeof(Border))
					{
						Binding = new Binding("IsSelected"),
						Value = true,
						Setters =
						{
							new Setter
							{
								Property = VisualElement.BackgroundColorProperty,
								Value = new DynamicResource("EmbroideryMenuButtonIconColor"),
							},
						}
					}
				},
				Content = text,
			};
			// The resting background comes from a dynamic resource, so the IsSelected trigger
			// above can override it and the resting color returns when the trigger deactivates.
			label.SetDynamicResource(VisualElement.BackgroundColorProperty, "EmbroideryMenuButtonColor");

			return new ViewCell
			{
				View = label
			};
		});
}
