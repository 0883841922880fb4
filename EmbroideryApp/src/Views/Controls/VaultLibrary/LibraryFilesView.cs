/*
 * Builds the item template for the file list, where each card binds its image, title, ComparsionId
 * and selection state to a LibraryFileModel and sends taps to FileCardTapped.
 */
using EmbroideryApp.Models.Library;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;

namespace EmbroideryApp.Views.Controls.VaultLibrary;

public partial class LibraryFilesView : ContentView
{
	private DataTemplate CreateFileCardTemplate()
	{
		// The factory runs once for each card it creates, so every card gets its own tap
		// recognizer and handler subscription.
		return new DataTemplate(() =>
		{
			var card = new LibraryFileCard();
			card.SetBinding(LibraryFileCard.ImageSourceProperty, nameof(LibraryFileModel.ImageSourceOrURI));
			card.Margin = new Thickness(4, 0, 4, 8);
			card.SetBinding(LibraryFileCard.TitleProperty, nameof(LibraryFileModel.Title));
			card.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
			card.SetBinding(LibraryFileCard.ComparsionIdProperty, nameof(LibraryFileModel.ComparsionId));
			card.SetBinding(LibraryFileCard.IsSelectedProperty, nameof(LibraryFileModel.IsSelected));
			card.AutomationId = "automation_LibraryFileCard_libraryfilesview";

			var tap = new TapGestureRecognizer();
			tap.Tapped += FileCardTapped;
			// Binding "." makes the card's whole bound LibraryFileModel the tap's command
			// parameter.
			tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
			card.GestureRecognizers.Add(tap);

			return card;
		});
	}
}
