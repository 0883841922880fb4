/*
 * Builds, in code, the card shown for each learning step in a carousel: a rounded border holding a
 * WebView that renders the bound Steps as HTML, plus an optional video panel above it.
 * LoadStepsTemplate wires each element to the item's ID, Video and Steps properties, and uses the
 * small helpers below to resolve converters and turn viewport-orientation extensions into
 * bindings. Each card gets its own name scope, so the thumbnail, play button and no-connection
 * label can be found by name per item. Tap, click and load events are routed to handlers elsewhere
 * in this partial class.
 */
using CommunityToolkit.Maui.Converters;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using quasaBex.App.Shared.Extensions;
using quasaBex.SewingAssistant.ViewModels;
namespace quasaBex.SewingAssistant.Views.DataTemplates;

public partial class LearnCarousalTemplates : ResourceDictionary
{
    /// <summary>
    /// Each read of the property returns a new DataTemplate, whose factory builds a fresh tree per
    /// item.
    /// </summary>
    public DataTemplate StepsTemplate => new DataTemplate(LoadStepsTemplate);

    private Grid LoadStepsTemplate()
    {
        var root = new Grid();
        // A name scope per created root keeps the registered names separate between items, so the
        // same names can repeat across cards.
        var nameScope = new NameScope();
        NameScope.SetNameScope(root, nameScope);

        var card = new Border
        {
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(40, 40, 0, 0) }
        };
        card.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "borderMachine{0}"));
        // The extension is turned into a binding rather than a fixed value, so the background can
        // follow the viewport orientation after the card is built.
        SetViewportOrientationBinding(card, VisualElement.BackgroundProperty, new OnViewportOrientationExtension
        {
            Compact = new DynamicResource("BG"),
            Default = "Transparent"
        });

        var content = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) }
        };
        content.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "borderMachine{0}"));

        var steps = new WebView
        {
            HorizontalOptions = LayoutOptions.Center,
            InputTransparent = false,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        steps.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "borderMachine{0}"));
        SetViewportOrientationBinding(steps, VisualElement.BackgroundProperty, new OnViewportOrientationExtension
        {
            Compact = new DynamicResource("BG"),
            Default = "Transparent"
        });
        SetViewportOrientationBinding(steps, View.MarginProperty, new OnViewportOrientationExtension
        {
            Compact = "0,24,0,0",
            Portrait = "47,0",
            Landscape = "90,0"
        });
        SetViewportOrientationBinding(steps, VisualElement.MinimumWidthRequestProperty, new OnViewportOrientationExtension
        {
            Compact = null,
            Portrait = "297",
            Landscape = "651"
        });
        // The grid has two rows, Auto then Star, and the video border below sits in row 0 by
        // default. Starting at row 1 keeps the steps under the video slot.
        Grid.SetRow(steps, 1);
        Grid.SetRowSpan(steps, 2);

        // The trigger matches when the converted Video value equals "True". It then narrows the
        // row span to 1.
        var videoTrigger = new DataTrigger(typeof(WebView))
        {
            Binding = new Binding("Video", converter: (IValueConverter)FindResource("StringIsNotNullToBoolConverter")),
            Value = "True"
        };
        videoTrigger.Setters.Add(new Setter { Property = Grid.RowProperty, Value = 1 });
        videoTrigger.Setters.Add(new Setter { Property = Grid.RowSpanProperty, Value = 1 });
        steps.Triggers.Add(videoTrigger);

        var stepsSource = new HtmlWebViewSource();
        // The converter parameter passes a bottom padding rule, so the converter can add space at
        // the end of the generated HTML.
        stepsSource.SetBinding(HtmlWebViewSource.HtmlProperty, new Binding("Steps",
            converter: (IValueConverter)FindResource("StepToHTMLConverter"),
            converterParameter: "padding-bottom:94px;"));
        steps.Source = stepsSource;
        content.Children.Add(steps);

        var videoBorder = new Border
        {
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
            HorizontalOptions = LayoutOptions.Center,
            HeightRequest = 196,
            WidthRequest = 348,
            Margin = new Thickness(10, 20, 10, 10)
        };
        // The same converter as the trigger drives visibility, so the video panel and the steps
        // layout change together.
        videoBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("Video", converter: (IValueConverter)FindResource("StringIsNotNullToBoolConverter")));

        var videoGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.Center,
            HeightRequest = 196,
            WidthRequest = 348
        };
        videoGrid.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "borderMachine{0}"));
        videoGrid.Loaded += Grid_Loaded;

        var videoTap = new TapGestureRecognizer();
        videoTap.Tapped += TapGestureRecognizer_Tapped;
        videoTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Video"));
        // The command is looked up on the nearest ancestor binding context of type ViewModelBase,
        // not on the step item, and receives the item's Video as its parameter. The Tapped event
        // handler also runs.
        videoTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("VideoTappedCommand",
            source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ViewModelBase))));
        videoGrid.GestureRecognizers.Add(videoTap);

        var thumbnail = new Image
        {
            Source = ImageSource.FromFile("videoloading"),
            HeightRequest = 196,
            WidthRequest = 348
        };
        thumbnail.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "imglearnCarousal{0}"));
        // The registered name lets code look up this item's thumbnail within the card's own scope.
        RegisterName(nameScope, "thumbnail", thumbnail);
        videoGrid.Children.Add(thumbnail);

        var button = new Button
        {
            BackgroundColor = Colors.Transparent,
            ImageSource = new FontImageSource
            {
                FontFamily = "MaterialIcons",
                Size = 50,
                Glyph = "\uE037",
                Color = Colors.White
            }
        };
        button.Clicked += Button_Clicked;
        // Only a parameter is bound, with no command, so a click reaches Button_Clicked alone.
        button.SetBinding(Button.CommandParameterProperty, new Binding("Video"));
        RegisterName(nameScope, "button", button);
        videoGrid.Children.Add(button);

        // It starts hidden and is registered by name below, so it is only shown if code looks it
        // up and changes IsVisible.
        var noInternetConnection = new Label
        {
            Text = "Please check your internet connection",
            TextColor = Colors.White,
            FontSize = 10,
            BackgroundColor = Colors.Black,
            HeightRequest = 210,
            WidthRequest = 348,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalOptions = LayoutOptions.Fill,
            IsVisible = false,
            Margin = new Thickness(0, 20, 0, 0)
        };
        noInternetConnection.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "lblIndicatorlearnCarousal{0}"));
        RegisterName(nameScope, "NoInternetConnection", noInternetConnection);
        videoGrid.Children.Add(noInternetConnection);

        videoBorder.Content = videoGrid;
        content.Children.Add(videoBorder);
        card.Content = content;
        root.Children.Add(card);
        return root;
    }

    /// <summary>
    /// Looks in this dictionary first, then in the application's resources. If neither has the key,
    /// it returns null, and the cast at the call sites gives a binding with no converter.
    /// </summary>
    private object FindResource(string key)
    {
        if (TryGetValue(key, out var value))
            return value;
        return Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
    }

    /// <summary>
    /// StyleId is set to the name only when it is still null, so an existing StyleId is kept.
    /// </summary>
    private static void RegisterName(INameScope nameScope, string name, Element element)
    {
        nameScope.RegisterName(name, element);
        element.StyleId ??= name;
    }

    /// <summary>
    /// ProvideValue needs to know which object and property it is filling, so a provider carrying
    /// both is passed in. The binding it returns is then applied to that property.
    /// </summary>
    private static void SetViewportOrientationBinding(BindableObject target, BindableProperty property, OnViewportOrientationExtension extension)
    {
        var serviceProvider = new ValueTargetServiceProvider(target, property);
        target.SetBinding(property, ((IMarkupExtension<BindingBase>)extension).ProvideValue(serviceProvider));
    }




    private void SomethingWentWrongImage_Loaded(object sender, EventArgs e)
    {

    }
    private void NoInternetConnectionImage_Loaded(object sender, EventArgs e)
    {
        
    }

    /// <summary>
    /// Supplies the target object and property to markup extensions that are run from code rather
    /// than from XAML.
    /// </summary>
    private sealed class ValueTargetServiceProvider : IServiceProvider, IProvideValueTarget
    {
        public ValueTargetServiceProvider(object targetObject, object targetProperty)
        {
            TargetObject = targetObject;
            TargetProperty = targetProperty;
        }

        public object TargetObject { get; }

        public object TargetProperty { get; }

        /// <summary>
        /// Only a request for IProvideValueTarget is answered, with this instance. Any other
        /// service type gets null.
        /// </summary>
        public object GetService(Type serviceType) => serviceType == typeof(IProvideValueTarget) ? this : null;
    }
}
