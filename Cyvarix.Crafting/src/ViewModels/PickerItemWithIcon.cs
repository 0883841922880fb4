/*
 * Carries a text string and an icon string as bindable properties, so UI bindings can read and
 * write them; both default to null, bind two-way by default and have no change callback.
 */
using Microsoft.Maui.Controls;

namespace Cyvarix.Crafting.ViewModels;

public class PickerItemWithIcon : BindableObject
{
    public static readonly BindableProperty TextProperty = BindableProperty.Create(
        nameof(Text), typeof(string), typeof(PickerItemWithIcon), default(string), BindingMode.TwoWay,
        propertyChanged: null);

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public static readonly BindableProperty IconProperty = BindableProperty.Create(
        nameof(Icon), typeof(string), typeof(PickerItemWithIcon), default(string), BindingMode.TwoWay,
        propertyChanged: null);

    public string Icon
    {
        get => (string)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }
}
