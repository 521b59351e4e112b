/*
 * Adds RemoveMarginOnNotchSideEffect to a view while the main display is in landscape and removes
 * it otherwise. On attach it applies the current orientation and subscribes to the static
 * DeviceDisplay.MainDisplayInfoChanged event, so each display change re-evaluates. Detaching
 * unsubscribes and removes the effect.
 */
using System.Linq;
using DalleVik.Portable.Behaviors;
using DalleVik.Portable.Effects;
using DalleVik.Portable.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DalleVik.Portable.Behaviors
{
    public class LandscapeRemoveMarginOnNotchSideEffectBehavior : BehaviorBase<View>
    {
        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);

            // The attach path continues only when the view's Behaviors already holds an instance
            // of this type.
            var existingBehavior = bindable.Behaviors.FirstOrDefault(b => b is LandscapeRemoveMarginOnNotchSideEffectBehavior);

            if (existingBehavior != null)
            {
                AddEffectOnLandscape(DeviceDisplay.MainDisplayInfo);
                DeviceDisplay.MainDisplayInfoChanged += DeviceDisplay_MainDisplayInfoChanged;
            }
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // The static event is unsubscribed first; otherwise it would keep this behavior
            // reachable and still firing after detach.
            DeviceDisplay.MainDisplayInfoChanged -= DeviceDisplay_MainDisplayInfoChanged;
            AssociatedObject.RemoveEffect<RemoveMarginOnNotchSideEffect>();
            base.OnDetachingFrom(bindable);
        }

        void DeviceDisplay_MainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            if (AssociatedObject == null)
                return;

            AddEffectOnLandscape(e.DisplayInfo);
        }

        void AddEffectOnLandscape(DisplayInfo displayInfo)
        {
            if (AssociatedObject == null)
                return;

            // The effect is cleared before the orientation check, so a change to any non-landscape
            // orientation ends with it removed and a landscape change adds it back afresh.
            AssociatedObject.RemoveEffect<RemoveMarginOnNotchSideEffect>();

            if (displayInfo.Orientation == DisplayOrientation.Landscape)
                AssociatedObject.AddEffect<RemoveMarginOnNotchSideEffect>();
        }
    }
}
