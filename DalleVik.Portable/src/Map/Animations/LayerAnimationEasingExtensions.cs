/*
 * Turns a LayerAnimationEasing into a Xamarin.Forms Easing by reflection, reading the static
 * Easing field whose name equals the enum value's name.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Map.Animations
{
    public static class LayerAnimationEasingExtensions
    {
        public static Easing GetEasing(this ILayerAnimation animation) => ToEasing(animation.Easing);

        public static Easing GetEasing(this ILayerAnimator animator) => ToEasing(animator.Easing);

        static Easing ToEasing(LayerAnimationEasing easing) => (Easing)typeof(Easing).GetField(easing.ToString()).GetValue(null);
    }
}
