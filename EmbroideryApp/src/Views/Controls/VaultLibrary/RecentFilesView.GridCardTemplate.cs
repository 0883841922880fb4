/*
 * Builds the data template for recent-file cards: each card is a five-row Grid bound to a
 * FileCardViewModel, showing a thumbnail, title, modified date, design symbol and selection
 * checkbox. Taps go to FileCardTapped, with the card's view model as parameter.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using EmbroideryApp.Constants;
using EmbroideryApp.Utilities;
using EmbroideryApp.ViewModels.VaultLibrary;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace EmbroideryApp.Views.Controls.VaultLibrary;

public partial class RecentFilesView : ContentView
{
    /// <summary>
    /// Taken from the default container, or built by ActivatorUtilities when it isn't registered.
    /// </summary>
    readonly BottomSheetService? _bottomSheet =
        ActivatorUtilities.GetServiceOrCreateInstance<BottomSheetService>(Ioc.Default);

    DataTemplate CreateFileCardTemplate() => new(() =>
    {
        // The star row gives the thumbnail whatever height the four auto-sized rows below leave.
        var card = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Star },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
            },
        };
        card.SetBinding(Element.ClassIdProperty, nameof(FileCardViewModel.ComparsionId));

        var tap = new TapGestureRecognizer();
        tap.Tapped += FileCardTapped;
        // "." binds the parameter to the whole binding context, so the handler receives the card's
        // FileCardViewModel.
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
        card.GestureRecognizers.Add(tap);

        var thumbnail = new Image();
        thumbnail.SetBinding(Image.SourceProperty, nameof(FileCardViewModel.ImageSourceOrURI));
        // Unsupported files get a disabled thumbnail.
        thumbnail.SetBinding(VisualElement.IsEnabledProperty, nameof(FileCardViewModel.IsSupported));

        var title = new Label();
        title.SetBinding(Label.TextProperty, nameof(FileCardViewModel.Title));

        var modified = new Label();
        modified.SetBinding(Label.TextProperty, nameof(FileCardViewModel.ModifiedDateAsText));

        var symbol = new Label();
        symbol.SetBinding(Label.TextProperty, nameof(FileCardViewModel.DesignSymbol));

        var selected = new CheckBox();
        selected.SetBinding(CheckBox.IsCheckedProperty, nameof(FileCardViewModel.IsSelected));

        // Added without coordinates, the thumbnail lands in row 0, column 0; the later Add calls
        // take column, then row.
        card.Children.Add(thumbnail);
        card.Add(title, 0, 1);
        card.Add(modified, 0, 2);
        card.Add(symbol, 0, 3);
        card.Add(selected, 0, 4);
        return card;
    });
}
