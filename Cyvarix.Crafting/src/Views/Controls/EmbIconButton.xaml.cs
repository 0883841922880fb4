/*
 * Supplies the base class with this button's icon label, text label and frame, and copies the
 * bindable label text and style classes into the text label once the control gets a parent, then
 * refreshes its colors.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Maui.Controls;

namespace Cyvarix.Crafting.Views.Controls;

public partial class EmbIconButton : EmbIconButtonBase
{
	public EmbIconButton()
	{
		InitializeComponent();
	}

    /// <summary>
    /// Each override returns a one-element collection, so base-class code that walks these lists
    /// reaches only this control's single icon and label.
    /// </summary>
    protected override IEnumerable<Label> FontImageSources => [ fontImageSource ];
    protected override IEnumerable<Label> LabelCtrls => [ btnLabel ];
    protected override Frame _frame => btnFrame;

    protected override void OnParentSet()
    {
        base.OnParentSet();
        // Values are copied once here, so later changes to LabelTextValue or LabelStyleClassValue
        // do not reach btnLabel through this method.
        btnLabel.Text = LabelTextValue;
        btnLabel.StyleClass = LabelStyleClassValue;

        UpdateColors();
    }


    public static readonly BindableProperty LabelTextProperty =
            BindableProperty.Create(
                "LabelTextValue",
                typeof(string),
                typeof(EmbIconTextButton));
    public string LabelTextValue
    {
        get { return (string)GetValue(LabelTextProperty); }
        set { SetValue(LabelTextProperty, value); }
    }

    public static readonly BindableProperty LabelStyleClassProperty =
            BindableProperty.Create(
                "LabelStyleClassValue",
                typeof(IList<string>),
                typeof(EmbIconTextButton));
    /// <summary>
    /// The converter lets a XAML attribute string be turned into the list of style class names.
    /// </summary>
    [TypeConverter(typeof(ListStringTypeConverter))]
    public IList<string> LabelStyleClassValue
    {
        get { return (IList<string>)GetValue(LabelStyleClassProperty); }
        set { SetValue(LabelStyleClassProperty, value); }
    }
}
