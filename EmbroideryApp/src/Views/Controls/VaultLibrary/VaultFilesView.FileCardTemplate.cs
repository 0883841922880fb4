/*
 * Builds the item template for the vault file list, turning each item into a FileCard whose image,
 * title, comparison id, support flag, modified date (text and value), design symbol and selection
 * state are bound by name to the item's FileCardViewModel. A tap on a card is handled by
 * FileCardTapped, with the card's own item passed along as the command parameter.
 */
using System.Runtime.CompilerServices;
using EmbroideryApp.Converters.Display;
using EmbroideryApp.Services;
using EmbroideryApp.ViewModels.VaultLibrary;
using EmbroideryApp.ViewModels;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Controls;
using quasaBex.App.Shared.Converters;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Hal;
using quasaBex.App.Shared.Hal.Pe;
using quasaBex.App.Shared.Models.DisplayModels;
using quasaBex.App.Shared.Services;
using Application = Microsoft.Maui.Controls.Application;
using Button = Microsoft.Maui.Controls.Button;
using Colors = Microsoft.Maui.Graphics.Colors;
using ElementConverter = EmbroideryApp.Converters.Display.ElementConverter;
using MenuFlyoutItem = Microsoft.Maui.Controls.MenuFlyoutItem;
using Path = System.IO.Path;
using Point = Microsoft.Maui.Graphics.Point;

namespace EmbroideryApp.Views.Controls.VaultLibrary;

public partial class VaultFilesView : ContentView
{
    private DataTemplate CreateFileCardTemplate()
    {
        // The factory runs again for every item the list realises, so each card gets its own
        // recognizer and Tapped subscription.
        return new DataTemplate(() =>
        {
            var fileCard = new FileCard
            {
                AutomationId = "automation_FileCard_Custom_vaultfilesview"
            };
            fileCard.SetBinding(FileCard.ImageSourceProperty, nameof(FileCardViewModel.ImageSourceOrURI));
            // Side margins of 4 add up to an 8-unit gap between neighbouring cards, matching the
            // 8-unit bottom gap.
            fileCard.Margin = new Thickness(4.0, 0.0, 4.0, 8.0);
            fileCard.SetBinding(FileCard.ComparsionIdProperty, nameof(FileCardViewModel.ComparsionId));
            fileCard.SetBinding(FileCard.TitleProperty, nameof(FileCardViewModel.Title));
            fileCard.SetBinding(FileCard.IsSupportedProperty, nameof(FileCardViewModel.IsSupported));
            // The link cursor is a fixed value, so it shows whether or not the file is supported.
            fileCard.SetValue(CursorBehavior.CursorProperty, CursorIcon.Link);
            fileCard.SetBinding(FileCard.ModifiedDateAsTextProperty, nameof(FileCardViewModel.ModifiedDateAsText));
            fileCard.SetBinding(FileCard.ModifiedDateProperty, nameof(FileCardViewModel.ModifiedDate));
            fileCard.SetBinding(FileCard.DesignSymbolProperty, nameof(FileCardViewModel.DesignSymbol));
            fileCard.SetBinding(FileCard.IsSelectedProperty, nameof(FileCardViewModel.IsSelected));

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += FileCardTapped;
            // The "." path binds the parameter to the whole binding context, so the tap handler
            // receives the tapped item's view model.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            fileCard.GestureRecognizers.Add(tapGestureRecognizer);

            return fileCard;
        });
    }
}
