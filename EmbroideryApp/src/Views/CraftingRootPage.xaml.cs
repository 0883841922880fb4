/*
 * Builds a page showing a blank 200-unit-high grid above a centered black welcome label.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace EmbroideryApp.Views;


public class CraftingRootPage : ContentPage
{
    public CraftingRootPage()
    {


		Content = new VerticalStackLayout
		{
			Children=
			{
				new Grid()
				{
					HeightRequest = 200,
				},
				new Label {
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					Text = "Welcome to " + this.GetType().Name,
					TextColor = Colors.Black
				}

			}
		};
	}

}
