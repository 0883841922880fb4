/*
 * Routes a tap on a recent-file card to the edit tap handler, after converting the card's view
 * model to an IFileCard.
 */
namespace EmbroideryApp.Views.Controls.VaultLibrary;

public partial class RecentFilesView : ContentView
{
	#region Fields
	#endregion

	#region Methods
	private async void FileCardTapped(object? sender, TappedEventArgs e)
	{
		// The tap parameter carries the card's view model; `as` yields null for any other type.
		var fileCardViewModel = e.Parameter as ViewModels.VaultLibrary.FileCardViewModel;
		Logic.Actions.File.FileTapActionHandler.HandleTapForEditAsync(FileCardHelper.MapFileCardViewModelToIFileCard(fileCardViewModel));
	}
	#endregion
}
