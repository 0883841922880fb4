/*
 * A tappable chip view whose look is driven by bindable properties. IsSelected switches the border
 * background and text colour between the selected colour with white text and the normal background
 * and text colours. The colour handlers change only the state currently on screen and store the
 * value for the other state. LabelText is rebuilt into one span per character, with a special case
 * for ®. A tap raises ChipTapped carrying the label text.
 */
using quasaBex.App.Shared.Utility;
using System;

namespace quasaBex.SewingAssistant.Views.Controls;

public partial class ChipControl : ContentView
{
    /// <summary>
    /// Raised from TapGestureRecognizer_Tapped with the current LabelText, not the selection state,
    /// so listeners tell chips apart by their text.
    /// </summary>
    public event EventHandler<ChipTappedEventArgs>? ChipTapped;

    public bool IsSelected
    {
        get => (bool)GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    public double ChipFontSize
    {
        get => (double)GetValue(ChipFontSizeProperty);
        set => SetValue(ChipFontSizeProperty, value);
    }

    /// <summary>
    /// Rebuilds the spans on every font size change, with none of the viewport or platform
    /// conditions OnTextChanged applies to text changes.
    /// </summary>
    private static void OnFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is ChipControl control)
        {
            control.BuildFormattedText();
        }
    }

    public Color SelectedBackgroundColor
    {
        get => (Color)GetValue(SelectedBackgroundColorProperty);
        set => SetValue(SelectedBackgroundColorProperty, value);
    }

    public Color ChipBackgroundColor
    {
        get => (Color)GetValue(ChipBackgroundColorProperty);
        set => SetValue(ChipBackgroundColorProperty, value);
    }

    public Color ChipTextColor
    {
        get => (Color)GetValue(ChipTextColorProperty);
        set => SetValue(ChipTextColorProperty, value);
    }

    public string LabelText
    {
        get => (string)GetValue(LabelTextProperty);
        set => SetValue(LabelTextProperty, value);
    }

    /// <summary>
    /// Handlers run only when the value actually changes, so the colours are swapped here on each
    /// toggle. Selected text is always white, whatever ChipTextColor holds.
    /// </summary>
    public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(ChipControl), defaultValue: false, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (view, oldValue, newValue) =>
        {
            if (newValue is not bool newBool || newValue is null)
            {
                return;
            }

            if (view is not ChipControl selectionButton)
            {
                return;
            }

            if (newBool)
            {
                selectionButton.chipBorder.BackgroundColor = selectionButton.SelectedBackgroundColor;
                selectionButton.ChipText.TextColor = Colors.White;
            }
            else
            {
                selectionButton.chipBorder.BackgroundColor = selectionButton.ChipBackgroundColor;
                selectionButton.ChipText.TextColor = selectionButton.ChipTextColor;
            }
        });

    public static readonly BindableProperty ChipFontSizeProperty = BindableProperty.Create(nameof(ChipFontSize), typeof(double), typeof(ChipControl), defaultValue: 11d, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnFontSizeChanged);

    /// <summary>
    /// Applied at once only while the chip is selected; otherwise the value is just stored and used
    /// the next time IsSelected turns true.
    /// </summary>
    public static readonly BindableProperty SelectedBackgroundColorProperty = BindableProperty.Create(nameof(SelectedBackgroundColor), typeof(Color), typeof(ChipControl), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (view, oldValue, newValue) =>
        {
            if (newValue is not Color newColor || newValue is null)
            {
                return;
            }

            if (view is not ChipControl selectionButton)
            {
                return;
            }

            if (selectionButton.IsSelected)
            {
                selectionButton.chipBorder.BackgroundColor = newValue as Color;
            }
        });

    /// <summary>
    /// Counterpart for the unselected state: painted at once only while IsSelected is false, and
    /// used again when selection is cleared.
    /// </summary>
    public static readonly BindableProperty ChipBackgroundColorProperty = BindableProperty.Create(nameof(ChipBackgroundColor), typeof(Color), typeof(ChipControl), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (view, oldValue, newValue) =>
        {
            if (newValue is not Color newColor || newValue is null)
            {
                return;
            }

            if (view is not ChipControl selectionButton)
            {
                return;
            }

            if (!selectionButton.IsSelected)
            {
                selectionButton.chipBorder.BackgroundColor = newValue as Color;
            }
        });

    /// <summary>
    /// Not applied while selected, because selected text stays white. The stored value returns when
    /// IsSelected becomes false.
    /// </summary>
    public static readonly BindableProperty ChipTextColorProperty = BindableProperty.Create(nameof(ChipTextColor), typeof(Color), typeof(ChipControl), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (view, oldValue, newValue) =>
        {
            if (newValue is not Color newColor || newValue is null)
            {
                return;
            }

            if (view is not ChipControl selectionButton)
            {
                return;
            }

            if (!selectionButton.IsSelected)
            {
                selectionButton.ChipText.TextColor = newValue as Color;
            }
        });

    public static readonly BindableProperty LabelTextProperty = BindableProperty.Create(nameof(LabelText), typeof(string), typeof(ChipControl), defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnTextChanged);

    public ChipControl()
	{
		InitializeComponent();
	}

    /// <summary>
    /// Only reports the tap. IsSelected is not changed here, so a listener or binding must set it.
    /// </summary>
    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        ChipTapped?.Invoke(this, new ChipTappedEventArgs(LabelText));
    }

    private static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // Spans are rebuilt only when the viewport is not Extended and the platform is not
        // Android. Otherwise the text change leaves ChipText's FormattedText as it was.
        if (DisplayUtility.ViewportSize != ViewportSize.Extended && DeviceInfo.Platform != DevicePlatform.Android)
        {
            ((ChipControl)bindable).BuildFormattedText();
        }
    }

    /// <summary>
    /// Splits LabelText into single-character spans at ChipFontSize. For example, "Brand®" gives
    /// six spans, five in PoppinsLatinSemiBold and one ® span, and sets the margin to 10, 6, 10,
    /// 10. Null or empty text yields an empty FormattedString.
    /// </summary>
    private void BuildFormattedText()
    {
        var formatted = new FormattedString();

        var needsPaddingAdjust = false;

        if (!string.IsNullOrEmpty(LabelText))
        {
            foreach (var character in LabelText)
            {
                // The ® span sets no FontFamily, so it falls back to the label's own font instead
                // of the semibold family used for the other characters.
                if (character == '®')
                {
                    needsPaddingAdjust = true;
                    formatted.Spans.Add(new Span
                    {
                        Text = "®",
                        FontSize = ChipFontSize,
                    });
                    continue;
                }

                formatted.Spans.Add(new Span
                {
                    Text = character.ToString(),
                    FontSize = ChipFontSize,
                    FontFamily = "PoppinsLatinSemiBold",
                });
            }
        }        

        ChipText.FormattedText = formatted;

        // Thickness order is left, top, right, bottom, giving 6 above and 10 below while any ® is
        // present.
        if (needsPaddingAdjust)
        {
            ChipText.Margin = new Thickness(10, 6, 10, 10);
        }
    }
}

/// <summary>
/// Carries the tapped chip's LabelText as SelectedChip.
/// </summary>
public class ChipTappedEventArgs : EventArgs
{
    public string SelectedChip { get; }

    public ChipTappedEventArgs(string selectedItem)
    {
        SelectedChip = selectedItem;
    }
}
