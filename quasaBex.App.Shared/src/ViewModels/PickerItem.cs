/*
 * Wraps a single Text value in a bindable property, two-way by default with a null default, for
 * the items that the picker dialog shows and returns.
 */
using Microsoft.Maui.Controls;

namespace quasaBex.App.Shared.ViewModels;

public class PickerItem : BindableObject
{
    public static readonly BindableProperty TextProperty = BindableProperty.Create(
        nameof(Text), typeof(string), typeof(PickerItem), default(string), BindingMode.TwoWay,
        propertyChanged: null);

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }
}
