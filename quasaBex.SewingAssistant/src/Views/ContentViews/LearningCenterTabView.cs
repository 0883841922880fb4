using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Views.Controls;

namespace quasaBex.SewingAssistant.Views.ContentViews;

/// <summary>
/// The learning center's tab strip: it shows LearningCenterViewModel.Tabs and raises
/// LearningCenterTabChanged with the tab the user picks.
/// </summary>
public class LearningCenterTabView : ContentView
{
    public event EventHandler<LearningCenterTabChangedEventArgs> LearningCenterTabChanged;

    public LearningCenterTabView(LearningCenterViewModel learningCenterViewModel)
    {
        BindingContext = learningCenterViewModel;
        var tabView = new TabView();
        tabView.SetBinding(TabView.TabItemsSourceProperty, nameof(LearningCenterViewModel.Tabs));
        tabView.SetBinding(TabView.SelectedTabProperty, nameof(LearningCenterViewModel.SelectedTab));
        tabView.TabSelectionChanged += (s, e) =>
        {
            // Only the first selected item counts, and only when it is a TabModel. An empty
            // selection or any other item raises no LearningCenterTabChanged.
            if (e.CurrentSelection.FirstOrDefault() is TabModel tab)
                LearningCenterTabChanged?.Invoke(this, new LearningCenterTabChangedEventArgs(tab));
        };
        Content = tabView;
    }
}
