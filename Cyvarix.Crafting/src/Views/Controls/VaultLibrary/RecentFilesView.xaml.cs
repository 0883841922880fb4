/*
 * A MAUI view that lists recent file cards in a scrolling layout and lets a parent know where to
 * place coach marks. Coach-mark indexes arrive through the weak-reference messenger. Each index is
 * stored, positions are recomputed from element bounds, and RecentFilesViewCoachMarkIndexChanged
 * is raised for indexes 2 and 3. Card taps wait 250 ms to tell single taps from double taps.
 * Scrolling down near the bottom asks the view model for more data, and size changes rearrange the
 * header for portrait or landscape.
 */
using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using CommunityToolkit.Mvvm.Messaging;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.ViewModels.VaultLibrary;
using Cyvarix.Crafting.Models;

namespace Cyvarix.Crafting.Views.Controls.VaultLibrary;

public partial class RecentFilesView : ContentView
{
    public event EventHandler<CoachMarksIndexChangedEventArgs> RecentFilesViewCoachMarkIndexChanged;

    private double width;
    private double height;

    /// <summary>
    /// These are static, so every instance of this view shares one tap counter and one pending card
    /// between FileCardTapped and HandleFileCardTap.
    /// </summary>
    private static int _tapCount = 0;
    private static FileCardViewModel _selectedItem;

    /// <summary>
    /// Holds the point built from the recent-files label, which is sent for coach mark index 3.
    /// </summary>
    double coachmark2posX;
    double coachmark2posY;

    /// <summary>
    /// Holds the point built from the canvas grids, which is sent for coach mark index 2.
    /// </summary>
    double coachmark3posX;
    double coachmark3posY;

    private RecentFilesViewModel _viewModel;

    int currentCoachmarkIndex;
    /// <summary>
    /// Previous vertical offset, truncated to int, used to tell whether scrolling is moving
    /// downward.
    /// </summary>
    int lastYScroll = 0;
    /// <summary>
    /// Last seen scroll view width; a scroll event that arrives with a different width only records
    /// the new width and is otherwise ignored.
    /// </summary>
    double scrollViewWidth;

    public RecentFilesView()
    {
        InitializeComponent();
        BindableLayout.SetItemTemplate(FlexControl, CreateFileCardTemplate());
        this.outerStack.SizeChanged += OuterStack_SizeChanged;
        // The view model comes from the main page handler's services, so the main page must
        // already have a handler when this view is built. Setting BindingContext runs
        // OnBindingContextChanged, which caches _viewModel.
        BindingContext = Application.Current.MainPage.Handler.MauiContext.Services.GetService<RecentFilesViewModel>();
        RegisterMessengers();
    }

    private void RegisterMessengers()
    {
        try
        {
            // The check stops a second registration for this recipient, which the messenger would
            // reject. Any exception is swallowed.
            if (!WeakReferenceMessenger.Default.IsRegistered<CoachMarksMessenger>(this))
            {
                WeakReferenceMessenger.Default.Register<CoachMarksMessenger>(this, (recipient, message) =>
                {
                    TriggerCoachMarkIndexChangedEvent(message.Index);
                });
            }
        }
        catch (Exception ex) { }
    }

    private void HeaderParentLayoutSizeChanged(object sender, EventArgs e)
    {
    }

    private void OuterStack_SizeChanged(object sender, EventArgs e)
    {
    }

    private void CalculateCoachMarkPositions()
    {
        CalculateCanvasCoachmarkPositions();

        CalculateRecentFilesCoachmarkPositions();

        var recentParentPos = GetAbsolutePosition(this.grid12by24);

    }

    private void CalculateRecentFilesCoachmarkPositions()
    {
        // X adds the label's left to its stack's left, but Y uses canvas_size_grid's top rather
        // than the label's.
        coachmark2posX = this.recent_view_stack_layout.Bounds.Left + this.RecentLabel.Bounds.Left;
        coachmark2posY = this.recent_view_stack_layout.Bounds.Top + this.canvas_size_grid.Bounds.Top;
    }

    private void CalculateCanvasCoachmarkPositions()
    {
        coachmark3posX = this.outerStack.Bounds.Left;

        var gridLeft = this.beigegrid.Bounds.Left;
        var sizeGridLeft = this.canvas_size_grid.Bounds.Left;
        var outer = this.outerStack.Bounds.Left;

        var test = this.canvas_1224_border_parent_layout.Bounds.Left;
        var borderLeft = canvas_1224_border.Bounds.Left;

        // For example, beigegrid top 40 plus canvas_size_grid top 12 gives Y = 52.
        coachmark3posY = this.beigegrid.Bounds.Top + this.canvas_size_grid.Bounds.Top;
    }

    private void TriggerCoachMarkIndexChangedEvent(int index)
    {
        // The index is kept so canvas_size_grid_SizeChanged can send the same coach mark again
        // with fresh positions. Any index other than 2 or 3 updates state but raises no event.
        currentCoachmarkIndex = index;

        CalculateCoachMarkPositions();

        switch (index)
        {
            case 2:
                RecentFilesViewCoachMarkIndexChanged?.Invoke(this, new CoachMarksIndexChangedEventArgs(
                   coachmark3posX,
                   coachmark3posY,
                   false));
                break;
            case 3:
                RecentFilesViewCoachMarkIndexChanged?.Invoke(this, new CoachMarksIndexChangedEventArgs(
                  coachmark2posX,
                  coachmark2posY,
                  false));
                break;
        }

    }

    /// <summary>
    /// Adds Bounds offsets up the parent chain until a parent is not a VisualElement. For example,
    /// (10,5) inside (100,50) inside (0,0) gives (110,55).
    /// </summary>
    public (double X, double Y) GetAbsolutePosition(VisualElement element)
    {
        double x = element.Bounds.X;
        double y = element.Bounds.Y;

        element = element.Parent as VisualElement;
        while (element != null)
        {
            x += element.Bounds.X;
            y += element.Bounds.Y;
            element = element.Parent as VisualElement;
        }

        return (x, y);
    }

    protected override void OnParentChanged()
    {
        base.OnParentChanged();
    }

    protected override void OnParentSet()
    {
        base.OnParentSet();
    }

    protected override void OnParentChanging(ParentChangingEventArgs args)
    {
        base.OnParentChanging(args);
    }

    /// <summary>
    /// Whenever the card layout resizes, scrolls to the first card whose view model equals
    /// SelectedFile. The second scroll reapplies that card's Frame.Y and keeps the current X.
    /// </summary>
    private async void FlexControl_SizeChanged(object sender, EventArgs e)
    {
        var children = FlexControl.Children;
        if (children != null && children.Any() && _viewModel != null && _viewModel.SelectedFile != null)
        {
            {
                foreach (var child in children)
                {
                    if (child is BindableObject bindable && bindable.BindingContext is FileCardViewModel fileCardViewModel && fileCardViewModel.Equals(_viewModel.SelectedFile))
                    {
                        await ScrollControl.ScrollToAsync((Element)child, ScrollToPosition.Start, false);
                        await ScrollControl.ScrollToAsync(ScrollControl.ScrollX, child.Frame.Y, false);
                        return;
                    }
                }
            }
        }
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        _viewModel = BindingContext as RecentFilesViewModel;
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // An unchanged size returns early, so redundant allocations do not queue more layout
        // changes.
        if (width == this.width &&
            height == this.height)
            return;

        this.width = width;
        this.height = height;

        Dispatcher.Dispatch(() =>
        {
            // A view narrower than it is tall stacks vertically and puts the labels in column 1,
            // rows 0 and 2. Otherwise the stack is horizontal and the labels sit in row 1, columns
            // 0 and 2.
            if (width < height)
            {
#pragma warning disable CS0618 // Type or member is obsolete
                outerStack.Orientation = StackOrientation.Vertical;
                welcome_label.SetValue(Grid.ColumnProperty, 1);
                welcome_label.SetValue(Grid.RowProperty, 0);
                crafting_label.SetValue(Grid.ColumnProperty, 1);
                crafting_label.SetValue(Grid.RowProperty, 2);
            }
            else
            {
                outerStack.Orientation = StackOrientation.Horizontal;
                welcome_label.SetValue(Grid.ColumnProperty, 0);
                welcome_label.SetValue(Grid.RowProperty, 1);
                crafting_label.SetValue(Grid.ColumnProperty, 2);
                crafting_label.SetValue(Grid.RowProperty, 1);
#pragma warning restore CS0618 // Type or member is obsolete
            }
        });
    }

    private void FileCardTapped(object sender, EventArgs e)
    {
        // Only the first tap starts the timer and records the card; later taps inside the window
        // just raise the count. An unsupported card returns before counting, so the count stays 0.
        if (_tapCount < 1)
        {
            TimeSpan doubleTapdelay = TimeSpan.FromMilliseconds(250);
            var test = (((TappedEventArgs)e).Parameter as FileCardViewModel);
            if (!test.IsSupported)
                return;

            _selectedItem = (((TappedEventArgs)e).Parameter as FileCardViewModel);
            Dispatcher.StartTimer(doubleTapdelay, HandleFileCardTap);
        }
        _tapCount++;
    }

    private bool HandleFileCardTap()
    {
        // When the timer fires, two or more taps run the double-tap command and one tap runs the
        // single-tap command. Returning false stops the timer after this one run.
        if (_tapCount > 1)
            _viewModel?.DoubleTapSelectItemCommand.Execute(_selectedItem);
        else
            _viewModel?.SelectItemCommand.Execute(_selectedItem);

        _tapCount = 0;
        _selectedItem = null;

        return false;
    }


    private void ScrollControl_Scrolled(object sender, ScrolledEventArgs e)
    {
        if (scrollViewWidth != ScrollControl.Width)
        {
            scrollViewWidth = ScrollControl.Width;
            return;
        }

        var isScrollingDownwards = (int)e.ScrollY > lastYScroll;

        // Remaining scroll distance. For example, content 2000 and viewport 800 give 1200, so
        // loading starts once ScrollY passes 1190 while moving down. Each further downward event
        // past that point calls LoadMoreData again.
        var calc = (int)(ScrollControl.ContentSize.Height - ScrollControl.Height);
        var test2 = (int)e.ScrollY;

        if (calc < test2 + 10 && isScrollingDownwards)
        {
            // LoadMoreData is not awaited, and this line expects _viewModel to be set.
            _viewModel.LoadMoreData().FireAndForgetSafeAsync();
        }

        lastYScroll = (int)e.ScrollY;

        scrollViewWidth = ScrollControl.Width;
    }

    private void canvas_size_grid_SizeChanged(object sender, EventArgs e)
    {
        // Resends the current coach mark after the grid resizes, so its position follows the new
        // layout.
        TriggerCoachMarkIndexChangedEvent(currentCoachmarkIndex);
    }
}
