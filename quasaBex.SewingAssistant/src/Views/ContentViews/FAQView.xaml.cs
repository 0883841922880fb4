/*
 * Builds the tips-and-tricks view's element tree in code rather than from XAML.
 * InitializeComponent assembles a root grid holding a search bar for compact screens only, a
 * greeting, the FAQ list, a details pane hidden on compact screens, an empty-state panel and a
 * coach-mark overlay, all bound by name to FAQViewModel properties. Viewport-dependent values go
 * through SetOnViewport and localized texts through SetTranslation, both of which feed a
 * ValueTargetProvider to a markup extension. The fields keep the elements that the filter, search
 * and coach-mark parts of this class reach.
 */
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using quasaBex.SewingAssistant.Converters;
using quasaBex.SewingAssistant.Extensions;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Views.Controls;
using The49.Maui.BottomSheet;
using BottomSheet = The49.Maui.BottomSheet.BottomSheet;
using Grid = Microsoft.Maui.Controls.Grid;
using CoachMark = quasaBex.App.Shared.Views.Controls.CoachMark;
using TransparentOverlay = quasaBex.App.Shared.Views.Controls.TransparentOverlay;
using OnViewportOrientationExtension = quasaBex.App.Shared.Extensions.OnViewportOrientationExtension;
using ValuesDictionary = quasaBex.SewingAssistant.Resources.Values.Values;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class FAQView : ContentView
{
    /// <summary>
    /// Starts hidden; the overlay binds its IsVisible to this control, so the two show and hide
    /// together.
    /// </summary>
    private CoachMark coachmarkTipsAndTricks;
    /// <summary>
    /// PopulateFilterList walks up from this list to the first Border ancestor, which is faqBorder.
    /// </summary>
    private CollectionView fAQCollection;
    private FAQDetailsView faqDetailsView;
    private Grid faqMainGrid;
    private Span greetingSpan;
    private Label intoTitle;
    private Border introFrame;
    private Span messageSpan;
    private Grid noItemGrid;
    private Label noItemsDesc;
    private Label noItemsHeader;
    /// <summary>
    /// Shown only on compact screens, while the _Tab bar shows only on others; both bind to the
    /// same Query and FAQSearchCommand, so the text carries over between them.
    /// </summary>
    private SearchBarControl tipsAndTricksSearch_Mobile;
    private SearchBarControl tipsAndTricksSearch_Tab;
    private Span userNameSpan;

    /// <summary>
    /// No BindingContext is set here, so the name-based bindings wait for one assigned from
    /// outside.
    /// </summary>
    public FAQView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Builds in code the tree XAML would produce; resources go in first because the lookups below
    /// depend on them.
    /// </summary>
    private void InitializeComponent()
    {
        var valuesDictionary = new ResourceDictionary();
        valuesDictionary.MergedDictionaries.Add(new ValuesDictionary());
        Resources.Add(valuesDictionary);
        Resources.Add("StringIsNotNullToBoolConverter", new StringIsNotNullToBoolConverter());
        Resources.Add("InvertedBoolConverter", new InvertedBoolConverter());

        var rootGrid = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) }
        };
        rootGrid.SetDynamicResource(VisualElement.BackgroundProperty, "BgSearchContainer");

        // Search bar shown above the list on compact screens
        introFrame = new Border
        {
            AutomationId = "borderIntroFrame",
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(40, 40, 0, 0) }
        };
        SetOnViewport(introFrame, VisualElement.IsVisibleProperty, new OnViewportOrientationExtension { Compact = "True", Default = "False" });
        introFrame.Padding = (Thickness)FindResource("M");
        introFrame.SetDynamicResource(VisualElement.BackgroundProperty, "BgSearchContainer");

        tipsAndTricksSearch_Mobile = new SearchBarControl();
        SetTranslation(tipsAndTricksSearch_Mobile, SearchBarControl.PlaceholderProperty, LanguageKeys.sewing_assistant_tips_and_trick_search_placeholder);
        tipsAndTricksSearch_Mobile.SetBinding(SearchBarControl.FAQSearchCommandProperty, nameof(FAQViewModel.FAQSearchCommand));
        tipsAndTricksSearch_Mobile.SetBinding(SearchBarControl.SearchQueryProperty, nameof(FAQViewModel.Query));
        tipsAndTricksSearch_Mobile.SetDynamicResource(SearchBarControl.TextColorProperty, "CarouselNavIcon");
        tipsAndTricksSearch_Mobile.SetDynamicResource(SearchBarControl.PlaceholderColorProperty, "CarouselNavIcon");
        tipsAndTricksSearch_Mobile.SetDynamicResource(VisualElement.BackgroundProperty, "BgSearchBar");
        introFrame.Content = tipsAndTricksSearch_Mobile;
        rootGrid.Children.Add(introFrame);

        var faqListBorder = new Border
        {
            AutomationId = "faqListBorder",
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(40, 40, 0, 0) }
        };
        Grid.SetRow(faqListBorder, 1);
        faqListBorder.SetDynamicResource(VisualElement.BackgroundProperty, "BG");

        var contentGrid = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) }
        };

        // Greeting
        intoTitle = new Label { AutomationId = "lblIntroTitle" };
        SetOnViewport(intoTitle, View.MarginProperty, new OnViewportOrientationExtension
        {
            Landscape = "64,26,0,8",
            Portrait = "48,26,0,8",
            Compact = "16,26,0,8"
        });

        greetingSpan = new Span();
        SetTranslation(greetingSpan, Span.TextProperty, LanguageKeys.sewing_assistant_faq_greetings);
        greetingSpan.Style = (Style)FindResource("Title-Small");
        greetingSpan.SetAppThemeColor(Span.TextColorProperty, Color.FromArgb("#151513"), Color.FromArgb("#E1E3E9"));

        userNameSpan = new Span { Style = (Style)FindResource("Heading-ExtraSmall") };
        userNameSpan.SetBinding(Span.TextProperty, nameof(FAQViewModel.Username));
        userNameSpan.SetAppThemeColor(Span.TextColorProperty, Color.FromArgb("#151513"), Color.FromArgb("#E1E3E9"));

        messageSpan = new Span();
        SetTranslation(messageSpan, Span.TextProperty, LanguageKeys.sewing_assistant_faq_desc);
        messageSpan.Style = (Style)FindResource("Title-Small");
        messageSpan.SetAppThemeColor(Span.TextColorProperty, Color.FromArgb("#151513"), Color.FromArgb("#E1E3E9"));

        intoTitle.FormattedText = new FormattedString { Spans = { greetingSpan, userNameSpan, messageSpan } };
        contentGrid.Children.Add(intoTitle);

        // Main area: list and details
        faqMainGrid = new Grid();
        Grid.SetRow(faqMainGrid, 1);
        SetOnViewport(faqMainGrid, Grid.RowDefinitionsProperty, new OnViewportOrientationExtension
        {
            Compact = new RowDefinitionCollection(new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star)),
            Default = new RowDefinitionCollection(new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star))
        });
        SetOnViewport(faqMainGrid, Grid.ColumnDefinitionsProperty, new OnViewportOrientationExtension
        {
            Landscape = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(new GridLength(2, GridUnitType.Star))),
            Compact = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star)),
            Portrait = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(new GridLength(1.1, GridUnitType.Star)))
        });

        tipsAndTricksSearch_Tab = new SearchBarControl();
        tipsAndTricksSearch_Tab.SetDynamicResource(SearchBarControl.TextColorProperty, "CarouselNavIcon");
        SetOnViewport(tipsAndTricksSearch_Tab, View.MarginProperty, new OnViewportOrientationExtension
        {
            Landscape = "64,12,12,12",
            Portrait = "48,12,12,12",
            Compact = "16,12,12,12"
        });
        SetTranslation(tipsAndTricksSearch_Tab, SearchBarControl.PlaceholderProperty, LanguageKeys.sewing_assistant_tips_and_trick_search_placeholder);
        tipsAndTricksSearch_Tab.SetBinding(SearchBarControl.FAQSearchCommandProperty, nameof(FAQViewModel.FAQSearchCommand));
        SetOnViewport(tipsAndTricksSearch_Tab, VisualElement.IsVisibleProperty, new OnViewportOrientationExtension { Compact = "False", Default = "True" });
        tipsAndTricksSearch_Tab.SetBinding(SearchBarControl.SearchQueryProperty, nameof(FAQViewModel.Query));
        faqMainGrid.Children.Add(tipsAndTricksSearch_Tab);

        var faqBorder = new Border { AutomationId = "borderFAQ" };
        SetOnViewport(faqBorder, View.MarginProperty, new OnViewportOrientationExtension
        {
            Landscape = "64,0,16,23",
            Portrait = "48,0,16,23",
            Compact = "16,16"
        });
        Grid.SetRow(faqBorder, 1);
        faqBorder.StrokeThickness = 0;
        faqBorder.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10, 10, 10, 10) };
        faqBorder.StyleClass = new List<string> { "Op-9" };
        faqBorder.SetBinding(VisualElement.IsVisibleProperty, nameof(FAQViewModel.IsContentAvailable));

        var faqListGrid = new Grid
        {
            AutomationId = "stackLayoutFAQ",
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) }
        };

        var faqTitleSpan = new Span { AutomationId = "spanFAQTitle" };
        faqTitleSpan.SetAppThemeColor(Span.TextColorProperty, Color.FromArgb("#151513"), Color.FromArgb("#F4F4FA"));
        faqTitleSpan.Style = (Style)FindResource("Heading-ExtraSmall");
        SetTranslation(faqTitleSpan, Span.TextProperty, LanguageKeys.sewing_assistant_tips_and_tricks_title);

        var faqTitle = new Label
        {
            AutomationId = "lblFAQTitle",
            FontAttributes = FontAttributes.Bold,
            Margin = new Thickness(16, 24, 0, 18),
            FormattedText = new FormattedString { Spans = { faqTitleSpan } }
        };
        faqListGrid.Children.Add(faqTitle);

        fAQCollection = new CollectionView
        {
            AutomationId = "collectionViewFAQ",
            VerticalScrollBarVisibility = ScrollBarVisibility.Never
        };
        Grid.SetRow(fAQCollection, 1);
        fAQCollection.SetBinding(ItemsView.ItemsSourceProperty, nameof(FAQViewModel.FAQs));
        fAQCollection.ItemTemplate = new DataTemplate(new FAQItemTemplate { root = this }.LoadDataTemplate);
        faqListGrid.Children.Add(fAQCollection);

        faqBorder.Content = faqListGrid;
        faqMainGrid.Children.Add(faqBorder);

        faqDetailsView = new FAQDetailsView();
        faqDetailsView.SetBinding(FAQDetailsView.SelectedFAQProperty, nameof(FAQViewModel.CurrentFAQ));
        Grid.SetColumn(faqDetailsView, 1);
        Grid.SetRowSpan(faqDetailsView, 2);
        SetOnViewport(faqDetailsView, View.MarginProperty, new OnViewportOrientationExtension
        {
            Default = "0,0,64,0",
            PortraitMedium = "0,0,48,0"
        });
        SetOnViewport(faqDetailsView, VisualElement.IsVisibleProperty, new OnViewportOrientationExtension { Compact = "False" });
        faqMainGrid.Children.Add(faqDetailsView);

        // Empty state
        var noItemsBorder = new Border { StyleClass = new List<string> { "Op-9" } };
        Grid.SetRow(noItemsBorder, 1);
        noItemsBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(FAQViewModel.IsContentAvailable), converter: (IValueConverter)Resources["InvertedBoolConverter"]));
        noItemsBorder.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10, 10, 10, 10) };
        SetOnViewport(noItemsBorder, View.MarginProperty, new OnViewportOrientationExtension
        {
            Landscape = "64,0,64,68",
            Portrait = "48,0,48,548",
            Compact = "16,16,16,16"
        });
        SetOnViewport(noItemsBorder, Grid.ColumnSpanProperty, new OnViewportOrientationExtension { Compact = "1", Default = "2" });

        noItemGrid = new Grid
        {
            AutomationId = "gridNoItem",
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetRow(noItemGrid, 1);

        var noItemsStack = new StackLayout
        {
            AutomationId = "stackLayoutNoItem",
            Margin = new Thickness(16, 0, 16, 0),
            HorizontalOptions = LayoutOptions.Center,
            Spacing = 8
        };

        noItemsHeader = new Label { AutomationId = "lblNoItemsHeader" };
        SetTranslation(noItemsHeader, Label.TextProperty, LanguageKeys.sewing_assistant_empty_faq_title);
        noItemsHeader.FontSize = 16;
        noItemsHeader.FontAttributes = FontAttributes.Bold;
        noItemsHeader.HorizontalOptions = LayoutOptions.CenterAndExpand;
        noItemsHeader.VerticalOptions = LayoutOptions.Start;
        noItemsStack.Children.Add(noItemsHeader);

        noItemsDesc = new Label { AutomationId = "lblNoItemsDesc" };
        SetTranslation(noItemsDesc, Label.TextProperty, LanguageKeys.sewing_assistant_faq_empty_faq_desc);
        SetOnViewport(noItemsDesc, Label.FontSizeProperty, new OnViewportOrientationExtension { Compact = "10", Default = "12" });
        noItemsDesc.HorizontalOptions = LayoutOptions.CenterAndExpand;
        noItemsDesc.VerticalOptions = LayoutOptions.Start;
        noItemsStack.Children.Add(noItemsDesc);

        noItemGrid.Children.Add(noItemsStack);
        noItemsBorder.Content = noItemGrid;
        faqMainGrid.Children.Add(noItemsBorder);

        contentGrid.Children.Add(faqMainGrid);
        faqListBorder.Content = contentGrid;
        rootGrid.Children.Add(faqListBorder);

        // Coach mark overlay
        coachmarkTipsAndTricks = new CoachMark();

        var overlay = new TransparentOverlay();
        Grid.SetRowSpan(overlay, 2);
        overlay.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(IsVisible), source: coachmarkTipsAndTricks));
        rootGrid.Children.Add(overlay);

        Grid.SetRowSpan(coachmarkTipsAndTricks, 2);
        coachmarkTipsAndTricks.VerticalOptions = LayoutOptions.Start;
        SetOnViewport(coachmarkTipsAndTricks, View.HorizontalOptionsProperty, new OnViewportOrientationExtension { Compact = "Center", Default = "Start" });
        coachmarkTipsAndTricks.Dismissed += coachmarkTipsAndTricks_Dismissed;
        coachmarkTipsAndTricks.SetBinding(CoachMark.ItemsSourceProperty, nameof(FAQViewModel.CoachMarkItems));
        coachmarkTipsAndTricks.IsVisible = false;
        coachmarkTipsAndTricks.SetBinding(CoachMark.DismissedCommandProperty, nameof(FAQViewModel.CoachMarkDismissed));
        rootGrid.Children.Add(coachmarkTipsAndTricks);

        Content = rootGrid;
    }

    private object FindResource(string key)
    {
        // Looks in this view's own resources first, then the application's; returns null when
        // neither has the key, so the casts at the call sites yield null for a reference type and
        // throw for Thickness.
        if (Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        return Application.Current != null && Application.Current.Resources.TryGetValue(key, out value) ? value : null;
    }

    private static void SetOnViewport(BindableObject target, BindableProperty property, OnViewportOrientationExtension extension)
    {
        // The markup extension is driven by hand, outside XAML, so it needs a provider that
        // reports the target object and property.
        var binding = ((IMarkupExtension<BindingBase>)extension).ProvideValue(new ValueTargetProvider(target, property));
        target.SetBinding(property, binding);
    }

    private static void SetTranslation(BindableObject target, BindableProperty property, LanguageKeys key)
    {
        var extension = new SAI18n { Name = key };
        // Sets the translated value once instead of binding it.
        target.SetValue(property, ((IMarkupExtension)extension).ProvideValue(new ValueTargetProvider(target, property)));
    }

    /// <summary>
    /// Holds just the target object and property that the markup extensions ask for.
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

        public object GetService(Type serviceType)
        {
            // Only IProvideValueTarget is served; any other request gets null.
            return serviceType == typeof(IProvideValueTarget) ? this : null;
        }
    }
}
