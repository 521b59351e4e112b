/*
 * Animates a view's rotation by a relative amount each time the attached DegreesRotation property
 * changes. Setting the property places a single RelativeRotateAnimationBehavior on the view if
 * none exists. That behavior records the starting rotation, rotates by each later value relative
 * to the current angle, and animates back to the recorded rotation on detach. All animations last
 * Duration milliseconds.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace DalleVik.Portable.Behaviors
{
    public class RelativeRotateAnimationBehavior : BehaviorBase<View>
    {
        public static BindableProperty DegreesRotationProperty =
           BindableProperty.CreateAttached(
               "DegreesRotation",
               typeof(double),
               typeof(RelativeRotateAnimationBehavior),
               0.0,
               BindingMode.OneWay,
               propertyChanged: (bindable, oldValue, newValue) =>
               {
                   TryGenerateBehavior(bindable as View);
               }
           );

        public static double GetDegreesRotation(View view)
        {
            return (double)view.GetValue(DegreesRotationProperty);
        }

        public static void SetDegressRotation(View view, double value)
        {
            view.SetValue(DegreesRotationProperty, value);
        }

        /// <summary>
        /// Animation length in milliseconds for each relative turn and for the return on detach,
        /// 250 by default. Instances created by TryGenerateBehavior keep this default.
        /// </summary>
        public uint Duration { get; set; } = 250;

        /// <summary>
        /// Rotation found at attach time, restored when the behavior is detached.
        /// </summary>
        double originalRotation;

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);

            // Attaching does not apply the current DegreesRotation; only changes raised after
            // PropertyChanged is hooked start an animation.
            this.originalRotation = AssociatedObject.Rotation;
            AssociatedObject.PropertyChanged += AssociatedObject_PropertyChanged;
        }

        protected override void OnDetachingFrom(View bindable)
        {
            AssociatedObject.PropertyChanged -= AssociatedObject_PropertyChanged;
            AssociatedObject.RotateTo(originalRotation, Duration);

            base.OnDetachingFrom(bindable);
        }

        void AssociatedObject_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == DegreesRotationProperty.PropertyName)
            {
                UpdateRotation();
            }
        }

        void UpdateRotation()
        {

            if (AssociatedObject == null)
                return;

            var degrees = GetDegreesRotation(AssociatedObject);
            // The value is added to the current Rotation. Example: at 30 degrees, a change to 45
            // ends at 75, and a later change to 90 turns on to 165 if the first animation has
            // finished.
            AssociatedObject.RelRotateTo(degrees, Duration);
        }

        /// <summary>
        /// Keeps one behavior of this type on the view: it adds one when none is present and drops
        /// every instance after the first when several are.
        /// </summary>
        static void TryGenerateBehavior(View view)
        {
            if (view == null)
                return;

            #region Remove Duplicates

            // Get already subscribed behaviors to PropertyChanged
            var subscribedBehaviors = view.Behaviors.OfType<RelativeRotateAnimationBehavior>().ToList();

            if (subscribedBehaviors.Count == 0)
            {
                view.Behaviors.Add(new RelativeRotateAnimationBehavior());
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
