/*
 * Builds, in code, the visual tree for one learn-carousel item: a rounded sheet holding a web view
 * that renders the item's steps as HTML, plus a video block with a thumbnail, a play button and a
 * hidden no-connection label. Every binding reads ID, Video or Steps from the item's binding
 * context. Converters are found by key through FindConverter. Taps on the video block go to
 * TapGestureRecognizer_Tapped and button clicks go to Windows_Button_Clicked, each receiving the
 * Video value as parameter.
 */
namespace quasaBex.SewingAssistant.Views.DataTemplates {
    using Microsoft.Maui;
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Controls.Internals;
    using Microsoft.Maui.Controls.Shapes;
    using Microsoft.Maui.Graphics;
    using Colors = Microsoft.Maui.Graphics.Colors;
    
    
    public partial class LearnCarousalTemplates : ResourceDictionary {
        
        /// <summary>
        /// Each call builds a fresh tree, so every item gets its own controls and its own name
        /// scope.
        /// </summary>
        private object LoadDataTemplate() {
            var rootGrid = new Grid();
            var nameScope = new NameScope();
            // Attaching the scope to the root makes the names registered below, such as
            // "thumbnail", resolve only within this item's tree.
            NameScope.SetNameScope(rootGrid, nameScope);

            var sheetBorder = new Border();
            sheetBorder.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "borderMachine{0}"));
            Grid.SetRow(sheetBorder, 1);
            sheetBorder.SetDynamicResource(VisualElement.BackgroundProperty, "BgDetailsSheet");
            // Only the top corners are rounded, giving the sheet a flat bottom edge.
            sheetBorder.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(40d, 40d, 0d, 0d) };

            var sheetGrid = new Grid();
            sheetGrid.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "borderMachine{0}"));
            // Row 0 sizes to the video block and row 1 takes the remaining height.
            sheetGrid.RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star));

            var stepsWebView = new WebView();
            stepsWebView.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "borderMachine{0}"));
            stepsWebView.SetDynamicResource(VisualElement.BackgroundColorProperty, "BG");
            stepsWebView.Margin = new Thickness(65d, 24d, 65d, 0d);
            Grid.SetRow(stepsWebView, 1);
            stepsWebView.InputTransparent = false;
            stepsWebView.VerticalOptions = LayoutOptions.FillAndExpand;
            // By default the web view spans both rows and so covers the whole sheet; the trigger
            // below narrows it when a video exists.
            Grid.SetRowSpan(stepsWebView, 2);

            // When Video is not null the converter yields true, and the setters confine the web
            // view to row 1 so row 0 is left to the video block; with a null Video it keeps
            // spanning rows 0 and 1.
            var videoTrigger = new DataTrigger(typeof(WebView)) {
                Binding = new Binding("Video", converter: FindConverter("StringIsNotNullToBoolConverter")),
                Value = "True"
            };
            videoTrigger.Setters.Add(new Setter { Property = Grid.RowProperty, Value = 1 });
            videoTrigger.Setters.Add(new Setter { Property = Grid.RowSpanProperty, Value = 1 });
            stepsWebView.Triggers.Add(videoTrigger);

            var stepsSource = new HtmlWebViewSource();
            // The HTML is produced from Steps by the converter, so a change to Steps re-renders
            // the page.
            stepsSource.SetBinding(HtmlWebViewSource.HtmlProperty, new Binding("Steps", converter: FindConverter("StepToHTMLConverter")));
            stepsWebView.Source = stepsSource;
            sheetGrid.Children.Add(stepsWebView);

            var videoBorder = new Border();
            videoBorder.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10d, 10d, 10d, 10d) };

            var videoGrid = new Grid();
            videoGrid.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "borderMachine{0}"));
            videoGrid.HorizontalOptions = LayoutOptions.Center;
            videoGrid.HeightRequest = 196d;
            videoGrid.WidthRequest = 348d;
            videoGrid.Margin = new Thickness(10d, 20d, 10d, 10d);
            // Uses the same converter as the trigger, so the video block's visibility and the web
            // view's row placement switch together.
            videoGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("Video", converter: FindConverter("StringIsNotNullToBoolConverter")));

            var videoTap = new TapGestureRecognizer();
            videoTap.Tapped += TapGestureRecognizer_Tapped;
            videoTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Video"));
            videoGrid.GestureRecognizers.Add(videoTap);

            var thumbnail = new Image();
            ((INameScope)nameScope).RegisterName("thumbnail", thumbnail);
            thumbnail.StyleId ??= "thumbnail";
            thumbnail.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "imglearnCarousal{0}"));
            // The "videoloading" image is a fixed local file and is set without any binding.
            thumbnail.Source = ImageSource.FromFile("videoloading");
            thumbnail.HeightRequest = 196d;
            thumbnail.WidthRequest = 348d;
            videoGrid.Children.Add(thumbnail);

            var playButton = new Button();
            // Same size as the thumbnail and added after it in the same cell, so the button is
            // drawn over the image and receives clicks.
            playButton.Clicked += Windows_Button_Clicked;
            playButton.HeightRequest = 196d;
            playButton.WidthRequest = 348d;
            playButton.SetBinding(Button.CommandParameterProperty, new Binding("Video"));
            // Opaque grey fill behind the white play icon.
            playButton.BackgroundColor = new Color(0.827451f, 0.827451f, 0.827451f, 1f);
            playButton.ImageSource = new FontImageSource {
                FontFamily = "MaterialIcons",
                Size = 50d,
                Glyph = "\uE037",
                Color = Colors.White
            };
            videoGrid.Children.Add(playButton);

            var noInternetConnection = new Label();
            ((INameScope)nameScope).RegisterName("NoInternetConnection", noInternetConnection);
            noInternetConnection.StyleId ??= "NoInternetConnection";
            noInternetConnection.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "lblIndicatorlearnCarousal{0}"));
            noInternetConnection.Text = "Please check your internet connection";
            noInternetConnection.TextColor = Colors.White;
            noInternetConnection.FontSize = 10d;
            noInternetConnection.BackgroundColor = Colors.Black;
            noInternetConnection.HeightRequest = 137d;
            noInternetConnection.WidthRequest = 250d;
            noInternetConnection.HorizontalTextAlignment = TextAlignment.Center;
            noInternetConnection.VerticalTextAlignment = TextAlignment.Center;
            noInternetConnection.HorizontalOptions = LayoutOptions.Fill;
            // Starts hidden; its registered name lets code find it in this item's scope and show
            // it.
            noInternetConnection.IsVisible = false;
            noInternetConnection.Margin = new Thickness(0d, 20d, 0d, 0d);
            videoGrid.Children.Add(noInternetConnection);

            videoBorder.Content = videoGrid;
            sheetGrid.Children.Add(videoBorder);
            sheetBorder.Content = sheetGrid;
            rootGrid.Children.Add(sheetBorder);
            return rootGrid;
        }

        /// <summary>
        /// Looks in this dictionary first, then in the application's resources. If neither has the
        /// key, or Application.Current is null, the method returns null. A value stored under the
        /// key that is not an IValueConverter makes the cast throw InvalidCastException.
        /// </summary>
        private IValueConverter FindConverter(string key) {
            if (TryGetValue(key, out object value)) {
                return (IValueConverter)value;
            }
            Application.Current?.Resources.TryGetValue(key, out value);
            return (IValueConverter)value;
        }
    }
}
