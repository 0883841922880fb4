/*
 * Declares attached bindable properties that let any BindableObject carry a background color, a
 * border color and a corner radius, each read and written through a static Get/Set pair.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Cyvarix.Crafting.Effects
{
    public static class ElementBorder
    {
        /// <summary>
        /// Both color properties default to null, so their getters return null on an object where
        /// they were never set.
        /// </summary>
        public static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.CreateAttached("BackgroundColor", typeof(Color), typeof(Color), null);

        public static Color GetBackgroundColor(BindableObject target) =>
            (Color)target.GetValue(BackgroundColorProperty);

        public static void SetBackgroundColor(BindableObject target, Color value) =>
            target.SetValue(BackgroundColorProperty, value);


        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.CreateAttached("BorderColor", typeof(Color), typeof(Color), null);

        public static Color GetBorderColor(BindableObject target) =>
            (Color)target.GetValue(BorderColorProperty);

        public static void SetBorderColor(BindableObject target, Color value) =>
            target.SetValue(BorderColorProperty, value);

        /// <summary>
        /// Defaults to 0, and the stored value is cast back to int on every read.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.CreateAttached("CornerRadius", typeof(int), typeof(int), 0);

        public static int GetCornerRadius(BindableObject target) =>
            (int)target.GetValue(CornerRadiusProperty);

        public static void SetCornerRadius(BindableObject target, int value)=>
            target.SetValue(CornerRadiusProperty, value);
    }
}
