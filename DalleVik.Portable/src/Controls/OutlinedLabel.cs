/*
 * A Label that exposes an outline color and width as bindable properties, so styles and bindings
 * can set them like any other label property. Every value passes through a coerce callback before
 * being stored, so readers of OutlineColor never get Color.Default and readers of OutlineWidth
 * never get a negative width.
 */
using Xamarin.Forms;


namespace DalleVik.Portable.Controls
{
    public class OutlinedLabel : Label
    {
        /// <summary>
        /// Defaults to white and binds two-way by default.
        /// </summary>
        public static readonly BindableProperty OutlineColorProperty =
            BindableProperty.Create("OutlineColor", typeof(Color), typeof(OutlinedLabel), 
                defaultValue: Color.White, defaultBindingMode: BindingMode.TwoWay, propertyChanged: null, 
                coerceValue: CoerceOutlineColor, 
                validateValue: null, defaultValueCreator: null);

        /// <summary>
        /// Defaults to a width of 1 and binds two-way by default.
        /// </summary>
        public static readonly BindableProperty OutlineWidthProperty =
            BindableProperty.Create("OutlineWidth", typeof(float), typeof(OutlinedLabel),
                defaultValue: 1f, defaultBindingMode: BindingMode.TwoWay, propertyChanged: null,
                coerceValue: CoerceOutlineWidth, 
                validateValue: null, defaultValueCreator: null);

        public Color OutlineColor 
        { 
            get
            {
                return (Color) GetValue(OutlineColorProperty);
            }
            set
            {
                // Comparing with the stored, already coerced value skips the write when nothing
                // would change.
                if (OutlineColor == value)
                    return;

                SetValue(OutlineColorProperty, value);
                OnPropertyChanged("OutlineColor");
            }
        }

        public float OutlineWidth
        {
            get
            {
                return (float)GetValue(OutlineWidthProperty);
            }
            set
            {
                if (OutlineWidth == value)
                    return;

                SetValue(OutlineWidthProperty, value);
                OnPropertyChanged("OutlineWidth");
            }
        }

        private static object CoerceOutlineColor(BindableObject bindable, object value)
        {
            // Color.Default means unset, so it falls back to white, the same as the default.
            if (value is Color && (Color)value == Color.Default)
                return Color.White;
            else
                return value;
        }

        private static object CoerceOutlineWidth(BindableObject bindable, object value)
        {
            // Negative widths clamp to zero, so -2f is stored as 0f; zero and positive widths pass
            // through unchanged.
            if (value is float && (float)value < 0)
                return 0f;
            else
                return value;
        }
    }
}
