/*
 * Adds a float BorderWidth bindable property to Frame. The CLR property reads and writes through
 * BorderWidthProperty, so it can be set from XAML, styles or bindings.
 */
using CommunityToolkit.Maui.Converters;

namespace Cyvarix.Crafting.CustomControls
{
    public class FrameWithBorderWidth : Frame
    {        
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(
                propertyName: "BorderWidth",
                returnType: typeof(float),
                declaringType: typeof(FrameWithBorderWidth),
                defaultValue: default);

        public float BorderWidth
        {
            get => (float)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }
    }
}
