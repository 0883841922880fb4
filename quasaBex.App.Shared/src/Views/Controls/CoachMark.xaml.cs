/*
 * A step-by-step coach mark overlay that shows one CoachMarkItem at a time from ItemsSource,
 * picked by CoachMarkIndex. Setting the index raises IndexChanging. It then fills in the title,
 * description, "n/total" progress, images and pointer side, sets which buttons show, and raises
 * IndexChanged. An index of -1 means no step is shown. A move from -1 to a valid step fades the
 * bubble and pointers in after a one-second delay. Done and Skip raise Dismissed, fade the control
 * out and reset the index to -1, so the next show replays that fade-in. The styling properties
 * push their values straight into the named XAML elements whenever they change.
 */
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Models;
using System.Collections;
using System.Windows.Input;

namespace quasaBex.App.Shared.Views.Controls;

public partial class CoachMark : Grid
{
    /// <summary>
    /// Desktop platforms (WinUI and Mac Catalyst) get 376 and every other platform gets 312. The
    /// value is fixed once, when the type is first initialized.
    /// </summary>
    public static readonly int ContentWidth = (DeviceInfo.Platform == DevicePlatform.WinUI || DeviceInfo.Platform == DevicePlatform.MacCatalyst) ? 376 : 312;


    public static readonly BindableProperty CoachMarkBackgroundProperty =
        BindableProperty.Create(nameof(CoachMarkBackground), typeof(Brush), typeof(CoachMark), default(Brush), BindingMode.OneTime);

    public Brush CoachMarkBackground
    {
        get => (Brush)GetValue(CoachMarkBackgroundProperty);
        set => SetValue(CoachMarkBackgroundProperty, value);
    }

    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(
          nameof(ItemsSource),
          typeof(IEnumerable),
          typeof(CoachMark),
          default(IEnumerable),
          BindingMode.OneTime);

    public IEnumerable<CoachMarkItem> ItemsSource
    {
        get => (IEnumerable<CoachMarkItem>)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public event EventHandler<IndexChangedEventArgs> IndexChanged;
    public event EventHandler<IndexChangingEventArgs> IndexChanging;
    /// <summary>
    /// -1 is the "nothing shown" state. Only values from 0 to ItemsCount - 1 drive the change
    /// callbacks. Out-of-range values are stored but leave the display and events untouched.
    /// </summary>
    public static readonly BindableProperty CoachMarkIndexProperty =
        BindableProperty.Create(nameof(CoachMarkIndex),
            typeof(int),
            typeof(CoachMark),
            defaultValue: -1,
            BindingMode.OneTime,
            propertyChanging: OnIndexChanging,
            propertyChanged: OnIndexChanged);

    public static readonly BindableProperty ItemsCountProperty =
        BindableProperty.Create(nameof(ItemsCount),
            typeof(int),
            typeof(CoachMark),
            defaultValue: 0,
            BindingMode.OneWayToSource);

    public int CoachMarkIndex
    {
        get => (int)GetValue(CoachMarkIndexProperty);
        set => SetValue(CoachMarkIndexProperty, value);
    }

    /// <summary>
    /// ItemsCount is recomputed by enumerating ItemsSource on every read, and OnIndexChanged reads
    /// it several times per change. A null source counts as 0.
    /// </summary>
    public int ItemsCount
    {
        get
        {
            if (ItemsSource is null)
            {
                return 0;
            }

            return ItemsSource.Count();
        }
    }

    public static readonly BindableProperty NextButtonClickedCommandProperty =
        BindableProperty.Create(nameof(NextButtonClickedCommand), typeof(ICommand), typeof(CoachMark), default(ICommand), BindingMode.OneTime);

    public ICommand NextButtonClickedCommand
    {
        get => (ICommand)GetValue(NextButtonClickedCommandProperty);
        set => SetValue(NextButtonClickedCommandProperty, value);
    }

    public static readonly BindableProperty PrevButtonClickedCommandProperty =
        BindableProperty.Create(nameof(PrevButtonClickedCommand), typeof(ICommand), typeof(CoachMark), default(ICommand), BindingMode.OneTime);

    public ICommand PrevButtonClickedCommand
    {
        get => (ICommand)GetValue(PrevButtonClickedCommandProperty);
        set => SetValue(PrevButtonClickedCommandProperty, value);
    }


    public static readonly BindableProperty PointerPositionProperty =
        BindableProperty.Create(
            nameof(PointerPos),
            typeof(CoachMarkPointerPosition),
            typeof(CoachMark),
            CoachMarkPointerPosition.TopCentered,
            BindingMode.OneTime,
            propertyChanged: OnPointerPositionChanged
        );

    public CoachMarkPointerPosition PointerPos
    {
        get => (CoachMarkPointerPosition)GetValue(PointerPositionProperty);
        set => SetValue(PointerPositionProperty, value);
    }

    public static readonly BindableProperty DismissedCommandProperty =
        BindableProperty.Create(nameof(DismissedCommand), typeof(ICommand), typeof(CoachMark), default(ICommand), BindingMode.OneTime);

    public ICommand DismissedCommand
    {
        get => (ICommand)GetValue(DismissedCommandProperty);
        set => SetValue(DismissedCommandProperty, value);
    }

    /// <summary>
    /// The default is Transparent. Until a value is set, the bubble and pointers keep the colors
    /// from the XAML.
    /// </summary>
    public static readonly BindableProperty CustomBackgroundColorProperty =
        BindableProperty.Create(nameof(CustomBackgroundColor), typeof(Color), typeof(CoachMark), Colors.Transparent, BindingMode.OneTime, propertyChanged: OnCustomBackgroundColorChanged);

    public Color CustomBackgroundColor
    {
        get => (Color)GetValue(CustomBackgroundColorProperty);
        set => SetValue(CustomBackgroundColorProperty, value);
    }

    private static void OnCustomBackgroundColorChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is CoachMark coachMark && newValue is Color color)
        {
            coachMark.UpdateBackgroundColor(color);
        }
    }

    /// <summary>
    /// The bubble and all four pointers get the same color so the pointer blends into the bubble.
    /// Each pointer gets its own brush instance.
    /// </summary>
    private void UpdateBackgroundColor(Color color)
    {
        contentBorder.BackgroundColor = color;
        coachmark_pointer_top.Background = new SolidColorBrush(color);
        coachmark_pointer_left.Background = new SolidColorBrush(color);
        coachmark_pointer_right.Background = new SolidColorBrush(color);
        coachmark_pointer_bottom.Background = new SolidColorBrush(color);
    }

    public static readonly BindableProperty SkipBackgroundColorProperty =
        BindableProperty.Create(nameof(SkipBackgroundColor), typeof(Color), typeof(CoachMark), null, BindingMode.OneTime, propertyChanged: OnSkipBackgroundColorChanged);

    public Color SkipBackgroundColor
    {
        get => (Color)GetValue(SkipBackgroundColorProperty);
        set => SetValue(SkipBackgroundColorProperty, value);
    }

    private static void OnSkipBackgroundColorChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is CoachMark coachMark && newValue is Color color)
        {
            coachMark.UpdateSkipButtonColor(color);
        }
    }

    private void UpdateSkipButtonColor(Color color)
    {
        skipBtn.BackgroundColor = color;
    }

    public static readonly BindableProperty SkipFontSizeProperty =
    BindableProperty.Create(nameof(SkipFontSize), typeof(int), typeof(CoachMark), null, BindingMode.OneTime, propertyChanged: OnSkipFontSizeChanged);

    public int SkipFontSize
    {
        get => (int)GetValue(SkipFontSizeProperty);
        set => SetValue(SkipFontSizeProperty, value);
    }

    private static void OnSkipFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is CoachMark coachMark && newValue is int)
        {
            int size = (int)newValue;
            coachMark.UpdateSkipButtonFontSize(size);
        }
    }

    private void UpdateSkipButtonFontSize(int size)
    {
        skipBtn.FontSize = size;
    }

    public static readonly BindableProperty DoneBackgroundColorProperty =
    BindableProperty.Create(nameof(DoneBackgroundColor), typeof(Color), typeof(CoachMark), null, BindingMode.OneTime, propertyChanged: OnDoneBackgroundColorChanged);

    public Color DoneBackgroundColor
    {
        get => (Color)GetValue(DoneBackgroundColorProperty);
        set => SetValue(DoneBackgroundColorProperty, value);
    }

    private static void OnDoneBackgroundColorChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is CoachMark coachMark && newValue is Color color)
        {
            coachMark.UpdateDoneButtonColor(color);
        }
    }

    private void UpdateDoneButtonColor(Color color)
    {
        doneBtn.BackgroundColor = color;
    }

    public static readonly BindableProperty LabelTextColorProperty =
    BindableProperty.Create(nameof(LabelTextColor), typeof(Color), typeof(CoachMark), Colors.Transparent, BindingMode.OneTime, propertyChanged: OnLabelTextColorChanged);

    public Color LabelTextColor
    {
        get => (Color)GetValue(LabelTextColorProperty);
        set => SetValue(LabelTextColorProperty, value);
    }

    private static void OnLabelTextColorChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is CoachMark coachMark && newValue is Color color)
        {
            coachMark.UpdateAllTextColors(color);
        }
    }

    /// <summary>
    /// The label text colour is applied to the texts and the Skip/Done buttons. The previous and
    /// next buttons take IconColor instead, so their icons match the label text.
    /// </summary>
    private void UpdateAllTextColors(Color color)
    {
        title.TextColor = color;
        progressStatus.TextColor = color;
        description.TextColor = color;

        skipBtn.TextColor = color;
        prevBtn.IconColor = color;
        nxtBtn.IconColor = color;
        doneBtn.TextColor = color;
    }

    public static readonly BindableProperty TitleFontSizeProperty =
    BindableProperty.Create(nameof(TitleFontSize), typeof(int), typeof(CoachMark), null, BindingMode.OneTime, propertyChanged: OnTitleFontSizeChanged);

    public int TitleFontSize
    {
        get => (int)GetValue(TitleFontSizeProperty);
        set => SetValue(TitleFontSizeProperty, value);
    }

    private static void OnTitleFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is CoachMark coachMark && newValue is int)
        {
            int size = (int)newValue;
            coachMark.UpdateTitleButtonFontSize(size);
        }
    }

    private void UpdateTitleButtonFontSize(int size)
    {
        title.FontSize = size;
    }

    /// <summary>
    /// The enum name is read as text. Its prefix picks the side that shows a pointer: Top, Bottom,
    /// Left or Right. Its suffix picks the alignment along that side. A name with none of these
    /// prefixes hides all four pointers. A side name alone (Up for Top) is taken as its Centered form.
    /// </summary>
    private static void OnPointerPositionChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // The direct cast assumes the property is only ever registered on a CoachMark.
        var coachMark = (CoachMark)bindable;

        if (newValue is CoachMarkPointerPosition position)
        {
            string positionStr = position == CoachMarkPointerPosition.Up ? "Top" : position.ToString();
            if (positionStr is "Top" or "Bottom" or "Left" or "Right")
                positionStr += "Centered";
            // Case order matters only for suffixes. For example, "TopLeft" and "LeftTop" both end
            // up at Start, "BottomCentered" at Center, and "TopRight" and "LeftBottom" at End. A
            // name that matches no case leaves the previous alignment in place.
            switch (positionStr)
            {
                case string pos when pos.EndsWith("Left") || pos.EndsWith("Top"):
                    coachMark.coachmark_pointer_top.HorizontalOptions = LayoutOptions.Start;
                    coachMark.coachmark_pointer_bottom.HorizontalOptions = LayoutOptions.Start;
                    coachMark.coachmark_pointer_left.VerticalOptions = LayoutOptions.Start;
                    coachMark.coachmark_pointer_right.VerticalOptions = LayoutOptions.Start;
                    break;
                case string pos when pos.EndsWith("Centered"):
                    coachMark.coachmark_pointer_top.HorizontalOptions = LayoutOptions.Center;
                    coachMark.coachmark_pointer_bottom.HorizontalOptions = LayoutOptions.Center;
                    coachMark.coachmark_pointer_left.VerticalOptions = LayoutOptions.Center;
                    coachMark.coachmark_pointer_right.VerticalOptions = LayoutOptions.Center;
                    break;
                // For the left and right pointers, a "...Bottom" suffix aligns them to
                // End.
                case string pos when pos.EndsWith("Right") || pos.EndsWith("Bottom"):
                    coachMark.coachmark_pointer_top.HorizontalOptions = LayoutOptions.End;
                    coachMark.coachmark_pointer_bottom.HorizontalOptions = LayoutOptions.End;
                    coachMark.coachmark_pointer_left.VerticalOptions = LayoutOptions.End;
                    coachMark.coachmark_pointer_right.VerticalOptions = LayoutOptions.End;
                    break;
            }

            // Only the pointer whose side prefix matches stays visible. The other three keep their
            // alignment but are hidden.
            coachMark.coachmark_pointer_top.IsVisible = positionStr.StartsWith("Top");
            coachMark.coachmark_pointer_bottom.IsVisible = positionStr.StartsWith("Bottom");
            coachMark.coachmark_pointer_left.IsVisible = positionStr.StartsWith("Left");
            coachMark.coachmark_pointer_right.IsVisible = positionStr.StartsWith("Right");
        }
    }

    /// <summary>
    /// This runs before the new value is stored. Handlers therefore still see the old
    /// CoachMarkIndex, which is passed as CurrentIndex with the target as NewIndex. Resetting to -1
    /// on dismiss raises no IndexChanging.
    /// </summary>
    private static void OnIndexChanging(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is CoachMark coachMark && coachMark.ItemsSource is not null && newValue is int newIndex)
        {
            if (newIndex >= 0 && newIndex < coachMark.ItemsCount)
            {
                coachMark.IndexChanging?.Invoke(coachMark, new IndexChangingEventArgs((int)oldValue, newIndex));
            }
        }
    }


    /// <summary>
    /// This is async void because the first-show branch awaits a delay. Everything before that
    /// await runs synchronously while the index is being set.
    /// </summary>
    private static async void OnIndexChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is CoachMark coachMark && coachMark.ItemsSource is not null && newValue is int newIndex)
        {
            if (newIndex >= 0 && newIndex < coachMark.ItemsCount)
            {
                // Worked example with 3 items and newIndex 2: Previous is shown, and isLast is
                // true. So Next and Skip are hidden and Done is shown. With newIndex 0, Previous
                // is hidden and Next and Skip are shown.
                coachMark.prevBtn.IsVisible = newIndex != 0;
                var isLast = newIndex == (coachMark.ItemsCount - 1);
                coachMark.nxtBtn.IsVisible = !isLast;
                coachMark.skipBtn.IsVisible = !isLast;
                coachMark.doneBtn.IsVisible = isLast;

                // ElementAtOrDefault walks the sequence up to the index. If the element is null,
                // the text, images and IndexChanged are skipped, but the button visibility above
                // has already changed.
                var selectedCoachMarkItem = coachMark.ItemsSource.Cast<CoachMarkItem>().ElementAtOrDefault(newIndex);
                if (selectedCoachMarkItem != null)
                {
                    coachMark.title.Text = selectedCoachMarkItem.Title;
                    coachMark.description.Text = selectedCoachMarkItem.Description;
                    // The progress text is one-based, so index 0 of 4 reads "1/4".
                    coachMark.progressStatus.Text = $"{newIndex + 1}/{coachMark.ItemsCount}";
                    // Setting PointerPos runs OnPointerPositionChanged only when the position
                    // differs from the current one. Two consecutive steps with the same position
                    // keep the existing pointer layout.
                    coachMark.PointerPos = selectedCoachMarkItem.PointerPosition;

                    if (!string.IsNullOrEmpty(selectedCoachMarkItem.ImgUrl))
                    {
                        // On WinUI the ".png" extension is appended explicitly. For example,
                        // ImgUrl "step1" gives "step1.png" and "step1_dark.png" there, and "step1"
                        // and "step1_dark" elsewhere.
                        var suffix = DeviceInfo.Platform == DevicePlatform.WinUI ? ".png" : "";

                        coachMark.coachmarkImg.Source = $"{selectedCoachMarkItem.ImgUrl}{suffix}";
                        coachMark.coachmarkImgDark.Source = $"{selectedCoachMarkItem.ImgUrl}_dark{suffix}";

                        // Both the light and dark image borders are turned on together. The shown
                        // code does not choose between them.
                        coachMark.coachMarkImageBorder.IsVisible = true;
                        coachMark.coachMarkImageBorderDark.IsVisible = true;
                    }

                    else
                    {
                        coachMark.coachMarkImageBorder.IsVisible = false;
                        coachMark.coachMarkImageBorderDark.IsVisible = false;
                    }

                    // IndexChanged fires after all visible fields are updated. Its handlers
                    // therefore see the new step already on screen.
                    coachMark.IndexChanged?.Invoke(coachMark, new IndexChangedEventArgs((int)oldValue, newIndex));
                }

                // Coming from -1 means the control is showing its first step after creation or
                // after a reset by Done or Skip. Opacity is zeroed before the delay so the new
                // content does not flash at full strength before the fade starts.
                if ((int)oldValue == -1)
                {
                    var contentBorder = coachMark.contentBorder;
                    contentBorder.Opacity = 0.0;
                    coachMark.coachmark_pointer_top.Opacity = 0.0;
                    coachMark.coachmark_pointer_left.Opacity = 0.0;
                    coachMark.coachmark_pointer_right.Opacity = 0.0;
                    coachMark.coachmark_pointer_bottom.Opacity = 0.0;
                    // The fade starts one second after the index change. Because the method is
                    // async void, the setter of CoachMarkIndex has already returned by then.
                    await Task.Delay(1000);
                    // Each animation ticks every 16 ms. The bubble fades over 1000 ms and the
                    // pointers over 500 ms. Hidden pointers are animated too, but their IsVisible
                    // stays false.
                    new Animation(v => contentBorder.Opacity = v, 0.0, 1.0).Commit(contentBorder, "FadeIn", 16, 1000);
                    new Animation(v => coachMark.coachmark_pointer_top.Opacity = v, 0.0, 1.0).Commit(coachMark.coachmark_pointer_top, "FadeIn", 16, 500);
                    new Animation(v => coachMark.coachmark_pointer_left.Opacity = v, 0.0, 1.0).Commit(coachMark.coachmark_pointer_left, "FadeIn", 16, 500);
                    new Animation(v => coachMark.coachmark_pointer_right.Opacity = v, 0.0, 1.0).Commit(coachMark.coachmark_pointer_right, "FadeIn", 16, 500);
                    new Animation(v => coachMark.coachmark_pointer_bottom.Opacity = v, 0.0, 1.0).Commit(coachMark.coachmark_pointer_bottom, "FadeIn", 16, 500);
                }
            }
        }
    }

    public CoachMark()
    {
        InitializeComponent();
    }

    /// <summary>
    /// IsVisible is set before fading so the opacity animation is actually seen. The task is not
    /// awaited by callers.
    /// </summary>
    private async void FadeIn()
    {
        IsVisible = true;
        await this.FadeTo(1, 250, Easing.Linear);
    }

    /// <summary>
    /// The control is hidden only after the 250 ms fade completes. The caller continues
    /// immediately, because this is async void.
    /// </summary>
    private async void FadeOut()
    {
        await this.FadeTo(0, 250, Easing.Linear);
        IsVisible = false;
    }

    /// <summary>
    /// Dismissed is raised before the fade and the index reset. The fade runs in the background
    /// while CoachMarkIndex drops to -1. The out-of-range -1 updates nothing, so the last step
    /// stays on screen as it fades.
    /// </summary>
    private void Dismiss_Clicked(object sender, EventArgs e)
    {
        Dismissed?.Invoke(this, e);
        FadeOut();
        this.CoachMarkIndex = -1;
    }

    /// <summary>
    /// Dismiss only fades the control out. It neither raises Dismissed nor resets CoachMarkIndex,
    /// so setting the same index again later does not re-run OnIndexChanged.
    /// </summary>
    public void Dismiss()
    {
        FadeOut();
    }

    /// <summary>
    /// Done does the same as Skip: it raises Dismissed, fades out, and resets the index to -1.
    /// </summary>
    private void DoneBtn_Clicked(object sender, EventArgs e)
    {
        Dismissed?.Invoke(this, e);
        FadeOut();
        this.CoachMarkIndex = -1;
    }

    public event EventHandler<EventArgs> Dismissed;

    /// <summary>
    /// The guard keeps the index from going below 0. Each decrement goes through OnIndexChanging
    /// and OnIndexChanged like any other set.
    /// </summary>
    private void prevBtn_Clicked(object sender, TappedEventArgs e)
    {
        if (this.CoachMarkIndex > 0)
        {
            this.CoachMarkIndex--;
        }
    }

    /// <summary>
    /// On the last step this button is hidden by OnIndexChanged, and Done is shown in its place.
    /// </summary>
    private void nxtBtn_Clicked(object sender, TappedEventArgs e)
    {
        if (this.CoachMarkIndex < this.ItemsCount)
        {
            this.CoachMarkIndex++;
        }
    }
}

/// <summary>
/// IndexChangedEventArgs carries the index before and after a completed change. For the first show,
/// PreviousIndex is -1.
/// </summary>
public class IndexChangedEventArgs(int previousIndex, int currentIndex) : EventArgs
{
    public int PreviousIndex { get; } = previousIndex;

    public int CurrentIndex { get; } = currentIndex;
}

#nullable enable
/// <summary>
/// IndexChangingEventArgs is raised before the stored index changes. CurrentIndex still holds the
/// old value, possibly -1, and NewIndex holds the in-range target.
/// </summary>
public class IndexChangingEventArgs(int currentIndex, int? newIndex) : EventArgs
{
    public int CurrentIndex { get; } = currentIndex;

    public int? NewIndex { get; } = newIndex;

    public bool Cancel { get; set; }
}
#nullable disable
