/*
 * Builds, in code, the card that shows one block's stitching instruction: a Border around a
 * three-column Grid holding a picture, a stack of detail labels and an instructions button.
 * LoadDataTemplate creates each element and sets its fixed values. It sends every resource lookup,
 * theme colour and x:Reference source through ProvideMarkupValue, passing the element and its
 * ancestors so each markup extension knows where it sits in the tree. SetThemeBinding turns a pair
 * of light and dark resource keys into a theme binding through the same helper. Each ancestor
 * chain ends with the parentValues field, and each lookup also gets the name scopes from the
 * card's own scope outward.
 */
#nullable disable
using System.Reflection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Xaml.Internals;
using Microsoft.Maui.Devices;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Models;
using quasaBex.Quilting.Localization;
using quasaBex.Quilting.Views.Controls;

namespace quasaBex.Quilting.Views;

public partial class QuiltingProjectOverview : global::Microsoft.Maui.Controls.ContentPage
{
	private sealed partial class BlockInstructionTemplate
	{
		/// <summary>
		/// Each call returns a new Border with its own NameScope, so every item gets its own
		/// element tree; bindings without a Source, such as StitchingInstruction.Picture or
		/// BlockHeight, resolve against that item's BindingContext.
		/// </summary>
		internal object LoadDataTemplate()
		{
			var border = new Border();
			var nameScope = new NameScope();
			NameScope.SetNameScope(border, nameScope);
			// The card's own scope comes first, followed by the enclosing scopes held in fields;
			// this array is what lets reference names such as "Overview" and
			// "PrintInstructionView" be found.
			var scopes = new INameScope[] { nameScope, _scope385, _scope382, _scope380, _scope325, _scope99, _scope90, _scope12, _scope9, _scope0 };
			// PropertyInfo for BindingExtension.Source, used as the target property when an
			// x:Reference is resolved into a binding source.
			var sourceProperty = typeof(BindingExtension).GetProperty(nameof(BindingExtension.Source));

			border.SetValue(Border.StrokeProperty, Brush.Transparent);
			// StaticResource resolves once, here, searching the resources reachable from the
			// element chain given to ProvideMarkupValue.
			border.SetValue(VisualElement.StyleProperty, ProvideMarkupValue(new StaticResourceExtension { Key = "RoundedBorderStyle" }, VisualElement.StyleProperty, scopes, border));
			SetThemeBinding(border, VisualElement.BackgroundColorProperty, "BackgroundGrayColor", "QuiltDarkPageSecondaryBackground", scopes, border);
			border.SetValue(View.MarginProperty, new Microsoft.Maui.Thickness(0, 0, 0, 16));
			border.SetValue(Border.PaddingProperty, new Microsoft.Maui.Thickness(16));

			var grid = new Grid();
			// Picture and details size to their content, and the button column takes the remaining
			// width.
			grid.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollection(
				new ColumnDefinition(Microsoft.Maui.GridLength.Auto),
				new ColumnDefinition(Microsoft.Maui.GridLength.Auto),
				new ColumnDefinition(Microsoft.Maui.GridLength.Star)));
			grid.SetValue(Grid.ColumnSpacingProperty, 32d);

			var picture = new SVGCanvas();
			picture.SetBinding(SVGCanvas.SvgElementsProperty, new Binding("StitchingInstruction.Picture"));
			// The picture is square: 100 by 100 on Mac Catalyst and 80 by 80 elsewhere.
			picture.SetValue(VisualElement.HeightRequestProperty, DeviceInfo.Platform == DevicePlatform.MacCatalyst ? 100d : 80d);
			picture.SetValue(VisualElement.WidthRequestProperty, DeviceInfo.Platform == DevicePlatform.MacCatalyst ? 100d : 80d);
			grid.Children.Add(picture);

			var details = new StackLayout();
			details.SetValue(Grid.ColumnProperty, 1);
			details.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
			details.SetValue(StackBase.SpacingProperty, 8d);

			var title = new Label();
			title.SetValue(Label.PaddingProperty, new Microsoft.Maui.Thickness(0, 0, 0, 4));
			var titleText = new FormattedString();
			var titleSpan = new Span();
			// The chain runs innermost first (span, formatted string, label, stack, grid, border),
			// so the style lookup moves outward from the span.
			titleSpan.SetValue(Span.StyleProperty, ProvideMarkupValue(new StaticResourceExtension { Key = "SpanLabelSmallHeading" }, Span.StyleProperty, scopes, titleSpan, titleText, title, details, grid, border));
			titleSpan.SetBinding(Span.TextProperty, new Binding("StitchingInstruction.Instruction.Title"));
			titleText.Spans.Add(titleSpan);
			var countSpan = new Span();
			countSpan.SetValue(Span.StyleProperty, ProvideMarkupValue(new StaticResourceExtension { Key = "SpanLabelSmallHeading" }, Span.StyleProperty, scopes, countSpan, titleText, title, details, grid, border));
			// Appends the count after the title; a value of 3 renders as " (x3)".
			countSpan.SetBinding(Span.TextProperty, new Binding("BlockInstace", stringFormat: " (x{0})"));
			titleText.Spans.Add(countSpan);
			title.SetValue(Label.FormattedTextProperty, titleText);
			details.Children.Add(title);

			var occurrence = new Label();
			occurrence.SetValue(VisualElement.IsVisibleProperty, false);
			occurrence.SetBinding(Label.TextProperty, new Binding("Occurrence", stringFormat: "Used in {0}"));
			occurrence.SetValue(VisualElement.StyleProperty, ProvideMarkupValue(new StaticResourceExtension { Key = "LabelDefault" }, VisualElement.StyleProperty, scopes, occurrence, details, grid, border));
			details.Children.Add(occurrence);

			var size = new Label();
			size.SetValue(VisualElement.StyleProperty, ProvideMarkupValue(new StaticResourceExtension { Key = "LabelDefault" }, VisualElement.StyleProperty, scopes, size, details, grid, border));
			var sizeBinding = new MultiBinding();
			// Converter is a plain CLR property rather than a bindable one, so its PropertyInfo is
			// the target; the converter receives BlockHeight first and BlockWidth second, in the
			// order the bindings are added below.
			sizeBinding.Converter = (IMultiValueConverter)ProvideMarkupValue(new StaticResourceExtension { Key = "FormatUnitConverter" }, typeof(MultiBinding).GetProperty(nameof(MultiBinding.Converter)), scopes, sizeBinding, size, details, grid, border);
			sizeBinding.Bindings.Add(new Binding("BlockHeight"));
			sizeBinding.Bindings.Add(new Binding("BlockWidth"));
			size.SetBinding(Label.TextProperty, sizeBinding);
			details.Children.Add(size);
			grid.Children.Add(details);

			var instructionsButton = new CustomImageButton();
			instructionsButton.SetValue(Grid.ColumnProperty, 2);
			instructionsButton.SetValue(CustomImageButton.HorizontalAlignOptionsProperty, LayoutOptions.EndAndExpand);
			instructionsButton.SetValue(Element.AutomationIdProperty, "AutomationId_Quilt_Assembly_Instructions");
			SetThemeBinding(instructionsButton, Border.StrokeProperty, "ThemeColor", "QuiltDarkSecondary", scopes, instructionsButton, grid, border);
			instructionsButton.SetValue(Border.StrokeShapeProperty, new RoundRectangle
			{
				CornerRadius = new Microsoft.Maui.CornerRadius(8, 8, 8, 8),
			});
			instructionsButton.SetValue(Border.StrokeThicknessProperty, 2d);
			instructionsButton.SetValue(CustomImageButton.FontFamilyProperty, "PoppinsRegular");
			instructionsButton.SetValue(CustomImageButton.TextProperty, AppResources.quilt_block_instructions);
			SetThemeBinding(instructionsButton, CustomImageButton.TextColorProperty, "PrimaryTextColor", "White", scopes, instructionsButton, grid, border);
			// The path starts at BindingContext because the source is the element named
			// "Overview", not the list item.
			var showSmallButtonBinding = new BindingExtension { Path = "BindingContext.ShowSmallButton" };
			showSmallButtonBinding.Source = ProvideMarkupValue(new ReferenceExtension { Name = "Overview" }, sourceProperty, scopes, showSmallButtonBinding, instructionsButton, grid, border);
			// Source is already set, so ProvideValue is given no service provider.
			instructionsButton.SetBinding(CustomImageButton.IsTextVisibleProperty, ((IMarkupExtension<BindingBase>)showSmallButtonBinding).ProvideValue(null));
			SetThemeBinding(instructionsButton, VisualElement.BackgroundColorProperty, "White", "QuiltDarkPageBackground", scopes, instructionsButton, grid, border);
			instructionsButton.SetValue(CustomImageButton.UniCodeProperty, FontIcons.Info_32);
			// The command comes from the element named "PrintInstructionView", while the parameter
			// binding below passes the item itself through ".".
			var commandBinding = new BindingExtension { Path = "BindingContext.BlockInstructionTappedCommand" };
			commandBinding.Source = ProvideMarkupValue(new ReferenceExtension { Name = "PrintInstructionView" }, sourceProperty, scopes, commandBinding, instructionsButton, grid, border);
			instructionsButton.SetBinding(CustomImageButton.CommandProperty, ((IMarkupExtension<BindingBase>)commandBinding).ProvideValue(null));
			instructionsButton.SetBinding(CustomImageButton.CommandParameterProperty, new Binding("."));

			var helpModeTrigger = new DataTrigger(typeof(CustomImageButton));
			var helpModeBinding = new BindingExtension { Path = "BindingContext.IsInHelpMode" };
			helpModeBinding.Source = ProvideMarkupValue(new ReferenceExtension { Name = "Overview" }, sourceProperty, scopes, helpModeBinding, helpModeTrigger, instructionsButton, grid, border);
			helpModeTrigger.Binding = ((IMarkupExtension<BindingBase>)helpModeBinding).ProvideValue(null);
			// When the bound help-mode value matches "True", the setter applies the help cursor;
			// the cursor reverts when the value no longer matches.
			helpModeTrigger.Value = "True";
			helpModeTrigger.Setters.Add(new Setter
			{
				Property = CursorBehavior.CustomCursorProperty,
				Value = CustomCursorIcon.Help,
			});
			instructionsButton.Triggers.Add(helpModeTrigger);
			grid.Children.Add(instructionsButton);

			border.SetValue(Border.ContentProperty, grid);
			return border;
		}

		/// <summary>
		/// Gives a markup extension the same context it would have in XAML: the target object, its
		/// ancestors and the name scopes, offered as both IProvideValueTarget and
		/// IReferenceProvider.
		/// </summary>
		private object ProvideMarkupValue(IMarkupExtension markupExtension, object targetProperty, INameScope[] scopes, params object[] targetAndParents)
		{
			// The given chain comes first and parentValues after it; for example, 3 given objects
			// and 2 parent values make an array of 5 in that order.
			var objectAndParents = new object[targetAndParents.Length + parentValues.Length];
			targetAndParents.CopyTo(objectAndParents, 0);
			parentValues.CopyTo(objectAndParents, targetAndParents.Length);
			var valueTargetProvider = new SimpleValueTargetProvider(objectAndParents, targetProperty, scopes, false);
			var serviceProvider = new XamlServiceProvider();
			serviceProvider.Add(typeof(Microsoft.Maui.Controls.Xaml.IProvideValueTarget), valueTargetProvider);
			serviceProvider.Add(typeof(IReferenceProvider), valueTargetProvider);
			return markupExtension.ProvideValue(serviceProvider);
		}

		/// <summary>
		/// Each theme side is a DynamicResource, so the colour follows both light/dark switches and
		/// later changes to the named resources.
		/// </summary>
		private void SetThemeBinding(BindableObject target, BindableProperty property, string lightKey, string darkKey, INameScope[] scopes, params object[] targetAndParents)
		{
			var themeBinding = new AppThemeBindingExtension
			{
				Light = new DynamicResource(lightKey),
				Dark = new DynamicResource(darkKey),
			};
			// The extension returns a BindingBase, so it is applied with SetBinding rather than
			// SetValue.
			target.SetBinding(property, (BindingBase)ProvideMarkupValue(themeBinding, property, scopes, targetAndParents));
		}
	}
}
