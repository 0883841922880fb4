/*
 * Builds the popup layout in code, binding its labels, list and close commands by property name to
 * the BindingContext.
 */
using Cyvarix.Crafting.ViewModels;
using Mopups.Services;
using System.Runtime.Versioning;

namespace Cyvarix.Crafting.Views;

public partial class WhatsNewPopupPage : ContentPage
{
    public WhatsNewPopupPage()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        var backgroundTap = new TapGestureRecognizer();
        backgroundTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(WhatsNewViewModel.CloseWhatsNewPopupCommand));

        var versionLabel = new Label();
        versionLabel.SetBinding(Label.TextProperty, nameof(WhatsNewViewModel.VersionNo));

        var descriptionLabel = new Label();
        descriptionLabel.SetBinding(Label.TextProperty, nameof(WhatsNewViewModel.WhatsNewDescription));

        var featureList = new CollectionView();
        featureList.SetBinding(ItemsView.ItemsSourceProperty, nameof(WhatsNewViewModel.FeatureList));

        var closeButton = new Button();
        closeButton.SetBinding(Button.CommandProperty, nameof(WhatsNewViewModel.CloseWhatsNewPopupCommand));

        var panel = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            },
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        panel.Add(versionLabel, 0, 0);
        panel.Add(descriptionLabel, 0, 1);
        panel.Add(featureList, 0, 2);
        panel.Add(closeButton, 0, 3);

        var root = new Grid();
        root.GestureRecognizers.Add(backgroundTap);
        root.Add(panel);

        Content = root;
    }
}
