/*
 * Builds in code the item template for a row of icon buttons: each button binds its text, tooltip
 * and command parameter to its item, and sends taps to a command on the binding context of
 * PrintInstructionView. Two data triggers on the item's IsSelected value swap the button's
 * background and text colors, and each color is a light/dark pair chosen by the app theme.
 * FindStaticResource supplies the styles, fonts and colors, and CreateThemeBinding turns each
 * color pair into a binding for a trigger setter.
 */
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;

namespace quasaBex.Quilting.Views;

public partial class QuiltingProjectOverview : ContentPage
{
	#region Print
	private DataTemplate LoadDataTemplate()
	{
		return new DataTemplate(() => {
			var button = new Button();
			// Gives each button made from the template a name scope of its own.
			NameScope.SetNameScope(button, new NameScope());
			button.SetBinding(Button.TextProperty, new Binding("Icon"));
			button.SetValue(VisualElement.StyleProperty, FindStaticResource("QuiltingPrintTabAreaButtonStyle"));
			button.SetValue(Button.FontFamilyProperty, FindStaticResource("FontIcons"));
			button.FontSize = 32d;
			// The binding source is the view rather than the item, so the command comes from the
			// view's binding context while the item is passed as the parameter below.
			button.SetBinding(Button.CommandProperty, new Binding {Source = PrintInstructionView, Path = "BindingContext.SubLayoutTappedCommand"});
			button.SetBinding(Button.CommandParameterProperty, new Binding {Path = "."});
			button.SetBinding(ToolTipProperties.TextProperty, new Binding {Path = "ToolTipText"});

			var unselectedTrigger = new DataTrigger(typeof(Button)) {Binding = new Binding {Path = "IsSelected"}, Value = "false"};
			var unselectedBackgroundSetter = new Setter {Property = VisualElement.BackgroundColorProperty};
			// The setter is passed in so the theme binding can be given this setter as its target.
			unselectedBackgroundSetter.Value = CreateThemeBinding(unselectedBackgroundSetter, FindStaticResource("BackgroundGrayColor"), FindStaticResource("QuiltDarkPageSecondaryBackground"));
			unselectedTrigger.Setters.Add(unselectedBackgroundSetter);
			var unselectedTextColorSetter = new Setter {Property = Button.TextColorProperty};
			unselectedTextColorSetter.Value = CreateThemeBinding(unselectedTextColorSetter, FindStaticResource("LightPrimaryTextColor"), FindStaticResource("White"));
			unselectedTrigger.Setters.Add(unselectedTextColorSetter);
			button.Triggers.Add(unselectedTrigger);

			var selectedTrigger = new DataTrigger(typeof(Button)) {Binding = new Binding {Path = "IsSelected"}, Value = "True"};
			var selectedBackgroundSetter = new Setter {Property = VisualElement.BackgroundColorProperty};
			selectedBackgroundSetter.Value = CreateThemeBinding(selectedBackgroundSetter, new DynamicResource("QuiltLightPrimary"), new DynamicResource("QuiltDarkPrimary"));
			selectedTrigger.Setters.Add(selectedBackgroundSetter);
			var selectedTextColorSetter = new Setter {Property = Button.TextColorProperty};
			selectedTextColorSetter.Value = CreateThemeBinding(selectedTextColorSetter, FindStaticResource("White"), FindStaticResource("Black"));
			selectedTrigger.Setters.Add(selectedTextColorSetter);
			button.Triggers.Add(selectedTrigger);

			return button;
		});
	}

	/// <summary>
	/// Looks in the page's own Resources first, then in the application's, and skips the
	/// application when Application.Current is null. A missing key throws KeyNotFoundException
	/// rather than returning null.
	/// </summary>
	private object FindStaticResource(string key)
	{
		if (Resources.TryGetValue(key, out var value))
			return value;
		if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
			return value;
		throw new KeyNotFoundException($"StaticResource not found for key {key}");
	}

	private static BindingBase CreateThemeBinding(Setter setter, object light, object dark)
	{
		var extension = new AppThemeBindingExtension {Light = light, Dark = dark};
		// Calls ProvideValue through the IMarkupExtension<BindingBase> interface, with
		// SetterValueTarget as the service provider.
		return ((IMarkupExtension<BindingBase>)extension).ProvideValue(new SetterValueTarget(setter));
	}

	private sealed class SetterValueTarget : IServiceProvider, IProvideValueTarget
	{
		private readonly Setter _setter;

		public SetterValueTarget(Setter setter)
		{
			_setter = setter;
		}

		public object TargetObject => _setter;

		/// <summary>
		/// Returns the reflected PropertyInfo of Setter.Value as the target property.
		/// </summary>
		public object TargetProperty => typeof(Setter).GetProperty(nameof(Setter.Value));

		public object GetService(Type serviceType)
		{
			// Answers only requests for IProvideValueTarget and returns null for any other service
			// type.
			return serviceType == typeof(IProvideValueTarget) ? this : null;
		}
	}
	#endregion Print
}
