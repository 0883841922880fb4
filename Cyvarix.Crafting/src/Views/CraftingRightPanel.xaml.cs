/*
 * Sizes and shows a help view to match the right toolbar each time the panel is laid out; the
 * constructor must load the XAML before these elements exist.
 */
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

namespace Cyvarix.Crafting.Views;

public partial class CraftingRightPanel : ContentView
{

    #region Constructor methods

    public CraftingRightPanel()
	{
		// Required to initialize UI elements which are declared in XAML.
		InitializeComponent();
	}

    #endregion

    #region Protected methods

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // The null checks cover layout passes before the XAML elements are ready; on WinUI and
        // Android the help view is left untouched.
        if (helpView != null && rightToolbarItems != null && DeviceInfo.Platform != DevicePlatform.WinUI && DeviceInfo.Platform != DevicePlatform.Android)
        {
            helpView.HeightRequest = rightToolbarItems.Height;
            helpView.WidthRequest = rightToolbarItems.Width;
            helpView.IsVisible = true;
        }
    }

    #endregion
}
