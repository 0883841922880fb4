/*
 * Loads the given URL into a web view and intercepts its navigations, sending some to the system
 * browser and others to the subscription popup through the navigation service instead of loading
 * them. The loading indicator hides once a page finishes, and the host can query and trigger back
 * navigation.
 */
using quasaBex.App.Shared.Services;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class ProductPageView : ContentView
{
    private readonly INavigationService _navigationService;
    public ProductPageView(string WebeViewSource, INavigationService navigationService)
	{
		InitializeComponent();
           _navigationService = navigationService;
        webView.Source = new UrlWebViewSource
        {
            Url = WebeViewSource,
        };

    }

    private void WebView_Navigated(object sender, WebNavigatedEventArgs e)
    {
        indicator.IsVisible = false;
        indicator.IsRunning = false;
    }
    /// <summary>
    /// Cancel is set before the first await, while the web view still reads it. The tests run in
    /// order, so a checkout-store URL containing the plans path opens the browser. URLs matching no
    /// test load normally.
    /// </summary>
    private async void webView_Navigating(object sender, WebNavigatingEventArgs e)
    {
        var url = e.Url;
        // Stop loading the URL in the webView
        if (url.StartsWith("https://www.checkout-store.example/checkouts"))
        {
            e.Cancel = true;
            await Launcher.OpenAsync(url);
        }
        else if (url.Contains("/products-and-plans/"))
        {
            e.Cancel = true;
            await _navigationService.NavigateAsync("SubscriptionPopup");
        }
        else if (url.StartsWith("https://library.pattern-shop.example/checkout"))
        {
            e.Cancel = true;
           // Unlike the plan-page branch, which sends no data, this one passes the intercepted URL
           // and IsSubscription false to the popup.
           var navigationData = new Dictionary<string, object>
           {
               { "redirectUrl", url },
               { "IsSubscription", false }
            };
            await _navigationService.NavigateAsync("SubscriptionPopup",navigationData);
        }
    }

    public Boolean canGoBack()
    {
        return webView.CanGoBack;

    }

    public void GoBack()
    {
        // With no history, the call does nothing.
        if (webView.CanGoBack)
            webView.GoBack();
    }
}
