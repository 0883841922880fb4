/*
 * Keeps the get-started screen's carousel indicator in step with the view model and, while the
 * new-user walkthrough preference is false, places a two-step coach mark over the learn items
 * list. The constructor shows a loading indicator, which the indicator view's Loaded handler
 * hides. Each size change of the list recomputes the coach mark targets, and index changes move
 * the coach mark between them. Dismissal detaches these handlers and raises
 * NewUserCoachMarkDismissed.
 */
using System.Linq;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using quasaBex.App.Shared.Views.Controls;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.ViewModels;

namespace quasaBex.SewingAssistant.Views;

public partial class NewUserGetStartedView : ContentView
{
    public event EventHandler<EventArgs> NewUserCoachMarkDismissed;

    /// <summary>
    /// Grid descendants of indicatorView in visual-tree order, rebuilt when missing, empty or
    /// shorter than the indicator count.
    /// </summary>
    List<Grid> indicatorGrids;

    double collectionViewY;
    double collectionViewX;

    double partsLabelX;
    double partsLabelY;

    readonly GetStartedViewModel _getStartedViewModel;

    public NewUserGetStartedView(GetStartedViewModel getStartedViewModel, IWalkthroughPreference walkthroughPreference)
    {
        InitializeComponent();

        BindingContext = getStartedViewModel;
        _getStartedViewModel = getStartedViewModel;

        learnItemsView.ShowLoadingIndicator();

        // Without these subscriptions the coach mark never receives target positions.
        if (walkthroughPreference.NewUserWalkthrough == false)
        {
            learnItemsView.SizeChanged += CalculateCoachmarkPositions;
            coachmarkNewUser.IndexChanging += coachmark_IndexChanging;
            coachmarkNewUser.Dismissed += coachmarkNewUser_Dismissed;
        }
    }

    void SetIndicatorStates()
    {
        indicatorView.Position = _getStartedViewModel.CarouselPosition;

        if (indicatorGrids == null || indicatorGrids.Any() == false || indicatorGrids.Count < indicatorView.Count)
        {
            indicatorGrids =
                indicatorView
                .GetVisualTreeDescendants()
                .OfType<Grid>()
                .ToList();
        }

        // Guard keeps currentIndex inside the grid list. With position 2 of 5 indicators, grids 0
        // and 1 become Visited, 2 Current, and 3 and 4 Unvisited.
        if (indicatorGrids.Count > _getStartedViewModel.CarouselPosition)
        {
            var currentIndex = _getStartedViewModel.CarouselPosition;

            VisualStateManager.GoToState(indicatorGrids[currentIndex], "Current");

            for (int i = 0; i < currentIndex; i++)
            {
                VisualStateManager.GoToState(indicatorGrids[i], "Visited");
            }

            for (int i = Math.Min(indicatorView.Count, indicatorGrids.Count) - 1; i > currentIndex; i--)
            {
                VisualStateManager.GoToState(indicatorGrids[i], "Unvisited");
            }
        }
    }

    void indicatorView_Loaded(object sender, EventArgs e)
    {
        learnItemsView.HideLoadingIndicator();

        if (_getStartedViewModel.CarouselPosition == 0)
        {
            SetIndicatorStates();
        }
    }

    void coachmark_IndexChanging(object sender, IndexChangingEventArgs e)
    {
        ResetCoachMarkPositions((int)e.NewIndex, true);
    }

    void ResetCoachMarkPositions(int index, bool animated = false)
    {
        // Any index other than 0 or 1 leaves the coach mark where it is.
        switch (index)
        {
            // Collection view - first item
            case 0:
                coachmarkNewUser.FadeAndTranslate(collectionViewX, collectionViewY, animated);
                break;
            // Parts and learn label - second item
            case 1:
                coachmarkNewUser.FadeAndTranslate(partsLabelX, partsLabelY, animated);
                break;
        }
    }

    async void CalculateCoachmarkPositions(object sender, EventArgs e)
    {
        // Bounds are read 100 ms after the SizeChanged event rather than inside it.
        await Task.Delay(100);

        collectionViewX = learnItemsView.Bounds.Center.X;
        partsLabelX = learnItemsView.Bounds.Right - 5;

        var partsAndLearnItemsY = learnItemsView.GetPartsAndLearnItemsY();

        partsLabelY = partsAndLearnItemsY.Item1;
        collectionViewY = partsAndLearnItemsY.Item2;

        // Offset - Position relative to containing cell in DataView
        partsLabelY += 20;
        collectionViewY += 74;

        // A visible coach mark moves at once, without animation, to its current target. A hidden
        // one is reset to its first step.
        if (coachmarkNewUser.IsVisible)
        {
            ResetCoachMarkPositions(coachmarkNewUser.CoachMarkIndex);
        }
        else
        {
            // Ensure first index is selected
            coachmarkNewUser.CoachMarkIndex = 0;
        }
    }

    void coachmarkNewUser_Dismissed(object sender, EventArgs e)
    {
        // Removing all three handlers stops later size or index changes from moving a dismissed
        // coach mark.
        learnItemsView.SizeChanged -= CalculateCoachmarkPositions;
        coachmarkNewUser.IndexChanging -= coachmark_IndexChanging;
        coachmarkNewUser.Dismissed -= coachmarkNewUser_Dismissed;

        NewUserCoachMarkDismissed?.Invoke(this, EventArgs.Empty);
    }

    void learnItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // States are not updated in a Compact viewport, for an empty selection, or when the first
        // selected item is not a LearningDetail.
        if (DisplayUtility.ViewportSize == ViewportSize.Compact || e.CurrentSelection.Count == 0 || e.CurrentSelection.First() is not LearningDetail || _getStartedViewModel is null)
            return;

        SetIndicatorStates();
    }
}
