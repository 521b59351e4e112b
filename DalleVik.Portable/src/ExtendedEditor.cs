/*
 * Extends the editor with four bindable settings: border color, border width, corner radius and a
 * focus-end-text flag. The class itself never reads them; it only holds them, with defaults of
 * Color.Default, zero, zero and false, for other code to read. Every setter compares the new value
 * with the current one first and, only when they differ, stores it and raises a change
 * notification.
 */
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class ExtendedEditor : Editor
    {
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(propertyName: nameof(BorderColor),
                                    returnType: typeof(Color),
                                    declaringType: typeof(ExtendedEditor),
                                    defaultValue: Color.Default);

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set
            {
                // SetValue already raises PropertyChanged for this name, so listeners receive two
                // notifications for each real change: one from SetValue and one from the call
                // below.
                if (BorderColor == value)
                {
                    return;
                }
                SetValue(BorderColorProperty, value);
                OnPropertyChanged(nameof(BorderColor));
            }
        }

        /// <summary>
        /// Width is declared as an int, so fractional widths cannot be stored, and the default of
        /// zero is written as an int to match that return type.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(propertyName: nameof(BorderWidth),
                                    returnType: typeof(int),
                                    declaringType: typeof(ExtendedEditor),
                                    defaultValue: 0);

        public int BorderWidth
        {
            get => (int)GetValue(BorderWidthProperty);
            set
            {
                if (BorderWidth == value)
                {
                    return;
                }
                SetValue(BorderWidthProperty, value);
                OnPropertyChanged(nameof(BorderWidth));
            }
        }


        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(propertyName: nameof(CornerRadius),
                                    returnType: typeof(int),
                                    declaringType: typeof(ExtendedEditor),
                                    defaultValue: 0);

        public int CornerRadius
        {
            get => (int)GetValue(CornerRadiusProperty);
            set
            {
                if (CornerRadius == value)
                {
                    return;
                }
                SetValue(CornerRadiusProperty, value);
                OnPropertyChanged(nameof(CornerRadius));
            }
        }

        /// <summary>
        /// Defaults to false, and, like the other settings here, a binding or style must use the
        /// exact registered name FocusEndText to reach it.
        /// </summary>
        public static readonly BindableProperty FocusEndTextProperty =
            BindableProperty.Create(propertyName: nameof(FocusEndText),
                                    returnType: typeof(bool),
                                    declaringType: typeof(ExtendedEditor),
                                    defaultValue: false);

        public bool FocusEndText
        {
            get => (bool)GetValue(FocusEndTextProperty);
            set
            {
                if (FocusEndText == value)
                {
                    return;
                }
                SetValue(FocusEndTextProperty, value);
                OnPropertyChanged(nameof(FocusEndText));
            }
        }

    }
}
