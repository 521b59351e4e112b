/*
 * Keeps a horizontal text alignment as an attached property on a view, and its first change
 * attaches a routing effect found by ID.
 */
using System.Linq;
using Xamarin.Forms;

namespace DalleVik.Portable.Effects
{
    public class TextAlignmentEffect : RoutingEffect
    {
        public const string EffectName = nameof(TextAlignmentEffect);

        /// <summary>
        /// EffectName builds the ID, so it is RideCommand.TextAlignmentEffect; renaming the class
        /// changes it.
        /// </summary>
        public TextAlignmentEffect() : base("RideCommand." + EffectName)
        {
        }

        public static readonly BindableProperty HorizontalTextAlignmentProperty =
            BindableProperty.CreateAttached("HorizontalTextAlignment", typeof(TextAlignment), typeof(TextAlignmentEffect), TextAlignment.Start, propertyChanged: OnAlignmentChanged);

        public static TextAlignment GetHorizontalTextAlignment(BindableObject view) => (TextAlignment)view.GetValue(HorizontalTextAlignmentProperty);

        public static void SetHorizontalTextAlignment(BindableObject view, TextAlignment value) => view.SetValue(HorizontalTextAlignmentProperty, value);

        private static void OnAlignmentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // One effect per view. Setting the default Start on a fresh view fires no change.
            if (bindable is View view && !view.Effects.OfType<TextAlignmentEffect>().Any())
                view.Effects.Add(new TextAlignmentEffect());
        }
    }
}
