/*
 * Shows a centred welcome label with the page's type name beneath an empty spacer 200 units high.
 */
namespace quasaBex.PhotoStitch.Views;

public class PhotoStitchRootPage : ContentPage
{
    public PhotoStitchRootPage()
    {
        Content = new VerticalStackLayout
        {
            Children =
            {
                new Grid()
                {
                    HeightRequest = 200,
                },
                new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Text=$"Welcome to {this.GetType().Name}",
                    TextColor= Colors.Black
                },
            }
        };
    }
}
