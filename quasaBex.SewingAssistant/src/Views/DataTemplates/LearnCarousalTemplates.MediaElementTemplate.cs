/*
 * Builds in code the visual tree for one learning-step card: a rounded border holding a web view
 * that renders the step's HTML and, when the item has a video, a fixed-size video panel with a
 * media element, a thumbnail, a loading spinner and an offline label. Named children are
 * registered in a name scope on the root grid so they can be looked up by name from that root.
 * Orientation-dependent values come from asking the viewport markup extension for a binding.
 * Converters are looked up in this dictionary first and then in the application resources.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using quasaBex.App.Shared.Extensions;
using quasaBex.SewingAssistant.ViewModels;

namespace quasaBex.SewingAssistant.Views.DataTemplates;

public partial class LearnCarousalTemplates : ResourceDictionary
{

    private Grid LoadStepsTemplateContent()
    {
        var rootGrid = new Grid();
        // Each call creates its own scope, so every carousel item gets separate "mediaElement",
        // "thumbnail" and other names without clashing with other items.
        var nameScope = new NameScope();
        NameScope.SetNameScope(rootGrid, nameScope);

        var outerBorder = new Border
        {
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(40, 40, 0, 0) }
        };
        // In a compact viewport the border takes the "BG" dynamic resource; in every other case it
        // stays transparent.
        SetViewportBinding(outerBorder, VisualElement.BackgroundProperty, new OnViewportOrientationExtension
        {
            Compact = new DynamicResource("BG"),
            Default = "Transparent"
        });

        var contentGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            }
        };

        var stepsView = new WebView
        {
            InputTransparent = false,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        SetViewportBinding(stepsView, VisualElement.BackgroundProperty, new OnViewportOrientationExtension
        {
            Compact = new DynamicResource("BG"),
            Default = "Transparent"
        });
        // Compact gives top 24 and bottom 64 with no side margin; portrait and landscape use 47
        // and 90 on the left and right only.
        SetViewportBinding(stepsView, View.MarginProperty, new OnViewportOrientationExtension
        {
            Compact = "0,24,0,64",
            Portrait = "47,0",
            Landscape = "90,0"
        });
        // A null Compact value sets no minimum width in that viewport.
        SetViewportBinding(stepsView, VisualElement.MinimumWidthRequestProperty, new OnViewportOrientationExtension
        {
            Compact = null,
            Portrait = "297",
            Landscape = "651"
        });
        // Only Android centres the web view horizontally; other platforms keep the default layout
        // options.
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            stepsView.HorizontalOptions = LayoutOptions.Center;
        }
        Grid.SetRow(stepsView, 1);
        Grid.SetRowSpan(stepsView, 2);

        // When the converter reports that Video is set, this trigger moves the web view to row 1
        // with a span of 1, below the video panel in row 0.
        var hasVideoTrigger = new DataTrigger(typeof(WebView))
        {
            Binding = new Binding("Video", converter: GetConverter("StringIsNotNullToBoolConverter")),
            Value = "True"
        };
        hasVideoTrigger.Setters.Add(new Setter { Property = Grid.RowProperty, Value = 1 });
        hasVideoTrigger.Setters.Add(new Setter { Property = Grid.RowSpanProperty, Value = 1 });
        stepsView.Triggers.Add(hasVideoTrigger);

        var stepsSource = new HtmlWebViewSource();
        // The converter parameter passes a CSS fragment into the generated HTML.
        stepsSource.SetBinding(HtmlWebViewSource.HtmlProperty, new Binding("Steps",
            converter: GetConverter("StepToHTMLConverter"),
            converterParameter: "padding-bottom:94px;"));
        stepsView.Source = stepsSource;
        contentGrid.Children.Add(stepsView);

        var videoBorder = new Border
        {
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10, 10, 10, 10) },
            HorizontalOptions = LayoutOptions.Center,
            HeightRequest = 196,
            WidthRequest = 348,
            Margin = new Thickness(10, 20, 10, 10)
        };
        // Without a video the panel is hidden, so the Auto row above the web view takes no height.
        videoBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("Video", converter: GetConverter("StringIsNotNullToBoolConverter")));

        var videoGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.Center,
            HeightRequest = 196,
            WidthRequest = 348
        };

        // A tap raises both the code-behind handler and the bound command, and the command
        // receives the Video value as its parameter.
        var videoTap = new TapGestureRecognizer();
        videoTap.Tapped += TapGestureRecognizer_Tapped;
        videoTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Video"));
        // The command is resolved on the nearest ancestor binding context of type ViewModelBase,
        // not on the carousel item.
        videoTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("VideoTappedCommand",
            source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ViewModelBase))));
        videoGrid.GestureRecognizers.Add(videoTap);

        // Playback does not start on its own, and no native controls are drawn.
        var mediaElement = new MediaElement
        {
            Aspect = Aspect.AspectFit,
            ShouldAutoPlay = false,
            ShouldShowPlaybackControls = false
        };
        RegisterName(nameScope, "mediaElement", mediaElement);
        // For example, an item with ID 7 gets the AutomationId "mediaElementlearnCarousal7".
        mediaElement.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "mediaElementlearnCarousal{0}"));
        mediaElement.SetBinding(MediaElement.SourceProperty, new Binding("Video"));
        mediaElement.StateChanged += mediaElement_StateChanged;
        mediaElement.MediaOpened += mediaElement_MediaOpened;
        mediaElement.Loaded += mediaElement_Loaded;
        mediaElement.Unloaded += mediaElement_Unloaded;
        videoGrid.Children.Add(mediaElement);

        // Later children of the same grid cell are drawn on top, so the thumbnail, spinner and
        // label cover the media element in the order they are added.
        var thumbnail = new Image
        {
            Source = ImageSource.FromFile("videoloading"),
            HeightRequest = 196,
            WidthRequest = 348
        };
        RegisterName(nameScope, "thumbnail", thumbnail);
        videoGrid.Children.Add(thumbnail);

        var loadingIndicator = new ActivityIndicator
        {
            IsRunning = true,
            IsVisible = true,
            WidthRequest = 50,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        RegisterName(nameScope, "loadingIndicator", loadingIndicator);
        loadingIndicator.SetDynamicResource(ActivityIndicator.ColorProperty, "Primary1");
        videoGrid.Children.Add(loadingIndicator);

        var noInternetConnection = new Label
        {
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
        RegisterName(nameScope, "NoInternetConnection", noInternetConnection);
        videoGrid.Children.Add(noInternetConnection);

        videoBorder.Content = videoGrid;
        contentGrid.Children.Add(videoBorder);
        outerBorder.Content = contentGrid;
        rootGrid.Children.Add(outerBorder);
        return rootGrid;
    }

    /// <summary>
    /// Besides registering the name, this copies it into StyleId, unless a StyleId is already set.
    /// </summary>
    private static void RegisterName(NameScope nameScope, string name, Element element)
    {
        ((INameScope)nameScope).RegisterName(name, element);
        if (element.StyleId == null)
        {
            element.StyleId = name;
        }
    }

    /// <summary>
    /// Falls back to Application.Current.Resources only when this dictionary lacks the key. A key
    /// missing from both throws from the indexer, and a value that is not an IValueConverter makes
    /// the cast throw.
    /// </summary>
    private IValueConverter GetConverter(string key)
    {
        return (IValueConverter)(TryGetValue(key, out var value) ? value : Application.Current.Resources[key]);
    }

    /// <summary>
    /// The extension is asked for a binding through a minimal service provider that names the
    /// target object and property, and the result is applied as an ordinary binding.
    /// </summary>
    private static void SetViewportBinding(BindableObject target, BindableProperty property, OnViewportOrientationExtension extension)
    {
        var binding = ((IMarkupExtension<BindingBase>)extension).ProvideValue(new ValueTargetProvider(target, property));
        target.SetBinding(property, binding);
    }

    /// <summary>
    /// Answers only IProvideValueTarget requests; every other service type returns null.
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
            return serviceType == typeof(IProvideValueTarget) ? this : null;
        }
    }
}
