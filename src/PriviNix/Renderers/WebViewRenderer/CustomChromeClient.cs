/*
 * Handles WebView chrome callbacks. A page's request for a new window gets a fresh WebView with
 * JavaScript enabled, and a page entering or leaving a fullscreen custom view is passed on as
 * events, so a host can show or hide the supplied view.
 */
using Android.Webkit;
using Android.Views;
using System;

namespace PriviNix.Renderers.WebViewRenderer
{
    public class CustomChromeClient : WebChromeClient
    {
        public event EventHandler<FullScreenRequestedEventArgs> EnterFullscreenRequested;
        public event EventHandler ExitFullscreenRequested;

        /// <summary>
        /// Returning true reports that the window was created; the transport receives the new
        /// WebView and the message is sent so the page's window request gets it as its target.
        /// </summary>
        public override bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Android.OS.Message resultMsg)
        {
            var newWebView = new WebView(view.Context);
            newWebView.Settings.JavaScriptEnabled = true;
            newWebView.SetWebViewClient(new CustomWebViewClient(view));

            var transport = (WebView.WebViewTransport)resultMsg.Obj;
            transport.WebView = newWebView;
            resultMsg.SendToTarget();

            return true;
        }

        public override void OnShowCustomView(View view, ICustomViewCallback callback)
        {
            EnterFullscreenRequested?.Invoke(this, new FullScreenRequestedEventArgs(view));
        }

        public override void OnHideCustomView()
        {
            ExitFullscreenRequested?.Invoke(this, EventArgs.Empty);
        }

        public override void OnReceivedTitle(WebView view, string title)
        {
            base.OnReceivedTitle(view, title);

            var extension = MimeTypeMap.GetFileExtensionFromUrl(view.Url);
            var mime = MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);
        }
    }

    /// <summary>
    /// Carries the view the page asks to show fullscreen.
    /// </summary>
    public class FullScreenRequestedEventArgs : EventArgs
    {
        public View View { get; }

        public FullScreenRequestedEventArgs(View view)
        {
            View = view;
        }
    }
}
