/*
 * Extends the MAUI Entry with five bindable styling properties: border colour, border width,
 * corner radius, a curved-corners switch and padding. Each CLR property reads and writes through
 * its matching BindableProperty, so a value set from XAML, a style, a binding or code all lands in
 * the same store. The class only holds these values and does nothing with them itself.
 */
using CommunityToolkit.Mvvm.Messaging;
using Cyvarix.Crafting.Models;

namespace Cyvarix.Crafting.CustomControls;

public class CustomEntry : Entry
{
    /// <summary>
    /// The defaults are a transparent colour, zero width, zero radius, curved corners on and zero
    /// padding. Each default must match its returnType, which is why the double radius uses 0.0
    /// rather than 0.
    /// </summary>
    public static readonly BindableProperty BorderColorProperty =
        BindableProperty.Create(
            propertyName: "BorderColor",
            returnType: typeof(Color),
            declaringType: typeof(CustomEntry),
            defaultValue: Colors.Transparent);

    public static readonly BindableProperty BorderWidthProperty =
        BindableProperty.Create(
            propertyName: "BorderWidth",
            returnType: typeof(int),
            declaringType: typeof(CustomEntry),
            defaultValue: 0);

    public static BindableProperty CornerRadiusProperty =
        BindableProperty.Create(
            propertyName: "CornerRadius",
            returnType: typeof(double),
            declaringType: typeof(CustomEntry),
            defaultValue: 0.0);

    public static readonly BindableProperty IsCurvedCornersEnabledProperty =
        BindableProperty.Create(
            propertyName: "IsCurvedCornersEnabled",
            returnType: typeof(bool),
            declaringType: typeof(CustomEntry),
            defaultValue: true);

    public static readonly BindableProperty PaddingProperty =
        BindableProperty.Create(
            propertyName: "Padding",
            returnType: typeof(int),
            declaringType: typeof(CustomEntry),
            defaultValue: 0);

    public Color BorderColor
    {
        get => (Color)GetValue(BorderColorProperty);
        set => SetValue(BorderColorProperty, value);
    }

    public int BorderWidth
    {
        get => (int)GetValue(BorderWidthProperty);
        set => SetValue(BorderWidthProperty, value);
    }

    /// <summary>
    /// CornerRadius is a double while BorderWidth and Padding are ints, so anything bound to it
    /// must supply a double.
    /// </summary>
    public double CornerRadius
    {
        get => (double)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }

    public bool IsCurvedCornersEnabled
    {
        get => (bool)GetValue(IsCurvedCornersEnabledProperty);
        set => SetValue(IsCurvedCornersEnabledProperty, value);
    }

    public int Padding
    {
        get => (int)GetValue(PaddingProperty);
        set => SetValue(PaddingProperty, value);
    }
}
