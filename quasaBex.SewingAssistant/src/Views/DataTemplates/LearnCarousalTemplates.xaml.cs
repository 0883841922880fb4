/*
 * Code-behind handlers for a carousel's data templates. Each cell is a Grid that holds a
 * MediaElement next to sibling views named "thumbnail", "loadingIndicator", "NoInternetConnection"
 * and "button". The handlers switch those siblings between three looks: loading (thumbnail and a
 * running spinner), playing (video visible) and offline (only the no-connection label). The media
 * handlers reach the siblings through the element's parent Grid and run their changes on the main
 * thread. Named views that are not found are skipped.
 */
using CommunityToolkit.Maui.Views;
using quasaBex.App.Shared.ViewModels;

namespace quasaBex.SewingAssistant.Views.DataTemplates;

public partial class LearnCarousalTemplates : ResourceDictionary
{
	/// <summary>
	/// Starts playback as soon as the element is loaded. The cast happens inside the dispatched
	/// lambda, so a sender that is not a MediaElement does nothing.
	/// </summary>
	private void mediaElement_Loaded(object sender, EventArgs e)
	{
		MainThread.BeginInvokeOnMainThread(() =>
		{
			var mediaElement = sender as MediaElement;
			if (mediaElement != null)
			{
				mediaElement.Play();
			}
		});
	}

	/// <summary>
	/// Stops playback and puts the cell back into the same loading look that MediaOpened sets, so a
	/// reloaded cell starts out looking as it does before playback.
	/// </summary>
	private void mediaElement_Unloaded(object sender, EventArgs e)
	{
		MainThread.BeginInvokeOnMainThread(() =>
		{
			var mediaElement = sender as MediaElement;
			if (mediaElement != null)
			{
				mediaElement.Stop();

				// Siblings are found only when the element's direct parent is a Grid; otherwise no
				// visibility changes.
				if (mediaElement.Parent is Grid parentGrid)
				{
					var thumbnail = parentGrid.FindByName<Image>("thumbnail");
					// The video is hidden only when a thumbnail was found, because both changes
					// share this one check.
					if (thumbnail != null) { thumbnail.IsVisible = true; mediaElement.IsVisible = false; }

					var loadingIndicator = parentGrid.FindByName<ActivityIndicator>("loadingIndicator");
					if (loadingIndicator is not null) { loadingIndicator.IsRunning = true; loadingIndicator.IsVisible = true; }

					var lblNoInternetConnection = parentGrid.FindByName<Label>("NoInternetConnection");
					if (lblNoInternetConnection != null) { lblNoInternetConnection.IsVisible = false; }
				}
			}
		});
	}

	private void mediaElement_StateChanged(object sender, CommunityToolkit.Maui.Core.Primitives.MediaStateChangedEventArgs e)
	{
		// On Playing, the thumbnail is swapped for the video and the spinner is stopped and
		// hidden.
		if (e.NewState is CommunityToolkit.Maui.Core.Primitives.MediaElementState.Playing)
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				var mediaElement = sender as MediaElement;
				if (mediaElement != null)
				{
					if (mediaElement.Parent is Grid parentGrid)
					{
						var thumbnail = parentGrid.FindByName<Image>("thumbnail");
						if (thumbnail != null) { thumbnail.IsVisible = false; mediaElement.IsVisible = true; }

						var loadingIndicator = parentGrid.FindByName<ActivityIndicator>("loadingIndicator");
						if (loadingIndicator is not null) { loadingIndicator.IsRunning = false; loadingIndicator.IsVisible = false; }

						var lblNoInternetConnection = parentGrid.FindByName<Label>("NoInternetConnection");
						if (lblNoInternetConnection != null) { lblNoInternetConnection.IsVisible = false; }
					}
				}
			});
		}
		else if (e.NewState is CommunityToolkit.Maui.Core.Primitives.MediaElementState.Failed or CommunityToolkit.Maui.Core.Primitives.MediaElementState.Stopped)
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				// Failed or Stopped changes the views only when the device lacks internet access.
				// With a connection, a stop or failure leaves every view as it is.
				if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
				{
					var mediaElement = sender as MediaElement;
					if (mediaElement != null)
					{
						if (mediaElement.Parent is Grid parentGrid)
						{
							var thumbnail = parentGrid.FindByName<Image>("thumbnail");
							if (thumbnail != null) { thumbnail.IsVisible = false; mediaElement.IsVisible = false; }

							var loadingIndicator = parentGrid.FindByName<ActivityIndicator>("loadingIndicator");
							if (loadingIndicator is not null) { loadingIndicator.IsRunning = false; loadingIndicator.IsVisible = false; }

							var lblNoInternetConnection = parentGrid.FindByName<Label>("NoInternetConnection");
							if (lblNoInternetConnection != null) { lblNoInternetConnection.IsVisible = true; }
						}
					}
				}
			});
		}
	}

	/// <summary>
	/// Shows the loading look again. The thumbnail and spinner stay up until the Playing branch of
	/// mediaElement_StateChanged hides them.
	/// </summary>
	private void mediaElement_MediaOpened(object sender, EventArgs e)
	{
		MainThread.BeginInvokeOnMainThread(() =>
		{
			var mediaElement = sender as MediaElement;
			if (mediaElement != null)
			{
				if (mediaElement.Parent is Grid parentGrid)
				{
					var thumbnail = parentGrid.FindByName<Image>("thumbnail");
					if (thumbnail != null) { thumbnail.IsVisible = true; mediaElement.IsVisible = false; }

					var loadingIndicator = parentGrid.FindByName<ActivityIndicator>("loadingIndicator");
					if (loadingIndicator is not null) { loadingIndicator.IsRunning = true; loadingIndicator.IsVisible = true; }

					var lblNoInternetConnection = parentGrid.FindByName<Label>("NoInternetConnection");
					if (lblNoInternetConnection != null) { lblNoInternetConnection.IsVisible = false; }
				}
			}
		});
	}

    private async void Windows_Button_Clicked(object sender, EventArgs e)
    {
        // The hard cast throws if the sender is not a Button. A missing or non-string
        // CommandParameter means no navigation; otherwise it becomes MediaView's first argument.
        var parameter = ((Button)sender).CommandParameter as string;
        if (parameter != null)
        {
            await Shell.Current.Navigation.PushAsync(new MediaView(parameter, true, true, true));
        }
    }

    /// <summary>
    /// Sets the cell's first look from the current connectivity. Any NetworkAccess other than
    /// Internet, for example ConstrainedInternet, counts as offline and hides the thumbnail and
    /// play button.
    /// </summary>
    private void Grid_Loaded(object sender, EventArgs e)
    {
        var parentGrid = sender as Grid;
        var thumbnail = parentGrid.FindByName<Image>("thumbnail");
        var playButton = parentGrid.FindByName<Button>("button");
        var lblNoInternetConnection = parentGrid.FindByName<Label>("NoInternetConnection");

        var accessType = Connectivity.Current.NetworkAccess;
        if (accessType != NetworkAccess.Internet)
        {
            if (thumbnail != null) { thumbnail.IsVisible = false; }
            if (playButton != null) { playButton.IsVisible = false; }
            if (lblNoInternetConnection != null) { lblNoInternetConnection.IsVisible = true; }
            return;
        }
        else
        {
            if (thumbnail != null) { thumbnail.IsVisible = true; }
            if (playButton != null) { playButton.IsVisible = true; }
            if (lblNoInternetConnection != null) { lblNoInternetConnection.IsVisible = false; }
        }
    }
}
