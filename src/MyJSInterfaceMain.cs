/*
 * Lets JavaScript running in a WebView call into the app once an instance is registered there,
 * since only methods marked Export and JavascriptInterface are visible to script. ShowToast uses
 * the stored context, and each other method forwards its argument to the MainActivity given at
 * construction. JavaScriptResultMain accepts script results but does nothing with them.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.Interop;

namespace jalravex
{
    class MyJSInterfaceMain : Java.Lang.Object
    {

        Context context;
        MainActivity m_this;

        /// <summary>
        /// Both references are kept for the object's lifetime: context serves only the toast, and
        /// lthis receives every other call.
        /// </summary>
        public MyJSInterfaceMain(Context context,MainActivity lthis)
        {
            this.context = context;
            m_this = lthis;
        }

        [Export]
        [JavascriptInterface]
        public void ShowToast(string St)
        {
            Toast.MakeText(this.context,St, ToastLength.Short).Show();
        }

        [Export]
        [JavascriptInterface]
        public void documentloaded()
        {
            // Only ever sets the flag to true, and nothing here sets it back.
            m_this.isWebViewLoaded = true;
        }

        [Export]
        [JavascriptInterface]
        public void openevent(string st)
        {
            m_this.OpenEvent(st);
        }

        [Export]
        [JavascriptInterface]
        public void saveevent(string st)
        {
            m_this.SaveEvent(st);
        }

        [Export]
        [JavascriptInterface]
        public void saveendevent(long ll)
        {
            m_this.SaveEndEvent(ll);
        }

        [Export]
        [JavascriptInterface]
        public void savestartevent(long ll)
        {
            m_this.SaveStartEvent(ll);
        }

        [Export]
        [JavascriptInterface]
        public void opencarte(string st)
        {
            m_this.VoirCarte(st);
        }

        [Export]
        [JavascriptInterface]
        public void opentelephone(string st)
        {
            m_this.OpenTelephone(st);
        }
    }

    class JavaScriptResultMain : Java.Lang.Object, IValueCallback
    {
        /// <summary>
        /// The empty body discards every result passed in.
        /// </summary>
        public void OnReceiveValue(Java.Lang.Object result)
        {
        }

    }
}
