/*
 * Handles a tap on a project category tile. When the category view model reports a project reader
 * machine, the tap time is recorded on the nearest enclosing HomePageViewModel. The tapped
 * category is then read from the tile's tap recognizer, selected, and its projects are loaded. On
 * compact viewports CMProjectCategoryTapped is raised after loading; otherwise the details view is
 * hidden, a loading state is shown during the load, and the content row is revealed afterwards.
 */
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls.Shapes;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Utility;
using quasaBex.SewingAssistant.Helpers;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.ViewModels;

namespace quasaBex.SewingAssistant.Views.ContentViews;
public partial class CMProjectCategoryView : ContentView
{
    /// <summary>
    /// Walks from this view up through Parent links and returns the first BindingContext that is a
    /// HomePageViewModel, or null if no ancestor has one.
    /// </summary>
    private HomePageViewModel GetHomePageViewModel()
    {
        // Traverse up the visual tree
        for (var parent = this as Element; parent != null; parent = parent.Parent)
        {
            if (parent.BindingContext is HomePageViewModel viewModel)
            {
                return viewModel;
            }
        }

        return null;
    }

    private async void OnCategoryTapped(object sender, EventArgs e)
    {
        if (_CMProjectCategoryViewModel.IsProjectReaderMachine)
        {
            var viewmodel = GetHomePageViewModel();
            if (viewmodel != null)
            {
                viewmodel.LastTapTime_ProjectCategory = DateTime.Now;
            }
        }

        if (sender is Border border)
        {
            // The category comes from the first TapGestureRecognizer's CommandParameter; a missing
            // recognizer or a non-ProjectCategory parameter ends the handler without selecting or
            // loading anything.
            if (border.GestureRecognizers.FirstOrDefault(g => g is TapGestureRecognizer) is TapGestureRecognizer tapGestureRecognizer)
            {
                var commandParameter = tapGestureRecognizer.CommandParameter;
                if (commandParameter != null)
                {
                    var category = commandParameter as ProjectCategory;
                    if (category != null)
                    {
                        _CMProjectCategoryViewModel.SelectedProjectCategory = category;
                        if (DisplayUtility.ViewportSize != ViewportSize.Compact)
                        {
                            categoryProjectDetailsView.IsVisible = false;
                            _CMProjectCategoryViewModel.LoadingCollectionEnabled = true;
                        }
                        // Loading is keyed by the category's MachineID and CategoryID pair.
                        await _CMProjectGroupViewModel.LoadCMProjects(category.MachineID, category.CategoryID);
                        if (DisplayUtility.ViewportSize == ViewportSize.Compact)
                        {
                            // In compact layout, subscribers to this event decide what to show
                            // next; this view changes no visibility here.
                            CMProjectCategoryTapped?.Invoke(this, EventArgs.Empty);
                        }
                        else
                        {
                            // The loading flags are cleared only after the awaited load has
                            // finished.
                            categoryProjectDetailsView.IsVisible = false;
                            _CMProjectCategoryViewModel.LoadingCollectionEnabled = false;
                            _CMProjectCategoryViewModel.IsProgressIndicatorVisible = false;
                            contentRow.IsVisible = true;             
                        }
                    }
                }
            }
        }
    }
}
