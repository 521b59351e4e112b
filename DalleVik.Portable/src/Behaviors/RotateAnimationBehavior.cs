/*
 * Animates a view to an absolute rotation given by the attached AbsoluteDegreesRotation property.
 * Setting the property makes sure one RotateAnimationBehavior is on the view. The behavior
 * remembers the rotation it found, turns the view to the property's value on attach and on each
 * later change, and on detach animates back to the remembered rotation. Each animation lasts
 * Duration milliseconds.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace DalleVik.Portable.Behaviors
{
    public class RotateAnimationBehavior : BehaviorBase<View>
    {
        public static BindableProperty AbsoluteDegreesRotationProperty =
            BindableProperty.CreateAttached(
                "AbsoluteDegreesRotation",
                typeof(double),
                typeof(RotateAnimationBehavior),
                0.0,
                BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    TryGenerateBehavior(bindable as View);
                }
            );

        public static double GetAbsoluteDegreesRotation(View view)
        {
            return (double)view.GetValue(AbsoluteDegreesRotationProperty);
        }

        public static void SetAbsoluteDegressRotation(View view, double value)
        {
            view.SetValue(AbsoluteDegreesRotationProperty, value);
        }

        /// <summary>
        /// Milliseconds per animation, 250 by default. Behaviors added by TryGenerateBehavior keep
        /// this value.
        /// </summary>
        public uint Duration { get; set; } = 250;

        double originalRotation;

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);

            // Captured before UpdateRotation changes Rotation, so detach returns to the angle from
            // before the behavior, not to the first target.
            this.originalRotation = AssociatedObject.Rotation;
            // Applies the value whose change created this behavior, since that change was raised
            // before the behavior was listening.
            UpdateRotation();

            AssociatedObject.PropertyChanged += AssociatedObject_PropertyChanged;
        }

        protected override void OnDetachingFrom(View bindable)
        {
            AssociatedObject.PropertyChanged -= AssociatedObject_PropertyChanged;
            // Detach starts an animation back rather than snapping, and the animation is not
            // awaited.
            AssociatedObject.RotateTo(originalRotation, Duration);

            base.OnDetachingFrom(bindable);
        }

        void AssociatedObject_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == AbsoluteDegreesRotationProperty.PropertyName)
            {
                UpdateRotation();
            }
        }

        void UpdateRotation()
        {

            if (AssociatedObject == null)
                return;

            var degrees = GetAbsoluteDegreesRotation(AssociatedObject);
            // The target is absolute: a value of 90 ends at 90 degrees whatever the current angle,
            // so a view at 30 turns by 60.
            AssociatedObject.RotateTo(degrees, Duration);
        }

        /// <summary>
        /// Adds a behavior when none is present and otherwise removes every instance after the
        /// first, so one handler answers property changes.
        /// </summary>
        static void TryGenerateBehavior(View view)
        {
            if (view == null)
                return;

            #region Remove Duplicates

            // Get already subscribed behaviors to PropertyChanged
            var subscribedBehaviors = view.Behaviors.OfType<RotateAnimationBehavior>().ToList();

            if (subscribedBehaviors.Count == 0)
            {
                view.Behaviors.Add(new RotateAnimationBehavior());
            }
            else if (subscribedBehaviors.Count > 1)
            {
                // Remove old duplicates
                var duplicatedBehaviors = subscribedBehaviors.Skip(1).ToList();

                foreach (var itemBehavior in duplicatedBehaviors)
                {
                    if (view.Behaviors.Contains(itemBehavior))
                    {
                        view.Behaviors.Remove(itemBehavior);
                    }
                }
            }

            #endregion
        }
    }
}
