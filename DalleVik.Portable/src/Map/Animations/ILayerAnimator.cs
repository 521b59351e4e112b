/*
 * Defines an animator that Xamarin.Forms can drive as an IAnimatable. It binds a layer selector to
 * an ILayerAnimation, with a rate, duration, easing and repeat predicate.
 */
using System;

using DalleVik.Portable.Map.Mapbox;

using Xamarin.Forms;

namespace DalleVik.Portable.Map.Animations
{
    public interface ILayerAnimator : IAnimatable, IDisposable
    {
        LayerSelector LayerSelector { get; }

        string Name { get; }

        uint Rate { get; }

        uint Duration { get; }

        LayerAnimationEasing Easing { get; set; }

        bool SetOriginalOnCompleted { get; set; }

        Func<bool> Repeat { get; }

        ILayerAnimation Animation { get; }
    }
}
