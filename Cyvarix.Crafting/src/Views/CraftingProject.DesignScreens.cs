/*
 * Part of the CraftingProject page that handles the design screens, the material action sheet and
 * the paywall hook. The canvas-init handler clears two cached fields: the flattened material list
 * and the imaged project. GetCanvasMaterials refills that list from the splitter canvas when it is
 * needed, and _EnsureImagedProject builds the project from the list. The screen openers return
 * early when the requested screen is already current.
 */
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.Modals;
using Plugin.Maui.AppRating;
using SkiaSharp;
using Microsoft.Maui.Controls.Shapes;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Cyvarix.Crafting.Views;

public partial class CraftingProject : ContentPage, ITouchCanvasViewHandlerDelegate
{
        /// <summary>
        /// Built on demand by _EnsureImagedProject and reset to null when the canvas initialises.
        /// </summary>
        private CraftingImagedProject _imagedProject;
        private List<CraftingProjectMaterial> _canvasMaterials = new List<CraftingProjectMaterial>();

        protected override async void OnAppearing()
        {
            base.OnAppearing();

        }

    /// <summary>
    /// Clearing both caches means the next GetCanvasMaterials call reads the canvas again, and the
    /// next _EnsureImagedProject builds a new project.
    /// </summary>
    private void DesignSplitterCanvas_CanvasInit(object sender, EventArgs e)
    {
                _imagedProject = null;
                _canvasMaterials.Clear();

        }

        private async Task OpenDesignSelection()
        {
            return;
        }

        private async Task OpenDesignDesigner()
        {
            if (Current == Screens.Design)
            {
                return;
            }

        }

        private async Task OpenDesignAI()
        {
            // The AI screen is not skipped when it is already current if the view model reports
            // insufficient tokens.
            if (Current == Screens.AI && !_viewModel.IsInsufficientTokens)
            {
                return;
            }

        }

        private async Task OpenDesignEmbroidery()
        {
            if (Current == Screens.Embroidery)
            {
                return;
            }


        }

        private async Task OpenDesignVembroidery()
        {
            if (Current == Screens.DoubleEmbroidery)
            {
                return;
            }

        }

        private async Task OpenDesignPatternCreationTools()
        {
        }

        private async Task SaveDesign()
        {
            

        }

        #region Page Actions

        private async void OnStopTapped(object sender, EventArgs e)
        {
            await CancelWorkspace();
        }
        #endregion

    #region Inter Screen Handling

    #region Screens

    private async Task OpenSelectedDesignScreen()
        {

        }



        private async Task ShowDesignToolboxAsync()
        {

        }

        private IEnumerable<CraftingProjectMaterial> GetCanvasMaterials()
        {
            // An empty list counts as not yet loaded, so a canvas with no materials is scanned
            // again on every call.
            if (_canvasMaterials.Count > 0)
            {
                return _canvasMaterials;
            }

            // Flattens each image object's Materials into one list. For example, two images with 3
            // and 2 materials give 5 entries.
            _canvasMaterials = DesignSplitterCanvas.ImageObjects.SelectMany(x => x.Materials).ToList();

            return _canvasMaterials;
        }

        private CraftingImagedProject _EnsureImagedProject(bool overwrite = false)
        {
            // ToList copies the cached list, so the project gets its own list. Passing overwrite
            // rebuilds only from the cache, which is refreshed only after the canvas-init handler
            // clears it.
            List<CraftingProjectMaterial> materials = GetCanvasMaterials().ToList();

            if (_imagedProject == null || overwrite)
            {
                _imagedProject = new CraftingImagedProject(materials);
            }

            return _imagedProject;
        }
    #endregion

    #region Material Functions
    private async Task ShowMatrialDetailAsync(bool isFreeform = false)
    {
    }
    protected async Task ShowMaterialSelectionActionSheetAsync()
        {
            string showDetailsButtonText = "Advanced settings...";
            string hideDetailsButtonText = "Basic settings";
            // The single extra button shows the label that matches the current panel state, so
            // both labels are checked below.
            string toggleShowDetailsButton = _viewModel.DetailsPanelVisible ? hideDetailsButtonText : showDetailsButtonText;
            string buttonPressed = await DisplayActionSheet(_viewModel.Language.SelectMaterialDetails, _viewModel.Language.Cancel, _viewModel.Language.FinishEditing, new[] { toggleShowDetailsButton });

            // Choosing Cancel matches neither branch and does nothing.
            if (_viewModel.Language.FinishEditing == buttonPressed)
            {
                await _viewModel.ToggleMaterialDialog();
            }

            if (showDetailsButtonText == buttonPressed || hideDetailsButtonText == buttonPressed)
            {
                await _viewModel.ToggleDetailsPanel();
            }
        }
    #endregion

    #endregion

    #region Canvas Logic

    public void OpenPaywallAndPlayJuicyAnimation()
    {
        _viewModel.OpenPaywallModal();
    }

    #endregion
}
