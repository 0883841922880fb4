using quasaBex.App.Shared.Models;
using quasaBex.SewingAssistant.ViewModels;

namespace quasaBex.SewingAssistant.Views;


public partial class CategoryProjectDetailsPage : BasePage
{
    private readonly CategoryProjectDetailsViewModel _categoryProjectDetailsViewModel;

    #region private properties

    private List<Grid> indicatorGrids = new List<Grid>();

    #endregion

    #region page lifecycle methods

    public CategoryProjectDetailsPage(CategoryProjectDetailsViewModel categoryProjectDetailsViewModel)
    {
        InitializeComponent();
        BindingContext = categoryProjectDetailsViewModel;
        _categoryProjectDetailsViewModel = categoryProjectDetailsViewModel;
    }

    #endregion


    #region private methods

    private void SetIndicatorStates()
    {
        indicatorView.Position = _categoryProjectDetailsViewModel.CarouselPosition;

        // Fix bug in Carousel view where Loaded is called multiple times
        if (indicatorGrids == null ||
            indicatorGrids.Count == 0 ||
            indicatorGrids.Count < indicatorView.Count)
            indicatorGrids = indicatorView.GetVisualTreeDescendants().OfType<Grid>().ToList();

        // We have the Indicator views set up; change their colour (based on position)
        if (indicatorGrids.Count > 0)
        {
            // Set state for current position to "Current"

            // Change to "Current" State
            var currentPosition = _categoryProjectDetailsViewModel.CarouselPosition;
            VisualStateManager.GoToState(indicatorGrids[currentPosition], "Current");

            // Change to "Visited" state for those items before it
            for (int i = 0; i < currentPosition; i++)
                VisualStateManager.GoToState(indicatorGrids[i], "Visited");

            // Change to "Unvisited" state for those items after it
            for (int i = Math.Min(indicatorView.Count, indicatorGrids.Count) - 1; i > currentPosition; i--)
                VisualStateManager.GoToState(indicatorGrids[i], "Unvisited");
        }
    }
    #endregion

    #region event handlers

    void indicatorView_Loaded(System.Object sender, System.EventArgs e)
    {
        // Fix bug in Carousel view where Loaded is called multiple times
        if (lesson.Position == 0)
            SetIndicatorStates();
    }

    void lesson_PositionChanged(System.Object sender, Microsoft.Maui.Controls.PositionChangedEventArgs e)
    {
        SetIndicatorStates();
    }

    #endregion
}
