/*
 * A blank placeholder page that sends the app to the loading page the first time it appears.
 */
using Microsoft.Maui.Controls;
using quasaBex.App.Shared.Services;

namespace quaviZo.Views;

public class DummyRootPage : ContentPage
{
    private readonly INavigationService _navigation;
    private bool _hasNavigatedToLoadingPage = false;

    public DummyRootPage(INavigationService navigation)
    {
        _navigation = navigation;
        Content = new VerticalStackLayout();
        
        // The Appearing handler reaches the page only through a weak reference instead of
        // capturing it directly.
        var weakSelf = new System.WeakReference<DummyRootPage>(this);
        this.Appearing += (x, y) =>
        {
            if (weakSelf.TryGetTarget(out var s))
            {
                s.NavigateToLoadingPageOnce();
            }
        };
    }
    
    public void NavigateToLoadingPageOnce()
    {
        if (!_hasNavigatedToLoadingPage)
        {
            // The flag is set before navigating, so every later appearance does nothing.
            _hasNavigatedToLoadingPage = true;
            _navigation.DebugNavigationStack();
            _navigation.NavigateAsync("/LoadingPage");
        }
    }
}
