/*
 * Builds the multiply panel's controls in code: a toolbar of multiply options, then either a
 * prompt and error text while nothing is selected, or a scroll view with the horizontal, vertical
 * and fill-mat settings, the group switch, and cancel and apply controls. Visibility of these
 * sections and the cancel and apply commands are bound to view model properties. Translated text
 * goes through SetTranslatedValue.
 */
using EmbroideryApp.Converters;
using EmbroideryApp.Extensions;
using EmbroideryApp.ViewModels;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;

namespace EmbroideryApp.Views.Controls.Crafting;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CraftingMultiplyPanel : ContentView
{
    /// <summary>
    /// On MacCatalyst, tappable bordered labels replace the Buttons, sharing commands and
    /// automation ids.
    /// </summary>
    private void InitializeComponent()
    {
        var platform = DeviceInfo.Platform;
        var isMacCatalyst = platform == DevicePlatform.MacCatalyst;
        var isWindows = platform == DevicePlatform.WinUI;

        var multiplySelectionToBool = new MultiplySelectionToBoolConverter();
        var multiplyNoneSelectionToBool = new MultiplyNoneSelectionToBoolConverter();
        Resources.Add("MultiplySelectionToBool", multiplySelectionToBool);
        Resources.Add("MultiplyNoneSelectionToBool", multiplyNoneSelectionToBool);
        Resources.Add("EqualsConverter", new EqualsConverter());

        var disabledButtonStyle = new Style(typeof(Button));
        disabledButtonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.LightGray });
        disabledButtonStyle.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = true });
        Resources.Add("DisabledButtonStyle", disabledButtonStyle);

        var rootLayout = new StackLayout();

        // Toolbar with the multiply options
        var toolbarFrame = new Frame
        {
            HasShadow = false,
            WidthRequest = isMacCatalyst ? 330 : isWindows ? 295 : 248,
            Margin = new Thickness(0, 0, 0, 32),
            Padding = new Thickness(0),
            CornerRadius = 12f,
            AutomationId = "automation_mainframe_frame_multiplypanel",
            HorizontalOptions = LayoutOptions.Center,
        };
        toolbarFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "EmbroideryMenuButtonColor");

        var toolbarItems = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Padding = isWindows ? new Thickness(-1) : new Thickness(0),
        };
        toolbarItems.SetBinding(BindableLayout.ItemsSourceProperty, "MultiplyPanelItemSource");
        BindableLayout.SetItemTemplate(toolbarItems, new DataTemplate(new MultiplyPanelItemTemplate { root = this }.LoadDataTemplate));
        toolbarFrame.Content = toolbarItems;
        rootLayout.Children.Add(toolbarFrame);

        var contentGrid = new Grid
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
        };
        if (isMacCatalyst)
            contentGrid.Margin = new Thickness(0, 0, -32, 0);

        // Shown while no multiply method is selected
        var noSelectionLayout = new StackLayout { Spacing = 32 };

        var selectMultiplyLabel = new Label
        {
            ClassId = "NoMultiplySelected",
            StyleClass = new List<string> { "LabelBody2" },
            AutomationId = "automation_SelectMultiply_lbl_multiplypanel",
            HorizontalTextAlignment = TextAlignment.Center,
        };
        SetTranslatedValue(selectMultiplyLabel, Label.TextProperty, new I18n { Name = LanguageKeys.emb_multiply_panel_select_multiply });
        if (isMacCatalyst)
            selectMultiplyLabel.Margin = new Thickness(0, 0, 32, 0);
        selectMultiplyLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("MultiplySelectionState", converter: multiplySelectionToBool, converterParameter: MultiplySelectionEnum.None));
        selectMultiplyLabel.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_multiply_panel_label_select_multiply_method);
        noSelectionLayout.Children.Add(selectMultiplyLabel);

        var multiplyErrorLabel = new Label
        {
            ClassId = "NoMultiplySelected",
            StyleClass = new List<string> { "LabelBody2" },
            FontSize = 14,
            AutomationId = "automation_MultiplyError_lbl_multiplypanel",
            FontFamily = "PoppinsSemiBold",
            HorizontalTextAlignment = TextAlignment.Center,
        };
        multiplyErrorLabel.SetBinding(Label.TextProperty, "MultiplyErrorString");
        multiplyErrorLabel.SetDynamicResource(Label.TextColorProperty, "ErrorColor");
        multiplyErrorLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowMultiplyError");
        if (platform == DevicePlatform.Android)
            multiplyErrorLabel.LineHeight = 1.2;
        else if (platform == DevicePlatform.iOS)
            multiplyErrorLabel.LineHeight = 0.9;
        else if (isWindows)
            multiplyErrorLabel.LineHeight = 1.5;
        if (isMacCatalyst)
            multiplyErrorLabel.Margin = new Thickness(0, 0, 32, 0);
        multiplyErrorLabel.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_multiply_panel_label_select_multiply_method);
        noSelectionLayout.Children.Add(multiplyErrorLabel);

        contentGrid.Children.Add(noSelectionLayout);

        // Settings of the selected multiply method
        parent_scroll_view = new ScrollView
        {
            StyleId = "parent_scroll_view",
            Margin = isMacCatalyst ? new Thickness(0) : new Thickness(-32),
            VerticalOptions = LayoutOptions.FillAndExpand,
        };
        parent_scroll_view.SetBinding(VisualElement.IsVisibleProperty, new Binding("MultiplySelectionState", converter: multiplyNoneSelectionToBool));

        outputPanel = new StackLayout
        {
            StyleId = "outputPanel",
            Margin = isMacCatalyst ? new Thickness(0) : new Thickness(32, 32, 32, 32),
            Spacing = 32,
        };
        if (isMacCatalyst)
            outputPanel.Padding = new Thickness(0, 0, 32, 0);

        var multiplyTitleLabel = new Label
        {
            ClassId = "MultiplyHorizontalSelected",
            StyleClass = new List<string> { "LabelPanelHeading" },
            AutomationId = "automation_MultiplyTitle_lbl_multiplypanel",
        };
        multiplyTitleLabel.SetBinding(Label.TextProperty, "MultiplyTitle");
        multiplyTitleLabel.SetBinding(HelpView.IDProperty, "MultiplyPanelSelectedHeaderHelpID");
        outputPanel.Children.Add(multiplyTitleLabel);

        horizontal_view = new CraftingMultiplyHorizontalView { StyleId = "horizontal_view" };
        horizontal_view.SetBinding(VisualElement.IsVisibleProperty, "HorizontalViewVisible");
        if (isMacCatalyst)
            horizontal_view.Margin = new Thickness(0, 0, -32, 0);
        outputPanel.Children.Add(horizontal_view);

        vertical_view = new CraftingMultiplyVerticalView { StyleId = "vertical_view" };
        vertical_view.SetBinding(VisualElement.IsVisibleProperty, "VerticalViewVisible");
        if (isMacCatalyst)
            vertical_view.Margin = new Thickness(0, 0, -32, 0);
        outputPanel.Children.Add(vertical_view);

        fill_mat_view = new CraftingMultiplyFillMat { StyleId = "fill_mat_view" };
        fill_mat_view.SetBinding(VisualElement.IsVisibleProperty, "FillMatViewVisible");
        if (isMacCatalyst)
            fill_mat_view.Margin = new Thickness(0, 0, -32, 0);
        outputPanel.Children.Add(fill_mat_view);

        // Arrangement and grouping, hidden while filling the mat
        object? invertBool = null;
        Application.Current?.Resources.TryGetValue("InvertBool", out invertBool);

        var arrangementLayout = new StackLayout { Spacing = 24 };
        arrangementLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("FillMatViewVisible", converter: invertBool as IValueConverter));

        var arrangementLabel = new Label
        {
            StyleClass = new List<string> { "LabelPanelSubHeading" },
            AutomationId = "automation_arrangement_lbl_multiplypanel",
        };
        SetTranslatedValue(arrangementLabel, Label.TextProperty, new I18n { Name = LanguageKeys.emb_multiply_panel_arrangement });
        arrangementLabel.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_multiply_panel_label_arrangement);
        arrangementLayout.Children.Add(arrangementLabel);

        var groupGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(isWindows ? new GridLength(44) : GridLength.Auto)),
            ColumnSpacing = 8,
        };

        var groupLabel = new Label
        {
            HorizontalOptions = LayoutOptions.StartAndExpand,
            StyleClass = new List<string> { "LabelBody2" },
            AutomationId = "automation_group_lbl_multiplypanel",
            VerticalTextAlignment = TextAlignment.Center,
        };
        Grid.SetColumn(groupLabel, 0);
        SetTranslatedValue(groupLabel, Label.TextProperty, new I18n { Name = LanguageKeys.common_label_group });
        groupLabel.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_multiply_panel_label_group);
        groupGrid.Children.Add(groupLabel);

        var groupSwitch = new Switch
        {
            VerticalOptions = LayoutOptions.Center,
            AutomationId = "automation_group_switch_multiplypanel",
        };
        Grid.SetColumn(groupSwitch, 2);
        groupSwitch.SetBinding(Switch.IsToggledProperty, "GroupOn");
        groupSwitch.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        groupSwitch.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_multiply_panel_group_switch);
        groupGrid.Children.Add(groupSwitch);

        arrangementLayout.Children.Add(groupGrid);
        outputPanel.Children.Add(arrangementLayout);

        // Cancel and apply
        var buttonGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.Fill,
            ColumnSpacing = 10,
            Margin = new Thickness(0, 0, 0, 32),
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(new GridLength(4, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(4, GridUnitType.Star))),
        };
        Grid.SetColumn(buttonGrid, 2);

        var cancelButton = new Button
        {
            FontSize = 15,
            Margin = new Thickness(0, 0, 10, 0),
            Padding = new Thickness(5, 0, 5, 0),
            StyleClass = new List<string> { "CancelButton" },
            AutomationId = "automation_cancel_btn_multiplypanel",
            IsVisible = !isMacCatalyst,
        };
        Grid.SetColumn(cancelButton, 0);
        SetTranslatedValue(cancelButton, Button.TextProperty, new I18n { Name = LanguageKeys.emb_btn_cancel });
        cancelButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        cancelButton.SetBinding(Button.CommandProperty, "CancelMultiplyCommand");
        cancelButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_multiply_panel_button_cancel);
        buttonGrid.Children.Add(cancelButton);

        var cancelBorder = new Border
        {
            IsVisible = isMacCatalyst,
            AutomationId = "automation_cancel_btn_multiplypanel",
            Margin = new Thickness(0, 0, 10, 0),
            Padding = new Thickness(5, 0, 5, 0),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) },
            StyleClass = new List<string> { "CancelButtonBorder" },
        };
        Grid.SetColumn(cancelBorder, 0);
        cancelBorder.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_multiply_panel_button_cancel);
        var cancelTap = new TapGestureRecognizer();
        cancelTap.SetBinding(TapGestureRecognizer.CommandProperty, "CancelMultiplyCommand");
        cancelBorder.GestureRecognizers.Add(cancelTap);

        var cancelBorderLabel = new Label
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            StyleClass = new List<string> { "CancelBorderLabel" },
            FontSize = 15,
        };
        SetTranslatedValue(cancelBorderLabel, Label.TextProperty, new I18n { Name = LanguageKeys.emb_btn_cancel });
        cancelBorderLabel.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        cancelBorder.Content = cancelBorderLabel;
        buttonGrid.Children.Add(cancelBorder);

        var applyButton = new Button
        {
            IsVisible = !isMacCatalyst,
            StyleClass = new List<string> { "OKButton" },
            Padding = new Thickness(5, 0, 5, 0),
            AutomationId = "automation_apply_btn_multiplypanel",
        };
        Grid.SetColumn(applyButton, 1);
        SetTranslatedValue(applyButton, Button.TextProperty, new I18n { Name = LanguageKeys.emb_multiply_panel_apply });
        applyButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        applyButton.SetBinding(Button.CommandProperty, "ApplyMultiplyCommand");
        applyButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_craft_multiply_panel_apply_button);
        var applyButtonTrigger = new DataTrigger(typeof(Button))
        {
            Binding = new Binding("ShowApplyButton"),
            Value = "False",
        };
        applyButtonTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
        applyButtonTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.LightGray });
        var applyButtonStyle = new Style(typeof(Button));
        applyButtonStyle.Triggers.Add(applyButtonTrigger);
        applyButton.Style = applyButtonStyle;
        buttonGrid.Children.Add(applyButton);

        var applyBorder = new Border
        {
            IsVisible = isMacCatalyst,
            AutomationId = "automation_apply_btn_multiplypanel",
            Padding = new Thickness(5, 10, 5, 10),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
            StyleClass = new List<string> { "OKButtonBorder" },
        };
        Grid.SetColumn(applyBorder, 1);
        applyBorder.SetValue(HelpView.IDProperty, HelpView.ID.helpid_craft_multiply_panel_apply_button);
        var applyTap = new TapGestureRecognizer();
        applyTap.SetBinding(TapGestureRecognizer.CommandProperty, "ApplyMultiplyCommand");
        applyBorder.GestureRecognizers.Add(applyTap);
        var applyBorderTrigger = new DataTrigger(typeof(Border))
        {
            Binding = new Binding("ShowApplyButton"),
            Value = "False",
        };
        applyBorderTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
        applyBorderTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.LightGray });
        var applyBorderStyle = new Style(typeof(Border));
        applyBorderStyle.Triggers.Add(applyBorderTrigger);
        applyBorder.Style = applyBorderStyle;

        var applyBorderLabel = new Label
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            StyleClass = new List<string> { "OKButtonBorderLabel" },
        };
        SetTranslatedValue(applyBorderLabel, Label.TextProperty, new I18n { Name = LanguageKeys.emb_multiply_panel_apply });
        applyBorderLabel.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        applyBorder.Content = applyBorderLabel;
        buttonGrid.Children.Add(applyBorder);

        outputPanel.Children.Add(buttonGrid);
        parent_scroll_view.Content = outputPanel;
        contentGrid.Children.Add(parent_scroll_view);
        rootLayout.Children.Add(contentGrid);

        Content = rootLayout;
    }

    private static void SetTranslatedValue(BindableObject target, BindableProperty property, I18n text)
    {
        var value = ((IMarkupExtension)text).ProvideValue(new ValueTargetProvider(target, property));
        // ProvideValue may return a binding, which must be attached with SetBinding rather than
        // set as the value.
        if (value is BindingBase binding)
            target.SetBinding(property, binding);
        else
            target.SetValue(property, value);
    }

    /// <summary>
    /// Gives ProvideValue the target element and property, the way a markup extension receives them
    /// when used in XAML.
    /// </summary>
    private sealed class ValueTargetProvider : IServiceProvider, IProvideValueTarget
    {
        public ValueTargetProvider(object targetObject, object targetProperty)
        {
            TargetObject = targetObject;
            TargetProperty = targetProperty;
        }

        public object TargetObject { get; }

        public object TargetProperty { get; }

        /// <summary>
        /// Only IProvideValueTarget is served; other requests get null.
        /// </summary>
        public object? GetService(Type serviceType) => serviceType == typeof(IProvideValueTarget) ? this : null;
    }
}
