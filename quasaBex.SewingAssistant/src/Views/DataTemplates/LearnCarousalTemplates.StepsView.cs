/*
 * Builds in code the view for one carousel step: a bordered grid with a WebView that shows the
 * bound "Steps" as HTML and a fixed-size video panel above it. The video panel stacks a looping,
 * autoplaying media player, a loading image, a spinner and a hidden connection message. These four
 * children are registered by name in a NameScope on the root grid, so code that searches that
 * scope can reach them by name. Orientation-dependent values come from
 * OnViewportOrientationExtension, turned into bindings through a small service provider. A
 * converter at the end renders a list of steps into an HTML body.
 */
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Xaml.Internals;
using quasaBex.App.Shared.Extensions;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.ViewModels;

namespace quasaBex.SewingAssistant.Views.DataTemplates;

public partial class LearnCarousalTemplates : ResourceDictionary
{

    /// <summary>
    /// Each call returns a new tree. Binding paths such as "ID", "Steps" and "Video" resolve
    /// against whatever binding context the tree inherits.
    /// </summary>
    private object CreateLearnCarousalStepsView()
    {
        var root = new Grid();
        // Attaching the scope to the root gives every created tree its own set of names, so
        // registering the same names in several instances does not mix them up.
        var scope = new NameScope();
        NameScope.SetNameScope(root, scope);

        var container = new Border();
        // The AutomationId is built from the bound ID; for example, ID 7 gives "borderMachine7".
        container.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "borderMachine{0}"));
        Grid.SetRow(container, 1);
        // In a compact viewport the background follows the dynamic resource "BG"; otherwise it
        // uses "Transparent".
        container.SetBinding(VisualElement.BackgroundProperty, OrientationBinding(
            new OnViewportOrientationExtension { Compact = new DynamicResource("BG"), Default = "Transparent" },
            container, VisualElement.BackgroundProperty));
        // Only the Compact case is given, so other viewports fall back to whatever the extension
        // returns when no value is set.
        container.SetBinding(Border.StrokeShapeProperty, OrientationBinding(
            new OnViewportOrientationExtension { Compact = "RoundRectangle 40,40,0,0" },
            container, Border.StrokeShapeProperty));

        // Row 0 sizes to its content and row 1 takes the remaining height. The video border is
        // given no row, so it sits in row 0.
        var content = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star))
        };
        content.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "borderMachine{0}"));

        var stepsView = new WebView
        {
            BackgroundColor = Colors.Transparent,
            Margin = new Thickness(0, 24, 0, 92),
            InputTransparent = false,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        stepsView.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "borderMachine{0}"));
        // Caps the width at 2000 in compact viewports and at 651 in portrait or landscape.
        stepsView.SetBinding(VisualElement.MaximumWidthRequestProperty, OrientationBinding(
            new OnViewportOrientationExtension { Compact = "2000", Portrait = "651", Landscape = "651" },
            stepsView, VisualElement.MaximumWidthRequestProperty));
        Grid.SetRow(stepsView, 1);
        Grid.SetRowSpan(stepsView, 2);

        // The trigger compares the converter's result with "True". When it matches, the setters
        // pin the WebView to row 1 with a span of 1 in place of its span of 2.
        var videoTrigger = new DataTrigger(typeof(WebView))
        {
            Binding = new Binding("Video", converter: (IValueConverter)StaticResource("StringIsNotNullToBoolConverter")),
            Value = "True"
        };
        videoTrigger.Setters.Add(new Setter { Property = Grid.RowProperty, Value = 1 });
        videoTrigger.Setters.Add(new Setter { Property = Grid.RowSpanProperty, Value = 1 });
        stepsView.Triggers.Add(videoTrigger);

        var stepsSource = new HtmlWebViewSource();
        // Steps reach the WebView only through this converter, which must be found under
        // "StepToHTMLConverter" by StaticResource below.
        stepsSource.SetBinding(HtmlWebViewSource.HtmlProperty, new Binding("Steps", converter: (IValueConverter)StaticResource("StepToHTMLConverter")));
        stepsView.Source = stepsSource;
        content.Children.Add(stepsView);

        var videoBorder = new Border
        {
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(10) },
            HorizontalOptions = LayoutOptions.Center,
            HeightRequest = 196,
            WidthRequest = 348,
            Margin = new Thickness(10, 20, 10, 10)
        };
        // Uses the same converter as the trigger above, so the video panel's visibility and the
        // WebView's row span switch together.
        videoBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("Video", converter: (IValueConverter)StaticResource("StringIsNotNullToBoolConverter")));

        var videoGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.Center,
            HeightRequest = 196,
            WidthRequest = 348
        };
        videoGrid.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "borderMachine{0}"));

        var tapGesture = new TapGestureRecognizer();
        tapGesture.Tapped += TapGestureRecognizer_Tapped;
        // The tap handler receives the current Video value as its command parameter.
        tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Video"));
        videoGrid.GestureRecognizers.Add(tapGesture);

        // The player plays on its own and loops, with no controls shown. The handlers wired below
        // react to its state, opening, loading and unloading.
        var mediaElement = new MediaElement
        {
            StyleId = "mediaElement",
            ShouldLoopPlayback = true,
            ShouldAutoPlay = true,
            Aspect = Aspect.AspectFit,
            ShouldShowPlaybackControls = false
        };
        ((INameScope)scope).RegisterName("mediaElement", mediaElement);
        mediaElement.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "mediaElementlearnCarousal{0}"));
        mediaElement.SetBinding(MediaElement.SourceProperty, new Binding("Video"));
        mediaElement.StateChanged += mediaElement_StateChanged;
        mediaElement.MediaOpened += mediaElement_MediaOpened;
        mediaElement.Loaded += mediaElement_Loaded;
        mediaElement.Unloaded += mediaElement_Unloaded;
        videoGrid.Children.Add(mediaElement);

        // videoGrid has no row or column definitions, so all its children share one cell. Later
        // children draw over earlier ones: the image covers the player, and the spinner and label
        // cover the image.
        var thumbnail = new Image
        {
            StyleId = "thumbnail",
            Source = ImageSource.FromFile("videoloading"),
            HeightRequest = 196,
            Aspect = Aspect.AspectFit,
            WidthRequest = 348
        };
        ((INameScope)scope).RegisterName("thumbnail", thumbnail);
        thumbnail.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "imglearnCarousal{0}"));
        videoGrid.Children.Add(thumbnail);

        var loadingIndicator = new ActivityIndicator
        {
            StyleId = "loadingIndicator",
            IsRunning = true,
            IsVisible = true,
            WidthRequest = 50,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        ((INameScope)scope).RegisterName("loadingIndicator", loadingIndicator);
        loadingIndicator.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "activityIndicatorlearnCarousal{0}"));
        loadingIndicator.SetDynamicResource(ActivityIndicator.ColorProperty, "Primary1");
        videoGrid.Children.Add(loadingIndicator);

        // Starts hidden.
        var noInternetConnection = new Label
        {
            StyleId = "NoInternetConnection",
            Text = "Please check your internet connection",
            TextColor = Colors.White,
            FontSize = 10,
            BackgroundColor = Colors.Black,
            HeightRequest = 137,
            WidthRequest = 250,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalOptions = LayoutOptions.Fill,
            IsVisible = false,
            Margin = new Thickness(0, 20, 0, 0)
        };
        ((INameScope)scope).RegisterName("NoInternetConnection", noInternetConnection);
        noInternetConnection.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "lblIndicatorlearnCarousal{0}"));
        videoGrid.Children.Add(noInternetConnection);

        videoBorder.Content = videoGrid;
        content.Children.Add(videoBorder);
        container.Content = content;
        root.Children.Add(container);
        return root;
    }

    /// <summary>
    /// Looks first in this dictionary, then in the application's resources. A key missing from both
    /// makes the application indexer fail.
    /// </summary>
    private object StaticResource(string key) =>
        TryGetValue(key, out var value) ? value : Application.Current!.Resources[key];

    /// <summary>
    /// Markup extensions normally receive their target from the XAML loader. Here a hand-built
    /// provider supplies the target object and property through IProvideValueTarget, and the
    /// extension's result is taken as a BindingBase.
    /// </summary>
    private static BindingBase OrientationBinding(OnViewportOrientationExtension extension, BindableObject target, BindableProperty property)
    {
        var services = new XamlServiceProvider();
        services.Add(typeof(IProvideValueTarget), new ValueTarget(target, property));
        return ((IMarkupExtension<BindingBase>)extension).ProvideValue(services);
    }

    /// <summary>
    /// Holds the target pair that the extension reads from the provider.
    /// </summary>
    private sealed class ValueTarget(object targetObject, object targetProperty) : IProvideValueTarget
    {
        public object TargetObject { get; } = targetObject;
        public object TargetProperty { get; } = targetProperty;
    }





}

/// <summary>
/// A null value gives an empty string, and any value that is not a List&lt;Step&gt; fails the cast.
/// Each step adds its Name as a bold h1 heading, followed by its Remarks as is. For example, steps
/// (A, "x") and (B, "y") give
/// "&lt;h1&gt;&lt;b&gt;A&lt;/b&gt;&lt;/h1&gt;x&lt;h1&gt;&lt;b&gt;B&lt;/b&gt;&lt;/h1&gt;y" inside
/// the styled body.
/// </summary>
public class StepToHTMLConvertor : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        if (value == null) return "";
        var code = "";
        foreach (var dictionary in (List<Step>)value) code += "<h1><b>" + dictionary.Name + "</b></h1>" + dictionary.Remarks;
        return @"<body style='padding-top:15px; padding-left:15px; padding-right:15px; padding-bottom: 55px;  background-color:#252622; display: flex; flex-direction: column; align-items: center; color: #B6B6B6'>" + code + "</body>";
    }

    /// <summary>
    /// The conversion is one-way: ConvertBack returns false whatever it is given.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object? parameter, System.Globalization.CultureInfo culture) => false;
}
