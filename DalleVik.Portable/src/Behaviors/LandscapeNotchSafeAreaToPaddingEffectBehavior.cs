/*
 * Tells SafeAreaToPaddingEffect which horizontal safe-area insets to apply to the attached
 * element, based on the main display's orientation and rotation. The insets are set on attach and
 * recomputed on every MainDisplayInfoChanged. Detaching unsubscribes and sets them back to None.
 */
using DalleVik.Portable.Effects;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DalleVik.Portable.Behaviors
{
    public class LandscapeNotchSafeAreaToPaddingEffectBehavior : BehaviorBase<VisualElement>
    {
        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);

            // Applies the current display state right away rather than waiting for a change event.
            SetSafeAreaInsetEffect(AssociatedObject, DeviceDisplay.MainDisplayInfo);
            DeviceDisplay.MainDisplayInfoChanged += DeviceDisplay_MainDisplayInfoChanged;
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            base.OnDetachingFrom(bindable);

            DeviceDisplay.MainDisplayInfoChanged -= DeviceDisplay_MainDisplayInfoChanged;
            // Leaves the element with no extra insets once detached.
            SafeAreaToPaddingEffect.SetInsets(bindable, SafeAreaInsets.None);
        }

        private void DeviceDisplay_MainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            if (AssociatedObject == null)
            {
                return;
            }

            SetSafeAreaInsetEffect(AssociatedObject, e.DisplayInfo);
        }

        private static void SetSafeAreaInsetEffect(VisualElement visualElement, DisplayInfo displayInfo)
        {
            if (visualElement == null)
            {
                return;
            }

            var additionalInsets = SafeAreaInsets.None;
            // Any orientation other than Landscape keeps None.
            if (displayInfo.Orientation == DisplayOrientation.Landscape)
            {
                // Rotation90 picks Left and Rotation270 picks Right. Any other rotation reported
                // with landscape orientation, such as 0, gets Horizontal.
                switch (displayInfo.Rotation)
                {
                    case DisplayRotation.Rotation90:
                        additionalInsets = SafeAreaInsets.Left;
                        break;
                    case DisplayRotation.Rotation270:
                        additionalInsets = SafeAreaInsets.Right;
                        break;
                    default:
                        additionalInsets = SafeAreaInsets.Horizontal;
                        break;
                }
            }

            SafeAreaToPaddingEffect.SetInsets(
                visualElement,
                additionalInsets);
        }
    }
}
