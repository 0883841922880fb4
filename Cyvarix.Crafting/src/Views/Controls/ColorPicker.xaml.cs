/*
 * Frame-based color swatch that repaints testFrame when its bindable Color changes. On tap it
 * opens the color picker dialog with the current color. A returned color is stored in Color,
 * painted onto testFrame, set as the Shell.BackgroundColor attached value on this control and
 * announced through ColorChanged.
 */
using CommunityToolkit.Maui.Core;
using Microsoft.Extensions.DependencyInjection;
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.Utility;
using Microsoft.Maui.Controls;
using quasaBex.App.Shared.Services;


namespace Cyvarix.Crafting.Views.Controls;

public partial class ColorPicker : Frame
{

    /// <summary>
    /// One-way and starts at KnownColor.Default; its callback copies each new value onto
    /// testFrame's background.
    /// </summary>
    public static readonly BindableProperty ColorProperty =
        BindableProperty.Create(
            "Color",
            typeof(Color),
            typeof(ColorPicker),
            KnownColor.Default,
            BindingMode.OneWay,
            null,
            OnColorChanged);

    /// <summary>
    /// The empty initial handler lets ColorChanged be raised without a null check.
    /// </summary>
    public event EventHandler ColorChanged = (e, a) => { };

    public ColorPicker()
    {
        InitializeComponent();
    }

    public Color Color
    {
        get => (Color)GetValue(ColorProperty);
        set => SetValue(ColorProperty, value);
    }

    private static void OnColorChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((ColorPicker)bindable).testFrame.BackgroundColor = (Color)newValue;
    }

    private async void OnTap()
    {
        // Returns without opening the dialog when ClickHandler reports a double click.
        if (ClickHandler.Instance.IsDoubleClick()) return;

        var cf = this.BindingContext;
        var isMac = DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst);

        var _popupService = Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<IPopupService>();
        var parameters = new Dictionary<string, object>
        {
            { "Color", Color }
        };
        // The current color goes in under "Color", and a null result leaves the control unchanged.
        var returnvalues = await ColorPickerDialogViewModel.GenerateVM().GeneratePopup(parameters);
        if (returnvalues != null)
        {
            if (returnvalues.TryGetValue("Color", out Color c))
            {
                Color = c;
                testFrame.BackgroundColor = c;
                // Stores the color as the Shell.BackgroundColor attached value on this control
                // itself, not on the Shell.
                this.SetValue(Shell.BackgroundColorProperty, c);

                // Raised last, so listeners read the updated Color.
                ColorChanged(this, EventArgs.Empty);
            }
        }
    }

    private void ColorPicker_Clicked(object sender, EventArgs e)
    {
        OnTap();
    }
}
