/*
 * A page that steps through getting-started content in a carousel, with embedded videos and styled
 * step indicators. The constructor starts the view model's initialization without waiting for it,
 * then builds the UI and binds the view model. The media handlers swap between a "thumbnail" image
 * and the video that share a parent Grid. The thumbnail is shown when media opens or unloads, and
 * the video only once playback reaches Playing. Indicator visual states are recomputed from the
 * carousel position on every position change, and on indicator load when the carousel is at the
 * first item.
 */
using CommunityToolkit.Maui.Core.Primitives;
using quasaBex.SewingAssistant.Helpers;
using quasaBex.SewingAssistant.ViewModels;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Shapes;

namespace quasaBex.SewingAssistant.Views;
public partial class GettingStartedCarousal : BasePage
{
    #region Properties
    /// <summary>
    /// Grids found under indicatorView, assumed one per step in order; filled lazily by
    /// SetIndicatorStates.
    /// </summary>
    private List<Grid> indicatorGrids;
    private GettingStartedCarousalViewModel _gettingStartedCarousalViewModel;

    #endregion
    public GettingStartedCarousal(GettingStartedCarousalViewModel viewmodel)
    {
        _gettingStartedCarousalViewModel = viewmodel;
        // Initialization runs on a thread-pool task and is not awaited, so InitializeComponent and
        // the binding can finish before the view model's properties are set.
        Task.Run(async () =>
        {
            if (_gettingStartedCarousalViewModel != null)
            {
                await _gettingStartedCarousalViewModel.InitializeProperties();
            }
        });
        InitializeComponent();
        BindingContext = viewmodel;
    }
    protected async override void OnAppearing()
    {
        base.OnAppearing();
        UtilityHelper.SetStatusBarColor(this, Microsoft.Maui.Graphics.Colors.White, Microsoft.Maui.Graphics.Colors.Black);
    }

    /// <summary>
    /// Playback starts as soon as the element loads, but the thumbnail stays visible until
    /// StateChanged reports Playing.
    /// </summary>
    private void mediaElement_Loaded(object sender, EventArgs e)
    {
        var media = sender as MediaElement;
        if (media != null)
        {
            media.Play();
        }
    }

    /// <summary>
    /// Stops playback and restores the thumbnail when the element leaves the tree, so the next load
    /// starts from the thumbnail view again.
    /// </summary>
    private void mediaElement_Unloaded(object sender, EventArgs e)
    {
        var media = sender as MediaElement;
        if (media != null)
        {
            media.Stop();
            var mediaBorder = media.Parent as Grid;
            if (mediaBorder != null)
            {
                // Looks up an element named "thumbnail" from the parent Grid; if none is found,
                // visibility is left unchanged.
                var image = mediaBorder.FindByName<Image>("thumbnail");
                if (image != null)
                {
                    image.IsVisible = true;
                    media.IsVisible = false;
                }
            }
        }
    }

    private void mediaElement_StateChanged(object sender, MediaStateChangedEventArgs e)
    {
        // Only Playing reveals the video; other states leave visibility as it is, so a pause keeps
        // the video showing.
        if(e.NewState == MediaElementState.Playing)
        {
            var media = sender as MediaElement;
            if (media != null)
            {
                var mediaBorder = media.Parent as Grid;
                if (mediaBorder != null)
                {
                    var image = mediaBorder.FindByName<Image>("thumbnail");
                    if (image != null)
                    {
                        image.IsVisible = false;
                        media.IsVisible = true;
                    }
                }

            }
        }
        
    }

    /// <summary>
    /// Opening media resets to the thumbnail, so the video stays hidden from open until the first
    /// Playing state.
    /// </summary>
    private void mediaElement_MediaOpened(object sender, EventArgs e)
    {
        var media = sender as MediaElement;
        if (media != null)
        {
            var mediaBorder = media.Parent as Grid;
            if (mediaBorder != null)
            {
                var image = mediaBorder.FindByName<Image>("thumbnail");
                if (image != null)
                {
                    image.IsVisible = true;
                    media.IsVisible = false;
                }
            }
        }
    }

    private void SetIndicatorStates()
    {
        // Lazy initialization of the cached indicators list
        if (indicatorGrids == null || indicatorGrids.Count < indicatorView.Count)
        {
            // Caches every Grid under the indicator view. The list is rebuilt while it holds fewer
            // grids than indicators, so a call made before the indicators exist can be retried. The code assumes tree
            // order matches indicator order.
            indicatorGrids = indicatorView.GetVisualTreeDescendants().OfType<Grid>().ToList();
        }

        if (indicatorGrids.Count > 0)
        {
            // Example: with 4 indicators at position 2, index 2 becomes Current, indexes 0 and 1
            // Visited, and index 3 Unvisited.
            var currentIndex = lesson.Position;

            // Update the current indicator
            if (currentIndex >= 0 && currentIndex < indicatorGrids.Count)
                VisualStateManager.GoToState(indicatorGrids[currentIndex], "Current");

            // Update visited indicators
            for (int i = 0; i < Math.Min(currentIndex, indicatorGrids.Count); i++)
            {
                VisualStateManager.GoToState(indicatorGrids[i], "Visited");
            }

            // Update unvisited indicators
            for (int i = Math.Min(indicatorView.Count, indicatorGrids.Count) - 1; i > currentIndex; i--)
            {
                VisualStateManager.GoToState(indicatorGrids[i], "Unvisited");
            }
        }
    }

    private void indicatorView_Loaded(object sender, EventArgs e)
    {
        // Loaded sets states only when the carousel is on its first item; other positions are
        // handled by PositionChanged.
        if (lesson.Position == 0)
        {
            SetIndicatorStates();
        }
    }

    private void carouselView_PositionChanged(object sender, PositionChangedEventArgs e)
    {
        SetIndicatorStates();
    }
}
