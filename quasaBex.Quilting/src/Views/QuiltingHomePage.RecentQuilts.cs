using quasaBex.Quilting.Models;
using quasaBex.Quilting.ViewModels;

namespace quasaBex.Quilting.Views;

public partial class QuiltingHomePage : ContentPage
{
    private readonly QuiltingHomePageViewModel _viewModel;

    public QuiltingHomePage(QuiltingHomePageViewModel viewModel)
    {
        InitializeComponent();
        // The view model is kept both as the binding context and for the handlers below.
        BindingContext = _viewModel = viewModel;
        BindableLayout.SetItemTemplate(RecentQuiltsLayout, new DataTemplate(LoadDataTemplate));
    }

    /// <summary>
    /// Reloads the list each time the page appears. As async void, no caller awaits the load.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.LoadRecentQuiltsAsync();
    }

    private void RecentItemTapped(object sender, TappedEventArgs e) => _viewModel.SelectRecentQuilt(e.Parameter as RecentQuiltItem);

    private void RecentItem_PointerEntered(object sender, PointerEventArgs e)
    {
        // Selected items keep their look and never take the hover state.
        if ((sender as BindableObject)?.BindingContext is RecentQuiltItem item && !item.IsSelected)
            item.IsHovered = true;
    }

    private void RecentItem_PointerExited(object sender, PointerEventArgs e)
    {
        if ((sender as BindableObject)?.BindingContext is RecentQuiltItem item)
            item.IsHovered = false;
    }
}
