/*
 * Builds a page in code that stacks an empty 200-unit grid above a centered black welcome label.
 */
using quasaBex.Monitor.ViewModels;

namespace quasaBex.Monitor.Views;

public partial class MonitorPage : ContentPage
{
}

public class MonitorRootPage : ContentPage
{
    public MonitorRootPage()
    {
        // GetType() returns the runtime type, so a subclass's label shows the subclass name.
        var label = new Label
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Text = $"Welcome to {GetType().Name}",
            TextColor = Colors.Black
        };

        var grid = new Grid
        {
            HeightRequest = 200
        };

        Content = new VerticalStackLayout
        {
            Children =
            {
                grid,
                label
            } 
        };
    }
}
