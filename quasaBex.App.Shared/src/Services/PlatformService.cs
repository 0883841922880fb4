/*
 * Exposes MAUI device info, display density, main-thread dispatch and the photo picker behind
 * IPlatformService.
 */
using System;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;


namespace quasaBex.App.Shared.Services;
public class PlatformService : IPlatformService
{


	public DevicePlatform Platform => DeviceInfo.Current.Platform;

	public DeviceIdiom IdiomPlatform => DeviceInfo.Current.Idiom;

	public float GetDeviceDensity()
	{
		// The density is floored, so 2.625 becomes 2.
		return (float)(Math.Floor(DeviceDisplay.MainDisplayInfo.Density));
	}

    public void BeginInvokeOnMainThread(Action action)
    {
        MainThread.BeginInvokeOnMainThread(action);
	}

    public async Task<FileResult> PickPhotoAsync() => await MediaPicker.PickPhotoAsync();
}
