/*
 * Sets up the quilting canvas page and builds its menus in code. The constructor shares one view
 * model as binding context, page property and field, and gives the view model a callback that
 * redraws the canvas. Each side menu button comes from a code-built template that binds to the
 * menu item, sends taps to the page view model's command, and uses data triggers for its selected,
 * disabled, flyout and help states. Theme-dependent colours are built by running
 * AppThemeBindingExtension by hand, with a small service provider that names the Setter being
 * filled.
 */
using Microsoft.Maui.Controls.Internals;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Models;
using quasaBex.Quilting.ViewModels;
using quasaBex.Quilting.ViewModels.Fabrics;
using quasaBex.Quilting.Views.Controls;

namespace quasaBex.Quilting.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class QuiltingCanvasPage : ContentPage
{
    private CanvasPageViewModel? viewModel;

    public QuiltingCanvasPage(CanvasPageViewModel viewModel)
	{
		InitializeComponent();
		// One instance is stored three ways, so the binding context and the view model reached
		// through the field are the same object.
		BindingContext = ViewModel = this.viewModel = viewModel;
		TouchEventsSanitizer = new quasaBex.App.Shared.Canvas.TouchEventsSanitizer();
		// Stroke and selection tool sizes in device-independent units; the density is applied below.
		_strokeColor = Color.FromArgb("#636363");
		_strokeThickness = 1;
		_selectionToolSize = 8;
		_maxZoomLevelDesktop = 1000;
		InitiallizeCanvasParameters();
		// The view model can ask for a redraw through this delegate without holding a reference to
		// the canvas view.
		viewModel.InvalidateCanvas = () => CanvasView.InvalidateSurface();
		BindableLayout.SetItemTemplate(SideMenu, CreateSideMenuButtonTemplate());
		BindableLayout.SetItemTemplate(LeftMenu, CreateLeftMenuItemTemplate());
		TopMenuHost.Content = CreateTopMenuItem();
	}

    private DataTemplate CreateSideMenuButtonTemplate()
    {
        return new DataTemplate(() =>
        {
            var button = new SideMenuButton();
            if (DeviceInfo.Platform == DevicePlatform.WinUI)
                button.Margin = new Thickness(1, 1, 0, 0);
            button.SetValue(CursorBehavior.CustomCursorProperty, CustomCursorIcon.Default);
            button.AutomationId = "AutomationId_SideMenuButton_Left";
            // The item's binding context is the menu item itself, so the command is read from
            // QuiltingCanvasGrid's binding context. The "." parameter passes the tapped item to
            // that command.
            button.SetBinding(SideMenuButton.CommandProperty, new Binding("BindingContext.MenuButtonTappedCommand", source: QuiltingCanvasGrid));
            button.SetBinding(SideMenuButton.CommandParameterProperty, new Binding("."));
            button.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsEnabled"));
            button.Style = FindStaticResource("SideMenuStyle") as Style;
            button.SetBinding(SideMenuButton.UniCodeProperty, new Binding("Icon"));
            button.SetBinding(ToolTipProperties.TextProperty, new Binding("ToolTipText"));

            var selectedTrigger = new DataTrigger(typeof(SideMenuButton)) { Binding = new Binding("IsSelected"), Value = true };
            var selectedBackground = new Setter { Property = VisualElement.BackgroundColorProperty };
            // A plain colour would not follow the theme. A binding switches between the light and
            // dark resource when the app theme changes.
            selectedBackground.Value = CreateThemeBinding(selectedBackground, FindStaticResource("QuiltLightPrimary"), FindStaticResource("QuiltDarkPrimary"));
            selectedTrigger.Setters.Add(selectedBackground);
            var selectedText = new Setter { Property = SideMenuButton.TextColorProperty };
            selectedText.Value = CreateThemeBinding(selectedText, FindStaticResource("White"), FindStaticResource("LightPrimaryTextColor"));
            selectedTrigger.Setters.Add(selectedText);
            button.Triggers.Add(selectedTrigger);

            var disabledTrigger = new DataTrigger(typeof(SideMenuButton)) { Binding = new Binding("IsEnabled"), Value = false };
            disabledTrigger.Setters.Add(new Setter { Property = SideMenuButton.TextColorProperty, Value = new DynamicResource("Gray400") });
            button.Triggers.Add(disabledTrigger);

            var flyoutTrigger = new DataTrigger(typeof(SideMenuButton)) { Binding = new Binding("HasFlyout"), Value = true };
            flyoutTrigger.Setters.Add(new Setter { Property = CursorBehavior.CustomCursorProperty, Value = CustomCursorIcon.Hand });
            button.Triggers.Add(flyoutTrigger);

            // This trigger binds to CanvasPage's context rather than the item's. In help mode,
            // every button shows the help cursor.
            var helpTrigger = new DataTrigger(typeof(SideMenuButton)) { Binding = new Binding("BindingContext.IsHelpButtonClicked", source: CanvasPage), Value = true };
            helpTrigger.Setters.Add(new Setter { Property = CursorBehavior.CustomCursorProperty, Value = CustomCursorIcon.Help });
            button.Triggers.Add(helpTrigger);

            return button;
        });
    }

    /// <summary>
    /// Looks in page resources first, then in application resources. If neither has the key it
    /// returns null, and that null reaches the setters unchanged.
    /// </summary>
    private object? FindStaticResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;
        return null;
    }

    private static BindingBase CreateThemeBinding(Setter setter, object? light, object? dark)
    {
        var extension = new AppThemeBindingExtension { Light = light, Dark = dark };
        // ProvideValue needs a service that names the target object and property. Here that target
        // is the Setter's Value property.
        return ((IMarkupExtension<BindingBase>)extension).ProvideValue(new SetterTargetProvider(setter));
    }

    private sealed class SetterTargetProvider : IServiceProvider, IProvideValueTarget
    {
        private readonly Setter setter;

        public SetterTargetProvider(Setter setter) => this.setter = setter;

        public object TargetObject => setter;

        public object TargetProperty => typeof(Setter).GetProperty(nameof(Setter.Value))!;

        /// <summary>
        /// Only IProvideValueTarget is served. A request for any other service gets null.
        /// </summary>
        public object? GetService(Type serviceType) => serviceType == typeof(IProvideValueTarget) ? this : null;
    }
}
