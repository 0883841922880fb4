/*
 * Acts as an empty placeholder root page that, the first time it appears, logs the navigation
 * stack and starts navigation to /LoadingPage.
 */
using Microsoft.Maui.Controls;
using quasaBex.App.Shared.Services;
using System;

namespace quaviZo.Views {
    public class DummyRootPage : ContentPage {
        private readonly INavigationService _navigation;
        bool _hasNavigatedToLoadingPage;
        public DummyRootPage(INavigationService navigation) {
            this._navigation = navigation;
            Content = new VerticalStackLayout();
            // The Appearing handler holds the page only through a weak reference. If the page has
            // been collected, the handler does nothing.
            var weakSelf = new WeakReference<DummyRootPage>(this);
            Appearing += (x, y) => {
                if (weakSelf.TryGetTarget(out var self)) {
                    self.NavigateToLoadingPageOnce();
                }
            };
        }
        public void NavigateToLoadingPageOnce () {
            if (!_hasNavigatedToLoadingPage) {
                // The flag is set before navigating, so later Appearing events, such as coming
                // back to this page, do not navigate again.
                _hasNavigatedToLoadingPage = true;
                _navigation.DebugNavigationStack();
                _navigation.NavigateAsync("/LoadingPage");
            }
        }
    }
}
