/*
 * Manual IP entry view that, once built, hides the iOS 17 label, shows the other-platform element,
 * and offers an iOS major-version check.
 */
using EmbroideryApp.CustomControls;
using EmbroideryApp.ViewModels;
using System;
using Microsoft.Maui.Controls;
using EmbroideryApp.GlobalHelpers;
using Microsoft.Maui.Devices;

namespace EmbroideryApp.Views.NewConnection;

public partial class NewConnectionEnterIPManually : ContentView
{
    public NewConnectionEnterIPManually()
	{
		InitializeComponent();
        // These toggles must follow InitializeComponent, which creates the named elements.
        iOS17Label.IsVisible = false;
        otherPlatfrom.IsVisible = true;
    }

    public bool IsIOSVersionAtLeast(int majorVersion)
    {
        // Non-iOS platforms give false; on iOS 17.2, majorVersion 17 gives true.
        return DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Version.Major >= majorVersion;
    }
}
