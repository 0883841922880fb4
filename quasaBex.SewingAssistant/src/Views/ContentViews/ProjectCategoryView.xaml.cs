/*
 * Shows project category tabs and category tiles, bound to the category view model. Selecting a
 * tab stores its ID, then reloads projects for that tab and the current fabric while a spinner
 * shows. Tapping a tile takes the category from the tile's tap recognizer parameter and loads its
 * projects into the group view model. It then raises ProjectCategoryTapped. A counter drops taps
 * that arrive while an earlier tap is still being handled.
 */
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class ProjectCategoryView : ContentView
{
    public event EventHandler<EventArgs>? ProjectCategoryTapped;
    public event EventHandler<LearningCenterTabChangedEventArgs>? LearningCenterTabChanged;
    private readonly ProjectCategoryViewModel _projectCategoryViewModel;
    private readonly ProjectGroupViewModel _projectGroupViewModel;
    /// <summary>
    /// Nonzero while a tap is being handled; changed only through Interlocked.
    /// </summary>
    private int _projectCategoryReentryCounter;
    public ProjectCategoryView(ProjectCategoryViewModel projectCategoryViewModel, ProjectGroupViewModel projectGroupViewModel)
    {
        InitializeComponent();
        _projectCategoryViewModel = projectCategoryViewModel;
        _projectGroupViewModel = projectGroupViewModel;
        BindingContext = projectCategoryViewModel;
    }

    private void ShowLoadingIndicator()
    {
        this.loadIndicator.IsVisible = true;
        this.loadIndicator.IsRunning = true;
    }

    private void HideLoadingIndicator()
    {
        this.loadIndicator.IsVisible = false;
        this.loadIndicator.IsRunning = false;
    }

       [Obsolete]
    private async void tabCollection_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // An empty or missing selection leaves the tab ID and the loaded projects unchanged.
        if (e?.CurrentSelection == null || !e.CurrentSelection.Any()) return;
        
        if (!(e.CurrentSelection.FirstOrDefault() is TabModel selectedItem)) return;

        ShowLoadingIndicator();

        try
        {
            _projectCategoryViewModel.SelectedMainCategoryTabID = selectedItem.ID;
            var fabricId = _projectCategoryViewModel.SelectedFabric;
            
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                await _projectCategoryViewModel.LoadProjects(selectedItem.ID, fabricId);
            });
        }
        finally
        {
            // Runs even if LoadProjects throws, so the spinner never stays visible after a failed
            // load.
            HideLoadingIndicator();
        }
    }

        private async void ProjectCategory_Tapped(object sender, TappedEventArgs e)
    {
        // The first tap raises the counter to 1 and runs; a second tap during its await sees 2 and
        // does nothing. Each tap decrements in finally, so the counter returns to 0.
        var reentrancy = Interlocked.Increment(ref _projectCategoryReentryCounter);
        try
        {
            if (reentrancy == 1)
            {
                await ProjectCategory_Tapped_Impl(sender, e);
            }
        }
        finally
        {
            Interlocked.Decrement(ref _projectCategoryReentryCounter);
        }
    }

    private async Task ProjectCategory_Tapped_Impl(object sender, TappedEventArgs e)
    {
        var vm = FindHomePageViewModel(this);
        if (vm != null)
        {
            // The tap time is recorded only if a HomePageViewModel is found among the ancestors.
            vm.LastTapTime_ProjectCategory = DateTime.Now;
        }
        if(sender is Microsoft.Maui.Controls.Border border)
        {
            var param = border.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault()?.CommandParameter;
            if (param is ProjectCategory category)
            {
                _projectGroupViewModel.SelectedProjectGroupTabID = category.CategoryID;
                var fabricId = _projectCategoryViewModel.SelectedFabric;
                await _projectGroupViewModel.LoadProjects(category.MachineID, category.CategoryID, fabricId);
                // Raised only after loading finishes, and only when the parameter is a
                // ProjectCategory.
                ProjectCategoryTapped?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Checks this element, then each parent up to the root, and returns the first
    /// HomePageViewModel binding context, or null.
    /// </summary>
    internal static HomePageViewModel? FindHomePageViewModel(Element? element)
    {
        for (; element != null; element = element.Parent)
        {
            if (element.BindingContext is HomePageViewModel homePageViewModel)
            {
                return homePageViewModel;
            }
        }
        return null;
    }

}
