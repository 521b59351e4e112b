/*
 * Base for behaviors on a MultiPage. It hooks the subclass's OnCurrentPageChanged to
 * CurrentPageChanged when attached and unhooks it when detached.
 */
using System;
using Xamarin.Forms;

namespace DalleVik.Portable.Behaviors
{
    public abstract class BaseMultiPageCurrentPageChangedBehavior<TPage> : BehaviorBase<MultiPage<TPage>>
        where TPage : Page
    {
        /// <summary>
        /// Called on each page switch, with the multi-page as sender.
        /// </summary>
        protected abstract void OnCurrentPageChanged(object sender, EventArgs e);

        protected override void OnAttachedTo(MultiPage<TPage> bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.CurrentPageChanged += OnCurrentPageChanged;
        }

        protected override void OnDetachingFrom(MultiPage<TPage> bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.CurrentPageChanged -= OnCurrentPageChanged;
        }
    }
}
