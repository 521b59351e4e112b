/*
 * Pins a view to one corner of its parent by setting its margin and, unless it is a badge
 * container, its vertical and horizontal layout options. On attach it records the view's margin
 * and layout options and then applies the current position. Changing Position or Offset reapplies
 * the layout through the property-changed callbacks. Detaching puts the recorded values back.
 * Offset is coerced to a non-negative number and negated for a plain badge, which gives it a
 * negative margin that pushes it past the corner edges.
 */
using System;
using DalleVik.Portable.Controls.Common;
using Xamarin.Forms;

namespace DalleVik.Portable.Behaviors
{
    public class BadgePositionBehavior : BehaviorBase<View>
    {
        /// <summary>
        /// Every change calls TryApply, which does nothing before attach, so a value set in XAML
        /// simply waits for OnAttachedTo to apply it.
        /// </summary>
        public static BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(BadgePositionEnum), typeof(BadgePositionBehavior), BadgePositionEnum.TopRight, BindingMode.OneWay, null, (bindable, _, __) => ((BadgePositionBehavior)bindable).TryApply());
        /// <summary>
        /// Defaults to 5; CoerceOffset stores the absolute value, so -5 is kept as 5 and TryApply
        /// alone decides the sign.
        /// </summary>
        public static BindableProperty OffsetProperty = BindableProperty.Create(nameof(Offset), typeof(double), typeof(BadgePositionBehavior), 5d, BindingMode.OneWay, null, (bindable, _, __) => ((BadgePositionBehavior)bindable).TryApply(), coerceValue: CoerceOffset);

        /// <summary>
        /// Filled in OnAttachedTo and read back in OnDetachingFrom; they are null until the first
        /// attach, so detaching without one restores nothing.
        /// </summary>
        Thickness? originalMargin;
        LayoutOptions? originalVerticalOptions;
        LayoutOptions? originalHorizontalOptions;

        public BadgePositionEnum Position
        {
            get => (BadgePositionEnum)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public double Offset
        {
            get => (double)GetValue(OffsetProperty);
            set => SetValue(OffsetProperty, value);
        }

        /// <summary>
        /// Set to true to allow positioning an entire container that has a badge within it.
        /// The Offset setting is also reversed. So instead of providing a (-) negative value
        /// like setting in the left corner, set the Offset to (+) positive.
        /// </summary>
        public bool IsBadgeContainer { get; set; }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);

            // Captured before TryApply overwrites these properties, so detaching can return the
            // view to its own layout.
            originalMargin = bindable.Margin;
            originalVerticalOptions = bindable.VerticalOptions;
            originalHorizontalOptions = bindable.HorizontalOptions;

            TryApply();
        }

        protected override void OnDetachingFrom(View bindable)
        {
            if (originalMargin.HasValue)
                bindable.Margin = originalMargin.Value;

            if (originalVerticalOptions.HasValue)
                bindable.VerticalOptions = originalVerticalOptions.Value;

            if (originalHorizontalOptions.HasValue)
                bindable.HorizontalOptions = originalHorizontalOptions.Value;

            base.OnDetachingFrom(bindable);

        }

        void TryApply()
        {
            // Property callbacks can fire before attach or after detach, when BehaviorBase has
            // reset AssociatedObject to null.
            if (AssociatedObject is null)
                return;

            // Example: with Offset 5 and TopRight, a badge gets Thickness(0, -5, -5, 0) and a
            // container gets (0, 5, 5, 0). IsBadgeContainer is read only here and has no change
            // callback, so changing it after attach only takes effect on the next Position or
            // Offset change.
            double offset = IsBadgeContainer ? Offset : -Offset;

            switch (Position)
            {
                case BadgePositionEnum.TopRight:
                    AssociatedObject.Margin = new Thickness(0, offset, offset, 0);
                    break;
                case BadgePositionEnum.TopLeft:
                    AssociatedObject.Margin = new Thickness(offset, offset, 0, 0);
                    break;
                case BadgePositionEnum.BottomRight:
                    AssociatedObject.Margin = new Thickness(0, 0, offset, offset);
                    break;
                case BadgePositionEnum.BottomLeft:
                    AssociatedObject.Margin = new Thickness(offset, 0, 0, offset);
                    break;
                default:
                    throw new NotSupportedException("Unknown Badge Position");
            }

            // A container keeps its own layout options; only a plain badge is aligned to the
            // corner with Start or End.
            if (!IsBadgeContainer)
            {
                switch (Position)
                {
                    case BadgePositionEnum.TopRight:
                        AssociatedObject.VerticalOptions = LayoutOptions.Start;
                        AssociatedObject.HorizontalOptions = LayoutOptions.End;
                        break;
                    case BadgePositionEnum.TopLeft:
                        AssociatedObject.VerticalOptions = LayoutOptions.Start;
                        AssociatedObject.HorizontalOptions = LayoutOptions.Start;
                        break;
                    case BadgePositionEnum.BottomRight:
                        AssociatedObject.VerticalOptions = LayoutOptions.End;
                        AssociatedObject.HorizontalOptions = LayoutOptions.End;
                        break;
                    case BadgePositionEnum.BottomLeft:
                        AssociatedObject.VerticalOptions = LayoutOptions.End;
                        AssociatedObject.HorizontalOptions = LayoutOptions.Start;
                        break;
                    default:
                        throw new NotSupportedException("Unknown Badge Position");
                }
            }
        }

        /// <summary>
        /// A double such as -3 becomes 3; any value that is not a double falls back to the default
        /// of 5.
        /// </summary>
        private static object CoerceOffset(BindableObject bindable, object value)
        {
            if (value is double d)
                return Math.Abs(d);

            return OffsetProperty.DefaultValue;
        }
    }
}
