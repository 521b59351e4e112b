/*
 * Builds the ground guidance spinner animator and defines the plain LayerAnimator and
 * LayerAnimation types it uses. A LayerAnimator pairs a name, a layer selector, a rate, a duration
 * and a repeat predicate with one root LayerAnimation. A LayerAnimation runs a value of a given
 * type from Start to End and can hold child animations, each given its own BeginAt and FinishAt.
 * Disposing an animator disposes its whole animation tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Map.Animations
{
    /// <summary>
    /// Builds the layer animators the map plugins start.
    /// </summary>
    public static class LayerAnimationsFactory
    {
        /// <summary>
        /// Turns the ground guidance wait spinner icon once a second, over and over, until it is removed by its name.
        /// </summary>
        public static ILayerAnimator CreateGroundGuidanceSpinnerAnimation() =>
            new LayerAnimator("GroundGuidanceSpinnerAnimationKey", LayerSelector.IdContains(PlannedRideMapPlugin.WaitSpinnerLayerPropertyName), 16, 1000,
                new LayerAnimation(LayerAnimationType.IconRotation, 0, 360), () => true);
    }

    public class LayerAnimator : ILayerAnimator
    {
        /// <summary>
        /// Stores the arguments as given without checks; a null animation is tolerated by Dispose.
        /// </summary>
        public LayerAnimator(string name, LayerSelector layerSelector, uint rate, uint duration, ILayerAnimation animation, Func<bool> repeat)
        {
            Name = name;
            LayerSelector = layerSelector;
            Rate = rate;
            Duration = duration;
            Animation = animation;
            Repeat = repeat;
        }

        public LayerSelector LayerSelector { get; }
        public string Name { get; }
        public uint Rate { get; }
        public uint Duration { get; }
        /// <summary>
        /// Easing and SetOriginalOnCompleted keep their default values unless set after
        /// construction.
        /// </summary>
        public LayerAnimationEasing Easing { get; set; }
        public bool SetOriginalOnCompleted { get; set; }
        public Func<bool> Repeat { get; }
        public ILayerAnimation Animation { get; }

        // Nothing of its own to batch: the layers are changed by the animation's callbacks.
        public void BatchBegin() { }
        public void BatchCommit() { }

        public void Dispose() => Animation?.Dispose();
    }

    /// <summary>
    /// A single animation from Start to End that also acts as a container: children added with Add
    /// are enumerated in insertion order and disposed along with it. Its own easing is always
    /// Linear, and it never restores original values on completion.
    /// </summary>
    public class LayerAnimation : ILayerAnimation, IChildLayerAnimation
    {
        readonly List<ILayerAnimation> children = new List<ILayerAnimation>();

        public LayerAnimation(LayerAnimationType? type, double start, double end)
        {
            Type = type;
            Start = start;
            End = end;
        }

        public double Start { get; }
        public double End { get; }
        public bool SetOriginalOnCompleted => false;
        public Func<double, double> CompletionTransform { get; set; }
        public LayerAnimationEasing Easing => LayerAnimationEasing.Linear;
        public LayerAnimationType? Type { get; }
        public double BeginAt { get; set; }
        /// <summary>
        /// BeginAt and FinishAt start at 0 and 1 until a parent's Add sets them.
        /// </summary>
        public double FinishAt { get; set; } = 1;

        /// <summary>
        /// Timing is set only on children that implement IChildLayerAnimation; any other animation
        /// is still added but keeps its own timing. For example, Add(0.5, 1, child) sets
        /// child.BeginAt to 0.5 and child.FinishAt to 1.
        /// </summary>
        public void Add(double beginAt, double finishAt, ILayerAnimation animation)
        {
            if (animation is IChildLayerAnimation child)
            {
                child.BeginAt = beginAt;
                child.FinishAt = finishAt;
            }
            children.Add(animation);
        }

        public IEnumerator<ILayerAnimation> GetEnumerator() => children.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Disposes every child and then empties the list, so a second Dispose has nothing left to
        /// dispose.
        /// </summary>
        public void Dispose()
        {
            children.ForEach(c => c.Dispose());
            children.Clear();
        }
    }
}
