/*
 * Shows a learning list alongside a step indicator whose dots are styled according to the view
 * model's carousel position, and raises BackTapped when the back gesture is tapped. Indicator
 * states are set when the indicator loads at position zero and whenever a learning item is
 * selected, and the selected item is also scrolled to the centre.
 */
using quasaBex.App.Shared.Utility;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.ViewModels;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class LearnTabView : ContentView
{
	/// <summary>
	/// Grids found under the indicator's visual tree, treated as one per step in index order.
	/// </summary>
	private List<Grid> indicatorGrids;

	private readonly LearnTabViewModel _learnTabViewModel;

	public EventHandler<EventArgs> BackTapped;

	public LearnTabView(LearnTabViewModel learnViewModel)
	{
		InitializeComponent();
		BindingContext = learnViewModel;
		_learnTabViewModel = learnViewModel;
	}

    private void SetIndicatorStates()
    {
        indicatorView.Position = _learnTabViewModel.CarouselPosition;

        // Rebuild the cache when it is empty or holds fewer grids than the indicator has steps.
        if (indicatorGrids is null || indicatorGrids.Count == 0 || indicatorGrids.Count < indicatorView.Count)
        {
            indicatorGrids = indicatorView.GetVisualTreeDescendants().OfType<Grid>().ToList();
        }

        if (indicatorGrids.Count > 0)
        {
            int currentStep = _learnTabViewModel.CarouselPosition;

            VisualStateManager.GoToState(indicatorGrids[currentStep], "Current");
            // set previous steps as visited, 
            for (int i = 0; i < currentStep; i++)
            {
                VisualStateManager.GoToState(indicatorGrids[i], "Visited");
            }
            // and later steps as unvisited
            for (int i = Math.Min(indicatorView.Count, indicatorGrids.Count) - 1; i > currentStep; i--)
            {
                VisualStateManager.GoToState(indicatorGrids[i], "Unvisited");
            }
        }
    }

    private void indicatorView_Loaded(object sender, EventArgs e)
    {
        // Loading sets states only at position zero; a selection change sets them otherwise.
        if (_learnTabViewModel.CarouselPosition == 0)
        {
			SetIndicatorStates();
        }
    }

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        this.BackTapped?.Invoke(this, EventArgs.Empty);
    }

    private void learnItems_Loaded(object sender, EventArgs e)
    {
    }

    private void learnItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        {
            if (e.CurrentSelection.Count > 0)
            {
                if (e.CurrentSelection.First() is LearningDetail learningItem)
                {
                    if (_learnTabViewModel != null)
                    {
                        SetIndicatorStates();
                        // Centre the chosen item after its indicator state is updated.
                        learnItems.ScrollTo(learningItem, null, ScrollToPosition.Center);
                    }
                }
            }
        }
    }
}
