/*
 * Builds the subscription success screen in code. The constructor calls InitializeComponent, which
 * creates a three-column root grid. A gradient backdrop fills the whole root grid, with a toolbar
 * strip and back button on top of it. Below them sits a rounded border holding a scroll view and a
 * four-row content grid. CreateHeader, CreateDetails and CreateFooter each return a view that
 * already has its grid row assigned, and the caller only adds it. Bindings refer to
 * SubscriptionSuccessViewModel members by name, so they resolve only against a BindingContext that
 * exposes those names. Idiom picks phone or non-phone sizes once, at construction, and
 * OrientationBinding turns a viewport-orientation markup extension into a binding.
 */
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using quasaBex.App.Shared.Extensions;
using quasaBex.App.Shared.Models;
using quasaBex.SewingAssistant.Views.Controls;


namespace Cyvarix.Crafting.Views;

public partial class SubscriptionSuccessPage : ContentPage
{
    private ContentView toolbarStack;
    private Border mainBorder;
    private ScrollView mainScroll;
    /// <summary>
    /// FooterLayout, FooterGrid and both buttons are assigned only inside CreateFooter, so they
    /// hold values only after InitializeComponent has run.
    /// </summary>
    private ContentView FooterLayout;
    private Grid FooterGrid;
    private Button ContinueButton;
    private Button ManageButton;

    /// <summary>
    /// No BindingContext is set here, so every binding built below stays unresolved until a context
    /// is assigned to the page.
    /// </summary>
    public SubscriptionSuccessPage() => InitializeComponent();

    /// <summary>
    /// The new ResourceDictionary replaces the page's Resources rather than merging into them.
    /// Children are layered in the order they are added. titleLayout is added first and spans both
    /// rows and all three columns, so it draws behind everything else. Its -100 margin pushes the
    /// gradient beyond the left, top and right edges. The toolbar height is chosen by idiom and
    /// then by orientation. For example, on a phone it is 48 in compact orientation and 58
    /// otherwise. mainBorder rounds only its top corners, so the content area reads as a sheet
    /// rising over the gradient.
    /// </summary>
    private void InitializeComponent()
    {
        Resources = new ResourceDictionary
        {
            { "BoolToColorConverter", new BoolToColorConverter { TrueColor = Colors.Purple, FalseColor = Colors.Transparent } }
        };
        SetDynamicResource(BackgroundColorProperty, "BG");
        Shell.SetNavBarIsVisible(this, false);

        var root = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(74)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(74))
            },
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            }
        };

        var titleLayout = new ContentView
        {
            AutomationId = "titleLayout",
            Margin = new Thickness(-100, -100, -100, 0)
        };
        Grid.SetColumn(titleLayout, 0);
        Grid.SetColumnSpan(titleLayout, 3);
        Grid.SetRowSpan(titleLayout, 2);
        titleLayout.SetDynamicResource(BackgroundProperty, "Gradient1");
        root.Children.Add(titleLayout);

        toolbarStack = new ContentView();
        toolbarStack.SetBinding(HeightRequestProperty,
            OrientationBinding(Idiom("48", "68"), Idiom("58", "78"), toolbarStack, HeightRequestProperty));
        root.Children.Add(toolbarStack);

        var backButton = new IconButton
        {
            WidthRequest = 42,
            HorizontalOptions = LayoutOptions.Start
        };
        backButton.SetValue(IconButton.FontIconProperty, FontIcons.Arrow_left_16);
        backButton.SetValue(IconButton.ButtonBackgroundProperty, Brush.Transparent);
        backButton.SetValue(IconButton.IconColorProperty, Colors.White);
        backButton.SetBinding(View.MarginProperty,
            OrientationBinding("0", "16,0,0,0", backButton, View.MarginProperty));
        backButton.SetValue(IconButton.IconSizeProperty, 24d);
        backButton.SetBinding(IconButton.ButtonClickedCommandProperty, nameof(SubscriptionSuccessViewModel.ContinueCommand));
        root.Children.Add(backButton);

        mainBorder = new Border
        {
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(40, 40, 0, 0) },
            StrokeThickness = 0,
            Padding = new Thickness(0)
        };
        Grid.SetRow(mainBorder, 1);
        Grid.SetColumnSpan(mainBorder, 3);
        mainBorder.SetDynamicResource(BackgroundColorProperty, "BG");

        mainScroll = new ScrollView
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            VerticalScrollBarVisibility = ScrollBarVisibility.Never,
            Orientation = ScrollOrientation.Vertical
        };

        var contentGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            },
            RowSpacing = 24
        };

        contentGrid.Children.Add(CreateHeader());
        contentGrid.Children.Add(CreateDetails());

        var renewalLabel = new Label
        {
            Text = "Your membership will automatically renew. You can cancel anytime in your device settings.",
            FontSize = Idiom(12d, 14d),
            HorizontalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(5, 0)
        };
        Grid.SetRow(renewalLabel, 2);
        renewalLabel.SetDynamicResource(Label.TextColorProperty, "CarouselNavIcon");
        contentGrid.Children.Add(renewalLabel);

        contentGrid.Children.Add(CreateFooter());

        mainScroll.Content = contentGrid;
        mainBorder.Content = mainScroll;
        root.Children.Add(mainBorder);

        Content = root;
    }

    /// <summary>
    /// Returns a vertically stacked header for content row 0. It holds a circular check badge, a
    /// plan pill with an icon and a name, and a sentence naming the plan.
    /// </summary>
    private View CreateHeader()
    {
        var header = new VerticalStackLayout
        {
            Spacing = 24,
            Margin = new Thickness(0, 40, 0, 10),
            HorizontalOptions = LayoutOptions.Center
        };
        // The row is set on the child before the caller adds it, so the content grid places it
        // without further work.
        Grid.SetRow(header, 0);

        var checkImage = new Image
        {
            Source = ImageSource.FromFile("check_white_success.png"),
            WidthRequest = 36,
            HeightRequest = 36,
            Aspect = Aspect.AspectFit,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };

        // A CornerRadius of half the width and height turns the frame into a circle. For example,
        // 80 with a radius of 40 gives an 80-unit disc.
        var innerCircle = new Frame
        {
            HeightRequest = 80,
            WidthRequest = 80,
            CornerRadius = 40,
            HasShadow = false,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Content = checkImage
        };
        innerCircle.SetDynamicResource(BackgroundColorProperty, "AccentColor");

        var outerCircle = new Frame
        {
            HeightRequest = 120,
            WidthRequest = 120,
            CornerRadius = 60,
            HasShadow = false,
            HorizontalOptions = LayoutOptions.Center,
            Content = innerCircle
        };
        // The first colour applies under the light theme and the second under the dark theme.
        outerCircle.SetAppThemeColor(BackgroundColorProperty, Color.FromArgb("#F2E5F5"), Color.FromArgb("#322234"));

        var badgeGrid = new Grid { HorizontalOptions = LayoutOptions.Center };
        badgeGrid.Children.Add(outerCircle);
        header.Children.Add(badgeGrid);

        var planIconLabel = new Label
        {
            FontSize = Idiom(14d, 18d),
            VerticalTextAlignment = TextAlignment.Center,
            TextColor = Colors.White,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            HorizontalOptions = LayoutOptions.Center
        };
        planIconLabel.SetBinding(Label.TextProperty, nameof(SubscriptionSuccessViewModel.SelectedPlanIcon));
        // The font family is read once from the application resources when the header is built. It
        // is not a dynamic resource, so a later change to that resource won't reach this label.
        planIconLabel.SetValue(Label.FontFamilyProperty, Application.Current?.Resources["FontIcons"]);

        var planNameLabel = new Label
        {
            FontSize = Idiom(12d, 16d),
            TextColor = Colors.White,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            VerticalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(0),
            FontAttributes = FontAttributes.Bold
        };
        planNameLabel.SetBinding(Label.TextProperty, nameof(SubscriptionSuccessViewModel.Plan));

        var planStack = new StackLayout
        {
            Spacing = 5,
            Orientation = StackOrientation.Horizontal,
            VerticalOptions = LayoutOptions.CenterAndExpand
        };
        planStack.Children.Add(planIconLabel);
        planStack.Children.Add(planNameLabel);

        // On a phone, a radius of 46 on a height of 24 exceeds half the height, so the corners
        // render fully rounded as a pill. Other idioms get a 42-high badge with 8-unit corners.
        var planBadge = new Border
        {
            StrokeThickness = 0,
            HeightRequest = Idiom(24d, 42d),
            StrokeShape = new RoundRectangle { CornerRadius = Idiom(46d, 8d) },
            HorizontalOptions = LayoutOptions.Center,
            Padding = new Thickness(8, 0),
            Content = planStack
        };
        planBadge.SetDynamicResource(BackgroundProperty, "AccentColor");
        header.Children.Add(planBadge);

        var planSpan = new Span();
        planSpan.SetBinding(Span.TextProperty, nameof(SubscriptionSuccessViewModel.Plan));

        // The -16 top margin offsets the header's 24 spacing, leaving an 8-unit gap below the plan
        // badge.
        var accessLabel = new Label
        {
            FontSize = Idiom(11d, 13d),
            Margin = new Thickness(0, -16, 0, 0),
            HorizontalTextAlignment = TextAlignment.Center,
            FormattedText = new FormattedString
            {
                Spans =
                {
                    new Span { Text = "You now have full access to all " },
                    planSpan,
                    new Span { Text = " features" }
                }
            }
        };
        accessLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
        header.Children.Add(accessLabel);

        return header;
    }

    /// <summary>
    /// Returns the rounded card for content row 1. Its rows show the plan, price, billing period
    /// and next billing date, separated by dividers.
    /// </summary>
    private View CreateDetails()
    {
        var detailsBorder = new Border
        {
            Padding = new Thickness(0),
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(8, 8, 8, 8) }
        };
        Grid.SetRow(detailsBorder, 1);
        detailsBorder.SetAppThemeColor(BackgroundColorProperty, Colors.White, Color.FromArgb("#2A2A2A"));

        var detailsGrid = new Grid
        {
            Padding = new Thickness(20),
            Margin = new Thickness(0, 0)
        };
        // The grid repeats the border's theme colours, so the padded area matches the card under
        // either theme.
        detailsGrid.SetAppThemeColor(BackgroundColorProperty, Colors.White, Color.FromArgb("#2A2A2A"));

        var planValue = new Span { FontAttributes = FontAttributes.Bold };
        planValue.SetBinding(Span.TextProperty, nameof(SubscriptionSuccessViewModel.Plan));

        var priceValue = new Span { FontAttributes = FontAttributes.Bold };
        priceValue.SetBinding(Span.TextProperty, nameof(SubscriptionSuccessViewModel.Price));

        // This value is fixed text and is not bound to the view model.
        var billingValue = new Span { Text = "Billed every month", FontAttributes = FontAttributes.Bold };

        var nextBillingValue = new Span { FontAttributes = FontAttributes.Bold };
        nextBillingValue.SetBinding(Span.TextProperty, nameof(SubscriptionSuccessViewModel.NextBillingFormatted));

        var detailsStack = new VerticalStackLayout { Spacing = 16 };
        detailsStack.Children.Add(CreateDetailRow("Plan", planValue));
        detailsStack.Children.Add(CreateDivider());
        detailsStack.Children.Add(CreateDetailRow("Price", priceValue));
        detailsStack.Children.Add(CreateDivider());
        detailsStack.Children.Add(CreateDetailRow("Billing", billingValue));
        detailsStack.Children.Add(CreateDivider());
        detailsStack.Children.Add(CreateDetailRow("Next Billing", nextBillingValue));

        detailsGrid.Children.Add(detailsStack);
        detailsBorder.Content = detailsGrid;
        return detailsBorder;
    }

    /// <summary>
    /// Places the caption in an auto-width column and the value right-aligned in the star column.
    /// The given Span becomes part of this label's FormattedString, so each call needs its own Span
    /// instance.
    /// </summary>
    private static Grid CreateDetailRow(string caption, Span value)
    {
        var row = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star)
            }
        };

        var captionLabel = new Label { Text = caption, FontSize = Idiom(12d, 14d) };
        captionLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
        row.Children.Add(captionLabel);

        var valueLabel = new Label
        {
            FontSize = Idiom(12d, 14d),
            HorizontalOptions = LayoutOptions.End,
            FormattedText = new FormattedString { Spans = { value } }
        };
        Grid.SetColumn(valueLabel, 1);
        valueLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
        row.Children.Add(valueLabel);

        return row;
    }

    private static BoxView CreateDivider()
    {
        // The -20 horizontal margin cancels the details grid's 20 padding, so the line runs to the
        // card's edges.
        var divider = new BoxView
        {
            HeightRequest = 1,
            Margin = new Thickness(-20, 0)
        };
        divider.SetAppThemeColor(BackgroundColorProperty, Color.FromArgb("#E0E0E0"), Color.FromArgb("#444"));
        return divider;
    }

    /// <summary>
    /// Returns the footer for content row 3, the only star row, which takes the remaining height
    /// below the auto rows.
    /// </summary>
    private View CreateFooter()
    {
        FooterLayout = new ContentView { Padding = new Thickness(0, 20) };
        Grid.SetRow(FooterLayout, 3);

        FooterGrid = new Grid
        {
            ColumnSpacing = 12,
            RowSpacing = 12,
            VerticalOptions = LayoutOptions.EndAndExpand
        };

        ContinueButton = new Button
        {
            Text = "Continue",
            TextColor = Colors.White,
            FontSize = Idiom(12d, 14d),
            FontAttributes = FontAttributes.Bold,
            CornerRadius = 12,
            HeightRequest = Idiom(44d, 48d)
        };
        // This uses the same ContinueCommand as the back button, so both controls perform one
        // action.
        ContinueButton.SetBinding(Button.CommandProperty, nameof(SubscriptionSuccessViewModel.ContinueCommand));
        ContinueButton.SetDynamicResource(BackgroundColorProperty, "AccentColor");
        FooterGrid.Children.Add(ContinueButton);

        ManageButton = new Button
        {
            Text = "Manage membership",
            BackgroundColor = Colors.Transparent,
            BorderWidth = 2,
            FontSize = Idiom(12d, 14d),
            FontAttributes = FontAttributes.Bold,
            CornerRadius = 12,
            HeightRequest = Idiom(44d, 48d)
        };
        // The outlined style comes from the transparent background plus an accent-coloured border
        // and text.
        ManageButton.SetBinding(Button.CommandProperty, nameof(SubscriptionSuccessViewModel.ManageMembershipCommand));
        ManageButton.SetDynamicResource(Button.BorderColorProperty, "AccentColor");
        ManageButton.SetDynamicResource(Button.TextColorProperty, "AccentColor");
        FooterGrid.Children.Add(ManageButton);

        FooterLayout.Content = FooterGrid;
        return FooterLayout;
    }

    /// <summary>
    /// Chooses by device idiom: Phone returns the first value and every other idiom returns the
    /// second. For example, Idiom(12d, 14d) gives 12 on a phone and 14 on a tablet.
    /// </summary>
    private static T Idiom<T>(T phone, T other) => DeviceInfo.Idiom == DeviceIdiom.Phone ? phone : other;

    /// <summary>
    /// Builds an OnViewportOrientationExtension with the compact and default values. It then calls
    /// ProvideValue with a provider that reports the target object and property, and returns the
    /// resulting binding for the caller to apply with SetBinding.
    /// </summary>
    private static BindingBase OrientationBinding(object compact, object @default, BindableObject target, BindableProperty property)
    {
        var extension = new OnViewportOrientationExtension { Compact = compact, Default = @default };
        return ((IMarkupExtension<BindingBase>)extension).ProvideValue(new ValueTargetProvider(target, property));
    }

    /// <summary>
    /// A minimal service provider that answers only IProvideValueTarget, which is enough to tell
    /// the markup extension which object and property it is binding.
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
        /// Any service type other than IProvideValueTarget yields null.
        /// </summary>
        public object GetService(Type serviceType) => serviceType == typeof(IProvideValueTarget) ? this : null;
    }
}
