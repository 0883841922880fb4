using System.Windows.Input;
using quasaBex.App.Shared.Models;

namespace Cyvarix.FabricStash.Views.Controls;

/// <summary>A property row: icon, field name and value.</summary>
public class ItemView : HorizontalStackLayout
{
	/// <summary>
	/// Each change writes straight to its label. Nothing reads the labels back.
	/// </summary>
	public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(ItemView), propertyChanged: (b, o, n) => ((ItemView)b)._icon.Text = (string)n);
	public static readonly BindableProperty FieldProperty = BindableProperty.Create(nameof(Field), typeof(string), typeof(ItemView), propertyChanged: (b, o, n) => ((ItemView)b)._field.Text = (string)n);
	public static readonly BindableProperty FieldValueProperty = BindableProperty.Create(nameof(FieldValue), typeof(string), typeof(ItemView), propertyChanged: (b, o, n) => ((ItemView)b)._value.Text = (string)n);

	readonly Label _icon = new(), _field = new(), _value = new() { HorizontalOptions = LayoutOptions.End };

	public ItemView()
	{
		Spacing = 8;
		Children.Add(_icon);
		Children.Add(_field);
		Children.Add(_value);
	}

	public string Icon { get => (string)GetValue(IconProperty); set => SetValue(IconProperty, value); }
	public string Field { get => (string)GetValue(FieldProperty); set => SetValue(FieldProperty, value); }
	public string FieldValue { get => (string)GetValue(FieldValueProperty); set => SetValue(FieldValueProperty, value); }
}

/// <summary>A numeric entry showing a suffix (e.g. "%"); a finished edit runs <see cref="UpdateCommand"/>.</summary>
public class CustomFormatEntry : Entry
{
	/// <summary>
	/// Setting DisplayText rewrites Text with the suffix appended: "40" with "%" shows "40%". Null
	/// clears the text.
	/// </summary>
	public static readonly BindableProperty DisplayTextProperty = BindableProperty.Create(nameof(DisplayText), typeof(string), typeof(CustomFormatEntry), null, BindingMode.TwoWay,
		propertyChanged: (b, o, n) => ((CustomFormatEntry)b).Text = n is null ? null : $"{n}{((CustomFormatEntry)b).SuffixSymbol}");
	public static readonly BindableProperty SuffixSymbolProperty = BindableProperty.Create(nameof(SuffixSymbol), typeof(string), typeof(CustomFormatEntry), string.Empty);
	public static readonly BindableProperty UpdateCommandProperty = BindableProperty.Create(nameof(UpdateCommand), typeof(ICommand), typeof(CustomFormatEntry));

	public CustomFormatEntry()
	{
		Keyboard = Keyboard.Numeric;
		Completed += (s, e) =>
		{
			// The suffix is stripped so only the number goes back through the two-way binding.
			// Setting DisplayText then puts the suffix back into Text.
			DisplayText = Text?.Replace(SuffixSymbol, string.Empty).Trim();
			// The command receives the BindingContext as its parameter, not the entered text.
			if (UpdateCommand?.CanExecute(BindingContext) == true)
				UpdateCommand.Execute(BindingContext);
		};
	}

	public string DisplayText { get => (string)GetValue(DisplayTextProperty); set => SetValue(DisplayTextProperty, value); }
	public string SuffixSymbol { get => (string)GetValue(SuffixSymbolProperty); set => SetValue(SuffixSymbolProperty, value); }
	public ICommand UpdateCommand { get => (ICommand)GetValue(UpdateCommandProperty); set => SetValue(UpdateCommandProperty, value); }
}

/// <summary>The coach marks of a page, one after the other; the last "OK" dismisses them.</summary>
public class CoachMarkView : ContentView
{
	/// <summary>
	/// A new list restarts at the first mark. A null or empty list hides the view without raising
	/// Dismissed.
	/// </summary>
	public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList<CoachMarkItem>), typeof(CoachMarkView), propertyChanged: (b, o, n) => ((CoachMarkView)b).Show(0));

	readonly Label _title = new(), _description = new();
	int _index;

	public CoachMarkView()
	{
		var next = new Button { Text = "OK" };
		// Each OK moves on one mark. Past the last one, Show hides the view and raises Dismissed.
		next.Clicked += (s, e) => Show(_index + 1);
		Content = new VerticalStackLayout { Children = { _title, _description, next } };
		// The view stays hidden until ItemsSource holds at least one mark.
		IsVisible = false;
	}

	public event EventHandler Dismissed;

	public IList<CoachMarkItem> ItemsSource { get => (IList<CoachMarkItem>)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

	private void Show(int index)
	{
		_index = index;
		if (ItemsSource is null || index >= ItemsSource.Count)
		{
			IsVisible = false;
			// An index above 0 means marks were shown. Dismissed fires only after stepping through
			// them, not for a list that was null or empty from the start.
			if (index > 0)
				Dismissed?.Invoke(this, EventArgs.Empty);
			return;
		}
		_title.Text = ItemsSource[index].Title;
		_description.Text = ItemsSource[index].Description;
		IsVisible = true;
	}
}
