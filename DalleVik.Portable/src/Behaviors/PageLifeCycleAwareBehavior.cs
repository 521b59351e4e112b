/*
 * Relays a page's Appearing and Disappearing events to PageUtilities.InvokeObjectAndContextAction.
 * It passes the page and an action that calls the matching IPageLifecycleAware method.
 * Subscription lasts from OnAttachedTo until OnDetachingFrom. The calls are synchronous, and
 * nothing here catches their exceptions.
 */
using System;
using DalleVik.Portable.Behaviors;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Utilities;
using Xamarin.Forms;

namespace DalleVik.Portable.Behaviors
{
    public class PageLifeCycleAwareBehavior : BehaviorBase<Page>
    {
        protected override void OnAttachedTo(Page bindable)
        {
            base.OnAttachedTo(bindable);

            bindable.Appearing += OnAppearing;
            bindable.Disappearing += OnDisappearing;
        }

        protected override void OnDetachingFrom(Page bindable)
        {
            base.OnDetachingFrom(bindable);

            bindable.Appearing -= OnAppearing;
            bindable.Disappearing -= OnDisappearing;
        }

        void OnAppearing(object sender, EventArgs e)
        {
            PageUtilities.InvokeObjectAndContextAction<IPageLifecycleAware>(AssociatedObject, aware => aware.OnAppearing());
        }

        void OnDisappearing(object sender, EventArgs e)
        {
            PageUtilities.InvokeObjectAndContextAction<IPageLifecycleAware>(AssociatedObject, aware => aware.OnDisappearing());
        }
    }
}
