/*
 * Wraps an entry as a search box that mirrors its text in a bindable Value and reports edits and
 * closing through two bindable commands. Writes to Value reach the entry through the
 * property-changed callback, while entry edits update Value before the text-changed command runs.
 * Both commands receive the view itself as their parameter.
 */
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels.Modals;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Diagnostics.CodeAnalysis;


namespace Cyvarix.Crafting.Views.Controls;

public partial class SearchEntryView : ContentView
{
    public static readonly BindableProperty TextChangedCommandProperty =
        BindableProperty.Create(nameof(TextChangedCommand), typeof(ICommand), typeof(SearchEntryView));

    public static readonly BindableProperty CloseCommandProperty =
        BindableProperty.Create(nameof(CloseCommand), typeof(ICommand), typeof(SearchEntryView));

    /// <summary>
    /// The default binding mode is one-way, so typing does not update a bound source; callers read
    /// Value from the view passed to the commands.
    /// </summary>
    public static readonly BindableProperty ValueProperty =
        BindableProperty.Create(nameof(Value), typeof(string), typeof(SearchEntryView), null, BindingMode.OneWay, null,
    new BindableProperty.BindingPropertyChangedDelegate(
        (obj, _, val) =>
        {
            var view = (SearchEntryView)obj;
            view.EntryControl.Text = (string)val;
        }));

    public ICommand TextChangedCommand
    {
        get => (ICommand)GetValue(TextChangedCommandProperty);
        set => SetValue(TextChangedCommandProperty, value);
    }

    public ICommand CloseCommand
    {
        get => (ICommand)GetValue(CloseCommandProperty);
        set => SetValue(CloseCommandProperty, value);
    }

    public string Value
    {
        get => (string)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public SearchEntryView()
    {
        InitializeComponent();
    }

    void TextChanged(object sender, TextChangedEventArgs args)
    {
        Value = EntryControl.Text;
        TextChangedCommand?.Execute(this);
    }

    void CloseButtonTapped(object sender, EventArgs args)
    {
        // Clearing Value also empties the entry through the property-changed callback before the
        // close command runs.
        Value = "";
        CloseCommand?.Execute(this);
    }

    void SearchButtonTapped(object sender, EventArgs args)
    {

    }
}
