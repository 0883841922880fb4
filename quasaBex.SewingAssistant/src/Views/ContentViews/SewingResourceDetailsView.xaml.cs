/*
 * Gives the indicator grids of an IndicatorView visual states by position: the current one is
 * "Current", earlier ones "Visited" and later ones "Unvisited". The grids come from the view's
 * visual tree and are cached, then gathered again when the cache holds fewer than the indicator
 * count. Styling runs on load, on a button click and on a "SewingResourceTapped" string message.
 */
using quasaBex.SewingAssistant.Converters;
using quasaBex.App.Shared.Extensions;
using quasaBex.App.Shared.Models;
using Microsoft.Maui.Controls;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Shapes;
using System.CodeDom.Compiler;

namespace quasaBex.SewingAssistant.Views.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SewingResourceDetilsView : ContentView
    {
        List<Grid> indicatorGrids;
        public SewingResourceDetilsView()
        {
            InitializeComponent();

            // Every string message reaches this handler, so only the exact text triggers a
            // restyle.
            WeakReferenceMessenger.Default.Register<string>(this, (recipient, message) =>
            {
                if (message == "SewingResourceTapped")
                {
                    SetIndicatorStates();
                }
            });
        }
        private void IndicatorView_Loaded(object sender, EventArgs e)
        {
            indicatorGrids = IndicatorView.GetVisualTreeDescendants().OfType<Grid>().ToList();
            SetIndicatorStates();
        }

        private void SetIndicatorStates()
        {
            // Gathers the grids again when the cache is missing or smaller than the indicator
            // count.
            if (indicatorGrids == null || indicatorGrids.Count == 0 || indicatorGrids.Count < IndicatorView.Count)
            {
                indicatorGrids = IndicatorView.GetVisualTreeDescendants().OfType<Grid>().ToList();
            }

            // Ensures every index from zero to Count minus one exists before indexing.
            if (indicatorGrids.Count > 0 && indicatorGrids.Count >= IndicatorView.Count)
            {
                int currentPosition = IndicatorView.Position;

                VisualStateManager.GoToState(indicatorGrids[IndicatorView.Position], "Current");

                for (int i = 0; i < currentPosition; i++)
                {
                    VisualStateManager.GoToState(indicatorGrids[i], "Visited");
                }

                // With Count 4 and Position 1, grid 1 is Current, grid 0 Visited, and grids 3 and
                // 2 Unvisited.
                for (int i = IndicatorView.Count - 1; i > currentPosition; i--)
                {
                    VisualStateManager.GoToState(indicatorGrids[i], "Unvisited");
                }
            }
        }

        private void IconButton_Clicked(object sender, EventArgs e)
        {
            SetIndicatorStates();
        }
    }
}
