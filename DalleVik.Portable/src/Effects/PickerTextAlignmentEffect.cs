/*
 * Routes to a platform effect and adds a HorizontalTextAlignment attached property, defaulting to
 * Start, whose changes rebuild that effect on the element.
 */
using System.Linq;

using Xamarin.Forms;

namespace DalleVik.Portable.Effects
{
    public class PickerTextAlignmentEffect : RoutingEffect
    {
        public PickerTextAlignmentEffect() : base("RideCommand.PickerTextAlignmentEffect")
        {
        }

        public static readonly BindableProperty HorizontalTextAlignmentProperty =
                BindableProperty.CreateAttached("HorizontalTextAlignment",
                typeof(TextAlignment),
                typeof(PickerTextAlignmentEffect),
                TextAlignment.Start, propertyChanged: OnAlignmentChanged);

        public static TextAlignment GetHorizontalTextAlignment(BindableObject view)
        {
            return (TextAlignment)view.GetValue(HorizontalTextAlignmentProperty);
        }

        public static void SetHorizontalTextAlignment(BindableObject view, TextAlignment value)
        {
            view.SetValue(HorizontalTextAlignmentProperty, value);
        }

        /// <summary>
        /// Removes the first existing PickerTextAlignmentEffect, then adds a fresh one, so this
        /// path leaves one instance after each change. Example: setting Center on a new picker
        /// removes nothing and adds one effect; setting End later swaps it for a new instance.
        /// Non-VisualElement bindables are ignored.
        /// </summary>
        static void OnAlignmentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is VisualElement view)
            {
                var effectToRemove = view.Effects.FirstOrDefault(x => x is PickerTextAlignmentEffect);
                if (effectToRemove != null)
                {
                    view.Effects.Remove(effectToRemove);
                }

                if (newValue is TextAlignment)
                {
                    view.Effects.Add(new PickerTextAlignmentEffect());
                }
            }
        }
    }
}
