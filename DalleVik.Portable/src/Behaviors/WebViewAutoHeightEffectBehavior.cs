/*
 * Supplies a new WebViewAutoHeightEffect to EffectBehaviorBase for WebView; CreateEffect is the
 * only member overridden here.
 */
using DalleVik.Portable.Effects;
using Xamarin.Forms;

namespace DalleVik.Portable.Behaviors
{
    public class WebViewAutoHeightEffectBehavior : EffectBehaviorBase<WebViewAutoHeightEffect, WebView>
    {
        protected override WebViewAutoHeightEffect CreateEffect()
        {
            return new WebViewAutoHeightEffect();
        }
    }
}
