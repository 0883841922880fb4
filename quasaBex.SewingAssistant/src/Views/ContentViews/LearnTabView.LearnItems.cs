/*
 * Points the learnItems list at a LearnTabViewModel's learning details and builds a card template,
 * rebuilding it on each size change or matching binding context. Each card shows one
 * LearningDetail's number, title and selection.
 */
using CommunityToolkit.Maui.Views;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Views.Controls;
using quasaBex.SewingAssistant.Views.DataTemplates;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class LearnTabView : ContentView
{
    private DataTemplate _presentersDataTemplate;

    private void LearnTabView_SizeChanged(object? sender, EventArgs e)
    {
        ShowedDetailsOnSizeChanged();
    }

    private void ContentViewBindingContextChanged(object? sender, EventArgs e)
    {
        // Any other binding context, null included, leaves the list source unchanged.
        if (BindingContext is not LearnTabViewModel vm)
        {
            return;
        }

        learnItems.ItemsSource = vm.LearningDetails;
        ShowedDetailsOnSizeChanged();
    }

    private void ShowedDetailsOnSizeChanged()
    {
        // Each call replaces the previous template with a new one.
        _presentersDataTemplate = new DataTemplate(() =>
        {
            var card = new NumberedtemCard
            {
                Padding = new Thickness(0, 0, 0, 8)
            };
            card.SetBinding(NumberedtemCard.CardNumberProperty, new Binding(nameof(LearningDetail.StepNumber)));
            card.SetBinding(NumberedtemCard.CardTitleProperty, new Binding(nameof(LearningDetail.Name)));
            card.SetBinding(NumberedtemCard.IsSelectedProperty, new Binding(nameof(LearningDetail.IsSelected)));
            // Binds to the item itself, so a tap passes the chosen LearningDetail.
            card.SetBinding(NumberedtemCard.CommandParameterProperty, new Binding("."));
            // The card's own context is the item, so the command comes from getStartedLearnView's
            // binding context.
            card.SetBinding(NumberedtemCard.CardTappedCommandProperty, new Binding
            {
                Source = getStartedLearnView,
                Path = "BindingContext.TapLearnItemCommand"
            });
            return card;
        });
    }
}
