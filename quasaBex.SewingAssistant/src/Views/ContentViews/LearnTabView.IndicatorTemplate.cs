/*
 * Builds, on each call, a fresh view tree for one page-indicator dot: a Grid holding a 4-by-4
 * circular Border whose colour, shape and width are driven by a "VisitedStates" visual state group
 * on the Grid. The group's setters reach the Border by name through a NameScope attached to the
 * Grid. The state names Visited, Unvisited and Current are therefore what whatever switches states
 * on the returned Grid must use.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace quasaBex.SewingAssistant.Views.ContentViews
{
    public partial class LearnTabView : Microsoft.Maui.Controls.ContentView
    {
        private sealed partial class IndicatorItemTemplate
        {
            /// <summary>
            /// Returns the Grid typed as object; nothing is cached, so every call yields
            /// independent elements.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var indicatorBorder = new Border
                {
                    StyleId = "indicatorBorder",
                    StrokeShape = new Microsoft.Maui.Controls.Shapes.Ellipse(),
                    HeightRequest = 4d,
                    WidthRequest = 4d
                };
                // Default fill before any state applies; as a dynamic resource it follows resource
                // changes at runtime.
                indicatorBorder.SetDynamicResource(VisualElement.BackgroundColorProperty, "TintGrey-3");

                var grid = new Grid();
                // TargetName setters resolve against the name scope of the element that owns the
                // state group, so the Border must be registered here under exactly the name the
                // setters use.
                var nameScope = new NameScope();
                NameScope.SetNameScope(grid, nameScope);
                ((INameScope)nameScope).RegisterName("indicatorBorder", indicatorBorder);

                var visitedStates = new VisualStateGroup { Name = "VisitedStates" };

                // Every state clears the Grid background to transparent so only the dot itself
                // shows colour.
                var visited = new VisualState { Name = "Visited" };
                visited.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = Colors.Transparent
                });
                visited.Setters.Add(new Setter
                {
                    TargetName = "indicatorBorder",
                    Property = VisualElement.BackgroundColorProperty,
                    Value = new DynamicResource("BgVisitedIndicatorItem")
                });
                visitedStates.States.Add(visited);

                var unvisited = new VisualState { Name = "Unvisited" };
                unvisited.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = Colors.Transparent
                });
                unvisited.Setters.Add(new Setter
                {
                    TargetName = "indicatorBorder",
                    Property = VisualElement.BackgroundColorProperty,
                    Value = new DynamicResource("BgUnvisitedIndicatorItem")
                });
                visitedStates.States.Add(unvisited);

                // Current stretches the dot into a bar 18 wide by 4 high with corner radius 4. The
                // other states set neither shape nor width, so leaving Current drops its setters
                // and the Border falls back to the 4-by-4 ellipse.
                var current = new VisualState { Name = "Current" };
                current.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = Colors.Transparent
                });
                current.Setters.Add(new Setter
                {
                    TargetName = "indicatorBorder",
                    Property = VisualElement.BackgroundColorProperty,
                    Value = new DynamicResource("BgActiveIndicatorItem")
                });
                current.Setters.Add(new Setter
                {
                    TargetName = "indicatorBorder",
                    Property = Border.StrokeShapeProperty,
                    Value = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = new CornerRadius(4d, 4d, 4d, 4d) }
                });
                current.Setters.Add(new Setter
                {
                    TargetName = "indicatorBorder",
                    Property = VisualElement.WidthRequestProperty,
                    Value = 18d
                });
                visitedStates.States.Add(current);

                // The group is attached to the Grid, not the Border, so states must be set on the
                // returned Grid.
                VisualStateManager.GetVisualStateGroups(grid).Add(visitedStates);

                grid.Children.Add(indicatorBorder);
                return grid;
            }
        }
    }
}
