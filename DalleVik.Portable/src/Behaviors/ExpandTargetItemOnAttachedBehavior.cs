/*
 * Opens an Expander once, when the Expander itself or its BindingContext is the same reference as
 * TargetItem. TryExpand runs on attach, on TargetItem change and on binding-context change,
 * because these can arrive in any order. Once a non-null BindingContext has been seen, hasUpdated
 * makes every later call return early.
 */
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace DalleVik.Portable.Behaviors
{
    public class ExpandTargetItemOnAttachedBehavior : BehaviorBase<Expander>
    {
        public static BindableProperty TargetItemProperty =
            BindableProperty.Create(nameof(TargetItem), typeof(object), typeof(ExpandTargetItemOnAttachedBehavior), null,
                propertyChanged: (bindable, fromVal, toVal) =>
                {
                    (bindable as ExpandTargetItemOnAttachedBehavior).TryExpand();
                });

        /// <summary>
        /// Makes callbacks that arrive before attach or after detach do nothing.
        /// </summary>
        bool isAttached;
        /// <summary>
        /// Set as soon as a BindingContext exists, whether or not it matched. It is never reset,
        /// not even on detach.
        /// </summary>
        bool hasUpdated;

        public object TargetItem
        {
            get => GetValue(TargetItemProperty);
            set => SetValue(TargetItemProperty, value);
        }

        protected override void OnAttachedTo(Expander bindable)
        {
            base.OnAttachedTo(bindable);
            isAttached = true;
            TryExpand();
        }

        protected override void OnDetachingFrom(Expander bindable)
        {
            isAttached = false;
            base.OnDetachingFrom(bindable);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            TryExpand();
        }

        void TryExpand()
        {
            if (!isAttached || hasUpdated || AssociatedObject == null || TargetItem == null)
            {
                return;
            }

            // Both comparisons are reference equality, since TargetItem is typed as object.
            if (AssociatedObject == TargetItem || AssociatedObject.BindingContext == TargetItem)
            {
                AssociatedObject.IsExpanded = true;
            }

            // While the context is still null, the check stays open for a later call.
            if (AssociatedObject?.BindingContext != null)
            {
                hasUpdated = true;
            }
        }
    }
}
