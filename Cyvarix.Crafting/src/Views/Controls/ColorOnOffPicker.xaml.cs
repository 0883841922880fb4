/*
 * Shows a tappable color swatch with an overlay that marks the color as off. Tapping opens the
 * color picker dialog with the current color. A returned color is written back to Color, painted
 * on ColorDisplay and announced through ColorChanged. ColorIsOff binds two-way and only toggles
 * the UnknownColor overlay's visibility, while Color binds one-way and repaints the swatch
 * whenever it changes.
 */
using CommunityToolkit.Maui.Core;
using Microsoft.Extensions.DependencyInjection;
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.Utility;
using Microsoft.Maui.Controls;
using quasaBex.App.Shared.Services;

namespace Cyvarix.Crafting.Views.Controls;

public partial class ColorOnOffPicker : Grid
{
    /// <summary>
    /// Two-way and false by default; its change callback copies the new value onto
    /// UnknownColor.IsVisible.
    /// </summary>
    public static readonly BindableProperty ColorIsOffProperty =
        BindableProperty.Create(
            "ColorIsOff",
            typeof(bool),
            typeof(ColorOnOffPicker),
            false,
            BindingMode.TwoWay,
            null,
            OnHasUnknownColorChanged);

    public static readonly BindableProperty ColorProperty =
        BindableProperty.Create(
            "Color",
            typeof(Color),
            typeof(ColorOnOffPicker),
            KnownColor.Default,
            BindingMode.OneWay,
            null,
            OnColorChanged);

    /// <summary>
    /// Starts with an empty handler, so raising the event needs no null check.
    /// </summary>
    public event EventHandler ColorChanged = (e, a) => { };

    public ColorOnOffPicker()
    {
        InitializeComponent();
    }

    public bool ColorIsOff
    {
        get => (bool)GetValue(ColorIsOffProperty);
        set => SetValue(ColorIsOffProperty, value);
    }

    public Color Color
    {
        get => (Color)GetValue(ColorProperty);
        set => SetValue(ColorProperty, value);
    }

    private static void OnHasUnknownColorChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((ColorOnOffPicker)bindable).UnknownColor.IsVisible = (bool)newValue;
    }

    private static void OnColorChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((ColorOnOffPicker)bindable).ColorDisplay.BackgroundColor = (Color)newValue;
    }

    /// <summary>
    /// Declared async void because the click handlers start it without awaiting it.
    /// </summary>
    private async void OnTap()
    {
        // Returns without opening the dialog when ClickHandler reports a double click.
        if (ClickHandler.Instance.IsDoubleClick()) return;


        var _popupService = Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<IPopupService>();
        var parameters = new Dictionary<string, object>
        {
            { "Color", Color }
        };
        // The dialog receives the current color under the key "Color". A null result changes
        // nothing, and only a Color found under that same key is applied.
        var returnvalues = await ColorPickerDialogViewModel.GenerateVM().GeneratePopup(parameters);
        if (returnvalues != null)
        {
            if (returnvalues.TryGetValue("Color", out Color c))
            {
                // Setting Color runs OnColorChanged, and listeners are notified only after the
                // swatch is painted.
                Color = c;
                ColorDisplay.BackgroundColor = c;
                ColorChanged(this, EventArgs.Empty);
            }

        }
    }

    private void ColorOnOffPicker_Clicked(object sender, EventArgs e)
    {
        OnTap();
    }

    private void ColorOnOffPickerGrid_Clicked(object sender, EventArgs e)
    {
        OnTap();
    }
}
