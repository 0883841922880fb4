/*
 * A Border-based card whose text and text color are bindable properties, stored through GetValue
 * and SetValue so bindings and styles can set them.
 */
using Microsoft.Maui.Graphics;

namespace quasaBex.App.Shared.Views.Controls;

public partial class LabelCard : Border
{
    public string? CardText
    {
        get => (string?)GetValue(CardTextProperty);
        set => SetValue(CardTextProperty, value);
    }
    public Color CardTextColor
    {
        get => (Color)GetValue(CardTextColorProperty);
        set => SetValue(CardTextColorProperty, value);
    }

    /// <summary>
    /// Defaults to an empty string, so CardText reads empty, not null, until set; OneWay bindings
    /// flow only from source to card.
    /// </summary>
    public static readonly BindableProperty CardTextProperty = BindableProperty.Create(
        nameof(CardText), typeof(string), typeof(LabelCard), string.Empty,
        defaultBindingMode: BindingMode.OneWay
    );

    /// <summary>
    /// Text color falls back to black when nothing sets or binds it.
    /// </summary>
    public static readonly BindableProperty CardTextColorProperty = BindableProperty.Create(
        nameof(CardTextColor), typeof(Color), typeof(LabelCard), Colors.Black,
        defaultBindingMode: BindingMode.OneWay
    );

    public LabelCard()
	{
		InitializeComponent();
	}
}
