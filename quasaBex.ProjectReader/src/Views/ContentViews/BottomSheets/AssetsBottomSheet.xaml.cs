using quasaBex.ProjectReader.Models;
using The49.Maui.BottomSheet;

namespace quasaBex.ProjectReader.Views.ContentViews.BottomSheets;

/// <summary>
/// A project's stitches and embroideries in two lists; tapping one raises AssetItemSelected with the
/// Assets item as the parameter.
/// </summary>
public partial class AssetsBottomSheet : BottomSheet
{
    /// <summary>
    /// Both lists have no default, so they stay empty until a source is set.
    /// </summary>
    public static readonly BindableProperty StitchItemsSourceProperty =
        BindableProperty.Create(nameof(StitchItemsSource), typeof(IEnumerable<Assets>), typeof(AssetsBottomSheet));

    public static readonly BindableProperty EmbroideryItemsSourceProperty =
        BindableProperty.Create(nameof(EmbroideryItemsSource), typeof(IEnumerable<Assets>), typeof(AssetsBottomSheet));

    public event EventHandler<TappedEventArgs> AssetItemSelected;

    public IEnumerable<Assets> StitchItemsSource
    {
        get => (IEnumerable<Assets>)GetValue(StitchItemsSourceProperty);
        set => SetValue(StitchItemsSourceProperty, value);
    }

    public IEnumerable<Assets> EmbroideryItemsSource
    {
        get => (IEnumerable<Assets>)GetValue(EmbroideryItemsSourceProperty);
        set => SetValue(EmbroideryItemsSourceProperty, value);
    }

    public AssetsBottomSheet()
    {
        InitializeComponent();
        // The sheet is its own binding context, so its XAML binds to its own properties rather
        // than to the caller's view model.
        BindingContext = this;
    }

    /// <summary>
    /// Both lists share this handler. The tap arguments are passed on unchanged, so subscribers
    /// read the tapped Assets item from the event's parameter.
    /// </summary>
    void OnAssetTapped(object sender, TappedEventArgs e) => AssetItemSelected?.Invoke(this, e);
}
