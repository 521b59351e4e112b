using Xamarin.Forms;

namespace DalleVik.Portable.Effects
{
    public static class WebViewEffects
    {
        public const string AutoHeightEffect = nameof(AutoHeightEffect);
    }

    public class WebViewAutoHeightEffect : RoutingEffect
    {
        public WebViewAutoHeightEffect() : base("RideCommand." + WebViewEffects.AutoHeightEffect)
        {
        }
    }
}
