using System.Collections;
using System.Collections.Specialized;

namespace quasaBex.SewingAssistant.Views.CustomViews;

/// <summary>
/// Lays its items out in columns, each item under the shortest column so far (a staggered grid). In multi-column mode
/// as many columns as fit MinColumnWidth, else one. Rebuilt when the items, the template or the column count change.
/// </summary>
public class StaggeredGridView : ContentView
{
    public static readonly BindableProperty ItemSourceProperty = BindableProperty.Create(nameof(ItemSource), typeof(IEnumerable), typeof(StaggeredGridView), propertyChanged: OnItemSourceChanged);
    public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(StaggeredGridView), propertyChanged: (b, o, n) => ((StaggeredGridView)b).Build());
    public static readonly BindableProperty IsMultiColumnModeProperty = BindableProperty.Create(nameof(IsMultiColumnMode), typeof(bool), typeof(StaggeredGridView), false, propertyChanged: (b, o, n) => ((StaggeredGridView)b).Build());
    public static readonly BindableProperty MinColumnWidthProperty = BindableProperty.Create(nameof(MinColumnWidth), typeof(double), typeof(StaggeredGridView), 100d, propertyChanged: (b, o, n) => ((StaggeredGridView)b).Build());

    private readonly Grid _grid = new();
    private int _columns;

    public StaggeredGridView()
    {
        Content = _grid;
        // The view is rebuilt only when the column count changes. With MinColumnWidth 100, going
        // from a width of 350 to 390 keeps 3 columns, so the items are not re-measured.
        SizeChanged += (s, e) => { if (ColumnCount() != _columns) Build(); };
    }

    public IEnumerable ItemSource { get => (IEnumerable)GetValue(ItemSourceProperty); set => SetValue(ItemSourceProperty, value); }
    public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
    public bool IsMultiColumnMode { get => (bool)GetValue(IsMultiColumnModeProperty); set => SetValue(IsMultiColumnModeProperty, value); }
    public double MinColumnWidth { get => (double)GetValue(MinColumnWidthProperty); set => SetValue(MinColumnWidthProperty, value); }

    private static void OnItemSourceChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var view = (StaggeredGridView)bindable;
        // Unhooking the old collection stops its changes from rebuilding this view.
        if (oldValue is INotifyCollectionChanged oldItems) oldItems.CollectionChanged -= view.OnItemsChanged;
        if (newValue is INotifyCollectionChanged newItems) newItems.CollectionChanged += view.OnItemsChanged;
        view.Build();
    }

    /// <summary>
    /// Any change, even a single add, recreates every item view.
    /// </summary>
    private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Build();

    /// <summary>
    /// Width 350 with MinColumnWidth 100 gives 3 columns, and width 80 gives Max(1, 0) = 1. Before
    /// layout the width is not positive, which also gives 1.
    /// </summary>
    private int ColumnCount() => IsMultiColumnMode && Width > 0 && MinColumnWidth > 0 ? Math.Max(1, (int)(Width / MinColumnWidth)) : 1;

    private void Build()
    {
        _columns = ColumnCount();
        _grid.Children.Clear();
        _grid.ColumnDefinitions.Clear();
        var stacks = new VerticalStackLayout[_columns];
        var heights = new double[_columns];
        for (var i = 0; i < _columns; i++)
        {
            _grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            _grid.Add(stacks[i] = new VerticalStackLayout(), i);
        }
        foreach (var item in ItemSource ?? Array.Empty<object>())
        {
            // The selector is asked once per item, with this view as the container.
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            // A missing template, or content that is not a View, falls back to a label showing
            // ToString. A null item gives an empty label.
            var itemView = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
            itemView.BindingContext = item;
            // IndexOf returns the first lowest column, so ties go left and the first items fill
            // the columns left to right.
            var column = Array.IndexOf(heights, heights.Min());
            stacks[column].Add(itemView);
            // The floor of 1 makes a zero-height item still count, so those items spread across
            // the columns instead of piling into column 0. Before layout, items are measured with
            // unbounded width.
            heights[column] += Math.Max(1, itemView.Measure(Width > 0 ? Width / _columns : double.PositiveInfinity, double.PositiveInfinity).Height);
        }
    }
}
