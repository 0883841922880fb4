using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.HelpView.ViewModels;
using Mopups.PreBaked.Interfaces;
using Mopups.Pages;
using System.Text.RegularExpressions;

namespace quasaBex.App.Shared.HelpView.Views.Modals
{
	public partial class QuickHelpPopup : IGenericViewModel<QuickHelpPopupViewModel>
	{
		public QuickHelpPopup()
		{
			InitializeComponent();
		}

		public QuickHelpPopupViewModel ViewModel
		{
			get => BindingContext as QuickHelpPopupViewModel;
			set => BindingContext = value;
		}
		void IGenericViewModel<QuickHelpPopupViewModel>.SetViewModel( QuickHelpPopupViewModel viewModel ) => BindingContext = viewModel;
		QuickHelpPopupViewModel IGenericViewModel<QuickHelpPopupViewModel>.GetViewModel() => BindingContext as QuickHelpPopupViewModel;


		/// <summary>
		/// Portrait 400x800 gives 240 wide by 400 tall, though the XAML minimum width of 300 still
		/// applies; landscape 1000x600 gives 500x360.
		/// </summary>
		protected override void OnSizeAllocated( double width , double height )
		{
			base.OnSizeAllocated( width , height );

			var widthDesiredRatio = 0.5;
			var heightDesiredRatio = 0.6;

			// Adjust the size of the popup based on orientation
			if( width < height )
			{
				heightDesiredRatio = 0.5;
				widthDesiredRatio = 0.6;
			}

			mainFrame.HeightRequest = height * heightDesiredRatio;
			mainFrame.WidthRequest = width * widthDesiredRatio;
		}

		/// <summary>
		/// URLs not starting with "https" are neither cancelled nor sent to the browser.
		/// </summary>
		private void webLinkSource_Navigating( object sender , WebNavigatingEventArgs e )
		{
			// Check if the link is the subpage link
			if( e.Url.StartsWith( "https" ) )
			{
				// Regex for site urls with a single host part and an optional trailing /
				var match = Regex.Match( e.Url , @"https://([^/.]+)/?$" );

				// matches valid app subdomain urls and does not contain any other dots, so any invalid domains like project.wikipedia.org will skip this block
				if( match.Success && !match.Groups[1].Value.Contains( "." ) )
				{
					var moduleToNavigateTo = match.Groups[1].Value;

					if( !string.IsNullOrEmpty( moduleToNavigateTo ) )
					{
						ViewModel.LoadHelpHtmlContent( moduleToNavigateTo );
					}
				}
				else
				{
					// Cancel the navigation to prevent the default browser behavior
					e.Cancel = true;

					// Open the URL in the default browser
					Launcher.OpenAsync( e.Url );
				}
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Registering the same recipient twice for string messages throws, and OnAppearing can
			// run more than once, so the empty catch keeps the first handler.
			try
			{
				// Register the AppResumed message
				WeakReferenceMessenger.Default.Register<string>( this , ( recipient , message ) =>
				{
					// Every string sent on the default messenger reaches this handler; only
					// "AppResumed" reloads.
					if( message == "AppResumed" )
					{
						// Reload the web page
						if( webLinkSource.Source is HtmlWebViewSource currentSource && currentSource.Html != null )
						{
							// Reset the html string to force the system to update the html content
							currentSource.Html = null;
							currentSource.Html = ViewModel.WebViewSource;
						}
					}
				} );
			}
			catch
			{
				// do not register if there's an exception or duplicate
			}
		}

		/// <summary>
		/// Pairs with the registration in OnAppearing so a closed popup stops receiving resume
		/// messages.
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			// Get called when user closes the popup
			WeakReferenceMessenger.Default.Unregister<string>( this );
		}
	}
}
