/*
 * A numeric input card: an entry for a dimension value plus minus and plus buttons that step it by
 * StepSize, repeating while a button is held. The entry and the Dimension property stay in sync
 * through SetDimension, which writes the value as two-decimal text and clamps it to
 * MinimumValue..MaximumValue unless DisableLimitValidation is set. Typed text is committed when
 * the entry loses focus. Buttons commit on each step. Each commit records whether the unclamped
 * value fell outside the limits, then reports it through the DimensionsChanged event and
 * UpdatedCommand.
 */
using quasaBex.Quilting.Enums;
using quasaBex.Quilting.Helpers;
using quasaBex.Quilting.Models;
using System.Diagnostics;
using System.Windows.Input;

namespace quasaBex.Quilting.Views.Controls;

public partial class DimensionsCard : Border
{
    /// <summary>
    /// Recreated on every press; its Elapsed ticks repeat the step while the button is held.
    /// </summary>
    private System.Timers.Timer _timer;

    /// <summary>
    /// Measures how long a button was held; a release under 200 ms counts as a single tap.
    /// </summary>
    private readonly System.Diagnostics.Stopwatch _clickStopwatch = new();

    /// <summary>
    /// Set on press and cleared by ResetTimer; ticks that fire after a release check it and do
    /// nothing.
    /// </summary>
    private bool _isLongPressed;

    private DimensionChangedArgument _dimensionChangedArgument;

    /// <summary>
    /// Written by ValidateDimensionLimit from the unclamped value, read by ExecuteUpdatedCommand.
    /// </summary>
    private bool _isOutSideLimit;

    public DimensionsCard()
    {
        InitializeComponent();
        // Runs after InitializeComponent so the entry exists and shows the default Dimension as
        // text.
        SetDimension(this.Dimension.ToString());
    }



    public bool IsInputDisabled
    {
        get => (bool)GetValue(IsInputDisabledProperty);
        set => SetValue(IsInputDisabledProperty, value);
    }

    public double Dimension
    {
        get => (double)GetValue(DimensionProperty);
        set => SetValue(DimensionProperty, value);
    }

    public ICommand UpdatedCommand
    {
        get => (ICommand)GetValue(UpdatedCommandProperty);
        set => SetValue(UpdatedCommandProperty, value);
    }

    public ICommand FocusedCommand
    {
        get => (ICommand)GetValue(FocusedCommandProperty);
        set => SetValue(FocusedCommandProperty, value);
    }

    public double StepSize
    {
        get => (double)GetValue(StepSizeProperty);
        set => SetValue(StepSizeProperty, value);
    }

    public double MinimumValue
    {
        get => (double)GetValue(MinimumValueProperty);
        set => SetValue(MinimumValueProperty, value);
    }

    public double MaximumValue
    {
        get => (double)GetValue(MaximumValueProperty);
        set => SetValue(MaximumValueProperty, value);
    }

    public bool IsPlusEnabled
    {
        get => (bool)GetValue(IsPlusEnabledProperty);
        set => SetValue(IsPlusEnabledProperty, value);
    }

    public bool IsMinusEnabled
    {
        get => (bool)GetValue(IsMinusEnabledProperty);
        set => SetValue(IsMinusEnabledProperty, value);
    }

    public Color DimensionColor
    {
        get => (Color)GetValue(DimensionColorProperty);
        set => SetValue(DimensionColorProperty, value);
    }

    public bool DisableLimitValidation
    {
        get => (bool)GetValue(DisableLimitValidationProperty);
        set => SetValue(DisableLimitValidationProperty, value);
    }

    public bool ShowValidationColor
    {
        get => (bool)GetValue(ShowValidationColorProperty);
        set => SetValue(ShowValidationColorProperty, value);
    }

    private static void DimensionPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not DimensionsCard rcs)
        {
            return;
        }

        // A null value becomes an empty string, which fails parsing in SetDimension, so the entry
        // falls back to the current Dimension.
        rcs.SetDimension(newValue?.ToString() ?? "");
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        // The shown text depends on the limits, so it is rewritten when they change.
        if ((propertyName == nameof(MinimumValue) || propertyName == nameof(MaximumValue) || propertyName == nameof(DisableLimitValidation)) && DimensionEntry is not null)
        {
            // DimensionEntry is null until InitializeComponent has run.
            SetDimension(Dimension.ToString());
        }
    }

    private void DimensionEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Non-empty text that is not a number is reverted to the previous text. Empty text is kept
        // so the field can be cleared while typing.
        if (!double.TryParse(e.NewTextValue, out _) && !string.IsNullOrEmpty(e.NewTextValue))
        {
            DimensionEntry.Text = e.OldTextValue;
        }

        if (DimensionEntry.IsFocused)
        {
            ShowValidationColor = false;
        }
    }

    private void DimensionEntry_Unfocused(object sender, FocusEventArgs e)
    {
        // The entry shows two decimals, so rounding stops untouched text from counting as an edit:
        // Dimension 3.456 shows "3.46", which parses back to 3.46 and commits nothing.
        if (double.TryParse(DimensionEntry.Text, out double currentValue) && Math.Round(Dimension, 2) != currentValue)
        {
            ValidateDimensionLimit(currentValue);
            // Math.Clamp throws if MinimumValue is greater than MaximumValue.
            var coercedValue = Math.Clamp(currentValue, MinimumValue, MaximumValue);
            // Setting Dimension to the value it already has raises no change callback, so the text
            // is rewritten here instead. For example, with a maximum of 10 and Dimension already
            // 10, typing 12 must still show "10.00".
            if (coercedValue == Dimension)
            {
                SetDimension(coercedValue.ToString());
            }
            else
            {
                Dimension = coercedValue;
            }
            ExecuteUpdatedCommand(true);
        }
        else
        {
            SetDimension(Dimension.ToString());
        }

        // Restores the validation colour that DimensionEntry_TextChanged cleared while typing,
        // once the text matches Dimension and limit validation is off.
        if (Math.Round(Dimension, 2) == currentValue && DisableLimitValidation)
        {
            ShowValidationColor = true;
        }
    }

    private void DimensionEntry_Completed(object sender, EventArgs e)
    {
        UnfocusEntry();
    }

    private void OnMinusPressed(object sender, EventArgs e)
    {
        if (!IsMinusEnabled)
        {
            return;
        }
        // The stopwatch and timer both use 200 ms, so a tap is normally released before the first
        // repeat tick.
        _clickStopwatch.Restart();

        _isLongPressed = true;
        _timer = new System.Timers.Timer(interval: 200);
        _timer.Enabled = true;
        _timer.Elapsed += (a, b) => OnTimerElapsed(a, b, LongPressButton.Minus);
        _timer.Start();
    }

    private void OnMinusReleased(object sender, EventArgs e)
    {
        ResetTimer();

        if (!IsMinusEnabled)
        {
            return;
        }

        // Reached only after ResetTimer, so no further ticks step the value.
        _clickStopwatch.Stop();

        if (_clickStopwatch.ElapsedMilliseconds < 200)
        {
            _timer?.Dispose();
            UnfocusEntry();
            // The out-of-limit flag is taken from the unclamped value before clamping. For
            // example, Dimension 0.5 with StepSize 1 and minimum 0 gives -0.5, which is flagged
            // and then stored as 0.
            Dimension -= StepSize;
            ValidateDimensionLimit(Dimension);
            Dimension = Math.Max(Dimension, MinimumValue);
            ExecuteUpdatedCommand();
            return;
        }

        // A long press steps on each tick without notifying, so listeners get one report per
        // press, carrying the flag from the last step.
        ExecuteUpdatedCommand();
    }

    private void OnPlusPressed(object sender, EventArgs e)
    {
        if (!IsPlusEnabled)
        {
            return;
        }

        _clickStopwatch.Restart();
        _isLongPressed = true;
        _timer = new System.Timers.Timer(interval: 200);
        _timer.Enabled = true;
        _timer.Elapsed += (a, b) => OnTimerElapsed(a, b, LongPressButton.Plus);
        _timer.Start();

    }

    private void OnPlusReleased(object sender, EventArgs e)
    {
        ResetTimer();

        if (!IsPlusEnabled)
        {
            return;
        }

        _clickStopwatch.Stop();

        if (_clickStopwatch.ElapsedMilliseconds < 200)
        {
            _timer?.Dispose();
            UnfocusEntry();
            Dimension += StepSize;
            ValidateDimensionLimit(Dimension);
            Dimension = Math.Min(Dimension, MaximumValue);
            ExecuteUpdatedCommand();
            return;
        }

        ExecuteUpdatedCommand();
    }

    private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e, LongPressButton button)
    {
        if (_isLongPressed)
        {
            // Elapsed fires on a thread-pool thread, and the bindable properties and entry must be
            // changed on the UI thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                switch (button)
                {
                    case LongPressButton.Minus:

                        if (!IsMinusEnabled)
                        {
                            return;
                        }

                        // Repeats speed up while held.
                        SetTimerInterval();
                        UnfocusEntry();
                        Dimension -= StepSize;
                        ValidateDimensionLimit(Dimension);
                        Dimension = Math.Max(Dimension, MinimumValue);
                        break;

                    case LongPressButton.Plus:

                        if (!IsPlusEnabled)
                        {
                            return;
                        }

                        SetTimerInterval();
                        UnfocusEntry();
                        Dimension += StepSize;
                        ValidateDimensionLimit(Dimension);
                        Dimension = Math.Min(Dimension, MaximumValue);
                        break;
                }
            });
        }
    }

    /// <summary>
    /// Both listeners receive the same argument object, and the event is raised before the command.
    /// </summary>
    private void ExecuteUpdatedCommand(bool isEntryEdited = false)
    {
        _dimensionChangedArgument = new DimensionChangedArgument
        {
            IsEntryEdited = isEntryEdited,
            IsOutSideLimit = _isOutSideLimit
        };

        DimensionsChanged?.Invoke(this, _dimensionChangedArgument);
        if (UpdatedCommand?.CanExecute(_dimensionChangedArgument) ?? false)
        {
            UpdatedCommand.Execute(_dimensionChangedArgument);
        }
    }

    private void SetDimension(string newValue)
    {
        double result;

        if (double.TryParse(newValue, out double newDimension))
        {
            result = newDimension;
        }
        else
        {
            result = Dimension;
        }

        if (!DisableLimitValidation)
        {
            // With DisableLimitValidation set, out-of-range values are shown as they are.
            result = Math.Clamp(result, MinimumValue, MaximumValue);
        }
        // The text always has two decimals, which is why other handlers compare against Dimension
        // rounded to two places.
        DimensionEntry.Text = result.ToString("F2");
    }

    public void UnfocusEntry()
    {
        if (this.DimensionEntry.IsFocused)
        {
            this.DimensionEntry.Unfocus();
        }
    }

    private void ResetTimer()
    {
        // Cleared first so any tick already in flight does nothing.
        _isLongPressed = false;

        if (_timer != null)
        {
            _timer.Enabled = false;
            _timer.Stop();
            _timer.Dispose();
        }
    }

    private void SetTimerInterval()
    {
        // The interval drops 200, 180, … 60, 40 and then stays at 40, since 40 is not above 50.
        if (_timer.Interval > 50)
        {
            _timer.Interval -= 20;
        }
    }

    private void ValidateDimensionLimit(double dimension)
    {
        // Rounding to two places keeps small floating-point drift from repeated steps from
        // counting as out of range, for example 10.000000001 against a maximum of 10.
        _isOutSideLimit = Math.Round(dimension, 2) > MaximumValue || Math.Round(dimension, 2) < MinimumValue;
    }

    private void DimensionEntry_Focused(object sender, FocusEventArgs e)
    {
        // Runs with a null parameter, only when CanExecute allows.
        if (FocusedCommand?.CanExecute(null) ?? false)
        {
            FocusedCommand.Execute(null);
        }
    }
}
