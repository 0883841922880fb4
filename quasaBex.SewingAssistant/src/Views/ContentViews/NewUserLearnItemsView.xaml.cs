/*
 * Shows a selectable list of learning items with a loading spinner and a two-step coach mark for
 * new users. Values set on SelectedLearnItem are pushed into the list's selection. List selection
 * changes are re-raised to the parent and scrolled into view. After RegisterCoachMarkEvents, each
 * resize of the list recomputes both coach-mark anchors and sends the mark back to step 0.
 * Dismissing the mark fades it out and removes all three handlers.
 */
using quasaBex.App.Shared.Utility;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Views.Controls;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Models;
using system = System;
using quasaBex.App.Shared.Helpers;
using System;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class NewUserLearnItemsView : ContentView
{
    /// <summary>
    /// Defaults to null; the change callback copies the new value straight into
    /// learnItems.SelectedItem.
    /// </summary>
    public static readonly BindableProperty SelectedLearnItemProperty = BindableProperty.Create("SelectedLearnItem", typeof(object), typeof(NewUserLearnItemsView), null, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
    {
        var view = (NewUserLearnItemsView)bindable;
        view.learnItems.SelectedItem = newValue;
    });

    public object SelectedLearnItem
    {
        get { return GetValue(SelectedLearnItemProperty); }
        set { SetValue(SelectedLearnItemProperty, value); }
    }

    /// <summary>
    /// Anchor coordinates stay 0 until the list's first size change after RegisterCoachMarkEvents.
    /// </summary>
    double collectionViewY;
    double collectionViewX;
    double partsLabelX;
    double partsLabelY;

    public NewUserLearnItemsView()
    {

        InitializeComponent();

    }

    public void ShowLoadingIndicator()
    {
        loadingIndicator.IsVisible = true;
        loadingIndicator.IsRunning = true;
    }

    public void HideLoadingIndicator()
    {
        loadingIndicator.IsVisible = false;
        loadingIndicator.IsRunning = false;
    }

    public event EventHandler<SelectionChangedEventArgs> LearnItemsSelectionChanged;

    public event EventHandler<EventArgs> NewUserCoachMarkDismissed;

    void learnItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Raised first, for every change, including a cleared selection.
        LearnItemsSelectionChanged?.Invoke(this, e);

        if (e.CurrentSelection.Count != 0)
        {
            // Only the first selected item is used, and only if it is a LearningDetail.
            var selectedItem = e.CurrentSelection.First() as LearningDetail;
            if (selectedItem != null)
            {
                learnItems.ScrollTo(selectedItem, ScrollToPosition.Start, position: ScrollToPosition.MakeVisible, animate: true);

            }
        }

    }

    private void coachmark_IndexChanging(object sender, IndexChangingEventArgs e)
    {
        // Indexes other than 0 and 1 leave the mark where it is.
        ResetCoachMarkPositions((int)e.NewIndex);
    }

    void ResetCoachMarkPositions(int index)
    {
        switch (index)
        {
            // Step 0 points at the list; step 1 points at the parts border.
            case 0:
                AnimationUtilities.FadeAndTranslate(coachmarkNewUser, collectionViewX, collectionViewY, true);
                break;
            case 1:
                AnimationUtilities.FadeAndTranslate(coachmarkNewUser, partsLabelX, partsLabelY, true);
                break;
            default:
                break;
        }
    }

    public (double PartsLabelY, double LearnItemsY) GetPartsAndLearnItemsY()
    {
        return (newUserPartsBorder.Bounds.Y, learnItems.Bounds.Y);
    }

    void CalculateCoachmarkPositions(object sender, EventArgs e)
    {
            //If collectionView SizeChaged then calculate y positions for all coach marks and move to new position

            collectionViewY = learnItems.Bounds.Y + 50;
            // For example, a list at Left 0 and Y 100 gives an anchor of (8, 150).
            collectionViewX = learnItems.Bounds.Left+ 8;
            partsLabelY = newUserPartsBorder.Bounds.Bottom ;
            // Right-aligns the mark under the border: Right 400 and ContentWidth 300 give X = 80.
            partsLabelX = newUserPartsBorder.Bounds.Right - CoachMark.ContentWidth - 20;
            // Every resize restarts the coach mark at its first step.
            coachmarkNewUser.CoachMarkIndex = 0;
            ResetCoachMarkPositions(coachmarkNewUser.CoachMarkIndex);

        
    }

    public void RegisterCoachMarkEvents()
    {
        // Calling this twice subscribes each handler twice.
        learnItems.SizeChanged += CalculateCoachmarkPositions;
        coachmarkNewUser.IndexChanging += coachmark_IndexChanging;
        coachmarkNewUser.Dismissed += coachmarkNewUser_Dismissed;
    }

    private void coachmarkNewUser_Dismissed(object sender, EventArgs e)
    {
        AnimationUtilities.FadeOut(coachmarkNewUser);
        // Detaching stops later resizes from moving the dismissed mark.
        learnItems.SizeChanged -= CalculateCoachmarkPositions;
        coachmarkNewUser.IndexChanging -= coachmark_IndexChanging;
        coachmarkNewUser.Dismissed -= coachmarkNewUser_Dismissed;
    }
}
