/*
 * Hosts a crafting panel holding a hidden entry that is held at zero size, and on WinUI a tap on
 * the scroll view moves keyboard focus into that entry.
 */
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;

namespace Cyvarix.Crafting.Views.Controls.Crafting;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CraftingViewPanel : ContentView
{
	public CraftingViewPanel()
    {
        InitializeComponent();
    }

    private void HiddenEntry_Loaded(object sender, EventArgs e)
    {
        // Zero size on load keeps the entry from taking visible space.
        hiddenEntry.HeightRequest = 0;
        hiddenEntry.WidthRequest = 0;
    }

    private void HiddenEntry_SizeChanged(object sender, EventArgs e)
    {
        // Reapplied on every size change, since layout can resize the entry after it loads.
        hiddenEntry.HeightRequest = 0;
        hiddenEntry.WidthRequest = 0;
    }

    private void ScrollViewTapped(object sender, TappedEventArgs e)
    {
        if (DeviceInfo.Platform == DevicePlatform.WinUI)
        {
            // Focus is requested only when the entry does not already have it.
            if (!hiddenEntry.IsFocused)
            {
                hiddenEntry.Focus();
            }
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        if (DeviceInfo.Platform == DevicePlatform.WinUI)
        {
            base.OnSizeAllocated(width, height);
        }
    }
}
