/*
 * Builds a placeholder page in code: a 200-unit spacer above a centred black label that greets
 * with the page's runtime type name.
 */
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Cyvarix.Crafting.Views;

public class CraftingRootPage : ContentPage
{

    #region Constructor methods

    public CraftingRootPage()
    {
        // GetType() returns the most derived type, so a subclass shows its own name.
        var stack = new VerticalStackLayout
        {
            new Grid { HeightRequest = 200 },
            new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Text = "Welcome to " + GetType().Name,
                TextColor = Colors.Black
            }
        };

        Content = stack;
    }

    #endregion
}
