/*
 * A reusable search box built on a Border. Bindable properties let a page set the query,
 * placeholder, colours and a command, while the XAML-defined searchEntry and icon do the visible
 * work. Typing raises SearchQueryChanged and swaps the icon between search and cancel glyphs, and
 * tapping the icon either clears the text or focuses the entry. When the app theme changes, icon
 * and placeholder colours that are still unset get theme-dependent defaults.
 */
using System.Windows.Input;
using quasaBex.App.Shared.Enums;
using CommunityToolkit.Maui.Behaviors;
using quasaBex.App.Shared.Models;

namespace quasaBex.SewingAssistant.Views.Controls;

public partial class SearchBarControl : Border
{
    /// <summary>
    /// SearchQuery defaults to an empty string and binds two-way, so a page can both read and set
    /// the query without naming a binding mode.
    /// </summary>
    public static readonly BindableProperty SearchQueryProperty = BindableProperty.Create(nameof(SearchQuery), typeof(string), typeof(SearchBarControl),
        string.Empty, BindingMode.TwoWay);
    public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(SearchBarControl),
        string.Empty, BindingMode.OneWay);
    public static readonly BindableProperty FAQSearchCommandProperty = BindableProperty.Create(nameof(FAQSearchCommand), typeof(ICommand), typeof(SearchBarControl));
    /// <summary>
    /// There is no default colour here; the callback copies each new value onto searchEntry, so the
    /// entry changes only when this property changes.
    /// </summary>
    public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Create(nameof(PlaceholderColor), typeof(Color), typeof(SearchBarControl), propertyChanged: (bindable, oldValue, newValue) => ((SearchBarControl)bindable).searchEntry.PlaceholderColor = (Color)newValue);
    public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SearchBarControl), Colors.Black, BindingMode.TwoWay);
    public static readonly BindableProperty IconColorProperty = BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(SearchBarControl), propertyChanged: (bindable, oldValue, newValue) => ((SearchBarControl)bindable).icon.TextColor = (Color)newValue);
    public string SearchQuery
    {
        get => (string)GetValue(SearchQueryProperty);
        set => SetValue(SearchQueryProperty, value);
    }
    public string Placeholder
    {
        get => (string)GetValue(PlaceholderProperty);
        set => SetValue(PlaceholderProperty, value);
    }
    public ICommand FAQSearchCommand
    {
        get => (ICommand)GetValue(FAQSearchCommandProperty);
        set => SetValue(FAQSearchCommandProperty, value);
    }
    public Color PlaceholderColor
    {
        get => (Color)GetValue(PlaceholderColorProperty);
        set => SetValue(PlaceholderColorProperty, value);
    }
    public Color TextColor
    {
        get => (Color)GetValue(TextColorProperty);
        set => SetValue(TextColorProperty, value);
    }

    public Color IconColor
    {
        get => (Color)GetValue(IconColorProperty);
        set => SetValue(IconColorProperty, value);
    }
    public SearchBarControl()
    {
        InitializeComponent();

        // Application.Current is asserted non-null, so the control must be created while an
        // Application exists. Once the handler fills in a colour, that colour is no longer null.
        // For example, switching to Dark sets IconColor to C9C9C9, and switching back to Light
        // leaves it unchanged.
        Application.Current!.RequestedThemeChanged += (s, a) =>
        {
            if (IconColor is null)
            {
                IconColor = a.RequestedTheme == AppTheme.Light ? Color.FromArgb("484848") : Color.FromArgb("C9C9C9");
            }
            if (PlaceholderColor is null)
            {
                PlaceholderColor = a.RequestedTheme == AppTheme.Light ? Color.FromArgb("484848") : Color.FromArgb("939393");
            }
        };
    }
    public event EventHandler<TextChangedEventArgs> SearchQueryChanged;
    public event EventHandler<FocusEventArgs> SearchBarFocused;
    private void SearchIcon_Tapped(object sender, TappedEventArgs e)
    {
        // Non-empty text means the icon shows the cancel glyph, so a tap clears the text; empty
        // text means a tap focuses the entry.
        if (!string.IsNullOrEmpty(searchEntry.Text))
        {
            // Clearing the text also raises TextChanged, so SearchQueryChanged subscribers see the
            // empty query.
            searchEntry.Text = string.Empty;
            searchEntry.Unfocus();
            searchEntry.IsEnabled = false;
            searchEntry.IsEnabled = true;
            icon.Text = FontIcons.Search_16;
        }
        else
        {
            searchEntry.Focus();
        }
    }
    private void SearchEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        SearchQueryChanged?.Invoke(this, e);
        // Subscribers are notified before the icon swaps, based on whether the entry now holds any
        // text.
        icon.Text = !string.IsNullOrEmpty(searchEntry.Text) ? FontIcons.Cancel_16 : FontIcons.Search_16;
    }

    private void SearchEntry_Focused(object sender, FocusEventArgs e)
    {
        SearchBarFocused?.Invoke(this, e);
    }
    public void UnfocusSearchBar()
    {
        searchEntry?.Unfocus();
    }
}
