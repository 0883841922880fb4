/*
 * Frame-based toolbar button that forwards its bindable Command to a tap gesture recognizer, so
 * tapping the frame runs that command.
 */
using System.Windows.Input;
using quasaBex.App.Shared.Models;

namespace quasaBex.App.Shared.Views.Controls;

public partial class ToolbarButtonWithOverlay : Frame
{
    /// <summary>
    /// Bindings set the value through SetValue and skip the property setter, so this callback
    /// reassigns Command to pass each new value on to the recognizer.
    /// </summary>
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(
        nameof(Command), typeof(ICommand), typeof(ToolbarButtonWithOverlay), null, BindingMode.OneWay,
        propertyChanged: (obj, _, val) => ((ToolbarButtonWithOverlay)obj).Command = (ICommand)val);

    public ToolbarButtonWithOverlay() => InitializeComponent();

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set { SetValue(CommandProperty, value); tapGestureRecognizer.Command = value; }
    }
}
