using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views;

/// <summary>
/// Modal upsell for an accessory used often: the view model's title, image and texts, and its shop,
/// remind-me-later and close commands.
/// </summary>
public class AccessoryThresholdPopup : ContentPage
{
    public AccessoryThresholdPopup(AccessoryThresholdPopupViewModel viewModel)
    {
        BindingContext = viewModel;
        Shell.SetPresentationMode(this, PresentationMode.Modal);
        // Binds one property by path against the page's BindingContext and returns the view, so it
        // fits inside the Children initializer.
        View Bound(View view, BindableProperty property, string path) { view.SetBinding(property, path); return view; }
        // When textPath is given, its binding replaces the fixed text once the view model supplies
        // a value.
        Button Command(string command, string textPath = null, string text = null)
        {
            var button = new Button { Text = text };
            button.SetBinding(Button.CommandProperty, command);
            if (textPath != null)
                button.SetBinding(Button.TextProperty, textPath);
            return button;
        }
        // nameof yields only the member name, so each binding is a path resolved at runtime
        // against the view model.
        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Spacing = 12,
                Padding = 24,
                Children =
                {
                    Bound(new Label { FontAttributes = FontAttributes.Bold }, Label.TextProperty, nameof(viewModel.PageTitle)),
                    Bound(new Image { HeightRequest = 160 }, Image.SourceProperty, nameof(viewModel.Image)),
                    Bound(new Label(), Label.TextProperty, nameof(viewModel.Name)),
                    Bound(new Label(), Label.TextProperty, nameof(viewModel.Description)),
                    Bound(new Label(), Label.TextProperty, nameof(viewModel.Content)),
                    Command(nameof(viewModel.ShopForMatsCommand), nameof(viewModel.ButtonText)),
                    Command(nameof(viewModel.RemindMeLaterCommand), text: "Remind me later"),
                    Command(nameof(viewModel.ClosePopupCommand), text: "Close"),
                }
            }
        };
    }
}
