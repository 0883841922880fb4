/*
 * A .NET MAUI stepper control that edits a double through minus and plus buttons and a text entry,
 * and keeps it in the two-way bindable Value. Each button press picks a signed step from
 * ControlType and Precision, then starts a timer. A quick release applies one step. Holding past
 * 500 ms marks a long press and repeats the step every 100 ms on the main thread until release.
 * When an IDelegate is set, stepping, text commit, focus and Value display go to it. Otherwise the
 * control clamps to MinimumValue and MaximumValue and formats the text itself. Every applied
 * change raises ValueChanged and runs Command.
 */
using System.Timers;
using System.Windows.Input;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Utility;
using Microsoft.Maui.Devices;
using Graphics = Microsoft.Maui.Graphics;

namespace Cyvarix.Crafting.CustomControls;

public partial class NumericControl : ContentView
{
    /// <summary>
    /// When true, a press never starts the repeat timer, so each press gives one step, and
    /// Increment drops a step whenever ClickHandler reports a double click.
    /// </summary>
    public bool disableLongPress = false;
    
    public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
        nameof(BorderColor), typeof(Graphics.Color), typeof(NumericControl), Graphics.Colors.Black,
        propertyChanged: (obj, _, val) =>
        {
            var b = (NumericControl)obj;
            // Returns without effect while the named border elements are still null, so the new
            // color is only applied once both exist.
            if (b.LeftBorder is null || b.RightBorder is null)
                return;

            b.LeftBorder.BackgroundColor = b.RightBorder.BackgroundColor = (Graphics.Color)val;
        });

    /// <summary>
    /// The defaults span the whole double range, so stepping and typed input are only clamped once
    /// a binding sets a narrower range.
    /// </summary>
    public static readonly BindableProperty MaximumValueProperty = BindableProperty.Create(
        nameof(MaximumValue), typeof(double), typeof(NumericControl), double.MaxValue);

    public static readonly BindableProperty MinimumValueProperty = BindableProperty.Create(
        nameof(MinimumValue), typeof(double), typeof(NumericControl), double.MinValue);

    /// <summary>
    /// When this changes, the mixed-values image is shown or hidden to match it; Value changes also
    /// resync the image from this flag.
    /// </summary>
    public static readonly BindableProperty HasMixedValuesProperty = BindableProperty.Create(
        nameof(HasMixedValues), typeof(bool), typeof(NumericControl), false,
        propertyChanged: OnHasMixedValuesChanged);

    public static readonly BindableProperty HoveringProperty = BindableProperty.Create(
        nameof(Hovering), typeof(bool), typeof(NumericControl), false);

    public static readonly BindableProperty IsControlActionCompletedProperty = BindableProperty.Create(
        nameof(IsControlActionCompleted), typeof(bool), typeof(NumericControl), false,
        propertyChanged: (obj, _, val) =>
        {
            var b = (NumericControl)obj;
            // Only a change to true unfocuses the entry; setting it back to false does nothing.
            if (val is bool && (bool)val)
            {
                b.Text.Unfocus();
            }
        });

    public static readonly BindableProperty ControlTypeProperty = BindableProperty.Create(
        nameof(ControlType), typeof(string), typeof(NumericControl));

    /// <summary>
    /// Defaults to double.MinValue and binds two-way, so steps and typed input written here flow
    /// back to the bound source.
    /// </summary>
    public static readonly BindableProperty ValueProperty = BindableProperty.Create(
        nameof(Value), typeof(double), typeof(NumericControl), double.MinValue, BindingMode.TwoWay,
        propertyChanged: (obj, _, val) =>
        {
            var b = (NumericControl)obj;
            b.MixedValuesImage.IsVisible = b.HasMixedValues;

            if (val is double)
            {
                var value = (double)val;

                // With a delegate set, the delegate alone decides what the entry shows for the new
                // value; without one, the text is formatted by ValueAsString.
                if (b.Delegate != null)
                {
                    b.Delegate.ValuePropertyHandler(b, value);
                }
                else
                {
                    b.Text.Text = b.ValueAsString(value);
                }
            }
        }
    );

    public static readonly BindableProperty PrecisionProperty = BindableProperty.Create(
        nameof(Precision), typeof(PrecisionEnum), typeof(NumericControl), PrecisionEnum.Whole);

    public static readonly BindableProperty IsInputDisabledProperty = BindableProperty.Create(
        nameof(IsInputDisabled), typeof(bool), typeof(NumericControl), false);
    
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(
        nameof(Command), typeof(ICommand), typeof(NumericControl), null);
    
    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
        nameof(CommandParameter), typeof(object), typeof(NumericControl), null);
    
    /// <summary>
    /// When set, this replaces the control's own clamping and formatting in stepping, text commit,
    /// focus and value display.
    /// </summary>
    public IDelegate Delegate { get; set; }

    /// <summary>
    /// Holds the signed step chosen by SetIncrementValue on each button press; ticks and the
    /// release step read it back through IncrementValue.
    /// </summary>
    double _incrementValue;

    /// <summary>
    /// Subclasses can override this to adjust the step each time IncrementValue is read; the base
    /// returns the stored step unchanged.
    /// </summary>
    protected virtual double MaybeOverriddenIncrementValue(double value)
    {
        return value;
    }

    public double IncrementValue
    {
        get => MaybeOverriddenIncrementValue(_incrementValue);
        set => _incrementValue = value;
    }

    /// <summary>
    /// SetIncrementValue compares these names, as strings, against ControlType to choose the step
    /// size.
    /// </summary>
    public enum NumericControlType
    {
        Speed,
        Force,
        SeamAllowance
    }

    /// <summary>
    /// Whole has the value 0, which SetIncrementValue tests through (int)Precision == 0.
    /// </summary>
    public enum PrecisionEnum
    {
        Whole,
        Tenths
    }

    /// <summary>
    /// Implementations take over the work the control otherwise does itself: applying a step,
    /// committing typed text, preparing the entry on focus, and showing a new Value.
    /// </summary>
    public interface IDelegate
    {
        void Increment(NumericControl control, double incrementValue);
        void OnTextCompleted(NumericControl control);
        void OnTextFocused(NumericControl control);
        void ValuePropertyHandler(NumericControl control, double d);
    }

    /// <summary>
    /// Ignores bindables of other types and non-bool values; otherwise mirrors the flag onto the
    /// mixed-values image.
    /// </summary>
    static void OnHasMixedValuesChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is NumericControl numericControl && newValue is bool)
        {
            var mixedValuesFlag = (bool)newValue;
            numericControl.MixedValuesImage.IsVisible = mixedValuesFlag;
        }
    }

    public NumericControl()
    {
        InitializeComponent();
    }

    public Graphics.Color BorderColor
    {
        get => (Graphics.Color)GetValue(BorderColorProperty);
        set => SetValue(BorderColorProperty, value);
    }

    public PrecisionEnum Precision
    {
        get => (PrecisionEnum)GetValue(PrecisionProperty);
        set => SetValue(PrecisionProperty, value);
    }

    public double MinimumValue
    {
        get => (double)GetValue(MinimumValueProperty);
        set => SetValue(MinimumValueProperty, value);
    }

    public bool HasMixedValues
    {
        get => (bool)GetValue(HasMixedValuesProperty);
        set => SetValue(HasMixedValuesProperty, value);
    }

    public bool Hovering
    {
        get => (bool)GetValue(HoveringProperty);
        set => SetValue(HoveringProperty, value);
    }

    public double MaximumValue
    {
        get => (double)GetValue(MaximumValueProperty);
        set => SetValue(MaximumValueProperty, value);
    }

    public bool IsInputDisabled
    {
        get => (bool)GetValue(IsInputDisabledProperty);
        set => SetValue(IsInputDisabledProperty, value);
    }

    public bool IsControlActionCompleted
    {
        get => (bool)GetValue(IsControlActionCompletedProperty);
        set => SetValue(IsControlActionCompletedProperty, value);
    }

    public string ControlType
    {
        get => (string)GetValue(ControlTypeProperty);
        set => SetValue(ControlTypeProperty, value);
    }
    
    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }
    
    public object CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    public event EventHandler ValueChanged;

    /// <summary>
    /// Raises the event first, then runs Command with CommandParameter, without checking
    /// CanExecute.
    /// </summary>
    protected virtual void OnValueChanged(EventArgs e)
    {
        ValueChanged?.Invoke(this, e);
        Command?.Execute(CommandParameter);
    }

    public double Value
    {
        get => (double)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    /// <summary>
    /// Without a delegate, the step is added and the sum clamped, e.g. Value 95, step 10 and
    /// MaximumValue 100 give 100. Either way, OnValueChanged fires afterwards, even when clamping
    /// leaves the value unchanged.
    /// </summary>
    private void Increment(double incrementValue, EventArgs e)
    {
        if (disableLongPress && ClickHandler.Instance.IsDoubleClick()) return;
        if (Delegate != null)
        {
            Delegate.Increment(this, incrementValue);
            OnValueChanged(e);
        }
        else
        {
            var value = Value + incrementValue;
            if (value < MinimumValue)
            {
                value = MinimumValue;
            }

            if (value > MaximumValue)
            {
                value = MaximumValue;
            }

            Value = value;

            OnValueChanged(e);
        }
    }

    /// <summary>
    /// System.Timers.Timer raises Elapsed on a pool thread, so the step is queued onto the main
    /// thread, while the long-press flag is set here at once.
    /// </summary>
    private void OnIncrementTimerElapsed(object sender, ElapsedEventArgs e)
    {
        _isLongPressed = true;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            Increment(IncrementValue, e);
        });

        // The first tick comes after 500 ms; from then on it fires every 100 ms, so a held button
        // repeats the step about ten times a second.
        _longPressTimer.Interval = 100;
    }

    /// <summary>
    /// A tick handler that also takes the pressed element; after each queued step it keeps the
    /// timer running only while OnButtonPressed reports that element as pressed.
    /// </summary>
    private void OnIncrementTimerMacElapsed(object sender, ElapsedEventArgs e, VisualElement element)
    {
        _isLongPressed = true;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            Increment(IncrementValue, e);
            
            if (_longPressTimer != null)
            {
                if (OnButtonPressed(element))
                {
                    _longPressTimer.Enabled = true;    
                }
                else
                {
                    _longPressTimer.Enabled = false;
                }
            }
        });

        _longPressTimer.Interval = 100;
    }

    /// <summary>
    /// Null when no press is in progress; StartLongPressTimer creates it and EndLongPressTimer
    /// disposes it and clears it.
    /// </summary>
    private System.Timers.Timer _longPressTimer;
    /// <summary>
    /// Set by the first timer tick; the release handlers read it to tell a tap (one step) from a
    /// hold (steps already applied by ticks).
    /// </summary>
    bool _isLongPressed;
    

    private void StartLongPressTimer(VisualElement element = null)
    {
        if (disableLongPress) return;
        // A timer that is already running is kept, so repeated press events don't stack several
        // timers.
        if (_longPressTimer != null)
        {
            return;
        }

        _longPressTimer = new System.Timers.Timer(500);
        _longPressTimer.Elapsed += OnIncrementTimerElapsed;
        _longPressTimer.Enabled = true;
        
    }

    /// <summary>
    /// Unsubscribes, stops and disposes, then clears the field so the next press builds a fresh
    /// timer. Ticks already queued on the main thread may still run after this returns.
    /// </summary>
    private void EndLongPressTimer()
    {
        if (_longPressTimer == null)
        {
            return;
        }

        _longPressTimer.Elapsed -= OnIncrementTimerElapsed;
        _longPressTimer?.Stop();
        _longPressTimer?.Dispose();
        _longPressTimer = null;
    }

    /// <summary>
    /// The step is set before the timer starts because every tick reads IncrementValue. The
    /// long-press flag is cleared so that a later release can spot a tap.
    /// </summary>
    private void OnMinusPressed(object sender, EventArgs e)
    {
        NumericControlHelper.Instance.SetMinusClicked(true);
        SetIncrementValue(ButtonType.Minus);
        _isLongPressed = false;
        if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
        {
            StartLongPressTimer(MinusButton);
        }
        else
        {
            StartLongPressTimer();
        }
    }

    private void OnMinusReleased(object sender, EventArgs e)
    {
        EndLongPressTimer();
        if (!_isLongPressed)
        {
            // The as cast of a plain EventArgs yields null, so ValueChanged handlers receive null
            // args for a tap step.
            Increment(IncrementValue, new EventArgs() as ElapsedEventArgs);
        }

        _isLongPressed = false;
    }

    private void OnPlusPressed(object sender, EventArgs e)
    {
        NumericControlHelper.Instance.SetMinusClicked(false);
        SetIncrementValue(ButtonType.Plus);
        _isLongPressed = false;
        if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
        {
            StartLongPressTimer(PlusButton);   
        }
        else
        {
            StartLongPressTimer();
        }
    }

    private void OnPlusReleased(object sender, EventArgs e)
    {
        EndLongPressTimer();
        if (!_isLongPressed)
        {
            Increment(IncrementValue, new EventArgs() as ElapsedEventArgs);
        }

        _isLongPressed = false;
    }

    /// <summary>
    /// Without a delegate, the text is parsed and clamped into Value. Min 0, Max 100 and "150" give
    /// Value 100 and text "100"; unparsable text such as "abc" leaves Value as is.
    /// </summary>
    private void OnTextCompleted(object sender, EventArgs e)
    {
        if (Delegate != null)
        {
            Delegate.OnTextCompleted(this);
            OnValueChanged(new EventArgs() as ElapsedEventArgs);
        }
        else
        {
            double newValue = 0d;
            // double.TryParse uses the current culture and accepts group separators, so "1,234.5"
            // produced by the N formats parses back in en-US.
            if (double.TryParse(Text.Text, out newValue))
            {
                if (newValue < MinimumValue)
                {
                    newValue = MinimumValue;
                }

                if (newValue > MaximumValue)
                {
                    newValue = MaximumValue;
                }

                Value = newValue;
            }

            // Rewritten every time because setting Value refreshes the text only when the value
            // changes; this restores the formatted value after bad input or an unchanged number.
            Text.Text = ValueAsString(Value);
            OnValueChanged(new EventArgs() as ElapsedEventArgs);
        }
    }

    /// <summary>
    /// Hiding the mixed-values image first lets the user edit a plain number. On MacCatalyst and
    /// Android, a delegate's own focus handling is final.
    /// </summary>
    private void OnTextFocused(object sender, FocusEventArgs e)
    {
        MixedValuesImage.IsVisible = false;
        if (Delegate != null)
        {
            Delegate.OnTextFocused(this);
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.Android))
            {
                return;    
            }
            
            if (Delegate != null)
            {
                // A negative value with this delegate leaves just a "-" in the entry for the user
                // to complete.
                if (Delegate is IndividualMeasurementControlDelegate && Value < 0)
                {
                    Text.Text = "-";
                    return;
                }    
            }
        }

        // Divides by 25.4 (millimetres per inch) when ShouldConvertMetricToInched is true, so a
        // Value of 50.8 with imperial formatting shows "2.00".
        var valueToEvaluate = ShouldConvertMetricToInched() ? (Value / 25.4) : Value;
        Text.Text = ValueAsString(valueToEvaluate);
    }

    /// <summary>
    /// Defaults to N0. For both measurement delegate types, imperial uses N2 and metric N0, or N3
    /// and N1 when Precision isn't Whole; e.g. 12.3456 imperial Tenths gives "12.346". Other cases
    /// use N1 for Tenths. N formats add culture group separators.
    /// </summary>
    private string ValueAsString(double d)
    {
        var result = d.ToString("N0");
        if (Delegate != null)
        {
            var md = Delegate as MeasurementControlDelegate;
            if (md != null)
            {
                result = md.MeasurementUnits == MeasurementUnitsEnum.Imperial ?
                    d.ToString("N2") : d.ToString("N0");
                if (Precision != PrecisionEnum.Whole)
                {
                    result = md.MeasurementUnits == MeasurementUnitsEnum.Imperial ?
                        d.ToString("N3") : d.ToString("N1");
                }
                return result;
            }
        }
        
        if (Delegate != null)
        {
            var md = Delegate as IndividualMeasurementControlDelegate;
            if (md != null)
            {
                result = md.MeasurementUnits == MeasurementUnitsEnum.Imperial ?
                    d.ToString("N2") : d.ToString("N0");
                if (Precision != PrecisionEnum.Whole)
                {
                    result = md.MeasurementUnits == MeasurementUnitsEnum.Imperial ?
                        d.ToString("N3") : d.ToString("N1");
                }
                return result;
            }
        }
        
        if (Precision != PrecisionEnum.Whole)
        {
            result = d.ToString("N1");
        }

        return result;
    }

    /// <summary>
    /// True only for the two measurement delegate types when both UseUnitsConverters is set and the
    /// units are Imperial; false with no delegate or another delegate type.
    /// </summary>
    private bool ShouldConvertMetricToInched()
    {
        if (Delegate != null)
        {
            var md = Delegate as MeasurementControlDelegate;
            if (md!=null)
            {
                return md.UseUnitsConverters && (md.MeasurementUnits == MeasurementUnitsEnum.Imperial);
            }
        }
        
        if (Delegate != null)
        {
            var md = Delegate as IndividualMeasurementControlDelegate;
            if (md!=null)
            {
                return md.UseUnitsConverters && (md.MeasurementUnits == MeasurementUnitsEnum.Imperial);
            }
        }

        return false;
    }

    private enum ButtonType
    {
        Plus,
        Minus
    }
    
    /// <summary>
    /// Returns false for any element, so the MacCatalyst tick handler disables the timer after each
    /// tick.
    /// </summary>
    public bool OnButtonPressed(VisualElement element)
    {
        return false;
    }

    /// <summary>
    /// Speed uses 50 or 0.1, Force 10 or 0.1, and any other ControlType 1 or 0.1, by Whole or
    /// Tenths precision. Minus negates the step.
    /// </summary>
    private void SetIncrementValue(ButtonType type)
    {
        switch (type)
        {
            case ButtonType.Plus:
                if (ControlType == NumericControlType.Speed.ToString())
                {
                    IncrementValue = ((int)Precision == 0 ? 50 : 0.1);
                }
                else if (ControlType == NumericControlType.Force.ToString())
                {
                    IncrementValue = ((int)Precision == 0 ? 10 : 0.1);
                }
                else if (ControlType == NumericControlType.SeamAllowance.ToString())
                {
                    // SeamAllowance sets a step only with an IndividualMeasurementControlDelegate:
                    // 3.175 for Imperial and 1 otherwise. With any other delegate, IncrementValue
                    // keeps its previous step.
                    if (Delegate != null)
                    {
                        var md = Delegate as IndividualMeasurementControlDelegate;
                        if (md!=null)
                        {
                            IncrementValue = (md.MeasurementUnits == MeasurementUnitsEnum.Imperial ? 3.175 : 1);
                        }
                    }
                }
                else
                {
                    IncrementValue = ((int)Precision == 0 ? 1 : 0.1);
                }
                break;
            
            case ButtonType.Minus:
                if (ControlType == NumericControlType.Speed.ToString())
                {
                    IncrementValue = ((int)Precision == 0 ? -50 : -0.1);
                }
                else if (ControlType == NumericControlType.Force.ToString())
                {
                    IncrementValue = ((int)Precision == 0 ? -10 : -0.1);
                }
                else if (ControlType == NumericControlType.SeamAllowance.ToString())
                {
                    if (Delegate != null)
                    {
                        var md = Delegate as IndividualMeasurementControlDelegate;
                        if (md != null)
                        {
                            IncrementValue = (md.MeasurementUnits == MeasurementUnitsEnum.Imperial ? -3.175 : -1);
                        }
                        
                    }
                }
                else
                {
                    IncrementValue = ((int)Precision == 0 ? -1 : -0.1);
                }
                break;
        }
    }

    /// <summary>
    /// Unfocuses the entry only when it has focus, so calling this on an unfocused control does
    /// nothing.
    /// </summary>
    public void UnFocusEntry()
    {
        if (Text.IsFocused)
        {
            Text.Unfocus();
        }
    }
}
