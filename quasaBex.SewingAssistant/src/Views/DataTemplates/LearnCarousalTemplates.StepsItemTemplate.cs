/*
 * Builds in code the visual tree for one step item of a learning carousel. A top-rounded border
 * holds a grid. In that grid, a WebView shows the item's Steps as HTML, and a video card above it
 * offers a thumbnail, a play button and a hidden connection notice. ProvideOrientationBinding
 * turns OnViewportOrientationExtension into bindings for background, margin and minimum width,
 * giving each one the chain of target elements and the template's name scope. FindResource finds
 * converters in the owning dictionary first and then in application resources. root must be
 * assigned before LoadDataTemplate runs, because lookups and event handlers go through it without
 * a null check.
 */
using System.Linq;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Xaml.Internals;
using Microsoft.Maui.Devices;
using quasaBex.App.Shared.Extensions;
using quasaBex.SewingAssistant.ViewModels;

namespace quasaBex.SewingAssistant.Views.DataTemplates;

public partial class LearnCarousalTemplates : ResourceDictionary
{
    private sealed partial class StepsItemTemplate
    {
        /// <summary>
        /// Owning dictionary: searched first by FindResource and the source of the Tapped and
        /// Clicked handlers.
        /// </summary>
        internal LearnCarousalTemplates root;
        /// <summary>
        /// Appended after the local targets in every value-target chain; when empty, the chain
        /// holds only the elements built here.
        /// </summary>
        internal object[] parentValues = System.Array.Empty<object>();
        internal object LoadDataTemplate()
        {
            var rootGrid = new Grid();
            // The scope is attached to the root grid so that the names registered later,
            // "thumbnail" and "NoInternetConnection", resolve from this item's tree.
            var nameScope = new NameScope();
            NameScope.SetNameScope(rootGrid, nameScope);

            var border = new Border
            {
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(40, 40, 0, 0) }
            };
            // In the compact viewport the background follows the dynamic "BG" resource; every
            // other orientation stays transparent.
            border.SetBinding(VisualElement.BackgroundProperty, ProvideOrientationBinding(
                new OnViewportOrientationExtension { Compact = new DynamicResource("BG"), Default = "Transparent" },
                VisualElement.BackgroundProperty, nameScope, border, rootGrid));

            var contentGrid = new Grid
            {
                RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) }
            };

            var stepsView = new WebView
            {
                InputTransparent = false,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The target chain is listed innermost first (stepsView, contentGrid, border,
            // rootGrid), which mirrors the nesting built below.
            stepsView.SetBinding(VisualElement.BackgroundProperty, ProvideOrientationBinding(
                new OnViewportOrientationExtension { Compact = new DynamicResource("BG"), Default = "Transparent" },
                VisualElement.BackgroundProperty, nameScope, stepsView, contentGrid, border, rootGrid));
            // Margins per viewport: compact "0,24,0,64" gives top 24 and bottom 64 with no sides;
            // portrait "47,0" gives 47 on each side; landscape gives 90.
            stepsView.SetBinding(View.MarginProperty, ProvideOrientationBinding(
                new OnViewportOrientationExtension { Compact = "0,24,0,64", Portrait = "47,0", Landscape = "90,0" },
                View.MarginProperty, nameScope, stepsView, contentGrid, border, rootGrid));
            // Compact sets null, so only portrait (297) and landscape (651) impose a minimum
            // width.
            stepsView.SetBinding(VisualElement.MinimumWidthRequestProperty, ProvideOrientationBinding(
                new OnViewportOrientationExtension { Compact = null, Portrait = "297", Landscape = "651" },
                VisualElement.MinimumWidthRequestProperty, nameScope, stepsView, contentGrid, border, rootGrid));
            if (DeviceInfo.Platform == DevicePlatform.Android)
                stepsView.HorizontalOptions = LayoutOptions.Center;
            // Default placement; the trigger below moves the WebView to row 1 with a single-row
            // span whenever a video is present.
            Grid.SetRow(stepsView, 1);
            Grid.SetRowSpan(stepsView, 2);

            // The same converter also drives videoBorder's visibility, so the WebView's row layout
            // and the video card switch together.
            var videoTrigger = new DataTrigger(typeof(WebView))
            {
                Binding = new Binding("Video", converter: (IValueConverter)FindResource("StringIsNotNullToBoolConverter")),
                Value = "True"
            };
            videoTrigger.Setters.Add(new Setter { Property = Grid.RowProperty, Value = 1 });
            videoTrigger.Setters.Add(new Setter { Property = Grid.RowSpanProperty, Value = 1 });
            stepsView.Triggers.Add(videoTrigger);

            var htmlSource = new HtmlWebViewSource();
            // The converter receives "padding-bottom:94px;" as its parameter along with the Steps
            // value.
            htmlSource.SetBinding(HtmlWebViewSource.HtmlProperty, new Binding("Steps",
                converter: (IValueConverter)FindResource("StepToHTMLConverter"),
                converterParameter: "padding-bottom:94px;"));
            stepsView.Source = htmlSource;
            contentGrid.Children.Add(stepsView);

            // No row is set, so the video card sits in row 0, the Auto row above the WebView.
            var videoBorder = new Border
            {
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10, 10, 10, 10) },
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 196,
                WidthRequest = 348,
                Margin = new Thickness(10, 20, 10, 10)
            };
            videoBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("Video",
                converter: (IValueConverter)FindResource("StringIsNotNullToBoolConverter")));

            var videoGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 196,
                WidthRequest = 348
            };

            // Tapping the video area fires root's handler and also runs the bound command; both
            // receive Video as the parameter.
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += root.TapGestureRecognizer_Tapped;
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Video"));
            // The ancestor type is a view model rather than an element, so the source is the first
            // ancestor whose BindingContext is a ViewModelBase, which supplies VideoTappedCommand.
            var viewModelSource = ((IMarkupExtension<RelativeBindingSource>)new RelativeSourceExtension { AncestorType = typeof(ViewModelBase) }).ProvideValue(null);
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("VideoTappedCommand", source: viewModelSource));
            videoGrid.GestureRecognizers.Add(tapGesture);

            // Shows the "videoloading" image until code found via the registered name changes it.
            var thumbnail = new Image
            {
                StyleId = "thumbnail",
                Source = ImageSource.FromFile("videoloading"),
                HeightRequest = 196,
                WidthRequest = 348
            };
            ((INameScope)nameScope).RegisterName("thumbnail", thumbnail);
            // For example, an ID of 5 gives the AutomationId "imglearnCarousal5".
            thumbnail.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "imglearnCarousal{0}"));
            videoGrid.Children.Add(thumbnail);

            // A transparent button drawing a white Material Icons glyph at size 50, overlaid on
            // the thumbnail in the same grid cell.
            var playButton = new Button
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
            // Only a Clicked handler and a parameter are wired; no Command is bound on this
            // button.
            playButton.Clicked += root.Button_Clicked;
            playButton.SetBinding(Button.CommandParameterProperty, new Binding("Video"));
            videoGrid.Children.Add(playButton);

            // Added last, so when it is made visible it draws above the thumbnail and the button.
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
            ((INameScope)nameScope).RegisterName("NoInternetConnection", noInternetConnection);
            videoGrid.Children.Add(noInternetConnection);

            // Assembled innermost first: the video card joins the content grid, which becomes the
            // outer border's content inside rootGrid.
            videoBorder.Content = videoGrid;
            contentGrid.Children.Add(videoBorder);
            border.Content = contentGrid;
            rootGrid.Children.Add(border);
            return rootGrid;
        }

        /// <summary>
        /// Builds a service provider exposing the target chain as both IProvideValueTarget and
        /// IReferenceProvider, then asks the extension for a binding on the given property.
        /// </summary>
        private BindingBase ProvideOrientationBinding(OnViewportOrientationExtension extension, BindableProperty property, NameScope nameScope, params object[] targets)
        {
            var services = new XamlServiceProvider();
            var valueTarget = new SimpleValueTargetProvider(targets.Concat(parentValues).ToArray(), property, new INameScope[] { nameScope }, false);
            services.Add(typeof(IProvideValueTarget), valueTarget);
            services.Add(typeof(IReferenceProvider), valueTarget);
            return ((IMarkupExtension<BindingBase>)extension).ProvideValue(services);
        }

        /// <summary>
        /// Keys missing from root fall back to the application's resources; with no current
        /// application the result is null.
        /// </summary>
        private object FindResource(string key)
            => root.TryGetValue(key, out var value) ? value : Application.Current?.Resources[key];
    }
}
