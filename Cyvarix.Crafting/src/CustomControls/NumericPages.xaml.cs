/*
 * Implements a numeric stepper: a text entry flanked by minus and plus buttons, with its value,
 * limits, precision and appearance held in bindable properties. Pressing a button picks a signed
 * step and starts a 500 ms timer that keeps stepping every 100 ms while the button is held;
 * releasing stops the timer and, if the timer never fired, applies one step. When a Delegate is
 * set, stepping, text entry, focus and value display are handed to it; otherwise the control
 * clamps to MinimumValue..MaximumValue and formats the text itself. Each user change ends in
 * OnValueChanged, which raises ValueChanged and executes Command.
 */
using System;
using System.Windows.Input;
using Cyvarix.Crafting.Utility;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Dispatching;
using System.Timers;
using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel;

namespace Cyvarix.Crafting.CustomControls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class NumericPages : ContentView
{
	/// <summary>
	/// Occurs whenever a value is changed by the user
	/// </summary>
	public event EventHandler? ValueChanged;

	/// <summary>
	/// When true, no repeat timer is created, so each press gives exactly one step on release, and
	/// Increment ignores a step that ClickHandler reports as a double click.
	/// </summary>
	public bool disableLongPress = false;


	/// <summary>
	/// Backing storage for the IncrementValue property
	/// </summary>
	double _incrementValue;

	/// <summary>
	/// Non-null only between a press and its release; StartLongPressTimer uses this to avoid
	/// creating a second timer.
	/// </summary>
	System.Timers.Timer? _longPressTimer;
	/// <summary>
	/// Set once the timer has fired at least once, so the release handler knows not to add an extra
	/// single step.
	/// </summary>
	bool _isLongPressed;

	/// <summary>
	/// Property that MAY be overridden
	/// Subclass can override this method and change incremental value before returning to property `IncrementValue`
	/// </summary>
	protected virtual double MaybeOverriddenIncrementValue(double value) => value;

	/// <summary>
	/// Property to expose incremental value
	/// </summary>
	public double IncrementValue
	{
		// The stored step is passed through the virtual hook on every read, so a subclass can
		// rescale or replace it without changing SetIncrementValue.
		get => MaybeOverriddenIncrementValue(_incrementValue);
		set => _incrementValue = value;
	}

	public NumericPages ()
	{
		InitializeComponent();
	}
	public Color BorderColor
	{
		get { return (Color)GetValue(BorderColorProperty); }
		set { SetValue(BorderColorProperty, value); }
	}

	public PrecisionEnum Precision
	{
		get { return (PrecisionEnum)GetValue(PrecisionProperty); }
		set { SetValue(PrecisionProperty, value); }
	}
	public double MinimumValue
	{
		get { return (double)GetValue(MinimumValueProperty); }
		set { SetValue(MinimumValueProperty, value); }
	}
	public bool HasMixedValues
	{
		get { return (bool)GetValue(HasMixedValuesProperty); }
		set { SetValue(HasMixedValuesProperty, value); }
	}

	public bool Hovering
	{
		get { return (bool)GetValue(HoveringProperty); }
		set { SetValue(HoveringProperty, value); }
	}

	public IDelegate Delegate { get; set; }
	public double MaximumValue
    {
        get { return (double)GetValue(MaximumValueProperty); }
        set { SetValue(MaximumValueProperty, value); }
    }

	public bool IsInputDisabled
	{
		get { return (bool)GetValue(IsInputDisabledProperty); }
		set { SetValue(IsInputDisabledProperty, value); }
	}

	public bool IsControlActionCompleted
	{
		get { return (bool)GetValue(IsControlActionCompletedProperty); }
		set { SetValue(IsControlActionCompletedProperty, value); }
	}

	public string ControlType
	{
		get { return (string)GetValue(ControlTypeProperty); }
		set { SetValue(ControlTypeProperty, value); }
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

	/// <summary>
	/// Fired every time the value changes
	/// </summary>
	protected virtual void OnValueChanged(EventArgs e)
	{
		// Listeners are notified before the command runs; both are skipped when null.
		ValueChanged?.Invoke(this, e);
		Command?.Execute(CommandParameter);
	}

	public double Value
	{
		get { return (double)GetValue(ValueProperty); }
		set { SetValue(ValueProperty, value); }
	}

	public enum PrecisionEnum
	{
		Whole,
		Tenths
	}

	public static readonly BindableProperty BorderColorProperty =
		BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(NumericPages), Colors.Black,BindingMode.OneWay, null,
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				var _this = (NumericPages)bindable;
				// The template's border elements may not exist yet if the color is applied before
				// InitializeComponent has built them, so the change is skipped.
				if (_this.LeftBorder is null || _this.RightBorder is null)
				{
					return;
				}

				_this.LeftBorder.BackgroundColor = _this.RightBorder.BackgroundColor = (Color)newValue;
			});

	public static readonly BindableProperty MaximumValueProperty =
		BindableProperty.Create(nameof(MaximumValue), typeof(double), typeof(NumericPages), Double.MaxValue);

	public static readonly BindableProperty MinimumValueProperty =
        BindableProperty.Create(nameof(MinimumValue), typeof(double), typeof(NumericPages), Double.MinValue);

	public static readonly BindableProperty HasMixedValuesProperty =
        BindableProperty.Create(nameof(HasMixedValues), typeof(bool), typeof(NumericPages), false, propertyChanged: OnHasMixedValuesChanged);

	/// <summary>
	/// Shows or hides the mixed-values indicator; a non-bool new value leaves it unchanged.
	/// </summary>
	static void OnHasMixedValuesChanged (BindableObject bindable, object oldValue, object newValue)
    {
        var _this = (NumericPages)bindable;
		if (newValue is bool hasMixedValues)
		{
			_this.MixedValuesImage.IsVisible = hasMixedValues;
		}
    }

	public static readonly BindableProperty HoveringProperty =
        BindableProperty.Create(nameof(Hovering), typeof(bool), typeof(NumericPages), false);

	public static readonly BindableProperty IsControlActionCompletedProperty =
        BindableProperty.Create(nameof(IsControlActionCompleted), typeof(bool), typeof(NumericPages), false, propertyChanged: (bindable, oldValue, newValue) =>
        {
            var _this = (NumericPages)bindable;
            // Only a change to true removes focus from the entry; resetting to false does nothing.
            if (newValue is bool isControlActionCompleted && isControlActionCompleted)
            {
                _this.Text.Unfocus();
            }
        });

    public static readonly BindableProperty ControlTypeProperty =
        BindableProperty.Create(nameof(ControlType), typeof(string), typeof(NumericPages), default(string));

	public static readonly BindableProperty ValueProperty =
        BindableProperty.Create(nameof(Value), typeof(double), typeof(NumericPages), Double.MinValue, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
        {
            var _this = (NumericPages)bindable;
            // Any new value re-syncs the mixed-values indicator with HasMixedValues, undoing the
            // hiding done on focus.
            _this.MixedValuesImage.IsVisible = _this.HasMixedValues;
            if (newValue is double value)
            {
                // A delegate takes over refreshing the text; without one the text is reformatted
                // from the new value.
                if (_this.Delegate != null)
                {
                    _this.Delegate.ValuePropertyHandler(_this, value);
                }

                else
                {
                    _this.Text.Text = _this.ValueAsString(value);
                }
            }
        });

	public static readonly BindableProperty PrecisionProperty =
        BindableProperty.Create(nameof(Precision), typeof(PrecisionEnum), typeof(NumericPages), PrecisionEnum.Whole);

	public static readonly BindableProperty IsInputDisabledProperty =
        BindableProperty.Create(nameof(IsInputDisabled), typeof(bool), typeof(NumericPages), false);

	public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(NumericControl), default(ICommand));

	public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(NumericControl));

	private void Increment(double incrementValue, System.Timers.ElapsedEventArgs e)
	{
		// Only a step that coincides with a detected double click is dropped, and only while long
		// press is disabled.
		if (disableLongPress && ClickHandler.Instance.IsDoubleClick())
		{
			return;
		}

		// The delegate applies the step itself, with no clamping here; the change is still
		// reported.
		if (Delegate != null)
		{
			Delegate.Increment(this, incrementValue);
			OnValueChanged(e);
			return;
		}
		// Clamped to the limits, e.g. Value 95, step 10, MaximumValue 100: 105 becomes 100.
		double val = this.Value + incrementValue;

		if (val < this.MinimumValue)
		{
			val = this.MinimumValue;
		}

		if (val > this.MaximumValue)
		{
			val = this.MaximumValue;
		}

		this.Value = val;
		OnValueChanged(e);
	}

    void OnIncrementTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
		// Elapsed runs on a thread-pool thread, so the step is posted to the main thread, where
		// bindable properties and UI can be touched.
		_isLongPressed = true;
		MainThread.BeginInvokeOnMainThread(() =>
		{
			Increment(this.IncrementValue, e);
		});
		// The first tick comes after the initial 500 ms; after that the timer repeats every 100 ms
		// until released.
		_longPressTimer.Interval = 100;
	}

	void OnIncrementTimerMacElapsed(object sender, System.Timers.ElapsedEventArgs e, VisualElement element)
	{
		_isLongPressed = true;
		// The step runs on the main thread, then the timer stays enabled only while
		// OnButtonPressed reports the element still pressed.
		MainThread.BeginInvokeOnMainThread(() =>
		{
			this.Increment(this.IncrementValue, e);
			if (_longPressTimer != null)
			{
				if (OnButtonPressed(element))
				{
					_longPressTimer.Enabled = true;
					return;
				}
				_longPressTimer.Enabled = false;
			}
		});
		_longPressTimer.Interval = 100;
	}

	/// <summary>
	/// Start the timer that is used to auto-increment the value as long as one or both buttons are held pressed
	/// </summary>
	void StartLongPressTimer(VisualElement? element = null)
	{
		if (disableLongPress)
		{
			return;
		}

		if (_longPressTimer != null)
		{
			return;
		}

        // 500 ms is the hold time before repeating begins; OnIncrementTimerElapsed shortens the
        // interval after the first tick.
        _longPressTimer = new System.Timers.Timer(500);
        _longPressTimer.Elapsed += OnIncrementTimerElapsed;
        _longPressTimer.Enabled = true;
	}

	/// <summary>
	/// End the timer that is used to auto-increment the value as long as one or both buttons are held pressed
	/// </summary>
	void EndLongPressTimer()
	{
		if (_longPressTimer is null)
		{
			return;
		}

		// The handler is detached, the timer stopped and disposed, and the field nulled so the
		// next press builds a fresh timer.
		_longPressTimer.Elapsed -= OnIncrementTimerElapsed;

        _longPressTimer?.Stop();
        _longPressTimer?.Dispose();
        _longPressTimer = null;
	}

	void OnMinusPressed(object sender, EventArgs e)
	{
		// Records which button was pressed before the step sign is chosen, since SetIncrementValue
		// sets a negative step for Minus.
		NumericControlHelper.Instance.SetMinusClicked(true);
		SetIncrementValue(ButtonType.Minus);
		_isLongPressed = false;
		// On platforms other than Mac Catalyst the timer is started without an element.
		if (!DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
		{
			StartLongPressTimer();
			return;
		}

		StartLongPressTimer(MinusButton);
	}

	void OnMinusReleased(object sender, EventArgs e)
	{
		EndLongPressTimer();
		// If never long pressed, allow a single increment on release
		if (!_isLongPressed)
		{
			// A plain tap steps here, on release; the cast gives null for non-timer event args, so
			// OnValueChanged may receive null.
			Increment(this.IncrementValue, e as ElapsedEventArgs);
		}
		_isLongPressed = false;
	}

	void OnPlusPressed(object sender, EventArgs e)
	{
		// Mirrors OnMinusPressed with a positive step.
		NumericControlHelper.Instance.SetMinusClicked(false);
		SetIncrementValue(ButtonType.Plus);
		_isLongPressed = false;
		if (!DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
		{
			StartLongPressTimer();
			return;
		}
		StartLongPressTimer(PlusButton);
	}

	void OnPlusReleased(object sender, EventArgs e)
	{
		EndLongPressTimer();
		// If never long pressed, allow a single increment on release
		if (!_isLongPressed)
		{
			// Same single-step-on-release rule as the minus button.
			Increment(this.IncrementValue, e as ElapsedEventArgs);
		}
		_isLongPressed = false;
	}

	void OnTextCompleted(object sender, EventArgs e)
	{
		// With a delegate, parsing and storing the typed text is left to it; the change is still
		// reported.
		if (Delegate != null)
		{
			Delegate.OnTextCompleted(this);
			OnValueChanged(e as ElapsedEventArgs);
			return;
		}

		double val;
		// Parses with the current culture; unparsable text leaves Value unchanged, and the entry
		// is then rewritten from Value, discarding the input.
		if (double.TryParse(Text.Text, out val))
		{
			if (val < MinimumValue)
			{
				val = MinimumValue;
			}

			if (val > MaximumValue)
			{
				val = MaximumValue;
			}

			this.Value = val;
		}

		Text.Text = ValueAsString(this.Value);
		OnValueChanged(e as ElapsedEventArgs);
	}

	void OnTextFocused(object sender, FocusEventArgs e)
	{
		// The indicator is hidden while editing; the next Value change restores it from
		// HasMixedValues.
		MixedValuesImage.IsVisible = false;
		if (Delegate != null)
		{
			Delegate.OnTextFocused(this);
			// On Mac Catalyst and Android the delegate alone decides what the entry shows on
			// focus.
			if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.Android))
			{
				return;
			}
			// A negative value for an individual-measurement delegate shows just a minus sign,
			// ready for typing.
			if (Delegate != null && Delegate is IndividualMeasurementControlDelegate && this.Value < 0)
			{
				Text.Text = "-";
				return;
			}
		}

		// Divides by 25.4 millimetres per inch, e.g. 50.8 becomes 2 when unit conversion is on and
		// units are imperial.
		var value = this.ShouldConvertMetricToInched() ? this.Value / 25.4 : this.Value;
		Text.Text = ValueAsString(value);
	}

	private string ValueAsString(double d)
	{
		// Formats in the current culture with group separators; imperial gives 2 decimals (3 at
		// Tenths), metric 0 (1 at Tenths), e.g. imperial Tenths 1.2345 gives "1.235".
		string result = d.ToString("N0");
		if (Delegate != null && Delegate is MeasurementControlDelegate c)
		{
			result = c.MeasurementUnits == MeasurementUnitsEnum.Imperial ? d.ToString("N2") : d.ToString("N0");
			if (Precision != PrecisionEnum.Whole)
				result = c.MeasurementUnits == MeasurementUnitsEnum.Imperial ? d.ToString("N3") : d.ToString("N1");
		}
		else if (Delegate != null && Delegate is IndividualMeasurementControlDelegate i)
		{
            result = i.MeasurementUnits == MeasurementUnitsEnum.Imperial ? d.ToString("N2") : d.ToString("N0");
            if (Precision != PrecisionEnum.Whole)
                result = i.MeasurementUnits == MeasurementUnitsEnum.Imperial ? d.ToString("N3") : d.ToString("N1");
        }
        else
		{
			// Without a measurement delegate, Tenths shows one decimal, e.g. 3.46 gives "3.5".
			if (Precision != PrecisionEnum.Whole)
				result = d.ToString("N1");
		}
		return result;
	}

	private bool ShouldConvertMetricToInched()
	{
        // Conversion applies only for a measurement delegate that has converters enabled and
        // imperial units; any other delegate or none means no conversion.
        if (Delegate != null && Delegate is MeasurementControlDelegate d)
        {
            if (!d.UseUnitsConverters)
            {
                return false;
            }
            return d.MeasurementUnits == MeasurementUnitsEnum.Imperial;
        }
        if (Delegate != null && Delegate is IndividualMeasurementControlDelegate i)
        {
            if (!i.UseUnitsConverters)
            {
                return false;
            }
            return i.MeasurementUnits == MeasurementUnitsEnum.Imperial;
        }
        return false;
    }

	public bool OnButtonPressed(VisualElement element)
	{
		return false;
	}

	/// <summary>
	/// Sets the incremental value based on the button type
	/// </summary>
	void SetIncrementValue(ButtonType type)
	{
		// Speed steps by 50 and Force by 10 at Whole precision, any other type by 1; Tenths always
		// steps by 0.1. Minus uses the same sizes negated.
		switch (type)
		{
			case ButtonType.Plus:
				// ControlType is compared with the enum member's name as a string, e.g. "Speed".
				if (ControlType == NumericControlType.Speed.ToString())
				{
					IncrementValue = Precision == PrecisionEnum.Whole ? 50 : 0.1;
				}else if (ControlType == NumericControlType.Force.ToString())
				{
					IncrementValue = Precision == PrecisionEnum.Whole ? 10 : 0.1;
				}
				else
				{
					IncrementValue = Precision == PrecisionEnum.Whole ? 1 : 0.1;
				}
			break;
			
			case ButtonType.Minus:
				if (ControlType == NumericControlType.Speed.ToString())
				{
					IncrementValue = Precision == PrecisionEnum.Whole ? -50 : -0.1;
				} else if (ControlType == NumericControlType.Force.ToString())
				{
					IncrementValue = Precision == PrecisionEnum.Whole ? -10 : -0.1;
				} else
				{
					IncrementValue = Precision == PrecisionEnum.Whole ? -1 : -0.1;
				}
			break;
		}
	}

	enum ButtonType
	{
		Plus,
		Minus
	}

    public enum NumericControlType
    {
		Speed,
		Force
    }

	/// <summary>
	/// Lets an owner replace the control's own value display, focus handling, text commit and
	/// stepping.
	/// </summary>
	public interface IDelegate
	{
		void ValuePropertyHandler(NumericPages control, double d);
		void OnTextFocused(NumericPages control);
		void OnTextCompleted(NumericPages control);
		void Increment(NumericPages control, double incrementValue);
	}
}
