/*
 * Scrolls a ScrollView so that a chosen child of the attached layout comes into view, with
 * ScrollOffset units of space before it. Attaching and every bindable property change call
 * ResetScroll. ResetScroll acts only while attached and while Reset is true, and after a scroll
 * attempt it sets Reset back to false. Because Reset binds two-way, the source sees the request as
 * consumed, and setting Reset to true again triggers the next scroll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace DalleVik.Portable.Behaviors
{
    public class LayoutScrollToItemBehavior : BehaviorBase<Layout<View>>
    {
        /// <summary>
        /// Set in OnAttachedTo and cleared in OnDetachingFrom, so ResetScroll ignores property
        /// changes raised before attach or after detach.
        /// </summary>
        bool isAttached;
        public static BindableProperty ScrollViewProperty = BindableProperty.Create(nameof(ScrollView), typeof(ScrollView), typeof(LayoutScrollToItemBehavior), null, BindingMode.OneWay, null,
            new BindableProperty.BindingPropertyChangedDelegate((bindable, _, __) => { ((LayoutScrollToItemBehavior)bindable).ResetScroll(); }));

        public ScrollView ScrollView
        {
            get { return (ScrollView)GetValue(ScrollViewProperty); }
            set { SetValue(ScrollViewProperty, value); }
        }

        public static BindableProperty TargetItemProperty = BindableProperty.Create(nameof(TargetItem), typeof(object), typeof(LayoutScrollToItemBehavior), null, BindingMode.OneWay, null,
            new BindableProperty.BindingPropertyChangedDelegate((bindable, _, __) => ((LayoutScrollToItemBehavior)bindable).ResetScroll()));

        public object TargetItem
        {
            get { return GetValue(TargetItemProperty); }
            set { SetValue(TargetItemProperty, value); }
        }

        public static BindableProperty ResetProperty = BindableProperty.Create(nameof(Reset), typeof(bool), typeof(LayoutScrollToItemBehavior), false, BindingMode.TwoWay, null,
            new BindableProperty.BindingPropertyChangedDelegate((bindable, _, __) => ((LayoutScrollToItemBehavior)bindable).ResetScroll()));

        public bool Reset
        {
            get { return (bool)GetValue(ResetProperty); }
            set { SetValue(ResetProperty, value); }
        }


        /// <summary>
        /// Coercion stores the absolute value, so an offset of -20 becomes 20 and always moves the
        /// scroll position back from the target. The default is 15.
        /// </summary>
        public static BindableProperty ScrollOffsetProperty = BindableProperty.Create(nameof(ScrollOffset), typeof(double), typeof(LayoutScrollToItemBehavior), 15d, BindingMode.OneWay, null,
            new BindableProperty.BindingPropertyChangedDelegate((bindable, _, __) => ((LayoutScrollToItemBehavior)bindable).ResetScroll()),
            coerceValue: new BindableProperty.CoerceValueDelegate((bindable, value) => Math.Abs((double)value)));

        public double ScrollOffset
        {
            get { return (double)GetValue(ScrollOffsetProperty); }
            set { SetValue(ScrollOffsetProperty, value); }
        }


        protected override void OnAttachedTo(Layout<View> bindable)
        {
            base.OnAttachedTo(bindable);
            isAttached = true;
            ResetScroll();
        }

        protected override void OnDetachingFrom(Layout<View> bindable)
        {
            base.OnDetachingFrom(bindable);
            isAttached = false;
        }


        async void ResetScroll()
        {
            // Every input must be present. A change to any one property reruns this check, so the
            // scroll fires once the last required value arrives.
            if (!isAttached || !Reset || ScrollView is null || TargetItem is null || AssociatedObject is null)
                return;

            View targetView = null;
            // A snapshot of Children is searched. The first child that is TargetItem itself, or
            // whose BindingContext is TargetItem, wins, so items of a bound list can be targeted
            // by their data object.
            foreach (var view in AssociatedObject.Children?.ToList() ?? new List<View>())
            {
                if (view == TargetItem || view.BindingContext == TargetItem)
                {
                    targetView = view;
                    break;
                }
            }

            if (targetView is not null)
            {
                try
                {
                    double newX = targetView.X;
                    double newY = targetView.Y;

                    switch (ScrollView.Orientation)
                    {
                        case ScrollOrientation.Vertical:
                            // Example: a child at Y 100 with offset 15 scrolls to 85. A child at Y
                            // 10 gives -5, which is clamped to 0. The upper bound keeps the
                            // position from passing the child itself.
                            newY = Math.Clamp(newY - ScrollOffset, 0, newY);
                            break;
                        case ScrollOrientation.Horizontal:
                            newX = Math.Clamp(newX - ScrollOffset, 0, newX);
                            break;
                        case ScrollOrientation.Both:
                            newX = Math.Clamp(newX - ScrollOffset, 0, newX);
                            newY = Math.Clamp(newY - ScrollOffset, 0, newY);
                            break;
                    }

                    // Any exception from the scroll is swallowed, and Reset is cleared afterwards
                    // whether or not the scroll succeeded.
                    await ScrollView.ScrollToAsync(newX, newY, true);
                }
                catch
                {
                }

                // This assignment re-enters ResetScroll through the property callback, which
                // returns at once because Reset is now false.
                Reset = false;
            }
        }
    }
}
