using Microsoft.Maui.Devices;

namespace Cyvarix.Crafting.Services;
/// <summary>
/// On Windows the title gets a "-CYVARIX" suffix; elsewhere it is used as given. An empty title
/// always falls back to "CYVARIX".
/// </summary>
public class TitleService : IWindowsToolbarTitleService
{
	public void SetTitle(string title)
	{
		var window = Shell.Current.Window;
		if (window != null)
		{
			if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
            {
				title = string.IsNullOrEmpty(title) ? "" : $"{title}-CYVARIX";
			}
			window.Title = string.IsNullOrEmpty(title) ? "CYVARIX" : $"{title}";
		}
	}
}
