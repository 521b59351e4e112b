/*
 * Spins the attached view from 0 to 360 degrees over and over while IsAnimating is true, and puts
 * its rotation back to 0 when it stops. Attaching and every change of IsAnimating both go through
 * OnIsAnimatingChanged, which picks start or stop. The animation is named after the class, so
 * start and stop can query and abort the same one.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Behaviors
{
    public class ContinuosRotatingAnimationBehavior : BehaviorBase<View>
    {
        /// <summary>
        /// Defaults to true, so the view starts spinning as soon as it is attached. Changes made
        /// before attachment are ignored because AssociatedObject is still null.
        /// </summary>
        public static BindableProperty IsAnimatingProperty =
            BindableProperty.Create(nameof(IsAnimating), typeof(bool), typeof(ContinuosRotatingAnimationBehavior), true
                , propertyChanged: (bindable, prevVal, newVal) => 
                { 
                    (bindable as ContinuosRotatingAnimationBehavior).OnIsAnimatingChanged(); 
                });
        public bool IsAnimating { get => (bool)GetValue(IsAnimatingProperty); set => SetValue(IsAnimatingProperty, value); }
        /// <summary>
        /// Length of one full turn in milliseconds. It is read only when StartAnimation builds the
        /// animation, so a change takes effect only after the next start.
        /// </summary>
        public uint Duration { get; set; } = 1000;

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            // Applies the current IsAnimating value now that there is a view to animate.
            OnIsAnimatingChanged();
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // Aborts any running spin and resets the rotation before handing over to the base
            // detach.
            StopAnimation();
            base.OnDetachingFrom(bindable);
        }

        private void OnIsAnimatingChanged()
        {
            if (AssociatedObject == null)
            {
                return;
            }

            if (IsAnimating)
            {
                StartAnimation();
                return;
            }

            StopAnimation();
        }

        private void StartAnimation()
        {
            // The "!= false" test returns both when there is no view (null) and when the named
            // animation is already running, so a second start never stacks another animation.
            if (AssociatedObject?.AnimationIsRunning(nameof(ContinuosRotatingAnimationBehavior)) != false)
            {
                return;
            }

            // The value goes linearly from 0 to 360 and is written straight to Rotation, so 250 ms
            // into a 1000 ms turn the view sits at 90 degrees. The finished callback snaps it back
            // to 0.
            var animation = new Animation(
                v => { UpdateRotation(v); },
                0, 360, Easing.Linear,
                () => { UpdateRotation(0); });

            // repeat is asked again after each full turn, so the spin keeps looping only while
            // IsAnimating stays true.
            AssociatedObject.Animate(
                nameof(ContinuosRotatingAnimationBehavior),
                animation,
                easing: Easing.Linear,
                repeat: () => IsAnimating,
                length: Duration);
        }

        private void StopAnimation()
        {
            // The "!= true" test returns both when there is no view and when nothing by this name
            // is running.
            if (AssociatedObject?.AnimationIsRunning(nameof(ContinuosRotatingAnimationBehavior)) != true)
            {
                return;
            }
            AssociatedObject.AbortAnimation(nameof(ContinuosRotatingAnimationBehavior));
            // An abort can leave the view part-way through a turn, so the rotation is reset
            // explicitly.
            UpdateRotation(0);
        }

        private void UpdateRotation(double val)
        {
            if (AssociatedObject == null)
            {
                return;
            }

            AssociatedObject.Rotation = val;
        }
    }
}
