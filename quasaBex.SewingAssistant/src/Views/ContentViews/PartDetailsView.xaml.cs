/*
 * Colours a carousel-style page indicator, giving each dot a visual state for the current, earlier
 * and later positions. On load, the Grid under each indicator is cached from IndicatorView's
 * visual tree. SetIndicatorStates reuses that list when its count matches IndicatorView.Count and
 * otherwise rebuilds it. Outside the Compact viewport, the view also subscribes to string
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls.Shapes;

using CommunityToolkit.Mvvm.Messaging;
using quasaBex.App.Shared.Utility;
using quasaBex.SewingAssistant.ViewModels;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class PartDetailsView : ContentView
{
    /// <summary>
    /// Grid i is treated as indicator i, so the visual tree's order must match indicator order.
    /// </summary>
    private List<Grid> indicatorGrids;

    public PartDetailsView()
    {
        InitializeComponent();

        if (DisplayUtility.ViewportSize != ViewportSize.Compact)
        {
            // WeakReferenceMessenger holds this recipient weakly, so the subscription alone does
            // not keep the view alive.
            WeakReferenceMessenger.Default.Register<string>(this, (recipient, message) =>
            {

            });
        }
    }

    private void IndicatorView_Loaded(object sender, EventArgs e)
    {
        indicatorGrids = IndicatorView.GetVisualTreeDescendants().OfType<Grid>().ToList();
    }

    private void SetIndicatorStates()
    {
        // Sich nicht auf GetVisualTreeDescendants verlassen
        if (indicatorGrids == null || indicatorGrids.Count == 0 || indicatorGrids.Count != IndicatorView.Count)
        {
            // Rebuilt when the list is null, empty or its count differs from IndicatorView.Count.
            indicatorGrids = IndicatorView.GetVisualTreeDescendants().OfType<Grid>().ToList();
        }

        if (indicatorGrids.Count > 0)
        {
            int currentPosition = IndicatorView.Position;

            // Set current indicator state
            VisualStateManager.GoToState(indicatorGrids[IndicatorView.Position], "Current");

            // Set visited indicator state 
            for (int i = 0; i < IndicatorView.Position; i++)
            {
                VisualStateManager.GoToState(indicatorGrids[i], "Visited");
            }

            // Set unvisited indicator state 
            for (int i = Math.Min(IndicatorView.Count, indicatorGrids.Count) - 1; i > IndicatorView.Position; i--)
            {
                VisualStateManager.GoToState(indicatorGrids[i], "Unvisited");
            }
        }
    }

    private void IconButton_Clicked(object sender, EventArgs e)
    {
    }
}
