/*
 * Shows a carousel of media items, each with a thumbnail and an indicator strip of dots. The
 * constructor starts view-model initialization on a background task without awaiting it, then
 * builds the UI and binds it. The media handlers toggle a MediaElement against its sibling Grid
 * child named "thumbnail": the thumbnail shows on open and unload, and the video shows once
 * playback begins. The dots get Current, Visited or Unvisited visual states from the carousel
 * position, set when the indicator loads at position 0 and on every position change.
 */
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using quasaBex.SewingAssistant.Helpers;
using quasaBex.SewingAssistant.ViewModels;

namespace quasaBex.SewingAssistant.Views;

public partial class LearnCarouselPage : BasePage
{
    private List<Grid> indicatorGrids;
    LearnCarouselViewModel _learnCarouselViewModel;
    public LearnCarouselPage(LearnCarouselViewModel learnCarouselViewModel)
	{
        _learnCarouselViewModel = learnCarouselViewModel;
        // InitializeProperties is not awaited, so InitializeComponent and the binding go ahead
        // before it finishes; values it sets later reach the UI only through change notification.
        Task.Run(async () =>
        {
            if (_learnCarouselViewModel != null)
                await _learnCarouselViewModel.InitializeProperties();
        });
        InitializeComponent();
		BindingContext = learnCarouselViewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        UtilityHelper.SetStatusBarColor(this, Colors.White, Colors.Black);
    }
    void mediaElement_Loaded(object? sender, EventArgs e)
    {
        if (sender is MediaElement mediaElement)
        {
            mediaElement.Play();
        }

    }

    void mediaElement_Unloaded(object? sender, EventArgs e)
    {
        if (sender is MediaElement mediaElement)
        {
            mediaElement.Stop();
            // The visibility swap happens only if a sibling named "thumbnail" is found in the
            // parent Grid; otherwise the stopped element keeps its current visibility.
            if (mediaElement.Parent is Grid parent && parent.FindByName<Image>("thumbnail") is Image thumbnail)
            {
                thumbnail.IsVisible = true;
                mediaElement.IsVisible = false;
            }
        }
    }

    void mediaElement_StateChanged(object? sender, MediaStateChangedEventArgs e)
    {
        if (e.NewState == MediaElementState.Playing && sender is MediaElement mediaElement)
        {
            if (mediaElement.Parent is Grid parent && parent.FindByName<Image>("thumbnail") is Image thumbnail)
            {
                thumbnail.IsVisible = false;
                mediaElement.IsVisible = true;
            }
        }
    }
    /// <summary>
    /// Opening media shows the thumbnail and hides the video until StateChanged reports Playing.
    /// </summary>
    void mediaElement_MediaOpened(object sender, EventArgs e)
    {
        if (sender is MediaElement mediaElement)
        {
            if (mediaElement.Parent is Grid parent && parent.FindByName<Image>("thumbnail") is Image thumbnail)
            {
                thumbnail.IsVisible = true;
                mediaElement.IsVisible = false;
            }
        }
    }

    void SetIndicatorStates()
    {
        if (indicatorGrids == null || indicatorGrids.Count == 0 || indicatorGrids.Count < indicatorView.Count)
        {
            // The grids are collected again whenever there are fewer than the dots, and otherwise reused.
            // Index i must be the dot for item i, and the
            // list must hold at least indicatorView.Count entries.
            indicatorGrids = indicatorView.GetVisualTreeDescendants()
                                          .OfType<Grid>()
                                          .ToList();           
        }

        // This guard keeps every index in range. For example, with 4 dots at position 2, dot 2
        // becomes Current, dots 0 and 1 Visited, and dot 3 Unvisited.
        if (indicatorGrids.Count > 0 && indicatorGrids.Count >= indicatorView.Count && carouselView.Position < indicatorGrids.Count)
        {
            int currentPosition = carouselView.Position;

            VisualStateManager.GoToState(indicatorGrids[currentPosition], "Current");
            for (int i = 0; i < currentPosition; i++)
            {
                VisualStateManager.GoToState(indicatorGrids[i], "Visited");
            }

            // This walks down from the last dot to position + 1, so grids at index
            // indicatorView.Count or higher are never touched.
            for (int i = indicatorView.Count - 1; i > currentPosition; i--)
            {
                VisualStateManager.GoToState(indicatorGrids[i], "Unvisited");
            }
        }
    }

    void indicatorView_Loaded(object sender, EventArgs e)
    {
        // Other positions get their states from PositionChanged, so the load handler only covers
        // the first item.
        if (carouselView.Position == 0)
        {
            SetIndicatorStates();
        }
    }

    void carouselView_PositionChanged(object sender, PositionChangedEventArgs e)
    {
        SetIndicatorStates();
    }
}
