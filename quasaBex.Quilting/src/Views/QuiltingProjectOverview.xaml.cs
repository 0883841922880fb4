/*
 * Builds a layout tab button in code. Its text, IsSelected triggers and command parameter bind to
 * the item that is the button's binding context, while its command comes from the binding context
 * of PrintInstructionView. Each trigger sets the background and text colours through ThemeValue,
 * which takes a light and a dark value found by GetStaticResource or GetDynamicResource.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace quasaBex.Quilting.Views;

public partial class QuiltingProjectOverview : ContentPage
{
	private object CreateLayoutTabButton()
	{
		var button = new Button();
		button.SetBinding(Button.TextProperty, new Binding("Title"));
		button.SetValue(VisualElement.StyleProperty, GetStaticResource("QuiltingPrintTabAreaButtonStyle"));
		// With PrintInstructionView as the source, every item's button reaches the same
		// LayoutTappedCommand. The "." binding below then passes the item itself as the command
		// parameter.
		button.SetBinding(Button.CommandProperty, new Binding("BindingContext.LayoutTappedCommand", source: PrintInstructionView));
		button.SetBinding(Button.CommandParameterProperty, new Binding("."));

		// Each trigger sets both the background and the text colour, so the two colours change
		// together whenever IsSelected changes.
		var unselectedTrigger = new DataTrigger(typeof(Button))
		{
			Binding = new Binding("IsSelected"),
			Value = "false"
		};
		unselectedTrigger.Setters.Add(new Setter
		{
			Property = VisualElement.BackgroundColorProperty,
			Value = ThemeValue(GetStaticResource("BackgroundGrayColor"), GetStaticResource("QuiltDarkPageSecondaryBackground"))
		});
		unselectedTrigger.Setters.Add(new Setter
		{
			Property = Button.TextColorProperty,
			Value = ThemeValue(GetStaticResource("LightPrimaryTextColor"), GetStaticResource("White"))
		});
		button.Triggers.Add(unselectedTrigger);

		var selectedTrigger = new DataTrigger(typeof(Button))
		{
			Binding = new Binding("IsSelected"),
			Value = "True"
		};
		selectedTrigger.Setters.Add(new Setter
		{
			Property = VisualElement.BackgroundColorProperty,
			Value = ThemeValue(GetDynamicResource("QuiltLightPrimary"), GetDynamicResource("QuiltDarkPrimary"))
		});
		selectedTrigger.Setters.Add(new Setter
		{
			Property = Button.TextColorProperty,
			Value = ThemeValue(GetStaticResource("White"), GetStaticResource("Black"))
		});
		button.Triggers.Add(selectedTrigger);

		return button;
	}

	private object GetStaticResource(string key)
	{
		// Page resources are checked before application resources, so a page key hides an
		// application key with the same name. A key found in neither gives null.
		if (Resources != null && Resources.TryGetValue(key, out var value))
			return value;
		if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
			return value;
		return null;
	}

	private static object GetDynamicResource(string key) =>
		((IMarkupExtension)new DynamicResourceExtension { Key = key }).ProvideValue(null);

	private static BindingBase ThemeValue(object light, object dark) => CreateThemeBinding(new Setter { Property = VisualElement.BackgroundColorProperty }, light, dark);
}
