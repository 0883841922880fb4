/*
 * A WebView subclass that adds no behaviour; its empty constructor leaves everything to the base
 * control.
 */
namespace quasaBex.ProjectReader.CustomControls;

public class CustomWebView : WebView
{
    public CustomWebView()
    {
    }
}
