/*
 * Keeps the view's height a fixed multiple of its width: each time layout assigns a size, it
 * requests a height of width times Ratio, so a Ratio of 0.5 at width 200 requests height 100.
 */
namespace Cyvarix.Crafting.Views
{
    public class AspectRatio : ContentView
    {
        #region bindable properties

        /// <summary>
        /// Bindable Property for the height-to-width ratio.
        /// </summary>
        public static readonly BindableProperty RatioProperty =
            BindableProperty.Create("RatioProperty", typeof(float?), typeof(AspectRatio), null, BindingMode.OneWay);

        /// <summary>
        /// The height-to-width ratio.
        /// </summary>
        public float? Ratio
        {
            get { return (float?)GetValue(RatioProperty); }
            set { SetValue(RatioProperty, value); }
        }

        #endregion
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // With no Ratio set, the view keeps whatever height layout gives it.
            if (!Ratio.HasValue)
            {
                return;
            }
            // When the ratio already holds, the method returns without setting HeightRequest
            // again, since setting it would ask for another layout pass.
            if (height / width == Ratio.Value)
            {
                return;
            }
            HeightRequest = width * Ratio.Value;
        }

    }

}
