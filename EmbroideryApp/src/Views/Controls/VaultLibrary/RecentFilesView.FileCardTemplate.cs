using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;

namespace EmbroideryApp.Views.Controls.VaultLibrary;

public partial class RecentFilesView : ContentView
{
	#region Fields
	#endregion

	#region Inititalization
	public RecentFilesView()
	{
		InitializeComponent();
	}
	#endregion

	#region Methods
	private DataTemplate CreateFileCardTemplate()
	{
		// The factory runs once per realized item, so each card gets its own tap recognizer and
		// bindings resolve against that item's view model.
		return new DataTemplate(() =>
		{
			var fileCard = new FileCard
			{
				AutomationId = "automation_FileCard_uc_recentfilesview",
				Margin = new Thickness(4)
			};
			fileCard.SetBinding(FileCard.ImageSourceProperty, nameof(ViewModels.VaultLibrary.FileCardViewModel.ImageSourceOrURI));
			fileCard.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
			fileCard.SetBinding(FileCard.ComparsionIdProperty, nameof(ViewModels.VaultLibrary.FileCardViewModel.ComparsionId));
			fileCard.SetBinding(FileCard.TitleProperty, nameof(ViewModels.VaultLibrary.FileCardViewModel.Title));
			fileCard.SetBinding(FileCard.ModifiedDateAsTextProperty, nameof(ViewModels.VaultLibrary.FileCardViewModel.ModifiedDateAsText));
			fileCard.SetBinding(FileCard.IsSelectedProperty, nameof(ViewModels.VaultLibrary.FileCardViewModel.IsSelected));
			fileCard.SetBinding(FileCard.IsSupportedProperty, nameof(ViewModels.VaultLibrary.FileCardViewModel.IsSupported));
			fileCard.SetBinding(FileCard.DesignSymbolProperty, nameof(ViewModels.VaultLibrary.FileCardViewModel.DesignSymbol));

			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += FileCardTapped;
			// Binding the parameter to "." passes the card's whole binding context, which is
			// expected to be a FileCardViewModel, so the tap handler receives the tapped item
			// itself.
			tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
			fileCard.GestureRecognizers.Add(tapGestureRecognizer);

			return fileCard;
		});
	}

	private async void FileCardTapped(object? sender, TappedEventArgs e)
	{
		// The "as" cast yields null when the parameter is not a FileCardViewModel, and that null
		// is passed straight on to the mapper.
		var fileCardViewModel = e.Parameter as ViewModels.VaultLibrary.FileCardViewModel;
		Logic.Actions.File.FileTapActionHandler.HandleTapForEditAsync(FileCardHelper.MapFileCardViewModelToIFileCard(fileCardViewModel));
	}
	#endregion
}
