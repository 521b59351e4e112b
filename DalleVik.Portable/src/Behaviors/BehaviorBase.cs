/*
 * Stores the attached object as AssociatedObject and keeps the behavior's BindingContext in step
 * with it. The context is copied on attach and again on each BindingContextChanged, so bindings
 * set on the behavior resolve against the view's context. Detaching unsubscribes and sets
 * AssociatedObject back to null, which subclasses check before using it.
 */
using System;
using Xamarin.Forms;

namespace DalleVik.Portable.Behaviors
{
    public abstract class BehaviorBase<T> : Behavior<T> where T: BindableObject
    {
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);

            AssociatedObject = bindable;

            // Only a non-null context is copied, so a context already set on the behavior survives
            // attaching to a view that has none.
            if (bindable.BindingContext != null)
                BindingContext = bindable.BindingContext;

            bindable.BindingContextChanged += OnBindingContextChanged;
        }

        protected override void OnDetachingFrom(BindableObject bindable)
        {
            base.OnDetachingFrom(bindable);

            bindable.BindingContextChanged -= OnBindingContextChanged;
            AssociatedObject = default(T);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            BindingContext = AssociatedObject.BindingContext;
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            OnBindingContextChanged();
        }
    }
}
