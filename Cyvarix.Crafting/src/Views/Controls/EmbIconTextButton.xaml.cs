/*
 * A MAUI button control that puts an icon label and a text label inside a frame, and hands those
 * three XAML-named elements to its base class through overridden properties. The caption text and
 * style classes are bindable, but they are copied onto the inner label only when the control gets
 * a parent, and colours are then refreshed.
 */
using Cyvarix.Crafting.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using System.Collections.Generic;
using System.ComponentModel;

namespace Cyvarix.Crafting.Views.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class EmbIconTextButton : EmbIconButtonBase
{
    public static readonly BindableProperty LabelTextProperty = BindableProperty.Create("LabelTextValue", typeof(string), typeof(EmbIconTextButton), null, BindingMode.TwoWay);
    public static readonly BindableProperty LabelStyleClassProperty = BindableProperty.Create("LabelStyleClassValue", typeof(IList<string>), typeof(EmbIconTextButton), null, BindingMode.TwoWay);

    public EmbIconTextButton()
    {
        InitializeComponent();
    }

    protected override IEnumerable<Label> FontImageSources
    {
        get
        {
            // A new single-element array is built on each read.
            return new Label[] { fontImageSource };
        }
    }

    protected override IEnumerable<Label> LabelCtrls
    {
        get
        {
            return new Label[] { btnLabel };
        }
    }

    protected override Frame _frame
    {
        get
        {
            return btnFrame;
        }
    }

    protected override void OnParentSet()
    {
        base.OnParentSet();

        // Values are read only at this point; no property-changed callback is registered, so later
        // changes to either bindable property do not reach btnLabel.
        btnLabel.Text = LabelTextValue;
        btnLabel.StyleClass = LabelStyleClassValue;

        UpdateColors();
    }

    public string LabelTextValue
    {
        get => (string)GetValue(LabelTextProperty);
        set => SetValue(LabelTextProperty, value);
    }

    /// <summary>
    /// Lets XAML supply the list as an attribute string.
    /// </summary>
    [TypeConverter(typeof(ListStringTypeConverter))]
    public IList<string> LabelStyleClassValue
    {
        get => (IList<string>)GetValue(LabelStyleClassProperty);
        set => SetValue(LabelStyleClassProperty, value);
    }
}
