/*
 * A .NET MAUI card view that exposes an image, an identifier, a selection flag, a title and
 * modified-date text as bindable properties. It sets itself as its own binding context, so its
 * XAML binds straight to these properties.
 */
namespace Cyvarix.Crafting.Views.Controls.VaultLibrary;

public partial class LibraryFileCard : ContentView
{
    public static BindableProperty ImageSourceProperty =
        BindableProperty.Create(nameof(ImageSource), typeof(object), typeof(FileCard), null);

    public static BindableProperty ComparsionIdProperty =
        BindableProperty.Create(nameof(ComparsionId), typeof(string), typeof(LibraryFileCard), string.Empty);

    /// <summary>
    /// Two-way by default, so a selection change made inside the card is written back to the bound
    /// source. Title and ModifiedDate behave the same way.
    /// </summary>
    public static BindableProperty IsSelectedProperty =
        BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(FileCard), false, BindingMode.TwoWay);

    public static BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(string), typeof(FileCard), string.Empty, BindingMode.TwoWay);

    public static BindableProperty ModifiedDateProperty =
        BindableProperty.Create(nameof(ModifiedDate), typeof(string), typeof(FileCard), string.Empty, BindingMode.TwoWay);

    /// <summary>
    /// Typed as object, so any value can be stored here. It stays null until set.
    /// </summary>
    public object ImageSource
    {
        get => GetValue(ImageSourceProperty);
        set => SetValue(ImageSourceProperty, value);
    }

    public string ComparsionId
    {
        get => (string)GetValue(ComparsionIdProperty);
        set => SetValue(ComparsionIdProperty, value);
    }

    public bool IsSelected
    {
        get => (bool)GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string ModifiedDate
    {
        get => (string)GetValue(ModifiedDateProperty);
        set => SetValue(ModifiedDateProperty, value);
    }

    public LibraryFileCard()
    {
        InitializeComponent();
        // With the card as its own context, bindings that a parent sets on the card resolve
        // against the card itself unless they name an explicit Source.
        BindingContext = this;
    }
}
