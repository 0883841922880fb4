/*
 * A tappable frame that shows the current selection as a text label plus an icon label and opens a
 * popup list to change it. The bindable properties push their values into SelectedItemLabel and
 * SelectedItemIcon through property-changed callbacks. Each callback uses GetPickerItem to turn a
 * raw item into a PickerItemWithIcon whose Text and Icon are then copied to the labels. Tapping
 * opens a PickerItemWithIconPopup over ItemsSource. A pick from it is written back to SelectedItem
 * and then triggers SelectionChangedCommand.
 */
using CommunityToolkit.Maui.Core;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views.Controls;
using Microsoft.Extensions.DependencyInjection;
using Mopups.Pages;
using System.Collections;
using System.Linq;
using System.Windows.Input;

namespace Cyvarix.Crafting.Views;

public partial class PickerExWithIcon : Frame
{
    /// <summary>
    /// Backing field for ItemDisplayBinding, which is a plain property rather than a bindable one,
    /// so changing it raises PropertyChanged but does not refresh the labels already shown.
    /// </summary>
    private BindingBase _itemDisplayBinding;        

    public PickerExWithIcon()
	{
		InitializeComponent();
	}

    /// <summary>
    /// The registered type is the generic ICollection of ShapeDropDownModel, while the wrapper
    /// casts to the non-generic ICollection, so a value must satisfy both, as a List of the model
    /// does.
    /// </summary>
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(ICollection<CommonShapesViewModel.ShapeDropDownModel>), typeof(PickerExWithIcon));
    /// <summary>
    /// GetPickerItem returns null for a null item, so clearing the selection makes both labels fall
    /// back to Title. This callback does not check HasMixedValues, so a new selection replaces any
    /// mixed-values text.
    /// </summary>
    public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(object), typeof(PickerExWithIcon), null, BindingMode.TwoWay, null, (BindableObject obj, object _, object newValue) =>
    {
        var picker = (PickerExWithIcon)obj;
        picker.SelectedItemLabel.Text = picker.GetPickerItem(newValue)?.Text ?? picker.Title;
        picker.SelectedItemIcon.Text = picker.GetPickerItem(newValue)?.Icon ?? picker.Title;
    });
    /// <summary>
    /// Defaults to MiddleTruncation and affects only the text label, not the icon label.
    /// </summary>
    public static readonly BindableProperty LabelLineBreakModeProperty = BindableProperty.Create(nameof(LabelLineBreakMode), typeof(LineBreakMode), typeof(PickerExWithIcon), LineBreakMode.MiddleTruncation, BindingMode.TwoWay, null, (BindableObject obj, object _, object newValue) =>
    {
        var picker = (PickerExWithIcon)obj;
        picker.SelectedItemLabel.LineBreakMode = (LineBreakMode)newValue;
    });
    /// <summary>
    /// While HasMixedValues is true, only the text label is set, to MixedValuesText, and the icon
    /// keeps its value. Otherwise a selected item's text and icon win, and the new title shows only
    /// when nothing is selected.
    /// </summary>
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(PickerExWithIcon), null, BindingMode.OneWay, null, (BindableObject obj, object _, object newValue) =>
    {
        var picker = (PickerExWithIcon)obj;
        if (picker.HasMixedValues) { picker.SelectedItemLabel.Text = picker.MixedValuesText; return; };
        picker.SelectedItemLabel.Text = picker.GetPickerItem(picker.SelectedItem)?.Text ?? newValue?.ToString();
        picker.SelectedItemIcon.Text = picker.GetPickerItem(picker.SelectedItem)?.Icon ?? newValue?.ToString();
    });
    /// <summary>
    /// The callback fires only on a change, so the -1.0 default never reaches the label. A set
    /// value resizes only SelectedItemLabel.
    /// </summary>
    public static BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(PickerExWithIcon), -1.0, BindingMode.OneWay, null, OnFontSizeChanged);   
    public static BindableProperty HasMixedValuesProperty = BindableProperty.Create(nameof(HasMixedValues), typeof(bool), typeof(PickerExWithIcon), false, BindingMode.OneWay, null, OnHasMixedValuesChanged);
    public static readonly BindableProperty MixedValuesTextProperty = BindableProperty.Create(nameof(MixedValuesText), typeof(string), typeof(PickerExWithIcon), null);
    public static readonly BindableProperty SelectionChangedCommandProperty = BindableProperty.Create(nameof(SelectionChangedCommand), typeof(ICommand), typeof(PickerExWithIcon));
    public static readonly BindableProperty SelectionChangedCommandParameterProperty = BindableProperty.Create(nameof(SelectionChangedCommandParameter), typeof(object), typeof(PickerExWithIcon));

    public string MixedValuesText
    {
        get => (string)GetValue(MixedValuesTextProperty);
        set => SetValue(MixedValuesTextProperty, value);
    }

    public bool HasMixedValues
    {
        get => (bool)GetValue(HasMixedValuesProperty);
        set => SetValue(HasMixedValuesProperty, value);
    }

    public double FontSize
    {
        get => (double)GetValue(FontSizeProperty);
        set => SetValue(FontSizeProperty, value);
    }

    public ICollection ItemsSource
    {
        get => (ICollection)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public object? SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    public LineBreakMode LabelLineBreakMode
    {
        get => (LineBreakMode)GetValue(LabelLineBreakModeProperty);
        set => SetValue(LabelLineBreakModeProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    /// <summary>
    /// The equality check skips the notifications when the same binding instance is assigned again.
    /// </summary>
    public BindingBase ItemDisplayBinding
    {
        get => _itemDisplayBinding;
        set
        {
            if (_itemDisplayBinding == value) return;
            OnPropertyChanging(nameof(ItemDisplayBinding));
            _itemDisplayBinding = value;
            OnPropertyChanged(nameof(ItemDisplayBinding));
        }
    }

    public ICommand? SelectionChangedCommand
    {
        get => (ICommand?)GetValue(SelectionChangedCommandProperty);
        set => SetValue(SelectionChangedCommandProperty, value);
    }

    public object? SelectionChangedCommandParameter
    {
        get => GetValue(SelectionChangedCommandParameterProperty);
        set => SetValue(SelectionChangedCommandParameterProperty, value);
    }

    private static void OnFontSizeChanged(BindableObject bindable, object oldValue, object value)
    {
        if (value == null) return;
        ((PickerExWithIcon)bindable).SelectedItemLabel.FontSize = (double)value;
    }

    /// <summary>
    /// Only the text label is touched in both branches. Turning mixed mode off restores the
    /// selected item's text, or Title when there is no selection.
    /// </summary>
    private static void OnHasMixedValuesChanged(BindableObject bindable, object oldValue, object value)
    {
        var picker = (PickerExWithIcon)bindable;
        if (value is bool boolValue && boolValue)
        {
            picker.SelectedItemLabel.Text = picker.MixedValuesText;
        }
        else
        {
            picker.SelectedItemLabel.Text = picker.GetPickerItem(picker.SelectedItem)?.Text ?? picker.Title;
        }
    }

    private async void OnTapped(object sender, EventArgs e)
    {
        var _ = Application.Current.Handler.MauiContext.Services.GetService<IPopupService>();

        var parameters = new Dictionary<string, object>
        {
            ["ItemIcons"] = ((IEnumerable)ItemsSource ?? Array.Empty<object>())
                .Cast<object>()
                .Select(GetPickerItem)
                .ToArray()
        };
        // An empty or missing list opens nothing.
        if (ItemsSource is null || ItemsSource?.Count == 0) return;

        // A second tap that ClickHandler reports as a double click is ignored, so one gesture
        // cannot start two opens.
        if (Cyvarix.Crafting.Utility.ClickHandler.Instance.IsDoubleClick()) return;

        // Only one popup of this kind may be on the Mopups stack at a time.
        if (Mopups.Services.MopupService.Instance.PopupStack.Any(p => p is PickerItemWithIconPopup)) return;

        // The casts require ItemsSource to hold ShapeDropDownModel items and SelectedItem to be
        // one or null. Any other type throws here.
        var popup = new PickerItemWithIconPopup((IEnumerable<CommonShapesViewModel.ShapeDropDownModel?>)ItemsSource, (CommonShapesViewModel.ShapeDropDownModel?)SelectedItem);

        popup.ItemSelected += (CommonShapesViewModel.ShapeDropDownModel? selectedItem) =>
        {
            // Setting the property runs its callback to refresh both labels, and the two-way mode
            // sends the value back to the bound source.
            SelectedItem = selectedItem;

            var command = SelectionChangedCommand;
            var parameter = SelectionChangedCommandParameter ?? null;

            // The command runs only if it is set and CanExecute accepts the parameter.
            if (command?.CanExecute(parameter) ?? false)
            {
                command.Execute(parameter);
            }
        };

        await Mopups.Services.MopupService.Instance.PushAsync(popup, true);
    }

    /// <summary>
    /// Builds a detached item whose BindingContext is the raw object, so its bindings resolve
    /// against that object unless the display binding supplies its own Source.
    /// </summary>
    PickerItemWithIcon GetPickerItem(object? obj)
    {
        if (obj == null) return null;

        var item = new PickerItemWithIcon() { BindingContext = obj };

        if (ItemDisplayBinding is not null)
        {
            // Only a Binding is supported, and other BindingBase kinds throw on this cast. Text
            // follows the binding's Path, but Icon always reads a property named Icon. For
            // example, Path "Name" gives Text from obj.Name and Icon from obj.Icon.
            var binding = (Binding)ItemDisplayBinding;
            item.SetBinding(PickerItemWithIcon.TextProperty, new Binding { Path = binding.Path, Source = binding.Source, StringFormat = binding.StringFormat });
            item.SetBinding(PickerItemWithIcon.IconProperty, new Binding { Path = "Icon", Source = binding.Source, StringFormat = binding.StringFormat });
        }
        else
        {
            // Without a display binding, both labels show the same ToString result.
            item.Text = obj.ToString();
            item.Icon = obj.ToString();
        }
        return item;
    }
}
