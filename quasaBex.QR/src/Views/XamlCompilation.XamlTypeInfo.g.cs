using Cyvarix.Crafting.CustomControls;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using quasaBex.QR.ViewModels;

namespace quasaBex.QR.Views
{
	public partial class QRPage : ContentPage
	{
		private void InitializeComponent()
		{
			var forwardToolbarItem = new ToolbarItem { Text = "Next" };
			forwardToolbarItem.SetBinding(MenuItem.CommandProperty, nameof(QRPageViewModel.ForwardToEmbroideryButton));
			ToolbarItems.Add(forwardToolbarItem);

			var backButtonBehavior = new BackButtonBehavior();
			backButtonBehavior.SetBinding(BackButtonBehavior.CommandProperty, nameof(QRPageViewModel.GoBackCommand));
			Shell.SetBackButtonBehavior(this, backButtonBehavior);

			var optionSelector = new CollectionView { SelectionMode = SelectionMode.Single };
			optionSelector.SetBinding(SelectableItemsView.SelectedItemProperty, nameof(QRPageViewModel.SelectedItem));
			optionSelector.SetBinding(ItemsView.ItemsSourceProperty, nameof(QRPageViewModel.Options));

			var websiteAddress = CreateEntry(nameof(QRPageViewModel.WebsiteAddress));
			var emailAddress = CreateEntry(nameof(QRPageViewModel.EmailAddress));
			var instagramUsername = CreateEntry(nameof(QRPageViewModel.InstagramUsername));

			FirstName = CreateEntry(nameof(QRPageViewModel.FirstName));
			SecondName = CreateEntry(nameof(QRPageViewModel.SecondName));
			PhoneNumber = CreateEntry(nameof(QRPageViewModel.PhoneNumber));
			Company = CreateEntry(nameof(QRPageViewModel.Company));
			EmailVCard = CreateEntry(nameof(QRPageViewModel.EmailVCard));
			WebsiteVCard = CreateEntry(nameof(QRPageViewModel.WebsiteVCard));

			var textString = CreateEntry(nameof(QRPageViewModel.TextString));

			var qrImage = new Image();
			qrImage.SetBinding(Image.SourceProperty, nameof(QRPageViewModel.QRBitmapAsImageSource));

			var forwardButton = new Button { Text = "Next" };
			forwardButton.SetBinding(Button.CommandProperty, nameof(QRPageViewModel.ForwardToEmbroideryButton));

			Content = new ScrollView
			{
				Content = new VerticalStackLayout
				{
					Children =
					{
						optionSelector,
						websiteAddress,
						emailAddress,
						instagramUsername,
						FirstName,
						SecondName,
						PhoneNumber,
						Company,
						EmailVCard,
						WebsiteVCard,
						textString,
						qrImage,
						forwardButton
					}
				}
			};
		}

		private static BorderlessEntry CreateEntry(string path)
		{
			var entry = new BorderlessEntry();
			entry.SetBinding(Entry.TextProperty, path);
			return entry;
		}
	}

	/// <summary>
	/// QR Root Page Component
	/// </summary>
	public class QRRootPage : ContentPage
	{
		/// <summary>
		/// Constructor for the QRRootPage
		/// </summary>
		public QRRootPage()
		{
			Content = new VerticalStackLayout
			{
				Children = {
					new Grid
					{
						HeightRequest=200
					},
					new Label
					{
						HorizontalOptions = LayoutOptions.Center,
						VerticalOptions = LayoutOptions.Center,
						Text = $"Welcome to {GetType().Name}",
						TextColor=Colors.Black
					}
				}
			};
		}
	}
}
