/*
 * Builds the visual for one page-indicator item: a Grid holding a small Border dot, restyled by
 * three visual states. Visited, Unvisited and Current each keep the grid's background transparent
 * and recolor the dot from a theme resource. Current also stretches the dot into a wider rounded
 * bar. Both template properties share this single loader.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using quasaBex.SewingAssistant.Extensions;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Resources.Values;
using quasaBex.SewingAssistant.ViewModels;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class CMProjectCategoryView : ContentView
{
    /// <summary>
    /// The getter is expression-bodied, so each read returns a new DataTemplate; the horizontal and
    /// vertical templates come out identical.
    /// </summary>
    private DataTemplate DataTemplateHorizontal => new DataTemplate(LoadDataTemplate);
    private DataTemplate DataTemplateVertical => new DataTemplate(LoadDataTemplate);
    private object LoadDataTemplate()
    {
        Grid grid = new Grid();
        // Setters with a TargetName look up "indicatorBorder" through this name scope, so the
        // border must be registered here for them to reach it.
        NameScope nameScope = new NameScope();
        NameScope.SetNameScope(grid, nameScope);

        Border borderIndicator = new Border();
        ((INameScope)nameScope).RegisterName("indicatorBorder", borderIndicator);
        borderIndicator.StyleId = "indicatorBorder";

        VisualStateGroup visualStateGroup = new();
        visualStateGroup.Name = "VisitedStates";

        VisualState visitedState = new();
        visitedState.Name = "Visited";
        // A setter without a TargetName applies to the grid itself.
        visitedState.Setters.Add(new Setter()
        {
            Property = BackgroundColorProperty,
            Value = Colors.Transparent,
        });
        visitedState.Setters.Add(new Setter()
        {
            TargetName = "indicatorBorder",
            Property = BackgroundColorProperty,
            Value = new DynamicResource("BgVisitedIndicatorItem"),
        });

        VisualState unvisitedState = new();
        unvisitedState.Name = "Unvisited";
        unvisitedState.Setters.Add(new Setter()
        {
            Property = BackgroundColorProperty,
            Value = Colors.Transparent,
        });
        unvisitedState.Setters.Add(new Setter()
        {
            TargetName = "indicatorBorder",
            Property = BackgroundColorProperty,
            Value = new DynamicResource("BgUnvisitedIndicatorItem"),
        });

        VisualState currentState = new();
        currentState.Name = "Current";
        currentState.Setters.Add(new Setter()
        {
            Property = BackgroundColorProperty,
            Value = Colors.Transparent,
        });
        currentState.Setters.Add(new Setter()
        {
            TargetName = "indicatorBorder",
            Property = BackgroundColorProperty,
            Value = new DynamicResource("BgActiveIndicatorItem"),
        });
        // Only Current changes size and shape: the 4x4 ellipse becomes an 18x4 bar with 4-unit
        // corner radii. Height stays at the base 4.
        currentState.Setters.Add(new Setter()
        {
            Property = Border.StrokeShapeProperty,
            Value = new RoundRectangle()
            {
                CornerRadius = new CornerRadius(4d, 4d, 4d, 4d),
            },
            TargetName = "indicatorBorder",
        });
        currentState.Setters.Add(new Setter()
        {
            Property = VisualElement.WidthRequestProperty,
            Value = 18d,
            TargetName = "indicatorBorder",
        });

        visualStateGroup.States.Add(visitedState);
        visualStateGroup.States.Add(unvisitedState);
        visualStateGroup.States.Add(currentState);

        // The group is attached to the grid, whose state is the one switched; targeted setters
        // reach the child border by name.
        VisualStateManager.GetVisualStateGroups(grid)
            .Add(visualStateGroup);

        // These base values show when no state setter overrides them: a 4x4 grey circle.
        borderIndicator.StrokeShape = new Ellipse();
        borderIndicator.HeightRequest = 4d;
        borderIndicator.WidthRequest = 4d;
        // The dynamic resource means a theme change recolors the dot without rebuilding the
        // template.
        borderIndicator.SetDynamicResource(BackgroundColorProperty, "TintGrey-3");

        grid.Children.Add(borderIndicator);

        return grid;
    }
}
