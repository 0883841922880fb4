using quasaBex.ProjectReader.Models;
using The49.Maui.BottomSheet;

namespace quasaBex.ProjectReader.Views.ContentViews.BottomSheets;

/// <summary>
/// One titled list of a project's stitches or embroideries; tapping one raises AssetItemSelected with
/// the Assets item as the parameter.
/// </summary>
public partial class SingleAssetsBottomSheet : BottomSheet
{
    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<Assets>), typeof(SingleAssetsBottomSheet));

    /// <summary>
    /// Title defaults to an empty string, not null.
    /// </summary>
    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(string), typeof(SingleAssetsBottomSheet), string.Empty);

    public event EventHandler<TappedEventArgs> AssetItemSelected;

    public IEnumerable<Assets> ItemsSource
    {
        get => (IEnumerable<Assets>)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public SingleAssetsBottomSheet()
    {
        InitializeComponent();
        // The sheet is its own binding context, so its XAML binds to ItemsSource and Title
        // directly.
        BindingContext = this;
    }

    /// <summary>
    /// The tap arguments are passed on unchanged, so subscribers read the tapped Assets item from
    /// the event's parameter.
    /// </summary>
    void OnAssetTapped(object sender, TappedEventArgs e) => AssetItemSelected?.Invoke(this, e);
}
