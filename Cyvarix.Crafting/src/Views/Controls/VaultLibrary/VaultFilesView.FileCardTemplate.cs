/*
 * Builds the item template for the vault file list: each item gets a FileCard whose properties
 * bind by name to its FileCardViewModel, plus a hand cursor and a tap recognizer that hands the
 * item to FileCardTapped.
 */
using Cyvarix.Crafting.ViewModels.VaultLibrary;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;

namespace Cyvarix.Crafting.Views.Controls.VaultLibrary;

public partial class VaultFilesView : ContentView
{
    private DataTemplate CreateFileCardTemplate()
    {
        // The factory runs each time a card is created, so every card gets its own bindings and
        // gesture recognizer.
        return new DataTemplate(() =>
        {
            // Thickness order is left, top, right, bottom, giving 4 on each side and 8 below.
            var fileCard = new FileCard
            {
                AutomationId = "automation_FileCard_Custom_vaultfilesview",
                Margin = new Thickness(4, 0, 4, 8)
            };

            fileCard.SetBinding(FileCard.ImageSourceProperty, nameof(FileCardViewModel.ImageSourceOrURI));
            fileCard.SetBinding(FileCard.ComparsionIdProperty, nameof(FileCardViewModel.ComparsionId));
            fileCard.SetBinding(FileCard.TitleProperty, nameof(FileCardViewModel.Title));
            fileCard.SetBinding(FileCard.IsSupportedProperty, nameof(FileCardViewModel.IsSupported));
            // The cursor is set directly rather than bound, so it is the same for every card.
            fileCard.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
            fileCard.SetBinding(FileCard.ModifiedDateAsTextProperty, nameof(FileCardViewModel.ModifiedDateAsText));
            fileCard.SetBinding(FileCard.ModifiedDateProperty, nameof(FileCardViewModel.ModifiedDate));
            fileCard.SetBinding(FileCard.DesignSymbolProperty, nameof(FileCardViewModel.DesignSymbol));
            fileCard.SetBinding(FileCard.IsSelectedProperty, nameof(FileCardViewModel.IsSelected));

            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += FileCardTapped;
            // The path "." passes the card's whole BindingContext, the item view model, as the tap
            // parameter.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            fileCard.GestureRecognizers.Add(tapGesture);

            return fileCard;
        });
    }

}
