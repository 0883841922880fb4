using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

using quasaBex.App.Shared.Models;

using System.Collections;
using System.Windows.Input;

using Color = Microsoft.Maui.Graphics.Color;

namespace quasaBex.App.Shared.Views.Controls;

/// <summary>
/// Represents a custom drop-down control that extends the Border class and provides additional functionality such as item selection and placeholder text.
/// </summary>
public partial class CustomDropDown : Border
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CustomDropDown"/> class.
    /// </summary>
    public CustomDropDown()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Event triggered when an item is selected from the drop-down menu.
    /// </summary>
    public event EventHandler<object>? Selected;

    /// <summary>
    /// Bindable property representing the item source for the drop-down menu.
    /// </summary>
    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CustomDropDown), default(IEnumerable), BindingMode.OneWay);

    /// <summary>
    /// Gets or sets the item source for the drop-down menu.
    /// </summary>
    public IEnumerable ItemsSource
    {
        // The cast accepts null; the default is null until a source is bound.
        get => (IEnumerable)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    /// <summary>
    /// Bindable property representing the placeholder text for the drop-down menu.
    /// </summary>
    public static readonly BindableProperty PlaceHolderTextProperty =
        BindableProperty.Create(nameof(PlaceHolderText), typeof(string), typeof(CustomDropDown), string.Empty, BindingMode.OneWay);

    /// <summary>
    /// Gets or sets the placeholder text for the drop-down menu.
    /// </summary>
    public string PlaceHolderText
    {
        get => (string)GetValue(PlaceHolderTextProperty);
        set => SetValue(PlaceHolderTextProperty, value);
    }

    /// <summary>
    /// Bindable property representing the color of the placeholder text for the drop-down menu.
    /// </summary>
    public static readonly BindableProperty PlaceHolderTextColorProperty =
        BindableProperty.Create(nameof(PlaceHolderTextColor), typeof(Color), typeof(CustomDropDown), default(Color), BindingMode.OneWay);

    /// <summary>
    /// Gets or sets the color of the placeholder text for the drop-down menu.
    /// </summary>
    public Color PlaceHolderTextColor
    {
        get => (Color)GetValue(PlaceHolderTextColorProperty);
        set => SetValue(PlaceHolderTextColorProperty, value);
    }

    /// <summary>
    /// Bindable property representing the text color of the drop-down menu.
    /// </summary>
    public static readonly BindableProperty TextColorProperty =
        BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(CustomDropDown), default(Color), BindingMode.OneWay);

    /// <summary>
    /// Gets or sets the text color of the drop-down menu.
    /// </summary>
    public Color TextColor
    {
        get => (Color)GetValue(TextColorProperty);
        set => SetValue(TextColorProperty, value);
    }

    /// <summary>
    /// Bindable property representing the selected item of the drop-down menu.
    /// </summary>
    public static readonly BindableProperty SelectedItemProperty =
        BindableProperty.Create(nameof(SelectedItem), typeof(OptionItem), typeof(CustomDropDown), default(OptionItem), BindingMode.TwoWay);

    /// <summary>
    /// Gets or sets the selected item of the drop-down menu.
    /// </summary>
    public OptionItem SelectedItem
    {
        // The cast accepts null, which is the default value until an item is chosen.
        get => (OptionItem)GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    /// <summary>
    /// Bindable property representing whether the drop-down is in help mode.
    /// </summary>
    public static readonly BindableProperty IsHelpModeProperty =
        BindableProperty.Create(nameof(IsHelpMode), typeof(bool), typeof(CustomDropDown), false, BindingMode.OneWay);

    /// <summary>
    /// Gets or sets whether the drop-down is in help mode.
    /// </summary>
    public bool IsHelpMode
    {
        get => (bool)GetValue(IsHelpModeProperty);
        set => SetValue(IsHelpModeProperty, value);
    }

    /// <summary>
    /// Bindable property representing the command to execute on help mode.
    /// </summary>
    public static readonly BindableProperty OnHelpCommandProperty =
     BindableProperty.Create(nameof(OnHelpCommand), typeof(ICommand), typeof(CustomDropDown));

    /// <summary>
    /// Gets or sets the command to execute on help mode.
    /// </summary>
    public ICommand OnHelpCommand
    {
        get => (ICommand)GetValue(OnHelpCommandProperty);
        set => SetValue(OnHelpCommandProperty, value);
    }

    /// <summary>
    /// In help mode the Grid is InputTransparent, so taps on its area skip the Grid's recognizer.
    /// </summary>
    private async void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        // Both the Border and the inner Grid hook this handler. A null or empty source opens no
        // popup; Count enumerates the whole sequence once just to test emptiness.
        if (ItemsSource is null || ItemsSource?.Cast<object>().Count() < 1)
        {
            return;
        }

        // The current SelectedItem is handed to the popup along with the source, and a new popup
        // and handler are built on every tap.
        DropDownPopupView popupPage = new DropDownPopupView(ItemsSource, SelectedItem);
        // Items of any type other than OptionItem are ignored, so neither SelectedItem nor
        // Selected changes for them.
        popupPage.ItemSelected += (s, selected) =>
        {
            if (selected is OptionItem item)
            {
                // SelectedItem is TwoWay, so this assignment also updates the bound view-model
                // property before Selected fires.
                SelectedItem = item;
                // Clearing the placeholder text means that if SelectedItem later turns null, the
                // placeholder label reappears but shows no text.
                PlaceHolderText = string.Empty;

                // Trigger selected event.
                Selected?.Invoke(this, item);
            }
        };

        // The handler is async void, so an exception from PushAsync is not returned to any caller.
        await Mopups.Services.MopupService.Instance.PushAsync(popupPage);
    }
}
