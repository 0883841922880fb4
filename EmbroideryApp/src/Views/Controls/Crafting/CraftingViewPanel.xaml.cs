/*
 * Keeps a hidden entry at zero size and, on WinUI, focuses it when the scroll view is tapped and
 * it lacks focus.
 */
namespace EmbroideryApp.Views.Controls.Crafting;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CraftingViewPanel : ContentView
{
	void HiddenEntry_Loaded(object sender, EventArgs e)
	{
		hiddenEntry.HeightRequest = 0;
		hiddenEntry.WidthRequest = 0;

	}

	void HiddenEntry_SizeChanged(object sender, EventArgs e)
	{
		// Each size change resets the requests to zero.
		hiddenEntry.HeightRequest = 0;
		hiddenEntry.WidthRequest = 0;

	}

	void ScrollViewTapped(object sender, TappedEventArgs e)
	{
		if (DeviceInfo.Platform == DevicePlatform.WinUI
			&& !hiddenEntry.IsFocused)
		{
			hiddenEntry.Focus();
		}
	}

	protected override void OnSizeAllocated(double width, double height)
	{
		// Other platforms skip the base size allocation entirely.
		if(DeviceInfo.Platform == DevicePlatform.WinUI)
		{
			base.OnSizeAllocated(width, height);
		}
	}
}
