/*
 * Wraps a text entry with a clear button. Typed text is copied into the bindable Value, and
 * TextChangedCommand runs with the control as its parameter; setting Value writes back into the
 * entry.
 */
using System.Windows.Input;
using Cyvarix.Crafting.Models;

namespace Cyvarix.Crafting.Views.Controls;

public partial class SearchText
{
	public static readonly BindableProperty TextChangedCommandProperty =
		BindableProperty.Create(nameof(TextChangedCommand),
		typeof(ICommand),
		typeof(SearchText));
	
	public static readonly BindableProperty ValueProperty =
		BindableProperty.Create(nameof(Value),
			typeof(string),
			typeof(SearchText),
			propertyChanged: (obj, _, val) =>
			{
				var control = (SearchText)obj;
				control.EntryControl.Text = (string)val;
			});
	
	public SearchText()
	{
		InitializeComponent();
		HideOrDisplayClearButton();
	}

	public ICommand TextChangedCommand
	{
		get => (ICommand) GetValue(TextChangedCommandProperty);
		set => SetValue(TextChangedCommandProperty, value);
	}

	public string Value
	{
		get => (string) GetValue(ValueProperty);
		set => SetValue(ValueProperty, value);
	}
	

	private void TextChanged(object sender, TextChangedEventArgs args)
	{
		// Deferred so the check runs after Value is assigned below; run inline, it would read the
		// previous text.
		Dispatcher.DispatchAsync(() =>
		{
			HideOrDisplayClearButton();
		});
		
		Value = EntryControl.Text;
		TextChangedCommand?.Execute(this);
	}
	
	private void ClearButtonTapped(object sender, EventArgs args)
	{
		// Clearing Value also empties the entry through the change callback on ValueProperty.
		Value = "";
		TextChangedCommand?.Execute(this);
		Dispatcher.DispatchAsync(HideOrDisplayClearButton);
	}
	
	private void HideOrDisplayClearButton()
	{
		// Null or empty hides the button and lets the entry span both grid columns.
		if (string.IsNullOrEmpty(Value))
		{
			ClearImageControl.IsVisible = false;
			ClearImageControl.IsEnabled = false;
			EntryControl.SetValue(Grid.ColumnSpanProperty, 2);
		}
		else
		{
			ClearImageControl.IsVisible = true;
			ClearImageControl.IsEnabled = true;
			EntryControl.SetValue(Grid.ColumnSpanProperty, 1);
		}
	}
}
