/*
 * Handles a tap on a project category tile by marking that category selected, loading its advanced
 * features and then raising an event on compact viewports, or clearing loading state and showing
 * the content row otherwise.
 */
namespace quasaBex.SewingAssistant.Views.ContentViews;

using System;
using System.Linq;
using global::Microsoft.Maui.Controls;

using quasaBex.SewingAssistant.Models;
using quasaBex.App.Shared.Utility;

public partial class AdvancedFeatureCategoryView : ContentView
{
    private async void CategoryTapped(object sender, EventArgs e)
    {
        if (sender is Border border)
        {
            // The category is read from the first TapGestureRecognizer's CommandParameter rather
            // than from the event args, so a border without one is ignored.
            var tapGesture = border.GestureRecognizers.FirstOrDefault(g => g is TapGestureRecognizer) as TapGestureRecognizer;
            var data = tapGesture?.CommandParameter;

            if (data is not null)
            {
                if (data is ProjectCategory projectCategory)
                {
                    _advancedFeatureViewModel.SelectedProjectCategory = projectCategory;

                    if (DisplayUtility.ViewportSize != ViewportSize.Compact)
                    {
                        // Set before the await and cleared after it, so loading state spans the
                        // whole feature load.
                        _advancedFeatureViewModel.LoadingCollectionEnabled = true;
                        categoryProjectDetailsView.IsVisible = false;
                    }

                    await _CMProjectGroupViewModel.LoadAdvancedFeature(projectCategory.MachineID, projectCategory.CategoryID);

                    if (DisplayUtility.ViewportSize == ViewportSize.Compact)
                    {
                        // Raised only after loading finishes.
                        AdvancedFeatureCategoryTapped?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        _advancedFeatureViewModel.IsProgressIndicatorVisible = false;
                        _advancedFeatureViewModel.LoadingCollectionEnabled = false;
                        categoryProjectDetailsView.IsVisible = false;
                        contentRow.IsVisible = true;
                    }
                }
            }
        }
    }
}
