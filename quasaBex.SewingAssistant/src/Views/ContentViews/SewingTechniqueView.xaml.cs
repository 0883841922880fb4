/*
 * Code-behind for a .NET MAUI sewing-technique screen. It routes taps on techniques, categories,
 * fabric and back controls into view-model flags and outgoing events. Advanced techniques open a
 * project page in compact viewports, or an inline project panel with a step indicator otherwise;
 * basic techniques go out through events. It also drives a walkthrough coach mark through numbered
 * steps, using target offsets recomputed on layout changes, and does nothing once the
 * SewingWalkthrough preference is true. The flags IsSewingProjectVisible and
 * IsProgressIndicatorVisible are always cleared together when the project panel closes.
 */
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using quasaBex.App.Shared.Views.Controls;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Views.Controls;
using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class SewingTechniqueView : ContentView
{
    /// <summary>
    /// Raised with a null technique when the user asks to change fabric, and with the tapped basic
    /// technique when it is chosen before any fabric.
    /// </summary>
    public EventHandler<TechniqueTappedEventArgs>? FabricSwitchTapped;
    /// <summary>
    /// Raised for a basic technique once a fabric is selected, after the project panel is closed.
    /// </summary>
    public event EventHandler<TechniqueTappedEventArgs>? SewingTechinqueTapped;
    /// <summary>
    /// Raised only when no project panel is open; the fabric selection is cleared first.
    /// </summary>
    public EventHandler<EventArgs>? BackTapped;
    public event EventHandler<EventArgs>? CoachMarkDismissed;
    private readonly SewingTechniqueViewModel _viewModel;
    private readonly IWalkthroughPreference _walkthroughPreference;

    /// <summary>
    /// Grid descendants of indicatorView, indexed by carousel position; InitalizeIndicatorStates
    /// always rescans them, SetIndicatorStates only when the list is empty or shorter than the
    /// indicator count.
    /// </summary>
    List<Grid>? indicatorGrids;

    /// <summary>
    /// Coach mark target offsets. techniquesY starts at 120 until sewingBorder_SizeChanged
    /// recomputes it from the category bounds.
    /// </summary>
    double techniquesX;
    double techniquesY = 120d;
    double changeFabricX;
    double changeFabricY;

    public SewingTechniqueView(SewingTechniqueViewModel sewingTechniqueViewModel, IWalkthroughPreference walkthroughPreference)
    {
        InitializeComponent();

        BindingContext = sewingTechniqueViewModel;
        _viewModel = sewingTechniqueViewModel;

        _walkthroughPreference = walkthroughPreference;

        // The coach mark starts visible only while the SewingWalkthrough preference is false.
        _viewModel.IsCoachMarkVisible = !_walkthroughPreference.SewingWalkthrough;

        // A coach mark with no items yet is faded out rather than shown empty.
        if (coachmark.ItemsSource == null)
        {
            AnimationUtilities.FadeOut(coachmark);
        }
        // Lets the coach mark be placed on the fabric selector once that control has a size.
        fabricSelector.SizeChanged += FabricSelector_SizeChanged;
        InitializeEvent();
    }

    public event EventHandler<EventArgs>? SewingCoachMarkIndexChanged;

    private void FabricSelector_SizeChanged(object? sender, EventArgs e)
    {
        if (_walkthroughPreference.SewingWalkthrough)
        {
            return;
        }

        // Offset is the selector's left edge minus the technique grid width, e.g. Left 400 and
        // width 300 give X 100.
        changeFabricX = fabricSelector.Bounds.Left - sewingTechniqueGrid.Width;
        changeFabricY = 0;
        AnimationUtilities.FadeAndTranslate(coachmark, changeFabricX, changeFabricY, true);
    }
    private void InitializeEvent()
    {
        // Closing project setup hides the panel and indicator; in the "Basic Sewing" category with
        // no fabric yet, the user is sent to fabric selection.
        sewingProject.SetupClosed += (sender, e) =>
        {
            _viewModel.IsSewingProjectVisible = false;
            _viewModel.IsProgressIndicatorVisible = false;
            if (_viewModel.SelectedCategory?.Category == "Basic Sewing"
                && _viewModel.SelectedFabric == null)
            {
                FabricSwitchTapped?.Invoke(this, new TechniqueTappedEventArgs(null));
            }
        };
    }

    /// <summary>
    /// The category is awaited first so later steps see it. Advanced techniques navigate away in
    /// compact viewports and load inline otherwise; basic ones need a fabric before
    /// SewingTechinqueTapped is raised.
    /// </summary>
    private async void SewingTechniqueViewControl_TechniqueTapped(object? sender, TechniqueTappedEventArgs e)
    {
        Technique? parameter = e.Technique;
        if (parameter != null)
        {
            await _viewModel.SetSelectedCategory(parameter.Category);

            if(parameter.IsAdvanced)
            {
                if (DisplayUtility.ViewportSize == ViewportSize.Compact)
                {
                    await _viewModel.GoToProjectDetails(parameter);
                }
                else
                {
                    await _viewModel.LoadProjectDetails(parameter.ID);
                    // Indicator grids are set only if the progress indicator is visible once the
                    // details have loaded, so CarouselPosition is current.
                    if (_viewModel.IsProgressIndicatorVisible)
                    {
                        InitalizeIndicatorStates();  
                    }

                    _viewModel.IsSewingProjectVisible = true;
                }
            }
            else
            {
                if(_viewModel.SelectedFabric == null)
                {
                    FabricSwitchTapped?.Invoke(this, new TechniqueTappedEventArgs(parameter));
                }
                else
                {
                    _viewModel.IsSewingProjectVisible = false;
                    _viewModel.IsProgressIndicatorVisible = false;
                    SewingTechinqueTapped?.Invoke(this, new TechniqueTappedEventArgs(parameter));
                }
            }
        }
    }

    /// <summary>
    /// Public entry that picks the category by name with First, which throws when no category
    /// matches. Unlike the tap path it clears IsSewingSelected and raises SewingTechinqueTapped for
    /// basic techniques without checking SelectedFabric.
    /// </summary>
    public async void showDetailedTechnique(Technique technique, string category)
    {
        _viewModel.SelectedCategory = _viewModel.SewingCategories.First(sc => sc.Category == category);
        _viewModel.IsSewingSelected = false;

        if (technique.IsAdvanced)
        {
            if (DisplayUtility.ViewportSize == ViewportSize.Compact)
            {
                await _viewModel.GoToProjectDetails(technique);
            }
            else
            {
                // The category's projects load before the project details; the tap path awaits
                // SetSelectedCategory instead.
                await _viewModel.LoadProjectsForSelectedCategory();
                await _viewModel.LoadProjectDetails(technique.ID);
                if (_viewModel.IsProgressIndicatorVisible)
                {
                    InitalizeIndicatorStates();
                }


                _viewModel.IsSewingProjectVisible = true;
            }
        }
        else
        {
            _viewModel.IsSewingProjectVisible = false;
            _viewModel.IsProgressIndicatorVisible = false;
            SewingTechinqueTapped?.Invoke(this, new TechniqueTappedEventArgs(technique));
        }
    }

    /// <summary>
    /// A null technique means no technique is waiting on the fabric choice.
    /// </summary>
    private void fabricSelection_Tapped(object sender, TappedEventArgs e)
    {
        FabricSwitchTapped?.Invoke(this, new TechniqueTappedEventArgs(null));
    }

    /// <summary>A left swipe on the step bar shows the segment selector in place of the thread selector.</summary>
    private void ShowSegementsSwiped(object sender, SwipedEventArgs e)
    {
        segementSelector.IsVisible = true;
        threadSelector.IsVisible = false;
    }

    /// <summary>A right swipe on the step bar shows the thread selector in place of the segment selector.</summary>
    private void ShowThreadsSwiped(object sender, SwipedEventArgs e)
    {
        threadSelector.IsVisible = true;
        segementSelector.IsVisible = false;
    }

    /// <summary>
    /// Back first closes an open project panel; only a tap with no panel open clears the fabric and
    /// raises BackTapped.
    /// </summary>
    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        if (_viewModel.IsSewingProjectVisible)
        {
            _viewModel.IsSewingProjectVisible = false;
            _viewModel.IsProgressIndicatorVisible = false;
        }
        else
        {
            _viewModel.SelectedFabric = null;
            BackTapped?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Ignored while the coach mark is hidden unless newIndex is 2, the step that makes it visible
    /// again. Setting oldIndex before newIndex forces an index change even when newIndex already
    /// equals the current index.
    /// </summary>
    public void EnableCoachMark(int newIndex, int oldIndex = -2)
    {
        if (!_viewModel.IsCoachMarkVisible && newIndex != 2)
        {
            return;
        }
        coachmark.CoachMarkIndex = oldIndex;
        coachmark.CoachMarkIndex = newIndex;
    }

    public void UpdateVisibilityOfCoachMark(bool status)
    {
        _viewModel.IsCoachMarkVisible = status;
        // Showing only sets the flag; the mark reappears when PositionCoachMark runs for a step.
        if (!status)
        {
            AnimationUtilities.FadeOut(coachmark);
        }
    }

    private void coachmark_IndexChanging(object sender, IndexChangingEventArgs e)
    {
        // Changes made while the current index is -2, the default oldIndex of EnableCoachMark, are
        // not repositioned.
        if (e.CurrentIndex == -2)
        {
            return;
        }
        PositionCoachMark((int)e.NewIndex);
    }

    /// <summary>
    /// Moves the coach mark to the target of each walkthrough step; steps 0 to 3 cover the sewing
    /// meter, fabric selector, techniques list and the end.
    /// </summary>
    private void PositionCoachMark(int index, bool animate = true)
    {
        if (_walkthroughPreference.SewingWalkthrough)
        {
            return;
        }

        switch (index)
        {
            case 0:
                //SewingMeter
                if (DisplayUtility.ViewportSize == ViewportSize.Compact)
                {
                    //Jump to next index of coach mark directly
                    coachmark.CoachMarkIndex = 1;
                }
                else
                {
                    AnimationUtilities.FadeOut(coachmark);
                }

                SewingCoachMarkIndexChanged?.Invoke(this, new EventArgs());

                break;
            case 1:
                //Fabric Selector
                changeFabricX = fabricSelector.Bounds.Left - sewingTechniqueGrid.Width;
                changeFabricY = 0;
                AnimationUtilities.FadeAndTranslate(coachmark, changeFabricX, changeFabricY, animate);
                break;
            case 2:
                //Techniques List
                _viewModel.IsCoachMarkVisible = true;
                AnimationUtilities.FadeAndTranslate(coachmark, techniquesX, techniquesY, animate);
                break;
            // Final step: hides the mark, clears the flag and notifies the host.
            case 3:
                AnimationUtilities.FadeOut(coachmark);
                _viewModel.IsCoachMarkVisible = false;
                SewingCoachMarkIndexChanged?.Invoke(this, EventArgs.Empty);
                break;
            // Any other index, including -2, just fades the mark out.
            default:
                AnimationUtilities.FadeOut(coachmark);
                break;
        }
    }

    /// <summary>
    /// Recomputes coach mark targets on layout change. With ContentWidth 280, grid width 400 and
    /// item width 200, overlap is 400 + 48 - 200 = 248, below 300, so 52 remains and techniquesX =
    /// -200 + 16 + 52 = -132.
    /// </summary>
    private void sewingBorder_SizeChanged(object sender, EventArgs e)
    {

        double coachMarkContentWidth = CoachMark.ContentWidth + 20;

        double techniquesOverlapWidth = sewingTechniqueGrid.Width + 48 + -techniqueItems.Width;

        double screen2CoachmarkWidthRemaining = 0;

        if (techniquesOverlapWidth < coachMarkContentWidth)
        {
            screen2CoachmarkWidthRemaining = coachMarkContentWidth - techniquesOverlapWidth;
        }

        techniquesX = -techniqueItems.Width + 16 + screen2CoachmarkWidthRemaining;
        techniquesY = sewingCategroy.Bounds.Top + 80;
        changeFabricX = fabricSelector.Bounds.Left - sewingTechniqueGrid.Width;
        changeFabricY = 0;

        // Compact viewports use fixed X offsets and a Y below the category, and do not move the
        // current step here; wider ones reposition it without animation.
        if (DisplayUtility.ViewportSize == ViewportSize.Compact)
        {
            techniquesX = 0;
            techniquesY = sewingCategroy.Bounds.Bottom + 250;
            changeFabricX = 0;
        }
        else
        {
            PositionCoachMark(coachmark.CoachMarkIndex, false);
        }
    }

    private void coachmark_Dismissed(object sender, EventArgs e)
    {
        // Forwards the dismissal so the host can react.
        CoachMarkDismissed?.Invoke(this, EventArgs.Empty);
    }

    private void Category_Gesture_Tapped(object sender, TappedEventArgs e)
    {
        // Choosing a category closes any open project panel.
        _viewModel.IsSewingProjectVisible = false;
        _viewModel.IsProgressIndicatorVisible = false;
    }

    /// <summary>
    /// Marks the indicator item at CarouselPosition as "Current", earlier ones "Visited" and later
    /// ones "Unvisited". With position 2 and five grids: 0 and 1 Visited, 2 Current, 4 and 3
    /// Unvisited.
    /// </summary>
    private void SetIndicatorStates()
    {
        {
            // The indicator position is synced before any grids are looked up.
            indicatorView.Position = _viewModel.CarouselPosition;

            if(indicatorGrids == null || indicatorGrids.Count == 0 || indicatorGrids.Count < indicatorView.Count)
            {
                indicatorGrids = indicatorView.GetVisualTreeDescendants()
                .OfType<Grid>().ToList();
            }
            

            if (indicatorGrids.Count > 0)
            {
                int position = _viewModel.CarouselPosition;   

                // CarouselPosition must be below indicatorGrids.Count; the Unvisited loop stops at
                // the last grid found.
                VisualStateManager.GoToState(indicatorGrids[position], "Current");

                for (int i = 0; i < position; i++)
                {
                    VisualStateManager.GoToState(indicatorGrids[i], "Visited");
                }
                
                // Stopping at the smaller of the indicator count and the grid count keeps the
                // index inside the list.
                for (int i = Math.Min(indicatorView.Count, indicatorGrids.Count) - 1; i > position; i--)
                {
                    VisualStateManager.GoToState(indicatorGrids[i], "Unvisited");
                }
            }
        }
    }

    /// <summary>
    /// Always rescans the indicator's grids; called right after project details load, then sets the
    /// same three states as SetIndicatorStates.
    /// </summary>
    private void InitalizeIndicatorStates()
    {
        {
            indicatorView.Position = _viewModel.CarouselPosition;

            indicatorGrids = indicatorView.GetVisualTreeDescendants()
                .OfType<Grid>().ToList();

            if (indicatorGrids.Count > 0)
            {
                int position = _viewModel.CarouselPosition;

                VisualStateManager.GoToState(indicatorGrids[position], "Current");

                for (int i = 0; i < position; i++)
                {
                    VisualStateManager.GoToState(indicatorGrids[i], "Visited");
                }

                for (int i = Math.Min(indicatorView.Count, indicatorGrids.Count) - 1; i > position; i--)
                {
                    VisualStateManager.GoToState(indicatorGrids[i], "Unvisited");
                }
            }
        }
    }

    public bool IsSewingProjectVisible()
    {
        // Reads the control's own visibility, not the view-model flag.
        return sewingProject.IsVisible;
    }

    public void HideSewingProject()
    {
        // Closes the panel as the back tap does, but raises no event.
        _viewModel.IsSewingProjectVisible = false;
        _viewModel.IsProgressIndicatorVisible = false;
    }

    private void IconButton_Clicked(object sender, TappedEventArgs e)
    {
        // On wider viewports, re-syncs the indicator to CarouselPosition using the cached grids.
        if (DisplayUtility.ViewportSize != ViewportSize.Compact && _viewModel != null)
        {
            SetIndicatorStates();
        }
    }
}
