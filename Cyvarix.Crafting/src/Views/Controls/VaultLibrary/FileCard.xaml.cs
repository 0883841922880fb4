/*
 * Declares a XAML content view that exposes nine bindable properties and makes itself its own
 * binding context, so its markup can bind straight to those properties. Callers set or bind values
 * on the card. The framework's bindable-property store holds each value, and changes reach the
 * card's visual tree through that self-binding. Two properties bind one-way by default and the
 * other seven bind two-way.
 */
using System.Runtime.CompilerServices;

namespace Cyvarix.Crafting.Views.Controls.VaultLibrary;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class FileCard : ContentView
{
    /// <summary>
    /// One-way by default, so a value bound from outside flows into the card but changes made here
    /// are not pushed back. The default is an empty string rather than null, so text bindings start
    /// blank.
    /// </summary>
    public static BindableProperty ComparsionIdProperty = BindableProperty.Create(propertyName: nameof(ComparsionId), returnType: typeof(string), declaringType: typeof(FileCard), defaultValue: string.Empty, defaultBindingMode: BindingMode.OneWay, validateValue: null, propertyChanged: null, propertyChanging: null, coerceValue: null, defaultValueCreator: null);
    public string ComparsionId
    {
            // The cast returns null only if null was explicitly assigned. A non-string value is
            // rejected by the bindable property's type check before it is stored.
            get => (string)GetValue(ComparsionIdProperty);
            set => SetValue(ComparsionIdProperty, value);
    }

    /// <summary>
    /// Typed as object, so any value passes the type check and is stored as given. It starts as
    /// null until something is assigned.
    /// </summary>
    public static BindableProperty ImageSourceProperty = BindableProperty.Create(propertyName: nameof(ImageSource), returnType: typeof(object), declaringType: typeof(FileCard), defaultValue: null, defaultBindingMode: BindingMode.OneWay, validateValue: null, propertyChanged: null, propertyChanging: null, coerceValue: null, defaultValueCreator: null);
    public object ImageSource
    {
            get => GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
    }

    /// <summary>
    /// Two-way by default, so when the card's own bindings change this flag, the change flows back
    /// to a source bound on it. It starts as false.
    /// </summary>
    public static BindableProperty IsSelectedProperty = BindableProperty.Create(propertyName: nameof(IsSelected), returnType: typeof(bool), declaringType: typeof(FileCard), defaultValue: false, defaultBindingMode: BindingMode.TwoWay, validateValue: null, propertyChanged: null, propertyChanging: null, coerceValue: null, defaultValueCreator: null);
    public bool IsSelected
    {
            // The unboxing cast cannot fail, because the property only stores bool values and
            // defaults to false.
            get => (bool)(GetValue(IsSelectedProperty));
            set => SetValue(IsSelectedProperty, value);
    }

    /// <summary>
    /// Two-way and false by default, like IsSelected, so a card shows as unsupported until a value
    /// arrives.
    /// </summary>
    public static BindableProperty IsSupportedProperty = BindableProperty.Create(propertyName: nameof(IsSupported), returnType: typeof(bool), declaringType: typeof(FileCard), defaultValue: false, defaultBindingMode: BindingMode.TwoWay, validateValue: null, propertyChanged: null, propertyChanging: null, coerceValue: null, defaultValueCreator: null);
    public bool IsSupported
    {
            get => (bool)(GetValue(IsSupportedProperty));
            set => SetValue(IsSupportedProperty, value);
    }

    /// <summary>
    /// This and the four string properties below it all bind two-way and default to empty strings,
    /// so unset text shows blank rather than null.
    /// </summary>
    public static BindableProperty TitleProperty = BindableProperty.Create(propertyName: nameof(Title), returnType: typeof(string), declaringType: typeof(FileCard), defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay, validateValue: null, propertyChanged: null, propertyChanging: null, coerceValue: null, defaultValueCreator: null);
    public string Title
    {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
    }

    /// <summary>
    /// The card stores each of the three date values as plain text. It does no parsing or
    /// formatting itself, so callers supply display-ready strings.
    /// </summary>
    public static BindableProperty LastModifiedDateTimeProperty = BindableProperty.Create(propertyName: nameof(LastModifiedDateTime), returnType: typeof(string), declaringType: typeof(FileCard), defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay, validateValue: null, propertyChanged: null, propertyChanging: null, coerceValue: null, defaultValueCreator: null);
    public string LastModifiedDateTime
    {
            get => (string)GetValue(LastModifiedDateTimeProperty);
            set => SetValue(LastModifiedDateTimeProperty, value);
    }

    public static BindableProperty ModifiedDateProperty = BindableProperty.Create(propertyName: nameof(ModifiedDate), returnType: typeof(string), declaringType: typeof(FileCard), defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay, validateValue: null, propertyChanged: null, propertyChanging: null, coerceValue: null, defaultValueCreator: null);
    public string ModifiedDate
    {
            get => (string)GetValue(ModifiedDateProperty);
            set => SetValue(ModifiedDateProperty, value);
    }

    public static BindableProperty ModifiedDateAsTextProperty = BindableProperty.Create(propertyName: nameof(ModifiedDateAsText), returnType: typeof(string), declaringType: typeof(FileCard), defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay, validateValue: null, propertyChanged: null, propertyChanging: null, coerceValue: null, defaultValueCreator: null);
    public string ModifiedDateAsText
    {
            get => (string)GetValue(ModifiedDateAsTextProperty);
            set => SetValue(ModifiedDateAsTextProperty, value);
    }

    /// <summary>
    /// Like the other string properties, a symbol bound here is passed through unchanged to
    /// whatever the markup binds it to.
    /// </summary>
    public static BindableProperty DesignSymbolProperty = BindableProperty.Create(propertyName: nameof(DesignSymbol), returnType: typeof(string), declaringType: typeof(FileCard), defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay, validateValue: null, propertyChanged: null, propertyChanging: null, coerceValue: null, defaultValueCreator: null);
    public string DesignSymbol
    {
            get => (string)GetValue(DesignSymbolProperty);
            set => SetValue(DesignSymbolProperty, value);
    }

    public FileCard()
    {
        // Builds the visual tree declared in the paired XAML. The named elements and bindings in
        // that tree exist only after this call.
        this.InitializeComponent();
        // Makes bindings in the card's markup resolve against this instance's properties, so
        // setting Title, for example, updates the element bound to Title.
        this.BindingContext = this;
    }
}
