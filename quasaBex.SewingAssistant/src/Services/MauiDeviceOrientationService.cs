/*
 * Offers orientation calls; landscape and reset do nothing, and portrait only compares the current
 * viewport size with Compact.
 */
namespace quasaBex.SewingAssistant.Services;
using quasaBex.App.Shared.Utility;

public class MauiDeviceOrientationService
{
	public void SetOrientationLandscape()
	{
	}

	public void SetOrientationPortrait()
	{
		ViewportSize oldSize = DisplayUtility.ViewportSize;
		oldSize.Equals(ViewportSize.Compact);
	}

	public void ResetOrientation()
	{
	}
}
