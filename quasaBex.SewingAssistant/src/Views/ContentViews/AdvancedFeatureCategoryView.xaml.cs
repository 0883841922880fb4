/*
 * Switches a screen between a list of projects and a project's detail panel, and drives a step
 * indicator from the view model's carousel position. Outside the Extended viewport, the
 * constructor puts the supplied project group view into the content row and subscribes to its
 * selection event. Selecting or tapping a project hides the list, awaits the detail load, and then
 * shows the detail panel. Closing the setup, the back tap or HideAdvanceFeatureDetail reverses
 * this and clears the indicator flag. The indicator's grids are collected from its visual tree and
 * set to Visited, Current or Unvisited around the position.
 */
using quasaBex.App.Shared.Utility;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.ViewModels;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class AdvancedFeatureCategoryView : ContentView
{
    public event EventHandler<EventArgs> AdvancedFeatureCategoryTapped;
    /// <summary>
    /// Raised by the back tap only when no detail panel is open; a back tap with details open
    /// closes them instead.
    /// </summary>
    public EventHandler<EventArgs> BackTapped;
    private readonly AdvancedFeatureViewModel _advancedFeatureViewModel;
    private readonly CMProjectGroupViewModel _CMProjectGroupViewModel;
    private readonly CMProjectGroupView _CMProjectGroupView;
    /// <summary>
    /// Cached indicator grids, listed in the order GetVisualTreeDescendants returns them; each
    /// index is treated as one carousel step.
    /// </summary>
    private List<Grid> indicatorGrids;

    public AdvancedFeatureCategoryView(AdvancedFeatureViewModel advancedFeatureViewModel, CMProjectGroupViewModel projectGroupViewModel, CMProjectGroupView cMProjectGroupView)
    {
        InitializeComponent();

        _advancedFeatureViewModel = advancedFeatureViewModel;
        _CMProjectGroupViewModel = projectGroupViewModel;
        _CMProjectGroupView = cMProjectGroupView;
        BindingContext = advancedFeatureViewModel;

        // In the Extended viewport the content row keeps its existing children, and
        // ProjectSelected and SetupClosed are never subscribed here.
        if (DisplayUtility.ViewportSize != ViewportSize.Extended)
        {
            contentRow.Children.Clear();
            contentRow.Children.Add(cMProjectGroupView);
            InitializeEvent();
        }
    }

    /// <summary>
    /// Both subscriptions are attached synchronously, so the returned task is already complete and
    /// the constructor does not await it.
    /// </summary>
    private Task InitializeEvent()
    {
        _CMProjectGroupView.ProjectSelected += async (sender, e) =>
        {
            Project project = e.SelectedItem;
            // The list is hidden before the await, so it stays hidden while the details load.
            contentRow.IsVisible = false;
            await _advancedFeatureViewModel.LoadProjectDetails(project.ID);
            if (_advancedFeatureViewModel.IsProgressIndicatorVisible)
            {
                // Indicator states are rebuilt only after loading, because CarouselPosition and
                // the indicator flag may change during the load.
                InitalizeIndicatorStates();
            }
            categoryProjectDetailsView.IsVisible = true;
        };

        categoryProjectDetailsView.SetupClosed += (sender, e) =>
        {
            _advancedFeatureViewModel.IsProgressIndicatorVisible = false;
            categoryProjectDetailsView.IsVisible = false;
            contentRow.IsVisible = true;
        };

        return Task.CompletedTask;
    }

    private async void ProjectCategory_Tapped(object sender, TappedEventArgs e)
    {
        // The category cards (CreateProjectCategoryTemplate) wire their tap here: the sender is the
        // card, bound to a ProjectCategory, which is a category tap.
        if (((BindableObject)sender).BindingContext is not Project project)
        {
            CategoryTapped(sender, e);
            return;
        }
        // Same sequence as the ProjectSelected handler, for a tap whose card is bound directly to
        // a Project.
        contentRow.IsVisible = false;
        await _advancedFeatureViewModel.LoadProjectDetails(project.ID);
        if (_advancedFeatureViewModel.IsProgressIndicatorVisible)
        {
            InitalizeIndicatorStates();
        }
        categoryProjectDetailsView.IsVisible = true;
    }
    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        if (categoryProjectDetailsView.IsVisible)
        {
            categoryProjectDetailsView.IsVisible = false;
            contentRow.IsVisible = true;
            _advancedFeatureViewModel.IsProgressIndicatorVisible = false;
        }
        else
        {
            BackTapped?.Invoke(this, EventArgs.Empty);
        }
    }

    private void SetIndicatorStates()
    {
        indicatorView.Position = _advancedFeatureViewModel.CarouselPosition;
        // The grids are collected again when the cache is empty or holds fewer grids than the
        // indicator has items, which can happen while the items are still being built.
        if (indicatorGrids == null || indicatorGrids.Count == 0 || indicatorGrids.Count < indicatorView.Count)
        {
            indicatorGrids = indicatorView.GetVisualTreeDescendants().OfType<Grid>().ToList();
        }

        if (indicatorGrids.Count > 0)
        {
            // currentPos is used directly as an index, so it must be less than the number of
            // collected grids.
            int currentPos = _advancedFeatureViewModel.CarouselPosition;
            VisualStateManager.GoToState(indicatorGrids[currentPos], "Current");

            // Select visited grids
            for (int selectedItem = 0; selectedItem < currentPos; selectedItem++)
            {
                VisualStateManager.GoToState(indicatorGrids[selectedItem], "Visited");
            }
            // Select unvisited grids
            for (int unselectedItem = Math.Min(indicatorView.Count, indicatorGrids.Count) - 1; unselectedItem > currentPos; unselectedItem--)
            {
                VisualStateManager.GoToState(indicatorGrids[unselectedItem], "Unvisited");
            }
        }
    }

    private void InitalizeIndicatorStates()
    {
        indicatorView.Position = _advancedFeatureViewModel.CarouselPosition;
        // Unlike SetIndicatorStates, this always collects the grids again, because the details
        // were just reloaded.
        indicatorGrids = indicatorView.GetVisualTreeDescendants().OfType<Grid>().ToList();

        if (indicatorGrids.Count > 0)
        {
            int currentPos = _advancedFeatureViewModel.CarouselPosition;
            VisualStateManager.GoToState(indicatorGrids[currentPos], "Current");

            // Select visited grids
            for (int selectedItem = 0; selectedItem < currentPos; selectedItem++)
            {
                VisualStateManager.GoToState(indicatorGrids[selectedItem], "Visited");
            }
            // Select unvisited grids
            for (int unselectedItem = Math.Min(indicatorView.Count, indicatorGrids.Count) - 1; unselectedItem > currentPos; unselectedItem--)
            {
                VisualStateManager.GoToState(indicatorGrids[unselectedItem], "Unvisited");
            }
        }
    }

    private void indicatorView_Loaded(object sender, EventArgs e)
    {
        // Only position 0 is styled on load; other positions get their states after
        // LoadProjectDetails or on a button click.
        if (_advancedFeatureViewModel.CarouselPosition == 0)
        {
            SetIndicatorStates();
        }
    }

    private void IconButton_Clicked(object sender, EventArgs e)
    {
        // The indicator is refreshed only outside the Extended viewport, the same mode in which
        // the constructor wires the events.
        if (DisplayUtility.ViewportSize != ViewportSize.Extended && _advancedFeatureViewModel != null)
        {
            SetIndicatorStates();
        }
    }

    /// <summary>
    /// Runs the same steps as the SetupClosed handler, so callers outside this view can return to
    /// the project list.
    /// </summary>
    public void HideAdvanceFeatureDetail()
    {
        categoryProjectDetailsView.IsVisible = false;
        _advancedFeatureViewModel.IsProgressIndicatorVisible = false;
        contentRow.IsVisible = true;
    }

    public bool IsAdvanceFeatureDetailVisible()
    {
        return categoryProjectDetailsView.IsVisible;
    }
}
