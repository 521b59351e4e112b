/*
 * Keeps a Frame pill-shaped by setting CornerRadius to half its height each time Height changes.
 * On detach it unsubscribes and restores the radius the Frame had when attached.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace DalleVik.Portable.Behaviors
{
    public class FrameRoundCornerRadiusBehavior : BehaviorBase<Frame>
    {
        /// <summary>
        /// Captured on attach and written back on detach.
        /// </summary>
        float? originalCornerRadius;

        protected override void OnAttachedTo(Frame bindable)
        {
            base.OnAttachedTo(bindable);
            originalCornerRadius = bindable.CornerRadius;
            TryApplyCornerRadius();
            // Subscribes after the first apply, so later Height changes re-run
            // TryApplyCornerRadius.
            bindable.PropertyChanged += Bindable_PropertyChanged;
        }

        protected override void OnDetachingFrom(Frame bindable)
        {
            bindable.PropertyChanged -= Bindable_PropertyChanged;

            if (originalCornerRadius != null)
            {
                bindable.CornerRadius = (float)originalCornerRadius;
            }
            base.OnDetachingFrom(bindable);
        }

        private void Bindable_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.HeightProperty.PropertyName)
            {
                TryApplyCornerRadius();
            }
        }

        private void TryApplyCornerRadius()
        {
            if (AssociatedObject == null)
                return;

            var height = (float)AssociatedObject.Height;
            // A height of 40 gives a radius of 20. Before layout the height is not positive, so -1
            // (the Frame default) is used instead.
            AssociatedObject.CornerRadius = height > 0 ? height / 2 : -1;
        }
    }
}
