/*
 * Builds the item template for the library file list, turning each LibraryFileModel into a
 * LibraryFileCard whose image, title, comparison id and selection state follow the model through
 * bindings, with a hand cursor and a tap gesture wired to FileCardTapped.
 */
using Cyvarix.Crafting.Models.Library;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Services;
using System.Collections.ObjectModel;

namespace Cyvarix.Crafting.Views.Controls.VaultLibrary;

public partial class LibraryFilesView : ContentView
{
    private DataTemplate CreateFileCardTemplate( )
    {
        // The factory runs once per created item, so every card gets its own bindings and gesture
        // recognizer.
        return new DataTemplate(( ) =>
        {
            LibraryFileCard fileCard = new( )
            {
                Margin = new Thickness(4, 0, 4, 8),
                AutomationId = "automation_LibraryFileCard_libraryfilesview"
            };

            fileCard.SetBinding(LibraryFileCard.ImageSourceProperty, new Binding(nameof(LibraryFileModel.ImageSourceOrURI)));
            fileCard.SetBinding(LibraryFileCard.TitleProperty, new Binding(nameof(LibraryFileModel.Title)));
            fileCard.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
            fileCard.SetBinding(LibraryFileCard.ComparsionIdProperty, new Binding(nameof(LibraryFileModel.ComparsionId)));
            fileCard.SetBinding(LibraryFileCard.IsSelectedProperty, new Binding(nameof(LibraryFileModel.IsSelected)));

            TapGestureRecognizer tapGesture = new( );
            tapGesture.Tapped += FileCardTapped;
            // Binding to "." makes the command parameter the card's own bound model item.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            fileCard.GestureRecognizers.Add(tapGesture);

            return fileCard;
        });
    }

}
