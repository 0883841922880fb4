/*
 * A percentage input view: a text entry shows Value with one decimal place and a percent sign, and
 * both typing and picking a preset write a clamped number back to Value. Typed text goes through
 * OnTextCompleted, which strips the percent sign, parses, clamps to MinimumValue..MaximumValue and
 * reformats the entry. The picker path fills the entry with the chosen preset and then runs that
 * same method. Each assignment through the Value setter raises ValueChanged and then executes
 * Command with CommandParameter, and BorderColor is copied onto RightBorder when it changes.
 */
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Services;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using Cyvarix.Crafting.Models;
using Microsoft.Extensions.DependencyInjection;
using quasaBex.App.Shared.Services;
using System;
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Core.Extensions;
using Cyvarix.Crafting.ViewModels.Modals;
using System.Windows.Input;
using quasaBex.App.Shared.ViewModels;

namespace Cyvarix.Crafting.CustomControls;

public partial class PercentageControl : ContentView
{
    public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command",
        typeof(ICommand),
        typeof(NumericControl),
        null,
        BindingMode.TwoWay);

    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter",
        typeof(object),
        typeof(NumericControl),
        null,
        BindingMode.TwoWay);

    /// <summary>
    /// Gets or Sets Command property. This is a bindable property.
    /// </summary>
    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    /// <summary>
    /// Gets or Sets CommandParameter property. This is a bindable property.
    /// </summary>
    public object CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    public PercentageControl()
    {
        InitializeComponent();
    }

    public static readonly BindableProperty BorderColorProperty = BindableProperty.Create("BorderColor",
        typeof(Microsoft.Maui.Graphics.Color),
        typeof(PercentageControl),
        Colors.Black,
        BindingMode.TwoWay,
        propertyChanged: (obj, _, val) =>
        {
            PercentageControl ctrl = (PercentageControl)obj;
            ctrl.RightBorder.BackgroundColor = (Microsoft.Maui.Graphics.Color)val;
        });

    /// <summary>
    /// Gets or Sets BorderColor property. This is a bindable property.
    /// </summary>
    public Microsoft.Maui.Graphics.Color BorderColor
    {
        get => (Microsoft.Maui.Graphics.Color)GetValue(BorderColorProperty);
        set => SetValue(BorderColorProperty, value);
    }

    /// <summary>
    /// The default range is 0 to 400, which matches the largest preset the picker offers.
    /// </summary>
    public static readonly BindableProperty MaximumValueProperty = BindableProperty.Create("MaximumValue",
        typeof(double),
        typeof(PercentageControl),
        400.0,
        BindingMode.TwoWay);

    public static readonly BindableProperty MinimumValueProperty = BindableProperty.Create("MinimumValue",
        typeof(double),
        typeof(PercentageControl),
        0.0,
        BindingMode.TwoWay);

    public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value",
        typeof(double),
        typeof(PercentageControl),
        default(double?),
        propertyChanged: (obj, _, val) =>
        {
            PercentageControl ctrl = (PercentageControl)obj;

            // The pattern check skips the update when the new value is not a double; for example,
            // 12.345 is shown as "12.3%".
            if (val is double x)
            {
                ctrl.Text.Text = $"{x:F1}%";
            }
        });

    /// <summary>
    /// Gets or Sets Maximumvalue property. This is a bindable property.
    /// </summary>
    public double MaximumValue
    {
        get => (double)GetValue(MaximumValueProperty);
        set => SetValue(MaximumValueProperty, value);
    }

    /// <summary>
    /// Gets or Sets Minimumvalue property. This is a bindable property.
    /// </summary>
    public double MinimumValue
    {
        get => (double)GetValue(MinimumValueProperty);
        set => SetValue(MinimumValueProperty, value);
    }

    public event EventHandler ValueChanged;

    /// <summary>
    /// Raises the ValueChanged event.
    /// </summary>
    /// <param name="e">Event arguments.</param>
    protected virtual void OnValueChanged(EventArgs e)
    {

        // Subscribers to ValueChanged are notified before Command runs.
        if (ValueChanged != null)
        {
            ValueChanged(this, e);
        }
        Command?.Execute(CommandParameter);
    }

    /// <summary>
    /// Values below MinimumValue are raised to it and values above MaximumValue are lowered to it;
    /// with the defaults, -5 becomes 0 and 450 becomes 400. Because the maximum is checked last, it
    /// wins if the minimum is greater than the maximum.
    /// </summary>
    private double ClampToRange(double value)
    {
        if (value < this.MinimumValue)
        {
            value = this.MinimumValue;
        }

        if (value > this.MaximumValue)
        {
            value = this.MaximumValue;
        }

        return value;
    }

    /// <summary>
    /// Gets or Sets Value property. This is a bindable property.
    /// </summary>
    public double Value
    {
        get => (double)GetValue(ValueProperty);
        set
        {
            // There is no equality check, so assigning the same number again still raises
            // ValueChanged and executes Command.
            SetValue(ValueProperty, value);
            this.OnValueChanged(new EventArgs());
        }
    }

    private async void OnPickerClicked(object sender, EventArgs e)
    {
        // A disabled control ignores picker taps.
        if (!IsEnabled)
        {
            return;
        }

        IPageDialogService dialogService = Application.Current!.Handler.MauiContext!.Services.GetService<IPageDialogService>();
        // Only presets inside the current range are offered; with MinimumValue 50 and MaximumValue
        // 200, the list is 50, 75, 100, 150 and 200 percent.
        Dictionary<string, object> par = new()
        {
            {
                "Items", new int[] { 25, 50, 75, 100, 150, 200, 300, 400 }.Where(x => (x >= this.MinimumValue && x <= this.MaximumValue)).Select(x => new PickerItem() { Text = $"{x}%" }).ToArray()
            }
        };

        IDictionary<string, object> res = await PickerDialogViewModel.GenerateVM().GeneratePopup(par);
        // Only a result holding a PickerItem under "Selected" is applied, so dismissing the picker
        // leaves both the text and Value unchanged.
        if (res?.TryGetValue("Selected", out object o) == true &&
            o is PickerItem v)
        {
            Text.Text = v.Text;

            // The preset goes through the same path as typed text, so "150%" is stripped, parsed,
            // clamped and shown as "150.0%".
            this.OnTextCompleted(sender, e);
        }
    }

    private void OnTextCompleted(object sender, EventArgs e)
    {
        // allow user to input text without 
        // the % sign automatically appearing
        string data = Text.Text;
        int index = -1;
        // Text is cut at the last percent sign, which drops that sign and anything after it; for
        // example, "12.5%" becomes "12.5".
        if ((index = data.LastIndexOf("%")) != -1)
        {
            data = data.Substring(0, index);
        }

        // Handle data if data is empty
        if (string.IsNullOrEmpty(data))
        {
            // Empty input sets Value to 0 without clamping, so Value can be 0 even when
            // MinimumValue is higher.
            this.Value = 0;
        }
        else
        {
            // Text that does not parse leaves Value unchanged, and the reformat below then puts
            // the previous value back in the entry.
            if (double.TryParse(data, out double val))
            {
                this.Value = this.ClampToRange(val);
            }
        }

        // Recover decimal places in calculated values
        this.Text.Text = $"{this.Value:F1}%";
    }

    void OnTextFocused(object sender, FocusEventArgs e)
    {
        // restore % symbol for display purposes
        if (Microsoft.Maui.Devices.DeviceInfo.Platform.Equals(Microsoft.Maui.Devices.DevicePlatform.Android))
        {
            Text.Text = Text.Text;
        }
        else
        {
            // On other platforms the trailing percent signs are removed while editing, so the user
            // works with the bare number.
            Text.Text = this.Text.Text.TrimEnd('%');
        }
    }

    public void UnFocusEntry()
    {
        // Unfocus is called only when the entry actually has focus.
        if (this.Text.IsFocused)
        {
            this.Text.Unfocus();
        }
    }
}
