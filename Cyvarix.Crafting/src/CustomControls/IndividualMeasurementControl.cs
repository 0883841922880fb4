/*
 * A numeric control that shows a length with a unit suffix. Value is stored in millimetres and
 * converted to inches for display and entry when the units are imperial. The constructor installs
 * IndividualMeasurementControlDelegate, which the NumericControl base calls to render Value as
 * text, step it, and parse typed text back into it. Changing MeasurementUnits copies the unit into
 * the delegate and re-renders the current Value. Unlike MeasurementControl, it maps certain values
 * and texts to a bare "-" and sets disableLongPress.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

namespace Cyvarix.Crafting.CustomControls;

public class IndividualMeasurementControl : NumericControl
{
    /// <summary>
    /// The callback updates the delegate first and then re-renders, so the new text uses the new
    /// unit. The re-render runs even when the delegate is some other type.
    /// </summary>
    public static readonly BindableProperty MeasurementUnitsProperty =
      BindableProperty.Create("MeasurementUnits", typeof(MeasurementUnitsEnum), typeof(IndividualMeasurementControl), MeasurementUnitsEnum.Metric, BindingMode.OneWay, null, (obj, _, val) =>
      {
          IndividualMeasurementControl control = (IndividualMeasurementControl)obj;
          if (val is MeasurementUnitsEnum units)
              if (control.Delegate is IndividualMeasurementControlDelegate measurementDelegate)
              {
                  measurementDelegate.MeasurementUnits = units;
              }
          control.Delegate.ValuePropertyHandler(control, control.Value);
      });

    public static readonly BindableProperty UseUnitsConvertersProperty =
      BindableProperty.Create("UseUnitsConverters", typeof(bool), typeof(IndividualMeasurementControl), false, BindingMode.OneWay, null, (obj, _, val) =>
      {
          IndividualMeasurementControl control = (IndividualMeasurementControl)obj;
          if (val is bool useUnitsConverters)
              if (control.Delegate is IndividualMeasurementControlDelegate measurementDelegate)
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

    public IndividualMeasurementControl() : base()
    {
        Delegate = new IndividualMeasurementControlDelegate();
        disableLongPress = true;
    }
}

internal class IndividualMeasurementControlDelegate : NumericControl.IDelegate
{

    public MeasurementUnitsEnum MeasurementUnits { get; set; }
    public bool UseUnitsConverters { get; set; }

    void NumericControl.IDelegate.ValuePropertyHandler(NumericControl control, double d)
    {
        control.Text.Text = ValueAsMeasurementString(control, d);
    }

    void NumericControl.IDelegate.Increment(NumericControl control, double incrementValue)
    {
        double d = ClampToRange(control, control.Value + incrementValue);
        control.Value = d;
    }

    /// <summary>
    /// Strips a unit suffix, parses the number, converts inches to millimetres and clamps. For
    /// example, 1.5" becomes 1.5, then 38.1 mm, and is shown again as 1.500" at non-whole
    /// precision. Stripping ignores the current unit, so "25 mm" typed in imperial mode is read as
    /// 25 inches. Unparseable text leaves Value as it was and restores its text.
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

        // Bugfix for negative sign when focused on textentry
        if (text == "-15.0" || text == "-" || text == "-0.591")
        {
            // These texts leave Value unchanged and show a lone "-" with no unit.
            control.Text.Text = "-";
            return;
        }

        if (double.TryParse(text, out double d))
        {
            // Convert to metric.
            if (!metric)
                d *= 25.4; 

            control.Value = ClampToRange(control, d);
        }
        control.Text.Text = ValueAsMeasurementString(control, control.Value);
    }

    void NumericControl.IDelegate.OnTextFocused(NumericControl control)
    {
        string mmUnit = " mm";
        string inchUnit = "\"";
        if (DeviceInfo.Platform.Equals(DevicePlatform.Android))
        {
            control.Text.Text = control.Text.Text;
        }
        else
        {
            // TrimEnd treats each unit string as a set of characters, removing any trailing
            // spaces, m and quote characters, so "12.5 mm" becomes "12.5". On Android the suffix
            // is kept.
            control.Text.Text = control.Text.Text.TrimEnd(mmUnit.ToCharArray());
            control.Text.Text = control.Text.Text.TrimEnd(inchUnit.ToCharArray());
        }
    }

    /// <summary>
    /// The minimum is applied before the maximum, so if MinimumValue exceeds MaximumValue the
    /// result is MaximumValue.
    /// </summary>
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
        // This is an exact double comparison: only a Value of exactly 0.1 mm shows as a bare "-",
        // and the check runs before any unit conversion.
        if (d == 0.1)
            return "-";

        bool metric = MeasurementUnits == MeasurementUnitsEnum.Metric;
        if (!metric)
            d = d / 25.4;

        string formatted = metric ? d.ToString("N0") : d.ToString("N2");
        if (control.Precision != NumericControl.PrecisionEnum.Whole)
            formatted = metric ? d.ToString("N1") : d.ToString("N3");

        // These only match at non-whole precision: -15 mm gives "-15.0" with N1 but "-15" with N0.
        // The result still gets the unit suffix, giving for example "- mm".
        if(formatted == "-15.0" || formatted == "-0.591")
            formatted = "-";

        return formatted + (metric ? " mm" : "\"");
    }
}
