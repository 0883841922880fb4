using quasaBex.App.Shared.Utility;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Views.Controls;

namespace quasaBex.SewingAssistant.Views.ContentViews;

/// <summary>
/// The learning center tiles' events: a tile of a project-reader category, of the project vault
/// (ID "0"), or of a sewing guide raises its own event with the tile's TabModel.
/// </summary>
public partial class LearningCenterHome
{
    private bool _isFabricSheetDisplayed;

    public event EventHandler<LearningCenterHomeChangedEventArgs> LearningCenterTabTapped;
    public event EventHandler<LearningCenterHomeChangedEventArgs> ProjectCategoryTapped;
    public event EventHandler<LearningCenterHomeChangedEventArgs> ProjectUserTapped;
    public event EventHandler<EventArgs> CoachMarkDismissed;

    private Grid CreateTileTemplate() => CreateLearningCenterTabTemplate();

    private void LearningCenterTab_Tapped(object sender, EventArgs e)
    {
        if ((sender as BindableObject)?.BindingContext is not TabModel tab)
            return;
        var args = new LearningCenterHomeChangedEventArgs(tab);
        if (tab.ID == "0")
            ProjectUserTapped?.Invoke(this, args);
        else if (!string.IsNullOrEmpty(tab.ID))
            ProjectCategoryTapped?.Invoke(this, args);
        else
            LearningCenterTabTapped?.Invoke(this, args);
    }

    /// <summary>A technique tile opens the sewing guide tile (position 0).</summary>
    private void SewingTechniqueViewControl_TechniqueTapped(object sender, TechniqueTappedEventArgs e)
    {
        if (BindingContext is LearningCenterViewModel vm && vm.Tiles.FirstOrDefault(t => t.Position == 0 && string.IsNullOrEmpty(t.ID)) is TabModel sewing)
            LearningCenterTabTapped?.Invoke(this, new LearningCenterHomeChangedEventArgs(sewing));
    }

    /// <summary>Keeps the coach mark just below the first tile.</summary>
    private void LearnBorder_SizeChanged(object sender, EventArgs e)
    {
        if (sender is VisualElement border && BindingContext is LearningCenterViewModel vm && border.BindingContext == vm.Tiles.FirstOrDefault())
            coachmark.TranslationY = border.Y + border.Height;
    }

    private void coachmark_Dismissed(object sender, EventArgs e)
    {
        coachmark.IsVisible = false;
        CoachMarkDismissed?.Invoke(this, EventArgs.Empty);
    }

    public void EnableCoachMark()
    {
        coachmark.CoachMarkIndex = 0;
        coachmark.IsVisible = true;
    }

    /// <summary>Shows the coach mark again unless the fabric sheet covers the view.</summary>
    public void FadeInCoachMark()
    {
        if (!_isFabricSheetDisplayed && BindingContext is LearningCenterViewModel { IsCoachMarkVisible: true })
            _ = coachmark.FadeIn(true);
    }

    public void SetFabricSheetDisplayedStatus(bool isDisplayed) => _isFabricSheetDisplayed = isDisplayed;
}
