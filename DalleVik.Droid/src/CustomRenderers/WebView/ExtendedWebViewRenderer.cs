/*
 * Replaces the default Xamarin.Forms WebView renderer on Android so pages can report their content
 * height back to the shared WebView. JavaScript is enabled on the native control, and a bridge
 * object named extendedWebView is registered so page script can call its resize method. The bridge
 * then sets the element's HeightRequest through the resolved thread helper. The renderer also
 * installs a web view client that raises an event once a page finishes loading.
 */
using Android.Content;
using Android.Webkit;
using DalleVik.Portable.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(DalleVik.Droid.CustomRenderers.WebView.ExtendedWebViewRenderer))]

namespace DalleVik.Droid.CustomRenderers.WebView
{
    public class ExtendedWebViewRenderer : Xamarin.Forms.Platform.Android.WebViewRenderer
    {
        public const string jsBridgeName = "extendedWebView";
        public const string jsResizeFunctionName = "resize";
        /// <summary>
        /// This javascript: URL calls the bridge's resize with the body's scroll height; optional
        /// chaining yields undefined when there is no document or body.
        /// </summary>
        public const string jsBridgeResizeFunction = "javascript:" + jsBridgeName + "." + jsResizeFunctionName + "(document?.body?.scrollHeight)";

        public ExtendedWebViewRenderer(Context context) : base(context)
        {
        }

        protected override Android.Webkit.WebView CreateNativeControl()
        {
            var webview = base.CreateNativeControl();
            webview.Settings.JavaScriptEnabled = true;

            return webview;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                // Removing the bridge stops script from resizing an element that is no longer
                // attached.
                Control.RemoveJavascriptInterface(jsBridgeName);
            }
            if (e.NewElement != null)
            {
                Control.SetWebViewClient(new CustomFormsWebViewClient(this));
                Control.AddJavascriptInterface(new CustomJSBridge(Element), jsBridgeName);
            }
        }
    }

    public class CustomJSBridge : Java.Lang.Object
    {
        private readonly IThreadInvocationHelper threadHelper;
        public Xamarin.Forms.WebView _webview;

        public CustomJSBridge(Xamarin.Forms.WebView webview)
        {
            _webview = webview;
            threadHelper = Portable.AppIoC.Resolve<IThreadInvocationHelper>();
        }

        [JavascriptInterface]
        [Java.Interop.Export(ExtendedWebViewRenderer.jsResizeFunctionName)]
        public void resize(float height)
        {
            // Android calls JavaScript interface methods on a background thread, so the height
            // change is passed to the thread helper instead of being set directly.
            threadHelper.BeginInvoke(() => _webview.HeightRequest = height);
        }
    }

    public class CustomFormsWebViewClient : FormsWebViewClient
    {
        public event EventHandler PageFinished;

        public CustomFormsWebViewClient(ExtendedWebViewRenderer renderer) : base(renderer)
        {
        }

        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);
            PageFinished?.Invoke(this, EventArgs.Empty);
        }
    }
}
