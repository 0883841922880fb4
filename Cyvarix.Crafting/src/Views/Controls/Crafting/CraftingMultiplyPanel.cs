/*
 * Hosts the crafting multiply content and, on Windows only, passes taps on the surrounding scroll
 * view to whichever of its three child views are visible.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using static Microsoft.Maui.Controls.Xaml.XamlCompilationOptions;

namespace Cyvarix.Crafting.Views.Controls.Crafting;

[XamlCompilation(Compile)]
public partial class CraftingMultiplyPanel : ContentView
{
    /// <summary>
    /// Backed by a bindable property through GetValue and SetValue, so it can be set from bindings
    /// or XAML.
    /// </summary>
    public View CraftingMultiplyHorizontalView {
        get { return (View)GetValue(CraftingMultiplyHorizontalViewProperty); }
        set { SetValue(CraftingMultiplyHorizontalViewProperty, value); }
    }

    public View CraftingMultiplyVerticalView {
        get { return (View)GetValue(CraftingMultiplyVerticalViewProperty); }
        set { SetValue(CraftingMultiplyVerticalViewProperty, value); }
    }

    public CraftingMultiplyPanel()
    {
        InitializeComponent();

		// Other platforms get no tap recognizer from this constructor.
		if (DeviceInfo.Platform == DevicePlatform.WinUI) {
			var windowsTapGesture = new TapGestureRecognizer();
			parent_scroll_view.GestureRecognizers.Add(windowsTapGesture);

			// Each check is separate, so every visible child gets the tap and hidden ones are
			// skipped.
			windowsTapGesture.Tapped += (s, e) => {
				if (horizontal_view.IsVisible) {
					horizontal_view.ParentViewTapped();
				}

				if (vertical_view.IsVisible) {
					vertical_view.ParentViewTapped();
				}

				if (fill_mat_view.IsVisible) {
					fill_mat_view.ParentViewTapped();
				}
			};
		}
    }
}
