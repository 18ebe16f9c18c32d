/*
 * Loads every URL the page navigates to in this same WebView and returns true to mark it handled.
 */
using Android.Webkit;

namespace jalravex
{
    public class HybridWebViewClient : WebViewClient
    {
        public override bool ShouldOverrideUrlLoading(WebView webView, string url)
        {
            webView.LoadUrl(url);
            return true;
        }
    }
}
