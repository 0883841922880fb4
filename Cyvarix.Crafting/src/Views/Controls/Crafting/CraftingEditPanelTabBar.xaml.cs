/*
 * Sizes the tab buttons so they split one width evenly. When the tab stack resizes, a fixed
 * per-platform width is used, or on other platforms a width measured from the enclosing
 * CraftingRightPanel; it is divided by the button count and set on each button.
 */
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Devices;

namespace Cyvarix.Crafting.Views.Controls.Crafting;

public partial class CraftingEditPanelTabBar : ContentView
{
	public CraftingEditPanelTabBar()
	{
		this.InitializeComponent();
	}

    /// <summary>
    /// Walks up from frame to the first CraftingRightPanel. It returns that panel's width minus its
    /// Grid's left and right padding, or a platform default while the width is still negative
    /// before layout.
    /// </summary>
    private double FrameWidth
    {
        get
        {
            foreach (var elem in frame.AllParentsWhilePlusSelf<VisualElement>())
            {
                if (elem is CraftingRightPanel crp)
                {
                    if (crp.Content is Grid grid)
                    {
                        if (crp.Width < 0)
                        {
                            if (DeviceInfo.Platform.Equals(DevicePlatform.iOS))
                            {
                                return 210;
                            }
                            return 300;
                        }
                        return crp.Width - grid.Padding.Left - grid.Padding.Right;
                    }
                    // A panel whose content is not a Grid ends the search, so the 232 fallback
                    // applies.
                    break;
                }
            }
            // Else use fallback
            return 232;
        }
    }

    private void StackSizeChanged(object sender, EventArgs e)
    {
        if (sender is StackLayout stackLayout &&
            stackLayout.Children.Count > 0)
        {
            // Each later check overrides the earlier ones, so the measured property is used only
            // on platforms other than these four.
            double FrameWidth = DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) ? 342 : this.FrameWidth;
            FrameWidth = DeviceInfo.Platform.Equals(DevicePlatform.iOS) ? 210 : FrameWidth;
            FrameWidth = DeviceInfo.Platform.Equals(DevicePlatform.WinUI) ? 290 : FrameWidth;
            FrameWidth = DeviceInfo.Platform.Equals(DevicePlatform.Android) ? 242 : FrameWidth;
            // For example, Android's 242 split over 4 buttons gives 60.5 each; the Count check
            // above keeps the divisor nonzero.
            var TabButtonItemWidth = FrameWidth / stackLayout.Children.Count;

            foreach (var child in stackLayout.Children)
            {
                // Buttons whose laid-out width already equals the share keep their current
                // WidthRequest.
                if (child.Width != TabButtonItemWidth)
                {
                    ((View)child).WidthRequest = TabButtonItemWidth;
                }
            }
        }
    }
}
