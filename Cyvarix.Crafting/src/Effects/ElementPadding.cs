/*
 * Declares an attached Padding property of type Thickness that any BindableObject can carry, read
 * and written through GetPadding and SetPadding.
 */
using Microsoft.Maui.Controls;

namespace Cyvarix.Crafting.Effects
{
    public class ElementPadding
    {
        /// <summary>
        /// An object where it was never set reports default(Thickness), which is zero on every
        /// side.
        /// </summary>
        public static readonly BindableProperty PaddingProperty =
            BindableProperty.CreateAttached("Padding", typeof(Thickness), typeof(Thickness), default(Thickness));

        public static Thickness GetPadding(BindableObject target) =>
            (Thickness)target.GetValue(PaddingProperty);

        public static void SetPadding(BindableObject target, Thickness value) =>
            target.SetValue(PaddingProperty, value);
    }
}
