/*
 * Builds the learn-card data template in code and handles the card's video controls.
 * CreateLearnCarousalTemplate lays out a rounded card with two areas: a WebView showing the step
 * instructions converted to HTML, and, when the bound Video string passes the not-null converter,
 * a fixed-size thumbnail area with a play button and a hidden connectivity notice. The button and
 * tap handlers branch on their parameter. A string video address pushes a MediaView page, while a
 * LearnCarousal model is searched through its Parts for the first Grid and that grid's
 * MediaElement, Button and Label children, which are used to pause, resume or restart playback.
 * Restarting from the stopped state attaches MediaElement_CurrentStateChanged, which keeps the
 * play/pause glyph and notice in step with the player and resumes paused players in sibling grids.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Shapes;
using quasaBex.SewingAssistant.ViewModels;
using System.Diagnostics;

namespace quasaBex.SewingAssistant.Views.DataTemplates;

public partial class LearnCarousalTemplates : ResourceDictionary
{
    /// <summary>
    /// Glyphs in the MaterialIcons font used by the play button's FontImageSource; the handlers
    /// swap between these two to show whether the next press will play or pause.
    /// </summary>
    const string PlayGlyph = "\uE037";
    const string PauseGlyph = "\uE034";

    public LearnCarousalTemplates()
	{
		// Debug.Print is conditional on DEBUG, so this trace disappears from release builds;
		// InitializeComponent loads the markup half of this partial dictionary before any key
		// lookup.
		Debug.Print("LearnCarousalTemplates: InitializeComponent()");
		InitializeComponent();
	}

    /// <summary>
    /// Looks up a resource by key first in this dictionary, then in the application's resources,
    /// and returns null when neither has the key or no Application is current.
    /// </summary>
    object FindStaticResource(string key)
    {
        if (TryGetValue(key, out var value))
            return value;
        // The null-conditional plus "== true" turns a missing Application.Current into a false
        // test, so the lookup yields null instead of throwing.
        return Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
    }

    // Learn card: step instructions as HTML and a video thumbnail with play button
    DataTemplate CreateLearnCarousalTemplate() => new DataTemplate(() =>
    {
        // A missing key yields null and casting null succeeds, so the bindings below would then
        // run without a converter rather than fail here.
        var stringIsNotNullToBoolConverter = (IValueConverter)FindStaticResource("StringIsNotNullToBoolConverter");
        var stepToHtmlConverter = (IValueConverter)FindStaticResource("StepToHTMLConverter");

        var root = new Grid();
        // Each card built from this template gets its own name scope, so the names "thumbnail" and
        // "NoInternetConnection" registered below stay unique per card.
        var nameScope = new Microsoft.Maui.Controls.Internals.NameScope();
        Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(root, nameScope);

        var outerBorder = new Border
        {
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(40, 40, 0, 0) }
        };
        outerBorder.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "borderMachine{0}"));
        // The outer border is set to row 1 of root, which declares no rows itself; "BG" is a
        // dynamic resource, so a theme change restyles cards that already exist.
        Grid.SetRow(outerBorder, 1);
        outerBorder.SetDynamicResource(VisualElement.BackgroundProperty, "BG");

        // Row 0 sizes to the video border, which stays in row 0 by default, and row 1 takes the
        // remaining height for the instructions.
        var contentGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            }
        };
        contentGrid.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "borderMachine{0}"));

        var stepsView = new WebView
        {
            Margin = new Thickness(0, 24, 0, 92),
            InputTransparent = false,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        stepsView.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "borderMachine{0}"));
        stepsView.SetDynamicResource(VisualElement.BackgroundColorProperty, "BG");
        // Row 1 with a span of 2 on a two-row grid only covers row 1; the bottom margin of 92
        // keeps the instructions clear of the card's lower edge.
        Grid.SetRow(stepsView, 1);
        Grid.SetRowSpan(stepsView, 2);

        // When the card has a video, which the converter decides from the Video string, this
        // trigger pins the WebView to row 1 with a span of one, below the video border in row 0.
        var videoTrigger = new DataTrigger(typeof(WebView))
        {
            Binding = new Binding("Video", converter: stringIsNotNullToBoolConverter),
            Value = "True"
        };
        videoTrigger.Setters.Add(new Setter { Property = Grid.RowProperty, Value = 1 });
        videoTrigger.Setters.Add(new Setter { Property = Grid.RowSpanProperty, Value = 1 });
        stepsView.Triggers.Add(videoTrigger);

        var htmlSource = new HtmlWebViewSource();
        // StepToHTMLConverter builds the HTML from the bound Steps value, and the page re-renders
        // whenever Steps changes.
        htmlSource.SetBinding(HtmlWebViewSource.HtmlProperty, new Binding("Steps", converter: stepToHtmlConverter));
        stepsView.Source = htmlSource;
        contentGrid.Children.Add(stepsView);

        var videoBorder = new Border
        {
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10, 10, 10, 10) },
            HorizontalOptions = LayoutOptions.Center,
            HeightRequest = 196,
            WidthRequest = 348,
            Margin = new Thickness(10, 20, 10, 10)
        };
        // With no video string the whole video area is hidden, taking the button and the tap
        // target with it.
        videoBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("Video", converter: stringIsNotNullToBoolConverter));

        var videoGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.Center,
            HeightRequest = 196,
            WidthRequest = 348
        };
        videoGrid.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "borderMachine{0}"));

        var tapGesture = new TapGestureRecognizer();
        tapGesture.Tapped += TapGestureRecognizer_Tapped;
        // The tap target and the play button both carry the Video string as parameter, so within
        // this template both handlers take their navigation branch.
        tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Video"));
        videoGrid.GestureRecognizers.Add(tapGesture);

        var thumbnail = new Image
        {
            Source = ImageSource.FromFile("videoloading"),
            HeightRequest = 196,
            WidthRequest = 348
        };
        thumbnail.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "imglearnCarousal{0}"));
        ((Microsoft.Maui.Controls.Internals.INameScope)nameScope).RegisterName("thumbnail", thumbnail);
        // StyleId is set only while still null, matching the name registered in the scope above.
        thumbnail.StyleId ??= "thumbnail";
        videoGrid.Children.Add(thumbnail);

        // The button starts on the play glyph at size 50, white on a transparent background, and
        // shares the grid cell with the thumbnail so it overlays it.
        var playButton = new Button
        {
            BackgroundColor = Colors.Transparent,
            ImageSource = new FontImageSource
            {
                FontFamily = "MaterialIcons",
                Size = 50,
                Glyph = PlayGlyph,
                Color = Colors.White
            }
        };
        // The handler reads the bound CommandParameter to choose between navigation and player
        // control.
        playButton.Clicked += Button_Clicked;
        playButton.SetBinding(Button.CommandParameterProperty, new Binding("Video"));
        videoGrid.Children.Add(playButton);

        // The notice starts hidden, and nothing in this file sets it visible; the handlers below
        // only hide it.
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
        noInternetConnection.SetBinding(Element.AutomationIdProperty, new Binding("ID", stringFormat: "lblIndicatorlearnCarousal{0}"));
        ((Microsoft.Maui.Controls.Internals.INameScope)nameScope).RegisterName("NoInternetConnection", noInternetConnection);
        noInternetConnection.StyleId ??= "NoInternetConnection";
        videoGrid.Children.Add(noInternetConnection);

        // Assembly runs inside out: video grid into its border, both children into the content
        // grid, that into the outer border, and finally into root, which the template returns for
        // each item.
        videoBorder.Content = videoGrid;
        contentGrid.Children.Add(videoBorder);
        outerBorder.Content = contentGrid;
        root.Children.Add(outerBorder);
        return root;
    });

    // Prevent player from skippling to another Learn Templates/Cards until playback is finished
    async void Button_Clicked(System.Object sender, System.EventArgs e)
    {
        // A video address (string) opens the full-screen page, passing false as the last MediaView
        // argument unlike the tap and Windows handlers; a LearnCarousal toggles its player below.
        var parameter = ((Button)sender).CommandParameter as string;
        // `as string` yields null for a LearnCarousal or a null parameter, so both fall through to
        // the player logic below.
        if (parameter != null)
        {
            // Navigation goes through Shell.Current, so this path expects the app to run inside a
            // Shell; it returns before the button is ever disabled.
            await Shell.Current.Navigation.PushAsync(new MediaView(parameter, true, true, false));
            return;
        }
        // The button is disabled on entry while the player is driven. Every branch that reaches
        // the player re-enables it before returning, as do the paths where no MediaElement is
        // found, the state is none of the three handled ones, or an exception occurs.
        try
        {
            Debug.Print("<<<<<<<<<<<< In Eventhandler LearnCarousal.LearnCarousalTemplates page button clicked >>>>>>>>>>>>>");
            Button bt = (Button)sender;
            // The glyph switches to pause before the player state is read; of the branches below,
            // only the Paused and Stopped ones set it back to play.
            if (bt.ImageSource.GetType() == typeof(FontImageSource))
            {
                FontImageSource fis = (FontImageSource)bt.ImageSource;
                fis.Glyph = PauseGlyph;   // pause
            }

            bt.IsEnabled = false;

            // A null or non-LearnCarousal parameter throws here or on Parts and lands in the
            // catch. First() throws if Parts has no Grid, and the MediaElement match is by exact
            // type among that grid's direct children only.
            var templateInstance = (quasaBex.SewingAssistant.Models.LearnCarousal)bt.CommandParameter;
            MediaElement mediaElement = (from element in templateInstance.Parts.OfType<Grid>().First().Children
                                         where element.GetType() == typeof(MediaElement)
                                         select element).FirstOrDefault() as MediaElement;
            // Player plays, pause or resume the video file played
            if (mediaElement != null)
            {
                // Playing leads to Pause, Paused to Play, and Stopped to a restart. Other states,
                // such as Opening, Buffering or Failed, skip all three and reach the final
                // re-enable.
                if (mediaElement.CurrentState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Playing)
                {
                    mediaElement.Pause();
                    bt.IsEnabled = true;
                    return;
                }
                else if (mediaElement.CurrentState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Paused)
                {
                    if (bt.ImageSource.GetType() == typeof(FontImageSource))
                    {
                        FontImageSource fis = (FontImageSource)bt.ImageSource;
                        fis.Glyph = PlayGlyph;
                    }
                    mediaElement.Play();
                    bt.IsEnabled = true;
                    return;
                }
                else if (mediaElement.CurrentState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Stopped)
                {
                    if (bt.ImageSource.GetType() == typeof(FontImageSource))
                    {
                        FontImageSource fis = (FontImageSource)bt.ImageSource;
                        fis.Glyph = PlayGlyph;
                    }
                    // Stop is called on the already stopped player before Play, and the built-in
                    // playback controls are hidden, so only this card's button drives the player.
                    mediaElement.Stop();
                    mediaElement.ShouldShowPlaybackControls = false;
                    Debug.Print("START1---------------------------");
                    // The state handler is attached before Play, so the very first Playing
                    // transition already updates the glyph and notice.
                    mediaElement.CurrentStateChanged += MediaElement_CurrentStateChanged;
                    Debug.Print("START2---------------------------");
                    mediaElement.Play();
                    Debug.Print($"VIDEO STATE (Play2): {mediaElement.CurrentState}");
                    bt.IsEnabled = true;
                    return;
                }
            }
            // Reached only when no MediaElement is found or its state is none of the three handled
            // above.
            bt.IsEnabled = true;
        }

        catch (Exception ex)
        {
            Debug.Print($"______________________________ EXCEPTION _______________________________\n{ex}\n________________________________________________________________________________");
            // sender is type-tested again because the exception may come from the cast of sender
            // itself.
            if (sender is Button)
            {
                ((Button)sender).IsEnabled = true;
            }
        }
    }


    /// <summary>
    /// A LearnCarousal parameter: taps toggle the same player as the button. The difference is that
    /// a stopped player is not started here; only the glyph and the notice are reset.
    /// </summary>
    async void TapGestureRecognizer_Tapped(System.Object sender, Microsoft.Maui.Controls.TappedEventArgs e)
    {
        // A video address (string) opens the full-screen page, only while online.
        if (e.Parameter is string parameter)
        {
            // Only taps raised by a Grid navigate, and only with internet access; every string
            // parameter still returns here, so it never reaches the model cast below.
            if (sender is Grid && Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
            {
                await Shell.Current.Navigation.PushAsync(new MediaView(parameter, true, true, true));
            }
            return;
        }
        try
        {
            Debug.Print("<<<<<<<<<<<< In Eventhandler page grid tapped >>>>>>>>>>>>>");
            // This path goes one level deeper than the button handler. It finds the first Border
            // in the model's first Grid, takes the model bound to the first child of that border's
            // Grid, and searches that inner model's Parts for the player.
            var templateInstanceOuter = (quasaBex.SewingAssistant.Models.LearnCarousal)e.Parameter;
            Border bdr = (from element in templateInstanceOuter.Parts.OfType<Grid>().First().Children
                          where element.GetType() == typeof(Border)
                          select element).FirstOrDefault() as Border;
            Debug.Print("TEST!!!!!!!1");
            // Casting bdr.Content to Grid throws if the border holds anything else; the catch
            // below only logs, so a failed tap changes nothing.
            if (bdr is not null && ((Grid)bdr.Content).Children.Any())
            {
                Debug.Print("TEST!!!!!!!2");
                var templateInstanceInner = (quasaBex.SewingAssistant.Models.LearnCarousal)((View)((Grid)bdr.Content).Children[0]).BindingContext;

                MediaElement mediaElement = (from element in templateInstanceInner.Parts.OfType<Grid>().First().Children
                                             where element.GetType() == typeof(MediaElement)
                                             select element).FirstOrDefault() as MediaElement;

                Debug.Print("TEST!!!!!!!3");
                if (mediaElement != null)
                {
                    // Same pause/resume toggle as the button, but no glyph is touched here;
                    // MediaElement_CurrentStateChanged updates it if it is attached to this
                    // player.
                    if (mediaElement.CurrentState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Playing)
                    {
                        mediaElement.Pause();
                        return;
                    }
                    else if (mediaElement.CurrentState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Paused)
                    {
                        mediaElement.Play();
                        return;
                    }
                    else
                    {
                        // Any other state, Stopped included, does not start playback; it only
                        // resets the inner button to the play glyph and hides the connectivity
                        // notice.
                        Debug.Print("TEST!!!!!!!4");
                        Button btninner = (from element in templateInstanceInner.Parts.OfType<Grid>().First().Children
                                           where element.GetType() == typeof(Button)
                                           select element).FirstOrDefault() as Button;

                        Debug.Print("TEST!!!!!!!5");
                        Label lblIndicatorVideoInner = (from element in templateInstanceInner.Parts.OfType<Grid>().First().Children
                                                        where element.GetType() == typeof(Label)
                                                        select element).FirstOrDefault() as Label;

                        Debug.Print("TEST!!!!!!!6");
                        if (btninner is not null)
                        {
                            FontImageSource fislearnCarousal = (FontImageSource)btninner.ImageSource;
                            fislearnCarousal.Glyph = PlayGlyph;
                            // The label is used without a null check; a grid with a Button but no
                            // Label throws here into the catch below.
                            lblIndicatorVideoInner.IsVisible = false;
                        }
                        Debug.Print("TEST!!!!!!!7");
                    }
                }
            }
        }
        catch (Exception exc)
        {
            Debug.Print("_______________________________ EXCEPTION LearnCarousalTemplates.xaml.cs Tap _____________________________");
            Debug.Print(exc.ToString());
            Debug.Print("_________________________________________________________________________________________");
        }
    }


    /// <summary>
    /// Attached by the button handler's Stopped branch. It reacts only to Playing and Paused and
    /// ignores every other state.
    /// </summary>
    void MediaElement_CurrentStateChanged(object sender, CommunityToolkit.Maui.Core.Primitives.MediaStateChangedEventArgs e)
    {
        try
        {
            if (e.NewState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Playing ||
                e.NewState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Paused)
            {
                Debug.Print($"NEW STATE: {e.NewState}");
                Debug.Print($"OLD STATE: {e.OldState}");
                Debug.Print("<<<<<<<<<<<< EVENTHANDLER MediaElementState.Playing logic in LearnCarousalTemplates.xaml.cs.page >>>>>>>>>>>>>");
                var element = (MediaElement)sender;
                // The sender's BindingContext must be a LearnCarousal, and the first Button
                // directly inside its first Grid is the one updated. That Button's
                // CommandParameter must again be a LearnCarousal, whose first Label is the notice
                // to hide.
                var templateInstanceOuter = (quasaBex.SewingAssistant.Models.LearnCarousal)element.BindingContext;
                Button bt = (from elem in templateInstanceOuter.Parts.OfType<Grid>().First().Children
                             where elem.GetType() == typeof(Button)
                             select elem).FirstOrDefault() as Button;

                if (e.NewState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Playing)
                {
                    var state = (quasaBex.SewingAssistant.Models.LearnCarousal)bt.CommandParameter;
                    Label lblIndicatorVideo = (from elem in state.Parts.OfType<Grid>().First().Children
                                               where elem.GetType() == typeof(Label)
                                               select elem).FirstOrDefault() as Label;


                    // Toggle font button's PlayPause glyph (label a little different from other toggles)
                    if (bt is not null)
                    {
                        if(bt.ImageSource.GetType() == typeof(FontImageSource))
                        {
                            FontImageSource fis = (FontImageSource)bt.ImageSource;
                            fis.Glyph = PauseGlyph;
                            // The notice is hidden only when the button's image is a
                            // FontImageSource.
                            lblIndicatorVideo.IsVisible = false;
                        }
                    }

                    Debug.Print("TEST________________________________BUTTON1.0");



                    // All button of other learn templates will resume playback
                    var gridParent = bt.Parent.Parent as Grid;
                    // The grandparent of the button is taken as a grid with one Grid per card. In
                    // each child Grid, the first Button and MediaElement are found, and a paused
                    // player there is restarted; the card that just began playing is visited too,
                    // but it is not paused.
                    foreach (object item in gridParent.Children)
                    {
                        if (item.GetType() == typeof(Grid))
                        {
                            bt = (from sp in ((Grid)item).Children
                                  where sp.GetType() == typeof(Button)
                                  select sp).FirstOrDefault() as Button;

                            // A child Grid without a Button ends the whole handler, so later grids
                            // are skipped; a Grid with a Button but no MediaElement throws on
                            // CurrentState into the catch.
                            if (bt is null) return;
                            FontImageSource fis = (FontImageSource)bt.ImageSource;

                            MediaElement mediaElement = (from uiControl in ((Grid)item).Children
                                                         where uiControl.GetType() == typeof(MediaElement)
                                                         select uiControl).FirstOrDefault() as MediaElement;

                            if (mediaElement.CurrentState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Paused)
                            {
                                fis.Glyph = PlayGlyph;

                                // All resumed players share the speed in
                                // VideoParams.PlayBackSpeed; each Play raises that player's own
                                // state change, which re-enters this handler if it is attached
                                // there.
                                mediaElement.Speed = quasaBex.SewingAssistant.ViewModels.VideoParams.PlayBackSpeed;

                                mediaElement.Play();
                                Debug.Print("TEST________________________________13.0");

                            }
                        }
                    }
                }
                else if (e.NewState == CommunityToolkit.Maui.Core.Primitives.MediaElementState.Paused)
                {
                    // Without a button the handler just ends; otherwise both the glyph and the
                    // model's PlayPause property are set back to the play glyph.
                    if (bt is null) return;
                    if (bt.ImageSource.GetType() == typeof(FontImageSource))
                    {
                        FontImageSource fis = (FontImageSource)bt.ImageSource;
                        fis.Glyph = PlayGlyph;
                    }
                    Debug.Print("TEST________________________________14.0");

                    ((quasaBex.SewingAssistant.Models.LearnCarousal)bt.CommandParameter).PlayPause = PlayGlyph;
                }
            }
        }
        catch (Exception exc)
        {
            // Logs the base exception type, source, message and stack trace, then inner-exception
            // details when present, then the full ToString. Nothing is rethrown, so failures never
            // propagate back into the MediaElement's event raising.
            Debug.Print($"____________________ EXCEPTION LearnCarousalTemplates.xaml MediaElementState.Playing {exc.GetBaseException().GetType()} ____________________");
            Debug.Print(exc.Source);
            Debug.Print(exc.Message);
            Debug.Print("___________________________________________________");
            Debug.Print(exc.StackTrace);
            Debug.Print("___________________________________________________");
            if (exc.InnerException is not null)
            {
                Debug.Print(exc.InnerException.Source);
                Debug.Print(exc.InnerException.Message);
                Debug.Print(exc.InnerException.StackTrace);
            }
            Debug.Print("___________________________________________________________________________________________________");
            Debug.Print(exc.ToString());
            Debug.Print("____________________________________________________________");
        }
    }


}
