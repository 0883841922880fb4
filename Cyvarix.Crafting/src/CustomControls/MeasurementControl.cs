/*
 * A numeric control for a length with a unit suffix. Value is held in millimetres, and
 * MeasurementControlDelegate, installed by the constructor, renders it, steps it and parses typed
 * text back into it, converting through inches at 25.4 mm per inch when the units are imperial.
 * Setting MeasurementUnits pushes the unit into the delegate and redraws the current Value in that
 * unit. Unlike IndividualMeasurementControl, it has no special "-" display values and does not set
 * disableLongPress.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

namespace Cyvarix.Crafting.CustomControls;

public class MeasurementControl : NumericControl
{
    public static readonly BindableProperty MeasurementUnitsProperty =
      BindableProperty.Create("MeasurementUnits", typeof(MeasurementUnitsEnum), typeof(MeasurementControl), MeasurementUnitsEnum.Metric, BindingMode.OneWay, null, (obj, _, val) =>
      {
          MeasurementControl control = (MeasurementControl)obj;
          if (val is MeasurementUnitsEnum units)
              if (control.Delegate is MeasurementControlDelegate measurementDelegate)
              {
                  measurementDelegate.MeasurementUnits = units;
              }
          control.Delegate.ValuePropertyHandler(control, control.Value);
      });

    /// <summary>
    /// The value is copied into the delegate only when the delegate is a
    /// MeasurementControlDelegate. Unlike a change of units, a change here does not redraw the
    /// text.
    /// </summary>
    public static readonly BindableProperty UseUnitsConvertersProperty =
      BindableProperty.Create("UseUnitsConverters", typeof(bool), typeof(MeasurementControl), false, BindingMode.OneWay, null, (obj, _, val) =>
      {
          MeasurementControl control = (MeasurementControl)obj;
          if (val is bool useUnitsConverters)
              if (control.Delegate is MeasurementControlDelegate measurementDelegate)
                  measurementDelegate.UseUnitsConverters = useUnitsConverters;
      });

    public MeasurementUnitsEnum MeasurementUnits
    {
        get => (MeasurementUnitsEnum)GetValue(MeasurementUnitsProperty);
        set => SetValue(MeasurementUnitsProperty, value);
    }

    public bool UseUnitsConverters
    {
        get => (bool)GetValue(UseUnitsConvertersProperty);
        set => SetValue(UseUnitsConvertersProperty, value);
    }

    public MeasurementControl() : base()
    {
        Delegate = new MeasurementControlDelegate();
    }
}

internal class MeasurementControlDelegate : NumericControl.IDelegate
{

    public MeasurementUnitsEnum MeasurementUnits { get; set; }
    public bool UseUnitsConverters { get; set; }

    void NumericControl.IDelegate.ValuePropertyHandler(NumericControl control, double d)
    {
        control.Text.Text = ValueAsMeasurementString(control, d);
    }

    /// <summary>
    /// Adds the step to the current millimetre Value and clamps it, so repeated steps stop at
    /// MinimumValue or MaximumValue.
    /// </summary>
    void NumericControl.IDelegate.Increment(NumericControl control, double incrementValue)
    {
        double d = ClampToRange(control, control.Value + incrementValue);
        control.Value = d;
    }

    /// <summary>
    /// Truncates at the last " mm", then "mm", then a quote, so "12 mm" and "12mm" both parse as
    /// 12; anything after a marker is dropped too. If parsing fails, Value is kept and its text is
    /// redrawn, discarding the input.
    /// </summary>
    void NumericControl.IDelegate.OnTextCompleted(NumericControl control)
    {
        bool metric = MeasurementUnits == MeasurementUnitsEnum.Metric;

        string text = control.Text.Text;

        // Remove the units appended to the value
        var caret = text.LastIndexOf(" mm");
        if (caret != -1)
            text = text.Substring(0, caret);
        caret = text.LastIndexOf("mm");
        if (caret != -1)
            text = text.Substring(0, caret);
        caret = text.LastIndexOf("\"");
        if (caret != -1)
            text = text.Substring(0, caret);

        if (double.TryParse(text, out double d))
        {
            // Convert to metric.
            if (!metric)
                d *= 25.4;

            // Clamping happens after the inch conversion, so MinimumValue and MaximumValue are in
            // millimetres.
            control.Value = ClampToRange(control, d);
        }
        control.Text.Text = ValueAsMeasurementString(control, control.Value);
    }

    void NumericControl.IDelegate.OnTextFocused(NumericControl control)
    {
        string mmUnit = " mm";
        string inchUnit = "\"";
        // On Android the suffix stays while editing. Elsewhere, trailing spaces, m and quote
        // characters are trimmed so only the number is edited.
        if (DeviceInfo.Platform.Equals(DevicePlatform.Android))
        {
            control.Text.Text = control.Text.Text;
        }
        else
        {
            control.Text.Text = control.Text.Text.TrimEnd(mmUnit.ToCharArray());
            control.Text.Text = control.Text.Text.TrimEnd(inchUnit.ToCharArray());
        }
    }

    private static double ClampToRange(NumericControl control, double value)
    {
        if (value < control.MinimumValue)
            value = control.MinimumValue;
        if (value > control.MaximumValue)
            value = control.MaximumValue;
        return value;
    }

    private string ValueAsMeasurementString(NumericControl control, double d)
    {
        bool metric = MeasurementUnits == MeasurementUnitsEnum.Metric;
        if (!metric)
            d = d / 25.4;

        // Metric shows whole millimetres and imperial shows two decimals; any precision other than
        // Whole adds one more digit, so 25.4 mm becomes "25.4 mm" or "1.000"". N formats use the
        // current culture's group and decimal separators.
        string formatted = metric ? d.ToString("N0") : d.ToString("N2");
        if (control.Precision != NumericControl.PrecisionEnum.Whole)
            formatted = metric ? d.ToString("N1") : d.ToString("N3");
        return formatted + (metric ? " mm" : "\"");
    }
}
