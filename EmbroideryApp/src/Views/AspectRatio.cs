namespace EmbroideryApp.Views;

public class AspectRatio : ContentView
{
    public static readonly BindableProperty RatioProperty =
        BindableProperty.Create("RatioProperty", typeof(float?), typeof(AspectRatio), null, BindingMode.TwoWay);
    
    public float? Ratio {
        get => (float?)GetValue(RatioProperty);
        set => SetValue(RatioProperty, value);
    }
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Early exit, not enough information to do anything
        if(!Ratio.HasValue)
            return;

        // Early exit, already has the correct aspect ratio!
        if (height / width == Ratio.Value)
            return;

        // Ratio is height over width, so width 200 with Ratio 0.5 requests height 100.
        HeightRequest = width * Ratio.Value;
    }
}
