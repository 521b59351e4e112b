/*
 * Sizes a Forms WebView to its content by loading a JavaScript URL that passes
 * document.body.scrollHeight to the page-side extendedWebView.resize. It does this once on attach
 * and again each time the custom web view client raises PageFinished. Detaching unsubscribes from
 * the client and restores the HeightRequest saved on attach.
 */
using Android.Graphics;
using Android.Webkit;
using DalleVik.Droid;
using DalleVik.Portable.Effects;
using DalleVik.Droid.CustomRenderers.WebView;
using System;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportEffect(typeof(DalleVik.Droid.Effects.WebViewAutoHeightEffect), nameof(WebViewEffects.AutoHeightEffect))]
namespace DalleVik.Droid.Effects
{
    public class WebViewAutoHeightEffect : PlatformEffect
    {
        protected Xamarin.Forms.WebView WebViewElement
            => Element as Xamarin.Forms.WebView;

        protected global::Android.Webkit.WebView WebViewControl
            => Control as global::Android.Webkit.WebView;

        protected CustomFormsWebViewClient WebViewClient
            => WebViewControl?.WebViewClient as CustomFormsWebViewClient;

        /// <summary>
        /// -1 means no height has been saved; it is also the Forms default for HeightRequest, so
        /// restoring it puts the element back on automatic sizing.
        /// </summary>
        double originalHeightRequest = -1;

        protected override void OnAttached()
        {
            if (WebViewElement != null)
            {
                originalHeightRequest = WebViewElement.HeightRequest;
            }

            // Both the immediate resize and the subscription need the custom client; with any
            // other client the effect only records the height.
            if (WebViewClient != null)
            {
                WebViewControl?.LoadUrl("javascript:extendedWebView.resize(document?.body?.scrollHeight)");
                WebViewClient.PageFinished += OnWebViewClientPageFinished;
            }
        }

        protected override void OnDetached()
        {
            if (WebViewClient != null)
            {
                WebViewClient.PageFinished -= OnWebViewClientPageFinished;
            }

            if (WebViewElement != null)
            {
                WebViewElement.HeightRequest = originalHeightRequest;
                originalHeightRequest = -1;
            }
        }

        void OnWebViewClientPageFinished(object sender, EventArgs e)
        {
            WebViewControl?.LoadUrl("javascript:extendedWebView.resize(document?.body?.scrollHeight)");
        }
    }
}
