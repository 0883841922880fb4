/*
 * A bottom sheet that lists selectable items, raises ItemSelected when one is tapped, and can run
 * a coachmark walkthrough over the list. When the walkthrough is not yet completed, the
 * constructor hooks collection resizes so the coachmark keeps sitting at a fixed offset below the
 * list's top. Moving the coachmark to index 1 either fades it out or closes the sheet. Dismissing
 * the coachmark raises CoachmarkDismissed and removes the resize hook.
 */
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Utility;
using quasaBex.App.Shared.Views.Controls;
using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class SelectorBottomSheet : BaseBottomSheet
{
    public event EventHandler<TappedEventArgs>? ItemSelected;
    public event EventHandler<EventArgs>? CoachmarkDismissed;

    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
        nameof(ItemsSource), typeof(IEnumerable<SelectionData>), typeof(SelectorBottomSheet), default(IEnumerable<SelectionData>), BindingMode.OneWay);
    public static readonly BindableProperty CoachMarkItemsSourceProperty = BindableProperty.Create(
        nameof(CoachMarkItemsSource), typeof(IEnumerable<CoachMarkItem>), typeof(SelectorBottomSheet), default(IEnumerable<CoachMarkItem>), BindingMode.TwoWay);
    public static readonly BindableProperty CoachMarkIndexProperty = BindableProperty.Create(
        nameof(CoachMarkIndex), typeof(int), typeof(SelectorBottomSheet), -1, BindingMode.OneWay);
    public static readonly BindableProperty IsCoachMarkVisibleProperty = BindableProperty.Create(
        nameof(IsCoachMarkVisible), typeof(bool), typeof(SelectorBottomSheet), false, BindingMode.OneWay);
    public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(SelectionData), typeof(SelectorBottomSheet), default(SelectionData?), BindingMode.OneWay);
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(SelectorBottomSheet), string.Empty, BindingMode.OneWay);
    public static readonly BindableProperty SubTitleProperty = BindableProperty.Create(nameof(SubTitle), typeof(string), typeof(SelectorBottomSheet), string.Empty, BindingMode.OneWay);

    public IEnumerable<SelectionData> ItemsSource { get => (IEnumerable<SelectionData>)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public IEnumerable<CoachMarkItem> CoachMarkItemsSource { get => (IEnumerable<CoachMarkItem>)GetValue(CoachMarkItemsSourceProperty); set => SetValue(CoachMarkItemsSourceProperty, value); }
    public int CoachMarkIndex { get => (int)GetValue(CoachMarkIndexProperty); set => SetValue(CoachMarkIndexProperty, value); }
    public bool IsCoachMarkVisible { get => (bool)GetValue(IsCoachMarkVisibleProperty); set => SetValue(IsCoachMarkVisibleProperty, value); }
    public SelectionData? SelectedItem { get => (SelectionData?)GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
    public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public string SubTitle { get => (string)GetValue(SubTitleProperty); set => SetValue(SubTitleProperty, value); }

    public SelectorBottomSheet(bool walkthroughCompleted = true)
	{
		InitializeComponent();
        // Lets the XAML bind straight to this sheet's own bindable properties, such as Title and
        // ItemsSource, rather than to an outside view model.
        BindingContext = this;

        // The resize handler is attached only for an unfinished walkthrough; otherwise the
        // coachmark is never repositioned.
        if (!walkthroughCompleted)
            collection.SizeChanged += collection_SizeChanged;
    }

    void collection_Loaded(object sender, EventArgs e)
    {
    }

    async void coachmark_IndexChanging(object sender, IndexChangingEventArgs e)
    {
        // Acts only when the coachmark moves to its second step (index 1).
        if (e.NewIndex == 1)
        {
            // With nothing selected, only the coachmark fades and the sheet stays open; with a
            // selection, the whole sheet is dismissed.
            if (SelectedItem == null)
                coachmark.FadeOut();
            else
                await DismissAsync(true);
        }
    }

    void coachmark_Dismissed(object sender, EventArgs e)
    {
        CoachmarkDismissed?.Invoke(this, EventArgs.Empty);
        // Detaching stops later layout passes from moving the coachmark; removing a handler that
        // was never attached does nothing.
        collection.SizeChanged -= collection_SizeChanged;
    }

    void collection_SizeChanged(object sender, EventArgs e)
    {
        // Offsets the coachmark from the list's top edge, e.g. Bounds.Y of 40 gives TranslationY
        // 138.
        coachmark.TranslationY = collection.Bounds.Y + 98;
    }

    void Item_Tapped(object sender, TappedEventArgs e)
    {
        // Taps whose parameter is not a SelectionData are ignored; handlers receive the original
        // args and read the item from Parameter.
        if (e.Parameter is SelectionData)
            ItemSelected!(this, e);
    }
}
