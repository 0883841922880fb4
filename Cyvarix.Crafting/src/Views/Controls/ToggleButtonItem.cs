/*
 * A content view that only holds state: a command, its parameter, an icon string, text and a
 * selected flag, each exposed as a TwoWay bindable property. The class itself never runs the
 * command or changes Selected; those values exist for bindings and for whatever layout uses the
 * item.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls;


namespace Cyvarix.Crafting.Views.Controls
{
    public class ToggleButtonItem : ContentView
    {
        /// <summary>
        /// The literal name passed to Create must match the CLR property name for bindings by name
        /// to resolve.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(ToggleButtonItem), null, BindingMode.TwoWay);
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(ToggleButtonItem), null, BindingMode.TwoWay);
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public static readonly BindableProperty IconProperty = BindableProperty.Create("Icon", typeof(string), typeof(ToggleButtonItem), null, BindingMode.TwoWay);
        public string Icon
        {
            get { return (string)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(ToggleButtonItem), null, BindingMode.TwoWay);
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Defaults to false; TwoWay means a value set on the item is pushed back to a bound source
        /// property.
        /// </summary>
        public static readonly BindableProperty SelectedProperty = BindableProperty.Create("Selected", typeof(bool), typeof(ToggleButtonItem), false, BindingMode.TwoWay);
        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }
    }
}
