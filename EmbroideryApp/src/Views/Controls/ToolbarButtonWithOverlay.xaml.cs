/*
 * Frame-based toolbar button that runs a bindable command on tap by handing the command to its tap
 * gesture recognizer.
 */
using EmbroideryApp.Effects;
using EmbroideryApp.Models;
using Microsoft.Maui.Controls.Xaml;
using System.Windows.Input;

#nullable disable
namespace EmbroideryApp.Views.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
[Obsolete("ToolbarButtonWithOverlay is now available in a common location - please use quasaBex.App.Shared.Views.Controls.ToolbarButtonWithOverlay instead.")]
public partial class ToolbarButtonWithOverlay : Frame
{
    /// <summary>
    /// Bound values arrive through this change callback, which reassigns them through the Command
    /// setter so they also reach the recognizer.
    /// </summary>
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ToolbarButtonWithOverlay), null, BindingMode.OneWay, null, (obj, _, val) => (obj as ToolbarButtonWithOverlay).Command = (ICommand)val);

    public new ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set
        {
            SetValue(CommandProperty, value);
            // A tap runs whichever command was set last.
            tapGestureRecognizer.Command = value;
        }
    }

    public ToolbarButtonWithOverlay()
    {
        InitializeComponent();
    }
}
