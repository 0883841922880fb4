using System.Collections;
using System.Collections.Generic;
using EmbroideryApp.ViewModels;
using Microsoft.Maui.Devices;

namespace EmbroideryApp.Views.Controls.Crafting;

/// <summary>
/// A UI control that displays a horizontally aligned collection of <cref="ToggleButtonItem"/>s for the <cref="CraftingRightPanel"/>.
/// One button is displayed for each <cref="CraftingEditPanelTabItem"/> contained in <see cref="CraftingMachineCanvasPageViewModel.MultiOrGroupTabItems"/>.
/// </summary>
public partial class CraftingEditPanelTabBar : ContentView
{
    public CraftingEditPanelTabBar()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Gives 232 when no CraftingRightPanel ancestor is found, or when its content is not a Grid.
    /// </summary>
    private double FrameWidth
    {
        get
        {
            foreach(var visualElement in GetParents(this.frame))
            {
                if(visualElement is CraftingRightPanel panel)
                {
                    if(panel.Content is Grid innerPanel)
                    {
                        if (panel.Width < 0)
                        {
                            if(DeviceInfo.Platform.Equals(DevicePlatform.iOS))
                            {
                                return 210;
                            }
                            // on Windows there is no width set if the panel is open
                            // the panel by default has width -1
                            return 300;
                        }

                        // The usable width is the panel width minus the Grid's left and right
                        // padding.
                        return panel.Width - innerPanel.Padding.Left - innerPanel.Padding.Right;
                    }
                    break;
                }
            }
            return 232;
        }
    }

    /// <summary>
    /// Yields the ancestors of start, nearest first, leaving out start itself. The walk stops at
    /// the first parent that is not a VisualElement.
    /// </summary>
    internal static IEnumerable<VisualElement> GetParents(VisualElement? start)
    {
        VisualElement? first = start;
        while (start != null)
        {
            if (first != start)
            {
                yield return start;
            }
            start = start.Parent as VisualElement;
        }
    }

    private void StackSizeChanged(object? sender, EventArgs e)
    {
        StackLayout? stackLayout = sender as StackLayout;


        //  On Windows and Android we have a bug and the Width is not the requested width
        if (stackLayout != null && stackLayout.Children.Count > 0)
        {
            // Each platform gets its own total width, and only the platforms not listed here fall
            // back to FrameWidth. With three tabs on Android, every button gets 242 / 3 ≈ 80.67.
            double width = DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) ? 342 : this.FrameWidth;
            width = DeviceInfo.Platform.Equals(DevicePlatform.iOS) ? 210 : width;

            width = DeviceInfo.Platform.Equals(DevicePlatform.WinUI) ? 290 : width;
            width = DeviceInfo.Platform.Equals(DevicePlatform.Android) ? 242 : width;
            // Children.Count is above zero at this point, so this division never divides by zero.
            double buttonWidth = width / stackLayout.Children.Count;

            foreach (View child in stackLayout.Children)
            {
                // Setting WidthRequest raises another layout pass, so it is set only when the
                // width differs, which keeps this handler from changing the size again on every
                // call.
                if(child.Width != buttonWidth)
                {
                    child.WidthRequest = buttonWidth;
                }
            }
        }
    }
}
