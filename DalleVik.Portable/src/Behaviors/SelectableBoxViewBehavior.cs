/*
 * Shows a BoxView as selected or unselected by animating its scale and opacity. The behavior keeps
 * the attached BoxView in a field. Attaching, and each change of the bindable IsSelected property,
 * call ApplyStyle, which scales and fades the box over 250 milliseconds. Selected means full size
 * and fully visible; unselected shrinks to DefaultScale and fades to transparent.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Behaviors
{
    public class SelectableBoxViewBehavior : BehaviorBase<BoxView>
    {
        /// <summary>
        /// Null outside the attached period, which makes ApplyStyle do nothing.
        /// </summary>
        protected BoxView control;

        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create(propertyName: "IsSelected",
                                         returnType: typeof(bool),
                                         declaringType: typeof(SelectableBoxViewBehavior),
                                         defaultValue: false,
                                         defaultBindingMode: BindingMode.OneWay,
                                         validateValue: null,
                                         propertyChanged: IsSelectedChangedHandler);

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public static readonly BindableProperty DefaultScaleProperty =
            BindableProperty.Create(propertyName: "DefaultScale",
                                     returnType: typeof(double),
                                     declaringType: typeof(SelectableBoxViewBehavior),
                                     defaultValue: 0.8,
                                     defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Read only inside ApplyStyle, so changing it alone does not re-animate until IsSelected
        /// changes or the behavior is attached again.
        /// </summary>
        public double DefaultScale
        {
            get { return (double)GetValue(DefaultScaleProperty); }
            set { SetValue(DefaultScaleProperty, value); }
        }

        /// <summary>
        /// Base OnAttachedTo is not called here; the BoxView is tracked through the control field
        /// instead.
        /// </summary>
        protected override void OnAttachedTo(BoxView bindable)
        {
            this.control = bindable;
            ApplyStyle(IsSelected);
        }

        protected override void OnDetachingFrom(BoxView bindable)
        {
            this.control = null;
        }

        protected static void IsSelectedChangedHandler(BindableObject bindable, object oldValue, object newValue)
        {
            // The handler is static, so the behavior instance is recovered from the bindable
            // argument.
            var behavior = bindable as SelectableBoxViewBehavior;
            if (behavior != null)
            {
                var isActive = (bool)newValue;
                behavior.ApplyStyle(isActive);
            }
        }

        protected void ApplyStyle(bool isSelected)
        {
            if (this.control == null)
                return;

            // With the default scale, unselected animates to 0.8 scale and 0 opacity, and selected
            // animates to 1 and 1. Both animations start together and are not awaited.
            var scale = isSelected ? 1 : DefaultScale;
            var opacity = isSelected ? 1 : 0;
            this.control.ScaleTo(scale, 250, Easing.CubicInOut);
            this.control.FadeTo(opacity, 250);
        }
    }
}
