/*
 * Shows a bottom sheet listing SelectionData items under a title, subtitle and subtitle icon, all
 * of them bindable properties that a page sets. The constructor makes the sheet its own binding
 * source and subscribes to the inner collection's selection changes. ItemSelected is raised only
 * when the first selected item is a SelectionData.
 */
using quasaBex.SewingAssistant.Models;
using The49.Maui.BottomSheet;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class CommonSelectorBottomSheet : BottomSheet
{
    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<SelectionData>), typeof(CommonSelectorBottomSheet));

    public static readonly BindableProperty SelectedItemProperty =
        BindableProperty.Create(nameof(SelectedItem), typeof(SelectionData), typeof(CommonSelectorBottomSheet));

    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(string), typeof(CommonSelectorBottomSheet), string.Empty);

    public static readonly BindableProperty SubTitleProperty =
        BindableProperty.Create(nameof(SubTitle), typeof(string), typeof(CommonSelectorBottomSheet), string.Empty);

    public static readonly BindableProperty SubTitleIconProperty =
        BindableProperty.Create(nameof(SubTitleIcon), typeof(string), typeof(CommonSelectorBottomSheet), string.Empty);

    public event EventHandler<SelectionChangedEventArgs> ItemSelected;

    public IEnumerable<SelectionData> ItemsSource
    {
        get => (IEnumerable<SelectionData>)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public SelectionData SelectedItem
    {
        get => (SelectionData)GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string SubTitle
    {
        get => (string)GetValue(SubTitleProperty);
        set => SetValue(SubTitleProperty, value);
    }

    public string SubTitleIcon
    {
        get => (string)GetValue(SubTitleIconProperty);
        set => SetValue(SubTitleIconProperty, value);
    }

    public CommonSelectorBottomSheet()
    {
        InitializeComponent();
        // Pointing BindingContext at the sheet itself lets its XAML bind straight to ItemsSource,
        // Title and the other properties. A BindingContext assigned later by a caller would
        // replace it.
        BindingContext = this;
        collection.SelectionChanged += OnSelectionChanged;
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // When the selection is cleared, CurrentSelection is empty and FirstOrDefault returns
        // null, so no event is raised.
        if (e.CurrentSelection.FirstOrDefault() is SelectionData)
        {
            // The original args pass through unchanged, so handlers read the chosen item from
            // CurrentSelection.
            ItemSelected?.Invoke(this, e);
        }
    }
    private void collection_Loaded(object sender, EventArgs e)
    {
    }
}
