/*
 * Frame-based toolbar button whose bindable Command is forwarded to a tap gesture recognizer, so
 * tapping the frame runs the command.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls.Xaml;

namespace Cyvarix.Crafting.Views.Controls;

[Obsolete("ToolbarButtonWithOverlay is now available in a common location - please use quasaBex.App.Shared.Views.Controls.ToolbarButtonWithOverlay instead.")]
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ToolbarButtonWithOverlay : Frame
{
    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(
            "Command",
            typeof(ICommand),
            typeof(ToolbarButtonWithOverlay),
            propertyChanged: (obj, _, val) => (obj as ToolbarButtonWithOverlay).Command = val as ICommand);

    public ToolbarButtonWithOverlay()
    {
        InitializeComponent();
    }

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set
        {
            SetValue(CommandProperty, value);
            // The recognizer only receives the command through this assignment.
            tapGestureRecognizer.Command = value;
        }
    }
}
