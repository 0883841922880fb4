/*
 * Builds the item template for an indicator strip, where each item is a grid holding a small round
 * border whose color and shape are driven by a "VisitedStates" visual state group. The grid gets
 * its own name scope so that state setters can reach the border by name. CreateIndicatorState
 * supplies the setters shared by every state, and the Current state adds a wider rounded shape.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using System.ComponentModel;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using quasaBex.App.Shared.Models;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.SewingAssistant.Extensions;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Views.ContentViews;
public partial class AdvancedFeatureCategoryView : ContentView
{
    private const string IndicatorBorderName = "indicatorBorder";


    internal static DataTemplate CreateIndicatorItemTemplate() => new DataTemplate(() =>
    {
        var grid = new Grid();
        // Each item needs its own scope, so the TargetName setters resolve to this item's border
        // and not to another item's border.
        var nameScope = new NameScope();
        NameScope.SetNameScope(grid, nameScope);

        var indicatorBorder = new Border
        {
            StyleId = IndicatorBorderName,
            StrokeShape = new Ellipse(),
            HeightRequest = 4d,
            WidthRequest = 4d
        };
        ((INameScope)nameScope).RegisterName(IndicatorBorderName, indicatorBorder);
        // This grey applies until one of the visual states sets its own color.
        indicatorBorder.SetDynamicResource(VisualElement.BackgroundColorProperty, "TintGrey-3");

        var visitedStates = new VisualStateGroup { Name = "VisitedStates" };
        visitedStates.States.Add(CreateIndicatorState("Visited", "BgVisitedIndicatorItem"));
        visitedStates.States.Add(CreateIndicatorState("Unvisited", "BgUnvisitedIndicatorItem"));

        // Current stretches the 4x4 dot to 18 wide with a corner radius of 4, which turns it into
        // a pill.
        var currentState = CreateIndicatorState("Current", "BgActiveIndicatorItem");
        currentState.Setters.Add(new Setter
        {
            TargetName = IndicatorBorderName,
            Property = Border.StrokeShapeProperty,
            Value = new RoundRectangle { CornerRadius = new CornerRadius(4d) }
        });
        currentState.Setters.Add(new Setter
        {
            TargetName = IndicatorBorderName,
            Property = VisualElement.WidthRequestProperty,
            Value = 18d
        });
        visitedStates.States.Add(currentState);

        // The group is attached to the grid, so a state change on the grid applies these setters
        // to the named border.
        VisualStateManager.GetVisualStateGroups(grid).Add(visitedStates);

        grid.Children.Add(indicatorBorder);
        return grid;
    });

    private static VisualState CreateIndicatorState(string name, string indicatorColorKey)
    {
        var state = new VisualState { Name = name };
        // With no TargetName, this setter acts on the grid itself and keeps its background
        // transparent.
        state.Setters.Add(new Setter
        {
            Property = VisualElement.BackgroundColorProperty,
            Value = Colors.Transparent
        });
        state.Setters.Add(new Setter
        {
            TargetName = IndicatorBorderName,
            Property = VisualElement.BackgroundColorProperty,
            Value = new DynamicResource(indicatorColorKey)
        });
        return state;
    }
}
