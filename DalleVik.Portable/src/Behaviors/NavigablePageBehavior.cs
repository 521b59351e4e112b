/*
 * Forwards the page's Appearing and Disappearing events to a bound PageModelBase and awaits its
 * asynchronous OnAppearing or OnDisappearing. Handlers are wired in OnAttachedTo and unwired in
 * OnDetachingFrom. When the binding context is not a PageModelBase, the events do nothing.
 */
using System;
using DalleVik.Portable.Behaviors;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Behaviors
{
    public class NavigablePageBehavior : BehaviorBase<Page>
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

        /// <summary>
        /// This is async void because it is an event handler. The try block stops an exception from
        /// the page model's task from being rethrown on the UI context.
        /// </summary>
        async void OnAppearing(object sender, EventArgs e)
        {
            // BindingContext is read each time the event fires, so a context replaced after attach
            // is the one called.
            if (AssociatedObject?.BindingContext is PageModelBase model)
            {
                try
                {
                    await model.OnAppearing();
                }
                catch
                {
                    // lets ignore anything that is thrown
                }
            }
        }

        async void OnDisappearing(object sender, EventArgs e)
        {
            if (AssociatedObject?.BindingContext is PageModelBase model)
            {
                try
                {
                    await model.OnDisappearing();
                }
                catch
                {
                    // lets ignore anything that is thrown
                }
            }
        }
    }
}
