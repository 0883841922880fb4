/*
 * Builds a placeholder page: a 200-unit spacer above a centered black label reading "Welcome to "
 * plus the runtime type name, so a subclass shows its own name.
 */
using Microsoft.Maui.Graphics;

namespace quasaBex.DesignPlacement.Views;

public class DesignPlacementRootPage : ContentPage
{
	public DesignPlacementRootPage() => Content = new VerticalStackLayout {
		new Grid {
			HeightRequest = 200
		},
		new Label {
			HorizontalOptions = LayoutOptions.Center,
			VerticalOptions = LayoutOptions.Center,
			Text = "Welcome to " + GetType().Name,
			TextColor = Colors.Black
		}
	};
}
