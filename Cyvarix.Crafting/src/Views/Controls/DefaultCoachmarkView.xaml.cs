/*
 * A Grid-based MAUI control that shows a themed panel with an image, title, progress text,
 * description and skip, next and done buttons. Bindable properties for commands, colours and font
 * sizes each have a static change callback that casts the bindable back to this view and writes
 * the value onto one named XAML element. The constructor styles the panel for the app's current
 * theme and reapplies it on every theme change. Text colour is shared state, since both theme
 * switches and LabelTextColor write it through UpdateAllTextColors, so whichever runs last wins.
 * Taps on dismiss and next are re-raised as Dismissed and NextClicked events.
 */
using quasaBex.App.Shared.Models;
using System.Windows.Input;


namespace Cyvarix.Crafting.Views.Controls;

public partial class DefaultCoachmarkView : Grid
{
    public static readonly BindableProperty DismissedCommandProperty = BindableProperty.Create(
        nameof(DismissedCommand), typeof(ICommand), typeof(DefaultCoachmarkView), null,
        defaultBindingMode: BindingMode.TwoWay);

    public event EventHandler<EventArgs>? Dismissed;
    /// <summary>
    /// All these properties are two-way; each except the command routes changes through a callback
    /// that only touches the view's own child elements.
    /// </summary>
    public static readonly BindableProperty NextButtonClickedCommandProperty = BindableProperty.Create(nameof(NextButtonClickedCommand), typeof(ICommand), typeof(DefaultCoachmarkView), null, defaultBindingMode: BindingMode.TwoWay);
    public static readonly BindableProperty CustomBackgroundColorProperty = BindableProperty.Create(nameof(CustomBackgroundColor), typeof(Color), typeof(DefaultCoachmarkView), Colors.Transparent, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnCustomBackgroundColorChanged);
    public static readonly BindableProperty SkipBackgroundColorProperty = BindableProperty.Create(nameof(SkipBackgroundColor), typeof(Color), typeof(DefaultCoachmarkView), null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnSkipBackgroundColorChanged);
    public static readonly BindableProperty SkipFontSizeProperty = BindableProperty.Create(nameof(SkipFontSize), typeof(int), typeof(DefaultCoachmarkView), null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnSkipFontSizeChanged);
    public static readonly BindableProperty DoneBackgroundColorProperty = BindableProperty.Create(nameof(DoneBackgroundColor), typeof(Color), typeof(DefaultCoachmarkView), null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnDoneBackgroundColorChanged);
    public static readonly BindableProperty TitleFontSizeProperty = BindableProperty.Create(nameof(TitleFontSize), typeof(int), typeof(DefaultCoachmarkView), null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnTitleFontSizeChanged);
    public static readonly BindableProperty LabelTextColorProperty = BindableProperty.Create(nameof(LabelTextColor), typeof(Color), typeof(DefaultCoachmarkView), Colors.Transparent, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnLabelTextColorChanged);

    public DefaultCoachmarkView()
	{
		InitializeComponent();

        // Subscribing to the application-wide event keeps the panel following later light/dark
        // switches, not just the theme at construction.
        Application.Current.RequestedThemeChanged += OnThemeChanged;
        // Any theme other than Light, including Unspecified, takes the dark branch.
        if (Application.Current?.RequestedTheme == AppTheme.Light)
        { SetLightTheme(); }
        else
        { SetDarkTheme(); }
    }

    private void OnThemeChanged(object? sender, AppThemeChangedEventArgs e)
    {
        if (Application.Current?.RequestedTheme == AppTheme.Light)
        {
            SetLightTheme();
        }
        else
        {
            SetDarkTheme();
        }
    }

    /// <summary>
    /// Light theme shows the light image, hides the dark one and sets white text, since "#fff" is
    /// the three-digit shorthand for #ffffff.
    /// </summary>
    private void SetLightTheme()
    {
        contentBorder.BackgroundColor = Color.FromArgb("#753e7c");
        coachmarkImg.IsVisible = true;
        coachmarkImgDark.IsVisible = false;
        UpdateAllTextColors(Color.FromArgb("#fff"));
    }

    /// <summary>
    /// Mirrors SetLightTheme, swapping which image is visible and using a near-black text colour.
    /// </summary>
    private void SetDarkTheme()
    {
        contentBorder.BackgroundColor = Color.FromArgb("dec3dc");
        coachmarkImg.IsVisible = false;
        coachmarkImgDark.IsVisible = true;
        // This overwrites any LabelTextColor set earlier, so a theme change discards a custom text
        // colour.
        UpdateAllTextColors(Color.FromArgb("#121212"));
    }

    public ICommand DismissedCommand
    {
        get => (ICommand)GetValue(DismissedCommandProperty);
        set => SetValue(DismissedCommandProperty, value);
    }

    public ICommand NextButtonClickedCommand
    {
        get => (ICommand)GetValue(NextButtonClickedCommandProperty);
        set => SetValue(NextButtonClickedCommandProperty, value);
    }

    public Color CustomBackgroundColor
    {
        get => (Color)GetValue(CustomBackgroundColorProperty);
        set => SetValue(CustomBackgroundColorProperty, value);
    }

    /// <summary>
    /// The pattern match skips values that are not a Color, so a null assignment leaves the current
    /// background untouched.
    /// </summary>
    private static void OnCustomBackgroundColorChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is DefaultCoachmarkView view && newValue is Color color)
        {
            view.UpdateBackgroundColor(color);
        }
    }

    private void UpdateBackgroundColor(Color color)
    {
        
    }

    public Color SkipBackgroundColor
    {
        get => (Color)GetValue(SkipBackgroundColorProperty);
        set => SetValue(SkipBackgroundColorProperty, value);
    }

    /// <summary>
    /// With the default of null the match fails and the button keeps the colour from XAML until a
    /// real Color is bound.
    /// </summary>
    private static void OnSkipBackgroundColorChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is DefaultCoachmarkView view && newValue is Color color)
        {
            view.UpdateSkipButtonColor(color);
        }
    }

    private void UpdateSkipButtonColor(Color color)
    {
        skipBtn.BackgroundColor = color;
    }
    public int SkipFontSize
    {
        get => (int)GetValue(SkipFontSizeProperty);
        set => SetValue(SkipFontSizeProperty, value);
    }

    /// <summary>
    /// Setting SkipFontSize to 14 arrives here as a boxed int 14 and becomes skipBtn.FontSize = 14;
    /// non-int values are ignored.
    /// </summary>
    private static void OnSkipFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is DefaultCoachmarkView view && newValue is int fontSize)
        {
            view.UpdateSkipButtonFontSize(fontSize);
        }
    }

    private void UpdateSkipButtonFontSize(int size)
    {
        skipBtn.FontSize = size;
    }

    public Color DoneBackgroundColor
    {
        get => (Color)GetValue(DoneBackgroundColorProperty);
        set => SetValue(DoneBackgroundColorProperty, value);
    }

    private static void OnDoneBackgroundColorChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is DefaultCoachmarkView view && newValue is Color color)
        {
            view.UpdateDoneButtonColor(color);
        }
    }

    private void UpdateDoneButtonColor(Color color)
    {
        doneBtn.BackgroundColor = color;
    }

    public int TitleFontSize
    {
        get => (int)GetValue(TitleFontSizeProperty);
        set => SetValue(TitleFontSizeProperty, value);
    }

    /// <summary>
    /// The value goes to the title label's FontSize, not to a button, despite the helper's name.
    /// </summary>
    private static void OnTitleFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is DefaultCoachmarkView view && newValue is int fontSize)
        {
            view.UpdateTitleButtonFontSize(fontSize);
        }
    }

    private void UpdateTitleButtonFontSize(int size)
    {
        title.FontSize = size;
    }

    public Color LabelTextColor
    {
        get => (Color)GetValue(LabelTextColorProperty);
        set => SetValue(LabelTextColorProperty, value);
    }

    /// <summary>
    /// MAUI does not run this callback for the Transparent default, so the theme's text colour
    /// stands until a colour is actually set.
    /// </summary>
    private static void OnLabelTextColorChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is DefaultCoachmarkView view && newValue is Color color)
        {
            view.UpdateAllTextColors(color);
        }
    }

    /// <summary>
    /// The next button takes the colour through IconColor while the other elements use TextColor,
    /// so one call recolours every text-bearing child.
    /// </summary>
    private void UpdateAllTextColors(Color color)
    {
        title.TextColor = color;
        progressStatus.TextColor = color;
        description.TextColor = color;
        skipBtn.TextColor = color;
        nxtBtn.IconColor = color;
        doneBtn.TextColor = color;
    }

    /// <summary>
    /// Re-raises the click with this view as sender and the original event args, so listeners never
    /// see the inner button.
    /// </summary>
    private void Dismiss_Clicked(object sender, EventArgs e)
    {
        Dismissed?.Invoke(this, e);
    }

    public event EventHandler<EventArgs>? NextClicked;

    /// <summary>
    /// The next control reports a tap gesture; its TappedEventArgs is forwarded unchanged as the
    /// NextClicked payload.
    /// </summary>
    private void nxtBtn_Clicked(object sender, TappedEventArgs e)
    {
        NextClicked?.Invoke(this, e);
    }

	private void DoneBtn_Clicked(object sender, EventArgs e)
	{

	}
}
