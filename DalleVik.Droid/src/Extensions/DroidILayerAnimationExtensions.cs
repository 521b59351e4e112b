/*
 * Turns a portable layer animation description into a Xamarin.Forms Animation that writes Mapbox
 * layer properties on each frame. A description with a Type is a single animation; the layer's
 * class (symbol or circle) and the type choose its frame callback and optional completion
 * callback. A description without a Type is treated as a group: its children are converted
 * recursively and added to one parent Animation at their BeginAt and FinishAt ratios. Layer and
 * type pairs without support yield null.
 */
using System;
using System.Linq;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map.Animations;
using Xamarin.Forms;
using LayerAnimations = DalleVik.Portable.Map.Animations;

namespace DalleVik.Droid.Extensions
{
    public static class DroidILayerAnimationExtensions
    {
        /// <summary>
        /// Creates an XF Animation from the defined layer animation for a given Mapbox Layer.
        /// </summary>
        /// <param name="layerAnimations">Layer animations.</param>
        /// <param name="layer">Layer.</param>
        /// <returns>The XF animation.</returns>
        public static Animation CreateXFAnimationForLayer(this ILayerAnimation layerAnimations, Layer layer)
        {
            // Stays null when a typed description has no callback for this layer, or when there is
            // no Type and no children; callers must check for it.
            Animation animation = null;

            if (layerAnimations.Type != null)
            {
                var animationCallback = CreateAnimationCallbackForLayer(layerAnimations, layer);
                if (animationCallback != null)
                {
                    // The Forms Animation interpolates from Start to End with this easing and
                    // passes each value to the callback; for IconRotation with Start 0 and End
                    // 360, the icon rotation is set to every angle in between.
                    var easing = layerAnimations.GetEasing();
                    Action finishedCallback = null;
                    // The completion callback is built now, before the animation runs, so it
                    // captures the property values the layer has at creation time.
                    if (layerAnimations.SetOriginalOnCompleted)
                        finishedCallback = CreateAnimationCompletionCallbackForLayer(layerAnimations, layer);
                    animation = new Animation(animationCallback, layerAnimations.Start, layerAnimations.End, easing,
                        finishedCallback);
                }
            }
            else if (layerAnimations.Any())
            {
                animation = new Animation();
                foreach (var childLayerAnimation in layerAnimations)
                {
                    // A child that is not an IChildLayerAnimation spans the whole parent, 0 to 1;
                    // a child with BeginAt 0.5 and FinishAt 1 runs only in the second half of the
                    // parent's duration.
                    double beginAt = 0;
                    double finishAt = 1;
                    if (childLayerAnimation is IChildLayerAnimation childAnimation)
                    {
                        beginAt = childAnimation.BeginAt;
                        finishAt = childAnimation.FinishAt;
                    }

                    // Recursion lets groups nest; a child that yields null, such as one whose type
                    // this layer does not support, is left out.
                    var childXFAnimation = childLayerAnimation.CreateXFAnimationForLayer(layer);
                    if (childXFAnimation != null)
                        animation.Add(beginAt, finishAt, childXFAnimation);
                }
            }

            return animation;
        }

        /// <summary>
        /// Creates the animation callback for layer.
        /// </summary>
        /// <param name="layerAnimations">Layer animations.</param>
        /// <param name="layer">Layer.</param>
        /// <returns>The animation callback for layer.</returns>
        public static Action<double> CreateAnimationCallbackForLayer(this ILayerAnimation layerAnimations, Layer layer)
        {
            // Only symbol and circle layers get callbacks; any other Mapbox layer class returns
            // null, so CreateXFAnimationForLayer builds no animation for it.
            switch (layer)
            {
                case SymbolLayer symbolLayer:
                    return layerAnimations.CreateAnimationCallbackForSymbolLayer(symbolLayer);
                case CircleLayer circleLayer:
                    return layerAnimations.CreateAnimationCallbackForCircleLayer(circleLayer);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Creates the animation completion callback for layer.
        /// </summary>
        /// <param name="layerAnimations">Layer animations.</param>
        /// <param name="layer">Layer.</param>
        /// <returns>null if hte layer type is not supported.</returns>
        public static Action CreateAnimationCompletionCallbackForLayer(this ILayerAnimation layerAnimations,
            Layer layer)
        {
            // Same dispatch as the frame callback; null here means no property is written when the
            // animation ends.
            switch (layer)
            {
                case SymbolLayer symbolLayer:
                    return layerAnimations.CreateAnimationCompletionCallbackForSymbolLayer(symbolLayer);
                case CircleLayer circleLayer:
                    return layerAnimations.CreateAnimationCompletionCallbackForCircleLayer(circleLayer);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Creates an xf Animation callback for a mapbox SymbolLayer animation.
        /// </summary>
        /// <param name="layerAnimation">The layer animations.</param>
        /// <param name="symbolLayer">The mapbox SymbolLayer</param>
        /// <returns>A Xamarin Forms animation for a mapbox SymbolLayer animation.</returns>
        private static Action<double> CreateAnimationCallbackForSymbolLayer(this ILayerAnimation layerAnimation, SymbolLayer symbolLayer)
        {
            // Each callback boxes the frame value into a Java Float and sets it directly, so the
            // animation's Start and End are the literal property values.
            switch (layerAnimation.Type)
            {
                case LayerAnimations.LayerAnimationType.IconRotation:
                    return f => symbolLayer.SetProperties(PropertyFactory.IconRotate(new Java.Lang.Float(f)));
                case LayerAnimations.LayerAnimationType.Scale:
                    return f => symbolLayer.SetProperties(PropertyFactory.IconSize(new Java.Lang.Float(f)));
                case LayerAnimations.LayerAnimationType.IconOpacity:
                    return f => symbolLayer.SetProperties(PropertyFactory.IconOpacity(new Java.Lang.Float(f)));
            }

            // Types with no symbol-layer case, such as CircleOpacity, return null.
            return null;
        }

        private static Action CreateAnimationCompletionCallbackForSymbolLayer(this ILayerAnimation layerAnimation,
            SymbolLayer symbolLayer)
        {
            // Holds what is written when the animation ends: the transformed current value if
            // there is a CompletionTransform, otherwise the layer's current PropertyValue
            // unchanged.
            PropertyValue originalValue = null;
            var hasCustomSetter = layerAnimation?.CompletionTransform != null;
            switch (layerAnimation.Type)
            {
                case LayerAnimations.LayerAnimationType.IconRotation:
                    if (hasCustomSetter)
                    {
                        // A missing or non-numeric current value reaches the transform as 0, so a
                        // transform that adds 90 to an unset rotation yields 90.
                        var currentValue = (symbolLayer.IconRotate?.Value as Java.Lang.Number)?.DoubleValue() ?? 0;
                        originalValue = PropertyFactory.IconRotate(new Java.Lang.Float(layerAnimation.CompletionTransform(currentValue)));
                    }
                    originalValue = originalValue ?? symbolLayer.IconRotate;
                    break;
                case LayerAnimations.LayerAnimationType.Scale:
                    if (hasCustomSetter)
                    {
                        var currentValue = (symbolLayer.IconSize?.Value as Java.Lang.Number)?.DoubleValue() ?? 0;
                        originalValue = PropertyFactory.IconSize(new Java.Lang.Float(layerAnimation.CompletionTransform(currentValue)));
                    }
                    originalValue = originalValue ?? symbolLayer.IconSize;
                    break;
                case LayerAnimations.LayerAnimationType.IconOpacity:
                    if (hasCustomSetter)
                    {
                        var currentValue = (symbolLayer.IconOpacity?.Value as Java.Lang.Number)?.DoubleValue() ?? 0;
                        originalValue = PropertyFactory.IconOpacity(new Java.Lang.Float(layerAnimation.CompletionTransform(currentValue)));
                    }
                    originalValue = originalValue ?? symbolLayer.IconOpacity;
                    break;
            }

            // Types outside the switch leave originalValue null, so no completion callback is
            // returned.
            if (originalValue != null)
                return () => symbolLayer.SetProperties(originalValue);

            return null;
        }

        /// <summary>
        /// Creates an xf Animation callback for a mapbox CircleLayer animation.
        /// </summary>
        /// <param name="layerAnimation">The layer animations.</param>
        /// <param name="circleLayer">The mapbox CircleLayer</param>
        /// <returns>A Xamarin Forms animation for a mapbox CircleLayer animation.</returns>
        private static Action<double> CreateAnimationCallbackForCircleLayer(this ILayerAnimation layerAnimation, CircleLayer circleLayer)
        {
            // Scale on a circle multiplies the radius captured here instead of setting it
            // outright; with radius 10 and frames from 1 to 2, the radius grows from 10 to 20.
            switch (layerAnimation.Type)
            {
                case LayerAnimations.LayerAnimationType.Scale:
                    // The radius is read once; if it has no numeric value, every frame of a Scale
                    // animation leaves the layer unchanged.
                    var originalValue = (circleLayer?.CircleRadius?.Value as Java.Lang.Number)?.DoubleValue();
                    return f =>
                    {
                        if (originalValue.HasValue)
                            circleLayer.SetProperties(PropertyFactory.CircleRadius(new Java.Lang.Float(originalValue.Value * f)));
                    };
                case LayerAnimations.LayerAnimationType.CircleOpacity:
                    return f => circleLayer.SetProperties(PropertyFactory.CircleOpacity(new Java.Lang.Float(f)));
            }

            return null;
        }

        private static Action CreateAnimationCompletionCallbackForCircleLayer(this ILayerAnimation layerAnimation,
            CircleLayer circleLayer)
        {
            // Mirrors the symbol version; the restored radius is the one captured at creation, so
            // a Scale animation ends at its starting radius unless CompletionTransform changes it.
            PropertyValue originalValue = null;
            var hasCustomSetter = layerAnimation.CompletionTransform != null;
            switch (layerAnimation.Type)
            {
                case LayerAnimations.LayerAnimationType.Scale:
                    if (hasCustomSetter)
                    {
                        // The transform receives the current value, or 0 when that value is unset
                        // or not a number.
                        var currentValue = (circleLayer.CircleRadius?.Value as Java.Lang.Number)?.DoubleValue() ?? 0;
                        originalValue = PropertyFactory.CircleRadius(new Java.Lang.Float(layerAnimation.CompletionTransform(currentValue)));
                    }
                    originalValue = originalValue ?? circleLayer.CircleRadius;
                    break;
                case LayerAnimations.LayerAnimationType.CircleOpacity:
                    if (hasCustomSetter)
                    {
                        var currentValue = (circleLayer.CircleOpacity?.Value as Java.Lang.Number)?.DoubleValue() ?? 0;
                        originalValue = PropertyFactory.CircleOpacity(new Java.Lang.Float(layerAnimation.CompletionTransform(currentValue)));
                    }
                    originalValue = originalValue ?? circleLayer.CircleOpacity;
                    break;
            }

            if (originalValue != null)
                return () => circleLayer.SetProperties(originalValue);

            return null;
        }
    }
}
