/*
 * Lets a CachedImage be reloaded by setting the attached IsReloading property to true. Any change
 * of that property makes sure exactly one RefreshCachedImageBehavior sits on the image. That
 * behavior, on attach and on each later change, reloads the image and sets IsReloading back to
 * false. The flag thus works as a one-shot trigger that two-way bindings see return to false.
 */
using System;
using System.Linq;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace DalleVik.Portable.Behaviors
{
    public class RefreshCachedImageBehavior : BehaviorBase<CachedImage>
    {
        /// <summary>
        /// Setting this attached property is all a page needs, because the change callback creates
        /// the behavior on demand and none has to be declared in markup.
        /// </summary>
        public static BindableProperty IsReloadingProperty =
            BindableProperty.CreateAttached(
                "IsReloading",
                typeof(bool),
                typeof(RefreshCachedImageBehavior),
                false,
                BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    TryGenerateBehavior(bindable as CachedImage);
                }
            );

        public static bool GetIsReloading(BindableObject bindable)
        {
            return (bool)bindable.GetValue(IsReloadingProperty);
        }

        public static void SetIsReloading(BindableObject bindable, bool value)
        {
            bindable.SetValue(IsReloadingProperty, value);
        }

        protected override void OnAttachedTo(CachedImage bindable)
        {
            base.OnAttachedTo(bindable);
            // Reload here handles a true value set before this behavior existed, which is the case
            // when the property callback has just added it.
            Reload();
            AssociatedObject.PropertyChanged += AssociatedObject_PropertyChanged;
        }

        protected override void OnDetachingFrom(CachedImage bindable)
        {
            base.OnDetachingFrom(bindable);
            AssociatedObject.PropertyChanged -= AssociatedObject_PropertyChanged;
        }

        void AssociatedObject_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == IsReloadingProperty.PropertyName)
            {
                Reload();
            }
        }

        void Reload()
        {
            if (AssociatedObject == null)
                return;

            if (GetIsReloading(AssociatedObject))
            {
                // The flag is cleared before the reload, so the property change this raises finds
                // false and does not reload again. The same change also re-enters
                // TryGenerateBehavior, which finds the single instance and does nothing.
                SetIsReloading(AssociatedObject, false);
                AssociatedObject?.ReloadImage();
            }
        }

        static void TryGenerateBehavior(CachedImage cachedImage)
        {
            if (cachedImage == null)
                return;

            #region Remove Duplicates

            // Get already subscribed behaviors to PropertyChanged
            var subscribedBehaviors = cachedImage.Behaviors.OfType<RefreshCachedImageBehavior>().ToList();

            // With no instance present, one is added. With more than one, the first is kept and
            // the rest are removed, so a single handler reacts to IsReloading. With exactly one,
            // nothing changes.
            if (subscribedBehaviors.Count == 0)
            {
                cachedImage.Behaviors.Add(new RefreshCachedImageBehavior());
            }
            else if (subscribedBehaviors.Count > 1)
            {
                // Remove old duplicates
                var duplicatedBehaviors = subscribedBehaviors.Skip(1).ToList();

                foreach (var itemBehavior in duplicatedBehaviors)
                {
                    if (cachedImage.Behaviors.Contains(itemBehavior))
                    {
                        cachedImage.Behaviors.Remove(itemBehavior);
                    }
                }
            }

            #endregion
        }
    }
}
