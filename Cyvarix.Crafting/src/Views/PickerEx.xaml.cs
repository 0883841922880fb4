/*
 * Shows the current choice of a list in a label and opens a picker popup on tap so the user can
 * choose another item from ItemsSource. The label text is worked out again in the change callbacks
 * of SelectedItem, Title and HasMixedValues. MixedValuesText wins while HasMixedValues is true,
 * then the display text of the selected item, then Title. GetPickerItem wraps each raw object in a
 * PickerItem, both for the label and for the popup list. After the popup returns a choice,
 * SelectedItem is set and the optional SelectionChangedCommand runs.
 */
using CommunityToolkit.Maui.Core;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.ViewModels;
using quasaBex.App.Shared.Services;
using System.Collections;
using System.Linq;
using System.Windows.Input;

using quasaBex.App.Shared.ViewModels;
namespace Cyvarix.Crafting.Views;

public partial class PickerEx : Frame
{
	/// <summary>
	/// Backs ItemDisplayBinding, which is a plain property rather than a bindable one, so changing
	/// it does not refresh the label until SelectedItem, Title or HasMixedValues changes.
	/// </summary>
	private BindingBase itemDisplayBinding = null;

	public PickerEx()
	{
		InitializeComponent();
	}

    public string MixedValuesText { get => (string)GetValue(MixedValuesTextProperty); set => SetValue(MixedValuesTextProperty, value); }
    public bool HasMixedValues { get => (bool)GetValue(HasMixedValuesProperty); set => SetValue(HasMixedValuesProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

    public ICollection ItemsSource { get => (ICollection)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
	public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(ICollection), typeof(PickerEx));

	public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
	/// <summary>
	/// Uses TwoWay so a choice made in the popup flows back to the bound source. A null value, or
	/// one with no display text, falls back to Title.
	/// </summary>
	public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(PickerEx), null, BindingMode.TwoWay, null, (obj, _, newValue) =>
	{
		var pickerEx = (PickerEx)obj;
        if (pickerEx.HasMixedValues)
        {
            pickerEx.SelectedItemLabel.Text = pickerEx.MixedValuesText;
            return;
        }
        pickerEx.SelectedItemLabel.Text = pickerEx.GetPickerItem(newValue)?.Text ?? pickerEx.Title;
    });

    public LineBreakMode LabelLineBreakMode { get => (LineBreakMode)GetValue(LabelLineBreakModeProperty); set => SetValue(LabelLineBreakModeProperty, value); }
    public static readonly BindableProperty LabelLineBreakModeProperty = BindableProperty.Create(nameof(LabelLineBreakMode), typeof(LineBreakMode), typeof(PickerEx), LineBreakMode.MiddleTruncation, BindingMode.TwoWay, null, (obj, _, newValue) =>
    {
        var pickerEx = (PickerEx)obj;
        pickerEx.SelectedItemLabel.LineBreakMode = (LineBreakMode)newValue;
    });

    public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(PickerEx), null, BindingMode.OneWay, null, (obj, _, newValue) =>
    {
        var pickerEx = (PickerEx)obj;
        if (pickerEx.HasMixedValues)
        {
            pickerEx.SelectedItemLabel.Text = pickerEx.MixedValuesText;
        }
        else
        {
            // Uses newValue here because it is the Title just assigned.
            pickerEx.SelectedItemLabel.Text = pickerEx.GetPickerItem(pickerEx.SelectedItem)?.Text ?? newValue?.ToString();

        }
    });

    /// <summary>
    /// The callback runs only on change, so the default of -1 never reaches the label, which keeps
    /// its own font size until FontSize is set.
    /// </summary>
    public static BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(PickerEx), -1d, BindingMode.OneWay, null, OnFontSizeChanged);
    private static void OnFontSizeChanged(BindableObject bindable, object oldValue, object value)
    {
        if (value == null) return;

        var pickerEx = (PickerEx)bindable;
        pickerEx.SelectedItemLabel.FontSize = (double)value;
    }

    public static BindableProperty HasMixedValuesProperty = BindableProperty.Create(nameof(HasMixedValues), typeof(bool), typeof(PickerEx), false, BindingMode.OneWay, null, OnHasMixedValuesChanged);
    private static void OnHasMixedValuesChanged(BindableObject bindable, object oldValue, object value)
    {
        var pickerEx = (PickerEx)bindable;
        // A value that is not a bool falls through to the normal text path, the same as false.
        if (value is bool hasMixedValues)
        {
            if (hasMixedValues)
            {
                pickerEx.SelectedItemLabel.Text = pickerEx.MixedValuesText;
                return;
            }
        }
        pickerEx.SelectedItemLabel.Text = pickerEx.GetPickerItem(pickerEx.SelectedItem)?.Text ?? pickerEx.Title;
    }

    /// <summary>
    /// Has no callback, so changing this text while HasMixedValues is already true leaves the old
    /// text on the label.
    /// </summary>
    public static readonly BindableProperty MixedValuesTextProperty = BindableProperty.Create(nameof(MixedValuesText), typeof(string), typeof(PickerEx), null, BindingMode.OneWay, null, null);

    public BindingBase ItemDisplayBinding
	{
		get => itemDisplayBinding;
		set
		{
			if (itemDisplayBinding == value)
				return;

			OnPropertyChanging(nameof(ItemDisplayBinding));
			itemDisplayBinding = value;
			OnPropertyChanged(nameof(ItemDisplayBinding));
		}
	}

    public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }
    public static readonly BindableProperty SelectionChangedCommandProperty = BindableProperty.Create(nameof(SelectionChangedCommand), typeof(ICommand), typeof(PickerEx), null, BindingMode.OneWay, null, null);

    public object SelectionChangedCommandParameter { get => GetValue(SelectionChangedCommandParameterProperty); set => SetValue(SelectionChangedCommandParameterProperty, value); }
    public static readonly BindableProperty SelectionChangedCommandParameterProperty = BindableProperty.Create(nameof(SelectionChangedCommandParameter), typeof(object), typeof(PickerEx), null, BindingMode.OneWay, null, null);

    private async void OnTapped(object sender, EventArgs e)
	{
        var popupService = Application.Current!.Handler!.MauiContext!.Services.GetService<IPopupService>();

        // A null ItemsSource becomes an empty array. Each element becomes a new PickerItem whose
        // BindingContext is the original object, so the popup result can be mapped back.
        var param = new Dictionary<string, object>
        {
            { "Items", (ItemsSource ?? Array.Empty<object>()).Cast<object>().Select(GetPickerItem).ToArray() }
        };
        // No popup opens for a null or empty source.
        if (ItemsSource == null || ItemsSource?.Count == 0) return;
        // Ignores a tap that ClickHandler reports as a repeat, so two popups do not stack.
        if (ClickHandler.Instance.IsDoubleClick()) return;

        var vm = PickerDialogViewModel.GenerateVM();
        var retVal = await vm.GeneratePopup(param);
        if (retVal != null && retVal.TryGetValue<PickerItem>("Selected", out var sel))
        {
            // A null selection keeps the current SelectedItem. Assigning the same value again does
            // not raise the change callback, but the command below still runs.
            var selection = sel?.BindingContext ?? SelectedItem;
            SelectedItem = selection;
            var command = SelectionChangedCommand;
            if (command != null)
            {
                var parameter = SelectionChangedCommandParameter ?? null;
                // The command runs only when CanExecute allows it for the same parameter.
                if (command.CanExecute(parameter))
                    command.Execute(parameter);
            }
        }
    }

    /// <summary>
    /// Returns null for a null object, which callers turn into the Title fallback.
    /// </summary>
    private PickerItem? GetPickerItem(object obj)
    {
        if (obj == null) return null;

        var item = new PickerItem() { BindingContext = obj };
        if (ItemDisplayBinding != null)
        {
            // ItemDisplayBinding must be a Binding, because any other BindingBase kind makes this
            // cast throw.
            var displayBinding = (Binding)ItemDisplayBinding;
            // Only Path, Source and StringFormat are copied. With a null Source, the path resolves
            // against the item's BindingContext. For example, Path "Name" with StringFormat "Item
            // {0}" on an object whose Name is "Oak" gives "Item Oak".
            item.SetBinding(PickerItem.TextProperty, new Binding
            {
                Path = displayBinding.Path,
                Source = displayBinding.Source,
                StringFormat = displayBinding.StringFormat
            });
        }
        else
        {
            // Without a display binding, the object's ToString supplies the text.
            item.Text = obj.ToString();
        }
        return item;
    }
}
