using System.Windows.Input;

namespace quasaBex.Quilting.Views.Controls;

/// <summary>
/// A drop-down list: choosing an item runs <see cref="ItemSelectedCommand"/>; in help mode a tap runs <see cref="HelpCommand"/> instead.
/// </summary>
public class CustomDropDown : Picker
{
	public static readonly BindableProperty ItemSelectedCommandProperty = Bp.Create<CustomDropDown, ICommand>(nameof(ItemSelectedCommand));
	public static readonly BindableProperty HelpCommandProperty = Bp.Create<CustomDropDown, ICommand>(nameof(HelpCommand));
	public static readonly BindableProperty IsHelpEnableProperty = Bp.Create<CustomDropDown, bool>(nameof(IsHelpEnable));

	public CustomDropDown()
	{
		SelectedIndexChanged += (s, e) =>
		{
			if (ItemSelectedCommand?.CanExecute(SelectedItem) == true)
				ItemSelectedCommand.Execute(SelectedItem);
		};
		Focused += (s, e) =>
		{
			if (IsHelpEnable && HelpCommand?.CanExecute(null) == true)
				HelpCommand.Execute(null);
		};
	}

	/// <summary>The items added one by one; with ItemsSource bound the items are the source's, and clearing these changes nothing.</summary>
	public new IList<string> Items => ItemsSource == null ? base.Items : new List<string>();

	public ICommand ItemSelectedCommand { get => (ICommand)GetValue(ItemSelectedCommandProperty); set => SetValue(ItemSelectedCommandProperty, value); }
	public ICommand HelpCommand { get => (ICommand)GetValue(HelpCommandProperty); set => SetValue(HelpCommandProperty, value); }
	public bool IsHelpEnable { get => (bool)GetValue(IsHelpEnableProperty); set => SetValue(IsHelpEnableProperty, value); }
}
