/*
 * Builds the sewing assistant view in code: a scrolling stack with fabric and technique selector
 * cards, an accessories list, a video area and an HTML step viewer, plus a coach mark over a
 * transparent overlay. Named elements are registered in a name scope before layout.
 * Viewport-dependent values and localized texts come from running markup extensions with a service
 * provider built here. Most sections show or hide through converters on bound view model
 * properties.
 */
using quasaBex.App.Shared;
using quasaBex.App.Shared.Models;
using quasaBex.SewingAssistant.Extensions;
using quasaBex.App.Shared.Extensions;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Core.Platform;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Views.Controls;
using quasaBex.SewingAssistant.Converters;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Xaml.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Layouts;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class SewingAssistantView : ContentView
{
    private Label NoInternetConnectionTablet;
    private TapGestureRecognizer TechniqueSelection;
    private Label accesoriesIcon;
    private Button button;
    private CoachMark coachmark;
    private TapGestureRecognizer fabricSelection;
    private Border fabricSelector;
    private Label howToDoTitle;
    private ScrollView sewingAssistantScroll;
    private Border techniqueSelector;
    private Image thumbnailTablet;
    private Label utilitiesTitle;
    private VerticalStackLayout verticalStack;
    private Grid webGrid;
    private WebView webview;
	private void InitializeComponent()
	{
		var nullToVisibilityConverter = new NullToVisibilityConverter();
		var fontIconConverter = new FabricTechniqueFontIconConverter();
		var notNullToVisibilityConverter = new NotNullToVisibilityConverter();
		var anyNullToVisibilityConverter = new AnyNullToVisibilityConverter();
		var emptyListToVisibilityConverter = new EmptyListToVisibilityConverter();
		var nullToOpacityConverter = new NullToOpacityConverter();
		var stringIsNotNullToBoolConverter = new StringIsNotNullToBoolConverter();
		var techniqueStepToHtmlConverter = new TechniqueStepToHTMLConverter();

		var rootGrid = new Grid();
		sewingAssistantScroll = new ScrollView();
		verticalStack = new VerticalStackLayout();
		fabricSelector = new Border();
		fabricSelection = new TapGestureRecognizer();
		techniqueSelector = new Border();
		TechniqueSelection = new TapGestureRecognizer();
		utilitiesTitle = new Label();
		accesoriesIcon = new Label();
		thumbnailTablet = new Image();
		button = new Button();
		NoInternetConnectionTablet = new Label();
		howToDoTitle = new Label();
		webGrid = new Grid();
		webview = new WebView();
		coachmark = new CoachMark();

		var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
		NameScope.SetNameScope(this, nameScope);
		RegisterNamedElement(nameScope, "sewingAssistantScroll", sewingAssistantScroll);
		RegisterNamedElement(nameScope, "verticalStack", verticalStack);
		RegisterNamedElement(nameScope, "fabricSelector", fabricSelector);
		RegisterNamedElement(nameScope, "fabricSelection", fabricSelection);
		RegisterNamedElement(nameScope, "techniqueSelector", techniqueSelector);
		RegisterNamedElement(nameScope, "TechniqueSelection", TechniqueSelection);
		RegisterNamedElement(nameScope, "utilitiesTitle", utilitiesTitle);
		RegisterNamedElement(nameScope, "accesoriesIcon", accesoriesIcon);
		RegisterNamedElement(nameScope, "thumbnailTablet", thumbnailTablet);
		RegisterNamedElement(nameScope, "button", button);
		RegisterNamedElement(nameScope, "NoInternetConnectionTablet", NoInternetConnectionTablet);
		RegisterNamedElement(nameScope, "howToDoTitle", howToDoTitle);
		RegisterNamedElement(nameScope, "webGrid", webGrid);
		RegisterNamedElement(nameScope, "webview", webview);
		RegisterNamedElement(nameScope, "coachmark", coachmark);

		Resources.Add("NullToVisibilityConverter", nullToVisibilityConverter);
		Resources.Add("FontIconConverter", fontIconConverter);
		Resources.Add("NotNullToVisibilityConverter", notNullToVisibilityConverter);
		Resources.Add("AnyNullToVisibilityConverter", anyNullToVisibilityConverter);
		Resources.Add("EmptyListToVisibilityConverter", emptyListToVisibilityConverter);
		Resources.Add("NullToOpacityConverter", nullToOpacityConverter);
		Resources.Add("StringIsNotNullToBoolConverter", stringIsNotNullToBoolConverter);
		Resources.Add("TechniqueStepToHTMLConverter", techniqueStepToHtmlConverter);

		sewingAssistantScroll.VerticalScrollBarVisibility = DeviceInfo.Platform == DevicePlatform.MacCatalyst
			? ScrollBarVisibility.Always
			: ScrollBarVisibility.Never;
		if (DeviceInfo.Platform == DevicePlatform.MacCatalyst)
			sewingAssistantScroll.WidthRequest = 600;

		verticalStack.SetBinding(View.MarginProperty, ViewportBinding(new OnViewportOrientationExtension { Compact = "16,16,16,24", Default = "75,48,75,24" }, verticalStack, View.MarginProperty));
		verticalStack.SetBinding(VisualElement.MinimumWidthRequestProperty, ViewportBinding(new OnViewportOrientationExtension { Medium = "350", Extended = "350" }, verticalStack, VisualElement.MinimumWidthRequestProperty));

		// Fabric selector
		fabricSelector.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
		fabricSelector.AutomationId = "SewingAssistantTechniqueSelectorBorder";
		fabricSelector.StyleClass = new List<string> { "Card-8", "Op-9" };
		fabricSelector.SetBinding(VisualElement.HeightRequestProperty, ViewportBinding(new OnViewportOrientationExtension { Compact = "50", Default = "56" }, fabricSelector, VisualElement.HeightRequestProperty));
		fabricSelector.SetBinding(Border.PaddingProperty, ViewportBinding(new OnViewportOrientationExtension { Compact = "16,0", Default = "16,0" }, fabricSelector, Border.PaddingProperty));
		fabricSelection.AutomationId = "SewingAssistantfabricGesture";
		fabricSelection.Tapped += FabricSelection_Tapped;
		fabricSelector.GestureRecognizers.Add(fabricSelection);

		var fabricGrid = new Grid
		{
			ColumnDefinitions =
			{
				new ColumnDefinition(GridLength.Auto),
				new ColumnDefinition(GridLength.Auto),
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Auto),
			},
			ColumnSpacing = 8,
			AutomationId = "SewingAssistantTechniqueSelectedGrid",
			VerticalOptions = LayoutOptions.Center,
		};
		fabricGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedFabric", converter: notNullToVisibilityConverter));

		var fabricIcon = new Label
		{
			AutomationId = "SewingAssistantTechniqueSelectedImage",
			StyleClass = new List<string> { "FabTechIcon" },
			VerticalTextAlignment = TextAlignment.Center,
		};
		fabricIcon.SetBinding(Label.TextProperty, new Binding("SelectedFabric.ID", converter: fontIconConverter));
		fabricIcon.SetBinding(Label.FontSizeProperty, ViewportBinding(new OnViewportOrientationExtension { Compact = "18", Default = "32" }, fabricIcon, Label.FontSizeProperty));
		fabricGrid.Children.Add(fabricIcon);

		var fabricTitle = new Label
		{
			StyleClass = new List<string> { "Title-ExtraSmall", "CardTextSecondary" },
			VerticalTextAlignment = TextAlignment.Center,
		};
		fabricTitle.SetValue(Label.TextProperty, Localize(LanguageKeys.sewing_assistant_fabric_title, fabricTitle, Label.TextProperty));
		Grid.SetColumn(fabricTitle, 1);
		fabricGrid.Children.Add(fabricTitle);

		var fabricName = new Label
		{
			VerticalTextAlignment = TextAlignment.Center,
			AutomationId = "SewingAssistantTechniqueSelectedName",
			StyleClass = new List<string> { "Heading-ExtraSmall", "CardTextPrimary" },
		};
		fabricName.SetBinding(Label.TextProperty, "SelectedFabric.Title");
		Grid.SetColumn(fabricName, 2);
		fabricGrid.Children.Add(fabricName);

		var fabricSwitchIcon = new Label
		{
			AutomationId = "SewingAssistantTechniqueSwitchIcon",
			Text = FontIcons.Change_16,
			VerticalTextAlignment = TextAlignment.Center,
			StyleClass = new List<string> { "Icon-20" },
			Margin = new Thickness(0, 0, 12, SwitchIconBottomMargin()),
		};
		fabricSwitchIcon.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#000"), Color.FromArgb("#F4F4FA"));
		Grid.SetColumn(fabricSwitchIcon, 3);
		fabricGrid.Children.Add(fabricSwitchIcon);

		fabricSelector.Content = fabricGrid;
		verticalStack.Children.Add(fabricSelector);

		// Technique selector
		techniqueSelector.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
		techniqueSelector.AutomationId = "SewingAssistantTechniqueSelectorBorder";
		techniqueSelector.StyleClass = new List<string> { "Card-8", "Op-9" };
		techniqueSelector.Margin = new Thickness(0, 16, 0, 0);
		techniqueSelector.SetBinding(VisualElement.HeightRequestProperty, ViewportBinding(new OnViewportOrientationExtension { Compact = "50", Default = "56" }, techniqueSelector, VisualElement.HeightRequestProperty));
		techniqueSelector.SetBinding(Border.PaddingProperty, ViewportBinding(new OnViewportOrientationExtension { Compact = "16,0", Default = "16,0" }, techniqueSelector, Border.PaddingProperty));
		TechniqueSelection.AutomationId = "SewingAssistantTechniqueGesture";
		TechniqueSelection.Tapped += TechniqueSelection_Tapped;
		techniqueSelector.GestureRecognizers.Add(TechniqueSelection);

		var techniqueGrid = new Grid
		{
			AutomationId = "SewingAssistantTechniqueSelectedGrid",
			VerticalOptions = LayoutOptions.Center,
			ColumnDefinitions =
			{
				new ColumnDefinition(GridLength.Auto),
				new ColumnDefinition(GridLength.Auto),
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Auto),
			},
			ColumnSpacing = 8,
		};
		techniqueGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedTechnique", converter: notNullToVisibilityConverter));

		var techniqueIcon = new Label
		{
			AutomationId = "SewingAssistantTechniqueSelectedImage",
			StyleClass = new List<string> { "FabTechIcon" },
			Margin = new Thickness(0),
			VerticalTextAlignment = TextAlignment.Center,
		};
		techniqueIcon.SetBinding(Label.TextProperty, new Binding("SelectedTechnique.Image", converter: fontIconConverter));
		techniqueIcon.SetBinding(Label.FontSizeProperty, ViewportBinding(new OnViewportOrientationExtension { Compact = "18", Default = "32" }, techniqueIcon, Label.FontSizeProperty));
		techniqueGrid.Children.Add(techniqueIcon);

		var techniqueTitle = new Label
		{
			StyleClass = new List<string> { "Title-ExtraSmall", "CardTextSecondary" },
			VerticalTextAlignment = TextAlignment.Center,
		};
		techniqueTitle.SetValue(Label.TextProperty, Localize(LanguageKeys.sewing_assistant_technique_title, techniqueTitle, Label.TextProperty));
		Grid.SetColumn(techniqueTitle, 1);
		techniqueGrid.Children.Add(techniqueTitle);

		var techniqueName = new Label
		{
			AutomationId = "SewingAssistantTechniqueSelectedName",
			StyleClass = new List<string> { "Heading-ExtraSmall", "CardTextPrimary" },
			VerticalTextAlignment = TextAlignment.Center,
		};
		techniqueName.SetBinding(Label.TextProperty, "SelectedTechnique.Title");
		Grid.SetColumn(techniqueName, 2);
		techniqueGrid.Children.Add(techniqueName);

		var techniqueSwitchIcon = new Label
		{
			AutomationId = "SewingAssistantTechniqueSwitchIcon",
			Text = FontIcons.Change_16,
			StyleClass = new List<string> { "Icon-20" },
			Margin = new Thickness(0, 0, 12, SwitchIconBottomMargin()),
		};
		techniqueSwitchIcon.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#000"), Color.FromArgb("#F4F4FA"));
		Grid.SetColumn(techniqueSwitchIcon, 3);
		techniqueGrid.Children.Add(techniqueSwitchIcon);

		techniqueSelector.Content = techniqueGrid;
		verticalStack.Children.Add(techniqueSelector);

		// Accessories and technique settings
		utilitiesTitle.AutomationId = "SewingAssistantUtilitiesLabel";
		utilitiesTitle.SetValue(Label.TextProperty, Localize(LanguageKeys.sewing_assistant_accessories_and_technique_title, utilitiesTitle, Label.TextProperty));
		utilitiesTitle.StyleClass = new List<string> { "Heading-ExtraSmall", "TextPrimary" };
		utilitiesTitle.Margin = new Thickness(0, 24, 0, 0);
		Grid.SetRow(utilitiesTitle, 1);
		utilitiesTitle.SetBinding(VisualElement.IsVisibleProperty, new Binding("AccessoriesSettings", converter: emptyListToVisibilityConverter));
		verticalStack.Children.Add(utilitiesTitle);

		accesoriesIcon.IsVisible = false;
		accesoriesIcon.IsEnabled = false;
		accesoriesIcon.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromArgb("#181818"), Color.FromArgb("#F4F4FA"));
		verticalStack.Children.Add(accesoriesIcon);

		var settingsCollection = new FlexLayout
		{
			Direction = FlexDirection.Row,
			Margin = new Thickness(0, 16, 0, -8),
		};
		settingsCollection.SetBinding(BindableLayout.ItemsSourceProperty, "AccessoriesSettings");
		settingsCollection.SizeChanged += SettingsCollection_SizeChanged;
		var settingTemplate = CreateUtilitiesItemTemplate();
		BindableLayout.SetItemTemplate(settingsCollection, settingTemplate);
		verticalStack.Children.Add(settingsCollection);

		// Video
		var videoBorder = new Border
		{
			HeightRequest = 196,
			WidthRequest = 330,
			Margin = new Thickness(10, 20, 10, 10),
			StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
		};
		Grid.SetRow(videoBorder, 3);
		videoBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("Video", converter: stringIsNotNullToBoolConverter));

		var videoGrid = new Grid
		{
			AutomationId = "sewingAssistatnVideoGrid",
			HorizontalOptions = LayoutOptions.Center,
		};
		videoGrid.Loaded += Grid_Loaded;

		thumbnailTablet.AutomationId = "imgSewingAssistantThumbnail}";
		thumbnailTablet.Source = ImageSource.FromFile("videoloading");
		thumbnailTablet.HeightRequest = 196;
		thumbnailTablet.WidthRequest = 330;
		videoGrid.Children.Add(thumbnailTablet);

		button.AutomationId = "btnSewingAssistantPlayIcon";
		button.Clicked += button_Clicked;
		button.SetBinding(Button.CommandParameterProperty, "Video");
		button.HeightRequest = 196;
		button.WidthRequest = 330;
		button.BackgroundColor = Colors.LightGray;
		button.ImageSource = new FontImageSource
		{
			FontFamily = "MaterialIcons",
			Size = 50,
			Glyph = "\uE037",
			Color = Colors.White,
		};
		videoGrid.Children.Add(button);

		NoInternetConnectionTablet.AutomationId = "lblIndicatorSewingAssistant2";
		NoInternetConnectionTablet.SetValue(Label.TextProperty, Localize(LanguageKeys.sewing_assistant_no_internet_connection, NoInternetConnectionTablet, Label.TextProperty));
		NoInternetConnectionTablet.TextColor = Colors.White;
		NoInternetConnectionTablet.FontSize = 10;
		NoInternetConnectionTablet.BackgroundColor = Colors.Black;
		NoInternetConnectionTablet.HeightRequest = 210;
		NoInternetConnectionTablet.WidthRequest = 330;
		NoInternetConnectionTablet.HorizontalTextAlignment = TextAlignment.Center;
		NoInternetConnectionTablet.VerticalTextAlignment = TextAlignment.Center;
		NoInternetConnectionTablet.HorizontalOptions = LayoutOptions.Fill;
		NoInternetConnectionTablet.IsVisible = false;
		NoInternetConnectionTablet.Margin = new Thickness(0, 20, 0, 0);
		videoGrid.Children.Add(NoInternetConnectionTablet);

		videoBorder.Content = videoGrid;
		verticalStack.Children.Add(videoBorder);

		// How-to steps
		howToDoTitle.AutomationId = "SewingAssistantHowToDoLabel";
		Grid.SetRow(howToDoTitle, 4);
		howToDoTitle.SetValue(Label.TextProperty, Localize(LanguageKeys.sewing_assistant_how_to_title, howToDoTitle, Label.TextProperty));
		howToDoTitle.StyleClass = new List<string> { "Heading-ExtraSmall", "TextPrimary" };
		howToDoTitle.Margin = new Thickness(0, 24, 0, 0);
		howToDoTitle.SetBinding(VisualElement.IsVisibleProperty, new Binding("Step", converter: stringIsNotNullToBoolConverter));
		verticalStack.Children.Add(howToDoTitle);

		webGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("Step", converter: stringIsNotNullToBoolConverter));

		webview.AutomationId = "webViewSewingAssistant";
		webview.SetDynamicResource(VisualElement.BackgroundColorProperty, "BG");
		webview.InputTransparent = false;
		Grid.SetRow(webview, 5);
		webview.Loaded += webView_Loaded;
		webview.HorizontalOptions = LayoutOptions.Fill;
		webview.VerticalOptions = LayoutOptions.Fill;
		webview.IsVisible = DeviceInfo.Platform != DevicePlatform.WinUI;
		var stepSource = new HtmlWebViewSource();
		stepSource.SetBinding(HtmlWebViewSource.HtmlProperty, new Binding("Step", converter: techniqueStepToHtmlConverter));
		webview.Source = stepSource;
		webGrid.Children.Add(webview);
		webGrid.Children.Add(new Border { Opacity = 0 });

		verticalStack.Children.Add(webGrid);
		sewingAssistantScroll.Content = verticalStack;
		rootGrid.Children.Add(sewingAssistantScroll);

		// Coach marks
		var overlay = new TransparentOverlay();
		overlay.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", source: coachmark));
		rootGrid.Children.Add(overlay);

		coachmark.SetBinding(CoachMark.ItemsSourceProperty, "SewingCoachMarks");
		coachmark.SetValue(VisualElement.IsVisibleProperty, false);
		coachmark.SetBinding(CoachMark.DismissedCommandProperty, "CoachMarkDismissedCommand");
		coachmark.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
		coachmark.Dismissed += coachmark_Dismissed;
		coachmark.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
		rootGrid.Children.Add(coachmark);

		Content = rootGrid;
	}

	private static void RegisterNamedElement(INameScope nameScope, string name, Element element)
	{
		// StyleId is only filled when empty, so an id already set on the element is kept.
		nameScope.RegisterName(name, element);
		element.StyleId ??= name;
	}

	/// <summary>
	/// Platform-specific bottom offset for the switch icons; platforms other than Android and iOS
	/// get zero.
	/// </summary>
	private static double SwitchIconBottomMargin()
	{
		if (DeviceInfo.Platform == DevicePlatform.Android)
			return 1;
		if (DeviceInfo.Platform == DevicePlatform.iOS)
			return 4;
		return 0;
	}

	private IServiceProvider CreateValueTargetServices(BindableObject target, object targetProperty)
	{
		var nameScope = NameScope.GetNameScope(this);
		// The element is the target and this view its parent. The view's name scope is given for
		// every level, so extensions resolve names against this view.
		var valueTarget = new SimpleValueTargetProvider(new object[] { target, this }, targetProperty, new[] { nameScope, nameScope, nameScope }, false);
		var services = new XamlServiceProvider();
		services.Add(typeof(IProvideValueTarget), valueTarget);
		services.Add(typeof(IReferenceProvider), valueTarget);
		return services;
	}

	/// <summary>
	/// Runs the orientation extension as XAML would and returns the binding it provides for the
	/// given target and property.
	/// </summary>
	private BindingBase ViewportBinding(OnViewportOrientationExtension extension, BindableObject target, BindableProperty property)
		=> ((IMarkupExtension<BindingBase>)extension).ProvideValue(CreateValueTargetServices(target, property));

	private object Localize(LanguageKeys key, BindableObject target, BindableProperty property)
		=> ((IMarkupExtension)new SAI18n { Name = key }).ProvideValue(CreateValueTargetServices(target, property));
}
