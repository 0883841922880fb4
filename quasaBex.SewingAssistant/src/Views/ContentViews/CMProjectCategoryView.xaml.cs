using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using quasaBex.App.Shared.Utility;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.ViewModels;
using The49.Maui.BottomSheet;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class CMProjectCategoryView : ContentView, INotifyPropertyChanged
{
    private readonly CMProjectCategoryViewModel _CMProjectCategoryViewModel;
    private readonly CMProjectGroupViewModel _CMProjectGroupViewModel;
    private readonly CMProjectGroupView _CMProjectGroupView;
    public event EventHandler<EventArgs> ProjectCategoryTapped;
    public event EventHandler<EventArgs> CMProjectCategoryTapped;
    public EventHandler<EventArgs> BackTapped;
    
    public event EventHandler<LearningCenterTabChangedEventArgs> LearningCenterTabChanged;

    private List<Grid> indicatorGrids;

    /// <summary>
    /// Constructor.
    /// </summary>
    public CMProjectCategoryView(CMProjectCategoryViewModel projectCategoryViewModel, CMProjectGroupViewModel projectGroupViewModel, CMProjectGroupView cMProjectGroupView)
    {
        InitializeComponent();
        _CMProjectCategoryViewModel = projectCategoryViewModel;
        _CMProjectGroupViewModel = projectGroupViewModel;
        _CMProjectGroupView = cMProjectGroupView;
        BindingContext = projectCategoryViewModel;

        // Only non-Normal viewports put the group view into contentRow and wire its events, so on
        // Normal viewports selecting a project is not handled here.
        if (DisplayUtility.ViewportSize != ViewportSize.Extended)
        {
            contentRow.Children.Clear();
            contentRow.Children.Add(cMProjectGroupView);
            // The returned task is already completed, so discarding it loses nothing.
            _ = InitializeEvent();
        }
    }
    /// <summary>
    /// Initializes the events required for the application or feature.
    /// </summary>
    /// <returns></returns>
    private Task InitializeEvent()
    {
        this._CMProjectGroupView.ProjectSelected += async (sender, e) =>
        {
            Project selectedGroup = e.SelectedItem;
            // The list is hidden before the await, so it stays hidden while details load; the
            // details appear only after loading finishes.
            this.contentRow.IsVisible = false;
            await this._CMProjectCategoryViewModel.LoadProjectDetails(selectedGroup.ID);
            // Indicator states are applied only when the loaded details show the progress
            // indicator.
            if (this._CMProjectCategoryViewModel.IsProgressIndicatorVisible)
            {
                this.InitalizeIndicatorStates();
            }
            this.categoryProjectDetailsView.IsVisible = true;
        };
        this.categoryProjectDetailsView.SetupClosed += (sender, e) =>
        {
            // Resets the indicator flag along with the visibility swap, as the back tap and
            // HideProjectDetail also do.
            this._CMProjectCategoryViewModel.IsProgressIndicatorVisible = false;
            this.categoryProjectDetailsView.IsVisible = false;
            this.contentRow.IsVisible = true;

        };
        return Task.CompletedTask;
    }

    /// <summary>
    /// Shows the loading indicator.
    /// </summary>
    private void ShowLoadingIndicator()
    {
        this.loadIndicator.IsVisible = true;
        this.loadIndicator.IsRunning = true;
    }
    /// <summary>
    /// Hides the loading indicator.
    /// </summary>
    private void HideLoadingIndicator()
    {
        this.loadIndicator.IsVisible = false;
        this.loadIndicator.IsRunning = false;
    }
    /// <summary>
    /// Event handler triggered when the tap gesture is recognized.
    /// </summary>
    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        // A back tap first closes the open details and raises BackTapped only when no details are
        // open.
        if (this.categoryProjectDetailsView.IsVisible)
        {
            this.categoryProjectDetailsView.IsVisible = false;
            this.contentRow.IsVisible = true;
            this._CMProjectCategoryViewModel.IsProgressIndicatorVisible = false;
        }
        else
        {
            BackTapped?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Sets the indicator states based on the current carousel position.
    /// </summary>
    private void SetIndicatorStates()
    {
        this.indicatorView.Position = this._CMProjectCategoryViewModel.CarouselPosition;
        // The cached grids are re-queried when the list is missing or has fewer entries than
        // indicatorView.Count, because the higher indices below need that many.
        if (indicatorGrids == null || indicatorGrids.Count == 0 || indicatorGrids.Count < indicatorView.Count)
        {
            indicatorGrids = (from grid in indicatorView.GetVisualTreeDescendants().OfType<Grid>()
                              select grid)
                              .ToList();
        }
        if (indicatorGrids.Count > 0)
        {
            // CarouselPosition is assumed to be below indicatorGrids.Count, and grid i is assumed
            // to belong to indicator i. With Count 5 and position 2, grid 2 becomes Current, grids
            // 0–1 become Visited and grids 3–4 become Unvisited.
            int carouselPosition = this._CMProjectCategoryViewModel.CarouselPosition;

            // Set the state of the current grid to Current
            VisualStateManager.GoToState(indicatorGrids[carouselPosition], "Current");

            // Set the states of the grids before the current grid to Visited
            for (int i = 0; i < carouselPosition; i++)
            {
                VisualStateManager.GoToState(indicatorGrids[i], "Visited");
            }

            // Set the states of the grids after the current grid to Unvisited
            for (int i = Math.Min(indicatorView.Count, indicatorGrids.Count) - 1; i > carouselPosition; i--)
            {
                VisualStateManager.GoToState(indicatorGrids[i], "Unvisited");
            }
        }
    }

    private void InitalizeIndicatorStates()
    {
        this.indicatorView.Position = this._CMProjectCategoryViewModel.CarouselPosition;

        // Unlike SetIndicatorStates, this always rebuilds the list, so grids cached for earlier
        // details are not reused.
        indicatorGrids = (from grid in indicatorView.GetVisualTreeDescendants().OfType<Grid>()
                          select grid)
                          .ToList();

        if (indicatorGrids.Count > 0)
        {
            int carouselPosition = this._CMProjectCategoryViewModel.CarouselPosition;

            // Set the state of the current grid to Current
            VisualStateManager.GoToState(indicatorGrids[carouselPosition], "Current");

            // Set the states of the grids before the current grid to Visited
            for (int i = 0; i < carouselPosition; i++)
            {
                VisualStateManager.GoToState(indicatorGrids[i], "Visited");
            }

            // Set the states of the grids after the current grid to Unvisited
            for (int i = Math.Min(indicatorView.Count, indicatorGrids.Count) - 1; i > carouselPosition; i--)
            {
                VisualStateManager.GoToState(indicatorGrids[i], "Unvisited");
            }
        }
    }
    /// <summary>
    /// Event handler triggered when the semiCircularPositionIndicator is clicked.
    /// </summary>
    private void IconButton_Clicked(object sender, TappedEventArgs e)
    {
        // Indicators are only used in the non-Normal layout, which is where the details view is
        // shown.
        if (DisplayUtility.ViewportSize != ViewportSize.Extended && this._CMProjectCategoryViewModel != null)
        {
            this.SetIndicatorStates();
        }
    }

    /// <summary>
    /// Checks if the LearnDetailItem is currently visible.
    /// </summary>
    /// <returns>True if the LearnDetailItem is visible, false otherwise.</returns>
    public bool IsLearnDetailItemVisible()
    {
        return this.categoryProjectDetailsView.IsVisible;
    }
    public void HideProjectDetail()
    {
        this. categoryProjectDetailsView.IsVisible = false;
        this.contentRow.IsVisible = true;
        this._CMProjectCategoryViewModel.IsProgressIndicatorVisible = false;
    }
}
