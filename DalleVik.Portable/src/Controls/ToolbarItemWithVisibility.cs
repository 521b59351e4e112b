/*
 * Toolbar item with an IsVisible property, which works by adding the item to, or removing it from,
 * its parent page's ToolbarItems. Visibility is applied whenever IsVisible changes and again when
 * the parent is set. While the parent is not a Page, nothing happens. The collection change is
 * queued through IThreadInvocationHelper.BeginInvoke, which is resolved from AppIoC on first use.
 */
using System;
using DalleVik.Portable.Extensions;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class ToolbarItemWithVisibility : ToolbarItem
    {
        private IThreadInvocationHelper threadHelper = null;

        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(ToolbarItemWithVisibility), true,  BindingMode.OneWay, null, propertyChanged: (bindable, oldvalue, newvalue) => (bindable as ToolbarItemWithVisibility)?.OnIsVisibleChanged((bool)newvalue));


        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set
            {
                if (IsVisible == value)
                    return;
                SetValue(IsVisibleProperty, value);
                OnPropertyChanged();
            }
        }

        public Page ParentPage => Parent as Page;

        /// <summary>
        /// The current value is reapplied on attach, so an item declared hidden is taken back out
        /// of the page it joins.
        /// </summary>
        protected override void OnParentSet()
        {
            OnIsVisibleChanged(IsVisible);
            base.OnParentSet();
        }

        void OnIsVisibleChanged(bool newValue)
        {
            bool newVisible = newValue;

            if (ParentPage == null)
                return;

            // Just make it a local variable in case the collection changes while we're not on the main thread
            var items = ParentPage.ToolbarItems;

            // If this toolbar item isn't already in the UI, add it now (if we're supposed to)
            if (threadHelper == null)
            {
                threadHelper = AppIoC.Resolve<IThreadInvocationHelper>();
            }
            // The queued action checks Contains itself, so repeated calls for the same value add
            // or remove the item at most once.
            threadHelper.BeginInvoke(() =>
            {
                if (newVisible && !items.Contains(this))
                {
                    items.Add(this);
                }
                if (!newVisible && items.Contains(this))
                {
                    items.Remove(this);
                }

            });
        }
    }
}
