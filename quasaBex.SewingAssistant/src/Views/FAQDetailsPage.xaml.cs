/*
 * Displays an FAQ entry bound to its view model, and sizes the embedded WebView to its content
 * after it loads by reading the height of the 'mydiv' element through JavaScript at staggered
 * delays.
 */
using quasaBex.SewingAssistant.ViewModels;

namespace quasaBex.SewingAssistant.Views;

public partial class FAQDetailsPage : BasePage
{
	public FAQDetailsPage(FAQDetailsViewModel FAQDetailsViewModel)
	{
		InitializeComponent();
		BindingContext = FAQDetailsViewModel;
	}

	private async void webView_Loaded(object sender, EventArgs e)
	{
        await WebViewHelper.UpdateHeightDynamically(sender);
	}

	public static class WebViewHelper
	{
		public static async Task UpdateHeightDynamically(object sender)
		{
			var webView = (WebView)sender;
			// The 500 ms read runs only after a successful 100 ms read; the 1000 ms read always
			// runs, picking up later layout changes.
			if (await UpdateHeight(webView, 100))
			{
				await UpdateHeight(webView, 500);
			}
			await UpdateHeight(webView, 1000);
		}
    
		private static async Task<bool> UpdateHeight(WebView webView, int delay)
		{
			try
			{
				await Task.Delay(delay);
				string real_height = await webView.EvaluateJavaScriptAsync("document.getElementById('mydiv').offsetHeight;");
			
				// Unparsable, empty or zero heights leave the height unchanged; a reading of 420
				// requests 450.
				if (double.TryParse(real_height, out double height) && height  > 0)
				{
					// HeightRequest is set on the main thread because the read may finish on
					// another thread.
					MainThread.BeginInvokeOnMainThread(() => {
						webView.HeightRequest = height + 30;
					});
				    
					return true;
				}
			}
			catch (Exception)
			{
				return false;
			}
            
			return false;
		}
	}
}
