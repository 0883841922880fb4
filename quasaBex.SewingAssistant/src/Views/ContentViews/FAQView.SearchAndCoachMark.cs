using quasaBex.SewingAssistant.ViewModels;

namespace quasaBex.SewingAssistant.Views.ContentViews;

/// <summary>
/// Search and coach-mark handling of the tips and tricks view.
/// </summary>
public partial class FAQView
{
    public event EventHandler<EventArgs> CoachMarkDismissed;

    public void EnableCoachMark()
    {
        coachmarkTipsAndTricks.CoachMarkIndex = 0;
        coachmarkTipsAndTricks.IsVisible = true;
    }

    /// <summary>Clears the search text, which lists all FAQs again.</summary>
    public void ResetQuery()
    {
        if (BindingContext is FAQViewModel vm)
            vm.Query = string.Empty;
    }

    public void HideKeyboard()
    {
        tipsAndTricksSearch_Mobile.Unfocus();
        tipsAndTricksSearch_Tab.Unfocus();
    }

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e) => HideKeyboard();

    private void coachmarkTipsAndTricks_Dismissed(object sender, EventArgs e)
    {
        coachmarkTipsAndTricks.IsVisible = false;
        CoachMarkDismissed?.Invoke(this, EventArgs.Empty);
    }
}
