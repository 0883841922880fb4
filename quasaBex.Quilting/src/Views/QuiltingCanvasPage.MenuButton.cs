/*
 * Builds one side-menu button for the quilting canvas page entirely in code, for use as an item
 * whose binding context is a menu entry. The entry supplies the icon, tooltip, enabled, selected,
 * flyout and icon-parameter values through bindings, while taps go to a command on the canvas
 * grid's binding context. Data triggers then restyle the button and switch its custom cursor as
 * the entry's state and the page's help mode change.
 */
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Xaml.Internals;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.Quilting.Helpers;
using quasaBex.Quilting.Views.Controls;

namespace quasaBex.Quilting.Views;

public partial class QuiltingCanvasPage : ContentPage
{
    private SideMenuButton CreateSideMenuButton()
    {
        var button = new SideMenuButton();
        // Default cursor set directly, so it returns whenever none of the cursor triggers below
        // matches.
        button.SetValue(CursorBehavior.CustomCursorProperty, CustomCursorIcon.Default);
        button.AutomationId = "AutomationId_SideMenuButton_Top";
        if (DeviceInfo.Platform == DevicePlatform.WinUI)
            button.Margin = new Thickness(1, 1, 0, 0);
        // The command is taken from the grid's binding context, so entries need not carry a
        // command of their own.
        button.SetBinding(SideMenuButton.CommandProperty, new Binding("BindingContext.MenuButtonTappedCommand", source: QuiltingCanvasGrid));
        // "." passes the button's own binding context, the menu entry, as the command parameter.
        button.SetBinding(SideMenuButton.CommandParameterProperty, new Binding("."));
        button.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsEnabled"));
        button.SizeChanged += MenuItemSizeChanged;
        // With "as Style", the style is null and the button stays unstyled if the resource is not
        // a Style.
        button.Style = FindStaticResource("SideMenuStyle") as Style;
        button.SetBinding(SideMenuButton.UniCodeProperty, new Binding("Icon"));
        button.SetBinding(ToolTipProperties.TextProperty, new Binding("ToolTipText"));

        var selectedBackgroundSetter = new Setter { Property = VisualElement.BackgroundColorProperty };
        // The selected colours come from light and dark resource pairs, combined by
        // CreateThemeBinding for the current theme.
        selectedBackgroundSetter.Value = CreateThemeBinding(selectedBackgroundSetter, FindStaticResource("QuiltLightPrimary"), FindStaticResource("QuiltDarkPrimary"));
        var selectedTextColorSetter = new Setter { Property = SideMenuButton.TextColorProperty };
        selectedTextColorSetter.Value = CreateThemeBinding(selectedTextColorSetter, FindStaticResource("White"), FindStaticResource("LightPrimaryTextColor"));
        var selectedTrigger = new DataTrigger(typeof(SideMenuButton))
        {
            Binding = new Binding("IsSelected"),
            Value = true
        };
        selectedTrigger.Setters.Add(selectedBackgroundSetter);
        selectedTrigger.Setters.Add(selectedTextColorSetter);
        button.Triggers.Add(selectedTrigger);

        var disabledTrigger = new DataTrigger(typeof(SideMenuButton))
        {
            Binding = new Binding("IsEnabled"),
            Value = false
        };
        // DynamicResource keeps the disabled grey in step if the "Gray400" resource is replaced at
        // run time.
        disabledTrigger.Setters.Add(new Setter { Property = SideMenuButton.TextColorProperty, Value = new DynamicResource("Gray400") });
        button.Triggers.Add(disabledTrigger);

        var flyoutTrigger = new DataTrigger(typeof(SideMenuButton))
        {
            Binding = new Binding("HasFlyout"),
            Value = true
        };
        flyoutTrigger.Setters.Add(new Setter { Property = CursorBehavior.CustomCursorProperty, Value = CustomCursorIcon.Hand });
        button.Triggers.Add(flyoutTrigger);

        // Help mode is read from the page's binding context rather than the entry's, so every
        // button reacts to the same flag.
        var helpModeTrigger = new DataTrigger(typeof(SideMenuButton))
        {
            Binding = new Binding("BindingContext.IsHelpButtonClicked", source: CanvasPage),
            Value = true
        };
        helpModeTrigger.Setters.Add(new Setter { Property = CursorBehavior.CustomCursorProperty, Value = CustomCursorIcon.Help });
        button.Triggers.Add(helpModeTrigger);

        // The Help entry itself has a trigger that sets the default cursor, while help mode sets
        // the Help cursor on buttons.
        var helpButtonTrigger = new DataTrigger(typeof(SideMenuButton))
        {
            Binding = new Binding("IconParameter"),
            Value = MenuButtons.Help
        };
        helpButtonTrigger.Setters.Add(new Setter { Property = CursorBehavior.CustomCursorProperty, Value = CustomCursorIcon.Default });
        button.Triggers.Add(helpButtonTrigger);

        return button;
    }
}
