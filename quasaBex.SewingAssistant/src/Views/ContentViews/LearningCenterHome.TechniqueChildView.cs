/*
 * Hosts the learning center screen for one technique. The constructor builds its view model. Size
 * changes resize the two carousels and their frames. The Loaded handler runs once: it sets tile
 * visibility, filters techniques by machine type, sets visibility again and publishes coach marks.
 * HandleTiles switches between the tile grid and the technique view using the view model's
 * child-view and docked-title flags.
 */
using System.Net.Http.Json;
using quasaBex.App.Shared.Constants;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Models;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Resources;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.ViewModels;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class LearningCenterHome : ContentView
{
    /// <summary>
    /// Set on the first Loaded event so the async setup in ContentView_Loaded runs once even if
    /// Loaded fires again.
    /// </summary>
    private bool _hasLoaded = false;
    private double _carouselWidth = 815; // To store the width of image in the carousel.


    public LearningCenterHome(int technique)
    {
        InitializeComponent();
        // Goes through the shadowing BindingContext property below, so the view model must be a
        // ContentViewModel.
        this.BindingContext = new LearningCenterViewModel(technique);
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Check for the orientation change
        if (width > height)
        {
            // The user changed to landscape mode
            _carouselWidth = (int)width;
            TytorialCarousel.WidthRequest = width;
            TytorialCarouselFrame.WidthRequest = width;

            FabricChangeInstructionCarousel.WidthRequest = width;
            FabricChangeInstructionCarouselFrame.WidthRequest = width;
        }
        else
        {
            // The user changed to portarite mode

            // When the window size changes, we can adjust our sizes accordingly
            var isHandset = DeviceInfo.Idiom == DeviceIdiom.Phone;
            // On phones this leaves 15 units on each side, so a width of 390 gives 360. Other
            // idioms in portrait use the fixed 815 whatever the width.
            _carouselWidth = isHandset ? width - 30 : 815;

            TytorialCarousel.WidthRequest = _carouselWidth;
            TytorialCarouselFrame.WidthRequest = _carouselWidth;

            FabricChangeInstructionCarousel.WidthRequest = _carouselWidth;
            FabricChangeInstructionCarouselFrame.WidthRequest = _carouselWidth;
        }
    }

    public new ContentViewModel? BindingContext
    {
        // The cast throws if the base context holds an object that is not a ContentViewModel. A
        // null context yields null.
        get => (ContentViewModel?)base.BindingContext;
        set => base.BindingContext = value;
    }

    async void ContentView_Loaded(System.Object sender, System.EventArgs e)
    {
        if (this._hasLoaded)
            return;
        this._hasLoaded = true;

        if (BindingContext is not null)
        {
            if (BindingContext is LearningCenterViewModel lvm)
            {
                // review what tiles we have
                this.HandleTiles(lvm);

                // underlying is done async because app port does not want to cram it inside the constructor
                await Task.Delay(125);
                await lvm.FilterTechniquesByMachineTypeAsync();

                // underlying will handle if we should be in a child view
                this.HandleTiles(lvm);

                // Both coach marks share one image and a Left of 430. Only Top differs, placing
                // one at 600 and the other at 180.
                var tiles_coachmarks = new[]
                {
                    new CoachMarkItem {
                        Title = AppResources.LeraningCenterScreen_TiltesCoachMarkTitle,
                        Description = AppResources.LeraningCenterScreen_TitlesCoachMarkDescription,
                        ImageSource = ImageSource.FromFile("tut_step1_lc.jpg"),
                        Left = 430,
                        Top = 600
                    },
                    new CoachMarkItem {
                        Title = AppResources.LeraningCenterScreen_LibraryCoachMarkTitle,
                        Description = AppResources.LeraningCenterScreen_LibraryCoachMarkDescription,
                        ImageSource = ImageSource.FromFile("tut_step1_lc.jpg"),
                        Left = 430,
                        Top = 180
                    }
                };

                // Replaces the view model's collection rather than adding to it, so any earlier
                // coach marks are dropped.
                lvm.LearningCenterCoachMarks = new ObservableRangeCollection<CoachMarkItem>(tiles_coachmarks);
            }
        }
    }

    async void HandleTiles(LearningCenterViewModel lvm)
    {
        // underlying will handle if we should be in a child view
        var viewModel = (this.BindingContext as LearningCenterViewModel);
        // A null context or one that is not a LearningCenterViewModel fails this check and falls
        // to the else branch, which shows the tiles.
        if (viewModel?.IsChildView == true)
        {

            LearnTiles.IsVisible = false;
            LearnTilesFrame.IsVisible = false;

            TechniqueView.IsVisible = true;
            TechniqueFrame.IsVisible = true;
            BackButton.IsVisible = true;

            if (viewModel.AreTitlesDocked == false)
                UnDockedTitleView.IsVisible = true;

            // Returning here skips the block below, so in child view the undocked title is only
            // ever shown, never hidden.
            return;
        }
        else
        {
            LearnTiles.IsVisible = true;
            LearnTilesFrame.IsVisible = true;

            TechniqueView.IsVisible = false;
            TechniqueFrame.IsVisible = false;
            BackButton.IsVisible = false;
        }

        // Outside child view the undocked title follows the docked flag, and it is hidden when
        // there is no view model.
        if (viewModel is not null && viewModel.AreTitlesDocked == false)
        {
            UnDockedTitleView.IsVisible = true;
        }
        else 
        {
            UnDockedTitleView.IsVisible = false;
        }
    }

}
