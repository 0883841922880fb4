/*
 * A Grid-based view that shows a category of feature items with an icon, exposing its category,
 * icon, colors and item list as bindable properties for XAML. The icon's text color and the icon
 * border's background follow the app theme: Light uses the light color and brush properties, and
 * any other theme uses the dark color and a fixed translucent background. SetIconColor reapplies
 * this whenever the binding context or the app theme changes.
 */
using System.Collections;
using Cyvarix.Crafting.Models.WhatsNew;

namespace Cyvarix.Crafting.Views;

public partial class FeaturesListBlock : Grid
{
    // Bindable Properties
    public static readonly BindableProperty FeatureCategoryIdProperty = BindableProperty.Create(nameof(FeatureCategoryId), typeof(string), typeof(FeaturesListBlock), string.Empty);
    public static readonly BindableProperty FeatureCategoryLabelProperty = BindableProperty.Create(nameof(FeatureCategoryLabel), typeof(string), typeof(FeaturesListBlock), string.Empty);

    public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(FeaturesListBlock), string.Empty);
    public static readonly BindableProperty IconColorLightProperty = BindableProperty.Create(nameof(IconColorLight), typeof(Color), typeof(FeaturesListBlock), Colors.Black);
    public static readonly BindableProperty IconColorDarkProperty = BindableProperty.Create(nameof(IconColorDark), typeof(Color), typeof(FeaturesListBlock), Colors.White);
    /// <summary>
    /// No default is given, so this stays null until set, and in the Light theme SetIconColor
    /// assigns that null to the border background.
    /// </summary>
    public static readonly BindableProperty IconBgLightProperty = BindableProperty.Create(nameof(IconBgLight), typeof(Brush), typeof(FeaturesListBlock));

    /// <summary>
    /// The property is registered as non-generic IEnumerable, but the getter casts to
    /// IEnumerable&lt;FeatureItem&gt;, so a value set here must implement that interface to be read
    /// back.
    /// </summary>
    public static readonly BindableProperty FeatureItemsSourceProperty = BindableProperty.Create(nameof(FeatureItemsSource), typeof(IEnumerable), typeof(FeaturesListBlock));

    // Properties

    public string FeatureCategoryId
    {
        get { return (string)GetValue(FeatureCategoryIdProperty); }
        set { SetValue(FeatureCategoryIdProperty, value); }
    }

    public string FeatureCategoryLabel
    {
        get { return (string)GetValue(FeatureCategoryLabelProperty); }
        set { SetValue(FeatureCategoryLabelProperty, value); }
    }

    public string Icon
    {
        get { return (string)GetValue(IconProperty); }
        set { SetValue(IconProperty, value); }
    }

    public Color IconColorLight
    {
        get { return (Color)GetValue(IconColorLightProperty); }
        set { SetValue(IconColorLightProperty, value); }
    }

    public Color IconColorDark
    {
        get { return (Color)GetValue(IconColorDarkProperty); }
        set { SetValue(IconColorDarkProperty, value); }
    }

    public Brush IconBgLight
    {
        get { return (Brush)GetValue(IconBgLightProperty); }
        set { SetValue(IconBgLightProperty, value); }
    }

    public IEnumerable<FeatureItem> FeatureItemsSource
    {
        get { return (IEnumerable<FeatureItem>)GetValue(FeatureItemsSourceProperty); }
        set { SetValue(FeatureItemsSourceProperty, value); }
    }

    // Methods
    private void SetIconColor()
    {
        // Only Light takes the first branch; Dark and Unspecified both fall to the dark colors.
        if (Application.Current.RequestedTheme == AppTheme.Light)
        {
            icon.TextColor = IconColorLight;
            iconBorder.Background = IconBgLight;
        }
        else
        {
            icon.TextColor = IconColorDark;
            // The dark theme ignores IconBgLight and always uses this fixed ARGB color.
            iconBorder.Background = Color.FromArgb("12FFFFFF");
        }
    }

    // Constructor
    public FeaturesListBlock()
    {
        InitializeComponent();

        // Recolors once bound values can have arrived with the new context.
        BindingContextChanged += (_, _) =>
        {
            SetIconColor();
        };

        // Recolors when the theme switches at runtime.
        Application.Current.RequestedThemeChanged += (_, _) =>
        {
            SetIconColor();
        };
    }
}
