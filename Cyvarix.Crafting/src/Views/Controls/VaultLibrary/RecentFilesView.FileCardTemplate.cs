/*
 * Builds the item template for the recent-files list: each generated FileCard binds its image,
 * title, date, selection, support and symbol to a FileCardViewModel, and a tap recognizer sends
 * taps to FileCardTapped with the item itself as the command parameter.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;

using Cyvarix.Crafting.ViewModels.VaultLibrary;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;

namespace Cyvarix.Crafting.Views.Controls.VaultLibrary;

public partial class RecentFilesView : ContentView
{
	private DataTemplate CreateFileCardTemplate()
	{
		// The factory runs once per generated item, so every card gets its own bindings and its
		// own tap recognizer.
		return new DataTemplate(() =>
		{
			var fileCard = new FileCard();
			var tapGestureRecognizer = new TapGestureRecognizer();

			fileCard.SetValue(Element.AutomationIdProperty, "automation_FileCard_uc_recentfilesview");
			fileCard.SetBinding(FileCard.ImageSourceProperty, nameof(FileCardViewModel.ImageSourceOrURI));
			fileCard.SetValue(View.MarginProperty, new Thickness(4d));
			fileCard.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
			fileCard.SetBinding(FileCard.ComparsionIdProperty, nameof(FileCardViewModel.ComparsionId));
			fileCard.SetBinding(FileCard.TitleProperty, nameof(FileCardViewModel.Title));
			fileCard.SetBinding(FileCard.ModifiedDateAsTextProperty, nameof(FileCardViewModel.ModifiedDateAsText));
			fileCard.SetBinding(FileCard.IsSelectedProperty, nameof(FileCardViewModel.IsSelected));
			fileCard.SetBinding(FileCard.IsSupportedProperty, nameof(FileCardViewModel.IsSupported));
			fileCard.SetBinding(FileCard.DesignSymbolProperty, nameof(FileCardViewModel.DesignSymbol));

			tapGestureRecognizer.Tapped += FileCardTapped;
			// The "." path binds to the whole binding context, so the parameter is that card's
			// view model rather than one property.
			tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
			fileCard.GestureRecognizers.Add(tapGestureRecognizer);

			return fileCard;
		});
	}
}
