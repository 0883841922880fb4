using Cyvarix.Crafting.Models.Library;
using Cyvarix.Crafting.Repositories.FileDatabaseRepository;
using Cyvarix.Crafting.ViewModels.Controls;
using Cyvarix.Crafting.ViewModels.Controls.Vault_Library;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Services;
using System.Collections.ObjectModel;

namespace Cyvarix.Crafting.Views.Controls.VaultLibrary;

public partial class LibraryFilesView : ContentView
{
    public LibraryFilesView()
    {
    }

    private DataTemplate CreateFileCardTemplate( )
    {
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
            // The card's own model is passed as the command parameter.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            fileCard.GestureRecognizers.Add(tapGesture);

            return fileCard;
        });
    }

    private async void FileCardTapped(object sender, TappedEventArgs e)
    {
        if(sender is LibraryFileCard fileCard && BindingContext is ModuleLibraryFilesViewModel viewModel && fileCard.BindingContext is LibraryFileModel model)
        {
            fileCard.IsSelected = !fileCard.IsSelected;

            LibraryFileModel[] selectedItems = viewModel.items.Where(x => x.IsSelected).ToArray( );

            // Fewer than two selected cards means there is nothing to compare yet; the toggle
            // alone stands.
            if(selectedItems == null || selectedItems.Length < 2)
            {
                return;
            }

            // With three or more cards selected, the tapped card is deselected again if any of
            // them differs in ComparsionId from the first.
            if(selectedItems.Length > 2 && selectedItems.Skip(1).Any(x => x.ComparsionId != selectedItems[0].ComparsionId))
            {
                fileCard.IsSelected = false;
                return;
            }

            // When the tapped card has just been selected and matches the first selected item's
            // comparison, it is deselected and nothing is loaded.
            if(fileCard.IsSelected && selectedItems.Length is 2 && fileCard.ComparsionId == selectedItems[0].ComparsionId)
            {
                fileCard.IsSelected = false;
                return;
            }

            // A null ComparsionId is passed on as an empty string.
            List<SewingPattern> filesAsPattern = await SqliteRepository.GetPatternTilesFromComparsion(selectedItems[0].ComparsionId ?? "");
            List<ObservableCollection<PatternTile>> tilesCollection = new( );

            // Cleared before the loop so the carousel holds labels only for this selection.
            viewModel.CarouselRepresentativeForSelected.Clear( );

            foreach(SewingPattern file in filesAsPattern)
            {
                // SingleOrDefault throws if two selected items share a URI, so each selected file
                // is expected to be listed once.
                if(selectedItems.SingleOrDefault(x => x.URI == file.SourceFileURI) is LibraryFileModel source)
                {
                    // Cycles StateVariable through 1 to 4, so a value of 4 becomes 1 and a value
                    // of 2 becomes 3; tiles and carousel entries from this source share that
                    // number.
                    source.StateVariable = source.StateVariable < 4 ? source.StateVariable += 1 : source.StateVariable = 1 ;

                    viewModel.CarouselRepresentativeForSelected.Add(new( )
                    {
                        Title = source.Title,
                        PostitionIndex = source.StateVariable
                    });

                    file.Tiles.ForEach(tile => tile.DistanceIndex = source.StateVariable);
                    tilesCollection.Add([.. file.Tiles]);
                }
            }

            viewModel.MergedTem ??= new( );
            await viewModel.MergeTiles(tilesCollection);
        }
    }
}
