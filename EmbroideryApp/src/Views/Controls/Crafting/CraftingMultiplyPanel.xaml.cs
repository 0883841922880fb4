/*
 * A content view whose constructor, on Windows only, forwards taps on its scroll view to whichever
 * of its three child views are visible; two view-valued properties store values through bindable
 * properties.
 */
namespace EmbroideryApp.Views.Controls.Crafting;

public partial class CraftingMultiplyPanel : ContentView
{
    public View CraftingMultiplyHorizontalView
    {
        get => (View)GetValue(CraftingMultiplyHorizontalViewProperty);
        set => SetValue(CraftingMultiplyHorizontalViewProperty, value);
    }
    
    public View CraftingMultiplyVerticalView
    {
        get => (View)GetValue(CraftingMultiplyVerticalViewProperty);
        set => SetValue(CraftingMultiplyVerticalViewProperty, value);
    }
    
	public CraftingMultiplyPanel()
	{
		InitializeComponent();
		
        // On other platforms no recognizer is attached.
        if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
        {
            var taprecog = new TapGestureRecognizer();
            parent_scroll_view.GestureRecognizers.Add(taprecog);

            // Each check is independent, so every visible child gets ParentViewTapped in turn:
            // horizontal, vertical, then fill mat.
            taprecog.Tapped += (s, e) =>
            {
                if (horizontal_view.IsVisible)
                {
                    horizontal_view.ParentViewTapped();
                }

                if (vertical_view.IsVisible)
                {
                    vertical_view.ParentViewTapped();    
                }
                
                if (fill_mat_view.IsVisible)
                {
                    fill_mat_view.ParentViewTapped();    
                }
            };
        }
    }
}
