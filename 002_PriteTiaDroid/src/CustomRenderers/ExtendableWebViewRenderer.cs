/*
 * Renders ExtendableWebView controls on Android with a transparent background, a custom
 * WebViewClient and its own touch handling. On each element change the renderer keeps the current
 * ExtendableWebView and attaches a client bound to it. That client asks the control's
 * CheckNavigation delegate whether each URL may load. After a page finishes, it can also size the
 * control to the page's content height. When the control is scrollable, touch dispatch stops
 * parent views from taking the gesture, so the page itself scrolls.
 */
using System;
using Android.Graphics;
using Android.Views;
using Android.Webkit;
using MvvmCross;
using MvvmCross.Logging;
using PriteTia.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Android.Webkit.WebView;

[assembly: ExportRenderer(typeof(ExtendableWebView), typeof(PriteTia.Droid.CustomRenderers.ExtendableWebViewRenderer))]

namespace PriteTia.Droid.CustomRenderers
{
    //Custom Renderer for webviews. Allows for native events and autosizing
    public class ExtendableWebViewRenderer : WebViewRenderer
    {
        private ExtendableWebView _extendableWebView;
        private WebView _webView;

        public ExtendableWebViewRenderer(Android.Content.Context ctx) : base(ctx)
        {

        }
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            Control.SetBackgroundColor(Android.Graphics.Color.Transparent);

            // The as-cast yields null on detach or for a plain WebView, and that turns off the
            // scroll handling in DispatchTouchEvent.
            _extendableWebView = e.NewElement as ExtendableWebView;
            _webView = Control;

            // A new client is attached for each new element, so after a swap it holds the
            // current ExtendableWebView.
            if (e.NewElement != null)
            {
                _webView.SetWebViewClient(new ExtendableWebViewClient(_extendableWebView));
            }
        }

        //IMPORTANT to prevent scrolling within webview
        //https://stackoverflow.com/questions/37506820/android-webview-does-not-scroll-inner-divs-when-loaded-into-pcl-xamarins-form/42399979#42399979
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (_extendableWebView != null && _extendableWebView.IsScrollable)
            {
                // This stops parent scroll containers from intercepting the current gesture, so
                // the web content receives the moves and scrolls inside itself.
                Parent.RequestDisallowInterceptTouchEvent(true);
            }

            return base.DispatchTouchEvent(e);
        }

        //Custom Web View client to manage events and custom autosize
        private class ExtendableWebViewClient : WebViewClient
        {
            private readonly ExtendableWebView _extendableWebView;

            public ExtendableWebViewClient(ExtendableWebView extendableWebView)
            {
                _extendableWebView = extendableWebView;
            }

            /// <inheritdoc />
            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                if (_extendableWebView?.CheckNavigation != null)
                {
                    // CheckNavigation returns true to allow a URL. The result is inverted because
                    // returning true from ShouldOverrideUrlLoading cancels the load.
                    return !_extendableWebView.CheckNavigation(request.Url.ToString());
                }
                return base.ShouldOverrideUrlLoading(view, request);
            }

            /// <summary>
            /// This string-url overload applies the same CheckNavigation rule for platforms that
            /// raise it instead of the request-based one.
            /// </summary>
            [Obsolete("deprecated but this is fired in API 21")]
            /// <inheritdoc />
            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                if (_extendableWebView?.CheckNavigation != null)
                {
                    return !_extendableWebView.CheckNavigation(url);
                }
                return base.ShouldOverrideUrlLoading(view, url);
            }

            /// <inheritdoc />
            public override async void OnPageFinished(WebView view, string url)
            {
                try
                {
                    if (_extendableWebView != null && _extendableWebView.AutoSize)
                    {
                        //https://stackoverflow.com/questions/28190230/any-way-to-get-a-more-accurate-contentheight-from-androids-webview
                        int count = 10;

                        // Polls while ContentHeight is still 0, at most 10 times 100 ms apart
                        // (about one second). If it never grows, HeightRequest is set to 0.
                        while (view.ContentHeight == 0 && (count--) > 0)
                        {
                            await System.Threading.Tasks.Task.Delay(100);
                        }

                        _extendableWebView.HeightRequest = view.ContentHeight;
                    }

                    base.OnPageFinished(view, url);
                }
                catch (ObjectDisposedException o)
                {
                    // The awaits let the WebView be disposed before the method resumes. In an
                    // async void method an unhandled exception would crash the app, so it is
                    // logged as a warning instead.
                    Mvx.IoCProvider.Resolve<IMvxLog>().WarnException("Known race condition: Accessed WebView after it was disposed.", o);
                }
            }
        }
    }
}
