/*
 * A WebChromeClient subclass that overrides nothing, so it behaves as its base.
 */
using Android.Webkit;

namespace jalravex
{
	public class WebChromeClient2 : WebChromeClient
	{
	}
}
