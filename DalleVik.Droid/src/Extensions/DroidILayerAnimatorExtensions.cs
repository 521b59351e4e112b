/*
 * Wraps an animator's layer animation into three pieces that match the animation, easing and
 * finished parameters of the Forms Animation.Commit call. A null animator, a null Animation, or a
 * layer the animation cannot drive yields three nulls, so only the first item needs checking.
 */
using System;
using System.Linq;
using Android.Util;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map.Animations;
using Xamarin.Forms;

namespace DalleVik.Droid.Extensions
{
    public static class DroidILayerAnimatorExtensions
    {
        /// <summary>
        /// Converts the ILayerAnimator and ILayerAnimation into a Xamarin Forms Animation.
        /// </summary>
        /// <returns>The Xamarin Forms animation for layer.</returns>
        /// <param name="layerAnimator">The layer animator.</param>
        /// <param name="layer">Layer.</param>
        public static (Animation animation, Easing easing, Action<double, bool> finishedCallback) CreateXFAnimationForLayer(this ILayerAnimator layerAnimator, Layer layer)
        {
            var animation = layerAnimator.InternalCreateXFAnimationForLayer(layer);
            if (animation == null)
                return (null, null, null);

            var easing = layerAnimator?.GetEasing();
            var finishedCallback = layerAnimator.InternalCreateCompletionCallbackForLayer(layer);
            return (animation, easing, finishedCallback);
        }

        private static Animation InternalCreateXFAnimationForLayer(this ILayerAnimator layerAnimator, Layer layer)
        {
            if (layerAnimator == null)
                return null;

            var animation = layerAnimator.Animation;
            if (animation == null)
                return null;

            return animation.CreateXFAnimationForLayer(layer);
        }

        private static Action<double, bool> InternalCreateCompletionCallbackForLayer(this ILayerAnimator layerAnimator,
            Layer layer)
        {
            // There is no finished callback unless the animator's own SetOriginalOnCompleted is
            // true.
            if (layerAnimator?.SetOriginalOnCompleted != true)
                return null;

            // Builds one completion callback per top-level child, each capturing the layer's
            // current values. A nested group's children are not reached, and a typed animation
            // with no children gets no callback here.
            var childCallbackList = layerAnimator?.Animation?.Select(x =>
                    x.CreateAnimationCompletionCallbackForLayer(layer))
                .ToList();

            if (childCallbackList?.Any() == true)
                return (v, c) =>
                {
                    foreach (var callback in childCallbackList)
                        callback?.Invoke();
                };
            return null;
        }
    }
}
