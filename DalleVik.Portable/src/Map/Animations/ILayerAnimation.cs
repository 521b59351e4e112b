/*
 * Defines a composable layer animation that runs from Start to End with an easing and can be
 * disposed. Child animations are added with begin and finish points, and enumerating it yields
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DalleVik.Portable.Map.Animations
{
    public interface ILayerAnimation : IEnumerable<ILayerAnimation>, IDisposable
    {
        double Start { get; }

        double End { get; }

        bool SetOriginalOnCompleted { get; }

        Func<double, double> CompletionTransform { get; set; }

        LayerAnimationEasing Easing { get; }

        LayerAnimationType? Type { get; }

        void Add(double beginAt, double finishAt, ILayerAnimation animation);
    }
}
