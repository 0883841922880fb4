/*
 * Provides a numeric entry for angles whose value is kept above -180 and up to 180 degrees, and
 * shown with one decimal and a degree sign. AngleControl installs AngleControlDelegate, which
 * NumericControl calls on value changes, increments, focus and completed text. Each path that sets
 * or shows a value passes it through ClampToRange, so out-of-range input wraps around instead of
 * being rejected.
 */
using System;
using Microsoft.Maui.Devices;

namespace Cyvarix.Crafting.CustomControls
{
    public class AngleControl : NumericControl
    {
        public AngleControl()
        {
            this.Delegate = new AngleControlDelegate();

            // limit the range of values
            this.MinimumValue = -180;
            // ClampToRange steps by 360, so it lands inside this range only while MaximumValue
            // minus MinimumValue is 360.
            this.MaximumValue = 180;
        }
    }

    class AngleControlDelegate : NumericControl.IDelegate
    {
        void NumericControl.IDelegate.ValuePropertyHandler(NumericControl control, double d)
        {
            control.Text.Text = ValueAsAngleString(control, d);
        }

        void NumericControl.IDelegate.Increment(NumericControl control, double incrementValue)
        {
            // Wraps instead of stopping at the ends: 175 plus 10 gives 185, which becomes -175.
            var newVal = ClampToRange(control, control.Value + incrementValue);

            control.Value = newVal;
        }

        void NumericControl.IDelegate.OnTextCompleted(NumericControl control)
        {
            var text = control.Text.Text;

            // -5° -> -5
            var degreesLoc = text.LastIndexOf("°");
            // Everything from the last degree sign onward is cut off before parsing.
            if (degreesLoc != -1)
            {
                text = text.Substring(0, degreesLoc);
            }

            if (string.IsNullOrEmpty(text)) // empty  string -> set to 0
            {
                control.Value = 0.0;
            }

            // If parsing fails, including for the empty string just set to 0, the previous Value
            // is kept and the text below is rebuilt from it, so invalid input shows the last valid
            // angle again.
            if (double.TryParse(text, out var value))
            {
                control.Value = ClampToRange(control, value);
            }

            control.Text.Text = ValueAsAngleString(control, control.Value);
        }

        void NumericControl.IDelegate.OnTextFocused(NumericControl control)
        {
            if (DeviceInfo.Platform.Equals(DevicePlatform.Android))
            {
                control.Text.Text = control.Text.Text;
            }
            else
            {
                // Removes trailing degree signs so the user edits only the number; OnTextCompleted
                // adds the sign back.
                control.Text.Text = control.Text.Text.TrimEnd('°');
            }
        }

        private static double ClampToRange(NumericControl control, double value)
        {
            // C# remainder keeps the sign, so -540 becomes -180 and the first loop lifts it to
            // 180, while 370 becomes 10 and passes both loops unchanged; results lie in (-180,
            // 180], with -180 shown as 180.
            value %= 360.0;

            while (value <= control.MinimumValue)
            {
                value += 360.0;
            }

            while (value > control.MaximumValue)
            {
                value -= 360.0;
            }

            return value;
        }

        static string ValueAsAngleString(NumericControl control, double d)
        {
            d = ClampToRange(control, d);
            // N1 gives one decimal place with group separators in the current culture, so 45
            // becomes 45.0°.
            return d.ToString("N1") + "°";

        }
    }
}
