using Cyvarix.Crafting.Extensions;

namespace Cyvarix.Crafting.Views.NewConnection;

public partial class NewConnectionEnterIPManually : ContentView
{
	public NewConnectionEnterIPManually()
	{
		// Runs first so the named labels exist before their visibility is set.
		InitializeComponent();

        // Visibility is fixed here on every platform, so the iOS 17 label never shows and the
        // general instructions always do.
        iOS17Label.IsVisible = false;
        otherPlatfrom.IsVisible = true;
    }

    /// <summary>
    /// Checks if the iOS version is at least the specified major version.
    /// </summary>
    public bool IsIOSVersionAtLeast(int majorVersion)
        => DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Version.Major >= majorVersion;
}
