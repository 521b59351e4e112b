/*
 * Backs a XAML step view with bindable properties for its labels, font sizes and colors, plus
 * three state flags: complete, active and error. Each CLR property wraps GetValue and SetValue. It
 * skips a write of an equal value and otherwise raises a change notification under its own name.
 * Changes to IsActive or IsError, from a binding or from code, go through their propertyChanged
 * callbacks. These recompute DisplayErrorIndicator as IsError && IsActive. ActiveBackgroundColor
 * starts transparent and falls back to the primary app color when a non-Color value arrives.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    public partial class PoPStepControl
    {
        /// <summary>
        /// None of the text, font size and color properties from here down to ErrorTextProperty
        /// passes a default value or a change callback, so setting them has no side effects in this
        /// class beyond the notification.
        /// </summary>
        public static readonly BindableProperty StepDisplayTextProperty =
           BindableProperty.Create(nameof(StepDisplayText), typeof(string), typeof(PoPStepControl));

        public static readonly BindableProperty ActivityIndicatorTextProperty =
           BindableProperty.Create(nameof(ActivityIndicatorText), typeof(string), typeof(PoPStepControl));

        public static readonly BindableProperty ActivityIndicatorAdditionalTextProperty =
           BindableProperty.Create(nameof(ActivityIndicatorAdditionalText), typeof(string), typeof(PoPStepControl));

        public static readonly BindableProperty ActivityIndicatorTextFontSizeProperty =
           BindableProperty.Create(nameof(ActivityIndicatorTextFontSize), typeof(double), typeof(PoPStepControl));

        public static readonly BindableProperty ActivityIndicatorTextColorProperty =
           BindableProperty.Create(nameof(ActivityIndicatorTextColor), typeof(Color), typeof(PoPStepControl));

        public static readonly BindableProperty ActivityIndicatorAdditionalTextFontSizeProperty =
           BindableProperty.Create(nameof(ActivityIndicatorAdditionalTextFontSize), typeof(double), typeof(PoPStepControl));

        public static readonly BindableProperty ActivityIndicatorAdditionalTextColorProperty =
          BindableProperty.Create(nameof(ActivityIndicatorAdditionalTextColor), typeof(Color), typeof(PoPStepControl));

        public static readonly BindableProperty StepNumberTextProperty =
           BindableProperty.Create(nameof(StepNumberText), typeof(string), typeof(PoPStepControl));

        public static readonly BindableProperty ErrorTextProperty =
           BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(PoPStepControl));

        /// <summary>
        /// IsComplete, IsActive and IsError bind two-way by default, so a value changed inside the
        /// control flows back to the bound source. Their callbacks run only after the new value is
        /// stored and only when it differs from the old one.
        /// </summary>
        public static readonly BindableProperty IsCompleteProperty =
           BindableProperty.Create(nameof(IsComplete), typeof(bool), typeof(PoPStepControl), propertyChanged: (bindable, oldValue, newValue) => ((PoPStepControl)bindable).UpdateComplete(bindable, newValue), defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty IsActiveProperty =
           BindableProperty.Create(nameof(IsActive), typeof(bool), typeof(PoPStepControl), propertyChanged: (bindable, oldValue, newValue) => ((PoPStepControl)bindable).UpdateActive(bindable, newValue), defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty IsErrorProperty =
           BindableProperty.Create(nameof(IsError), typeof(bool), typeof(PoPStepControl), propertyChanged: (bindable, oldValue, newValue) => ((PoPStepControl)bindable).UpdateError(bindable, newValue), defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// This has no callback and binds one-way by default. It changes when UpdateError or
        /// UpdateActive runs or when a caller sets it directly.
        /// </summary>
        public static readonly BindableProperty DisplayErrorIndicatorProperty =
           BindableProperty.Create(nameof(DisplayErrorIndicator), typeof(bool), typeof(PoPStepControl));

        /// <summary>
        /// Starts as transparent. The callback fires only on a change, so the fallback in the
        /// handler below never applies to this default.
        /// </summary>
        public static readonly BindableProperty ActiveBackgroundColorProperty =
            BindableProperty.Create(
                nameof(ActiveBackgroundColor),
                typeof(Color),
                typeof(PoPStepControl),
                defaultValue: ColorPalette.Transparent,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: Handle_OnActiveBackgroundColorPropertyChanged);
        
        /// <summary>
        /// Writing color back to the property does nothing, because the value is already stored and
        /// the setter's equality check returns at once. Any value that is not a Color is replaced
        /// with the primary app color. That re-enters this handler once with a Color and then
        /// stops.
        /// </summary>
        private static void Handle_OnActiveBackgroundColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue is Color color)
            {
                var controlBindable = (PoPStepControl) bindable;
                controlBindable.ActiveBackgroundColor = color;
            }
            else
            {
                var controlBindable = (PoPStepControl) bindable;
                controlBindable.ActiveBackgroundColor = ColorPalette.PrimaryAppColor;
            }
        }

        /// <summary>
        /// Every wrapper below has the same shape. The equality guard keeps the Update callbacks,
        /// which assign the value they were just given, from looping. OnPropertyChanged() with no
        /// argument takes the property's name from the calling setter.
        /// </summary>
        public string StepDisplayText
        {
            get => (string)GetValue(StepDisplayTextProperty);
            set
            {
                if (StepDisplayText == value)
                    return;

                SetValue(StepDisplayTextProperty, value);
                OnPropertyChanged();
            }
        }

        public string ActivityIndicatorText
        {
            get => (string)GetValue(ActivityIndicatorTextProperty);
            set
            {
                if (ActivityIndicatorText == value)
                    return;

                SetValue(ActivityIndicatorTextProperty, value);
                OnPropertyChanged();
            }
        }

        public string ActivityIndicatorAdditionalText
        {
            get => (string)GetValue(ActivityIndicatorAdditionalTextProperty);
            set
            {
                if (ActivityIndicatorAdditionalText == value)
                    return;

                SetValue(ActivityIndicatorAdditionalTextProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Compared with exact double equality: setting 12.0 twice skips the second write, but any
        /// tiny difference is written.
        /// </summary>
        public double ActivityIndicatorTextFontSize
        {
            get => (double)GetValue(ActivityIndicatorTextFontSizeProperty);
            set
            {
                if (ActivityIndicatorTextFontSize == value)
                    return;

                SetValue(ActivityIndicatorTextFontSizeProperty, value);
                OnPropertyChanged();
            }
        }

        public Color ActivityIndicatorTextColor
        {
            get => (Color)GetValue(ActivityIndicatorTextColorProperty);
            set
            {
                if (ActivityIndicatorTextColor == value)
                    return;

                SetValue(ActivityIndicatorTextColorProperty, value);
                OnPropertyChanged();
            }
        }

        public double ActivityIndicatorAdditionalTextFontSize
        {
            get => (double)GetValue(ActivityIndicatorAdditionalTextFontSizeProperty);
            set
            {
                if (ActivityIndicatorAdditionalTextFontSize == value)
                    return;

                SetValue(ActivityIndicatorAdditionalTextFontSizeProperty, value);
                OnPropertyChanged();
            }
        }

        public Color ActivityIndicatorAdditionalTextColor
        {
            get => (Color)GetValue(ActivityIndicatorAdditionalTextColorProperty);
            set
            {
                if (ActivityIndicatorAdditionalTextColor == value)
                    return;

                SetValue(ActivityIndicatorAdditionalTextColorProperty, value);
                OnPropertyChanged();
            }
        }

        public string StepNumberText
        {
            get => (string)GetValue(StepNumberTextProperty);
            set
            {
                if (StepNumberText == value)
                    return;

                SetValue(StepNumberTextProperty, value);
                OnPropertyChanged();
            }
        }

        public string ErrorText
        {
            get => (string)GetValue(ErrorTextProperty);
            set
            {
                if (ErrorText == value)
                    return;

                SetValue(ErrorTextProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Setting this from code calls SetValue, which triggers UpdateComplete. That reassigns the
        /// same value and hits the guard above, so the chain ends after one pass.
        /// </summary>
        public bool IsComplete
        {
            get => (bool)GetValue(IsCompleteProperty);
            set
            {
                if (IsComplete == value)
                    return;

                SetValue(IsCompleteProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set
            {
                if (IsActive == value)
                    return;

                SetValue(IsActiveProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsError
        {
            get => (bool)GetValue(IsErrorProperty);
            set
            {
                if (IsError == value)
                    return;

                SetValue(IsErrorProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Anything written here directly is overwritten the next time IsActive or IsError changes.
        /// </summary>
        public bool DisplayErrorIndicator
        {
            get => (bool)GetValue(DisplayErrorIndicatorProperty);
            set
            {
                if (DisplayErrorIndicator == value)
                    return;

                SetValue(DisplayErrorIndicatorProperty, value);
                OnPropertyChanged();
            }
        }

        public Color ActiveBackgroundColor
        {
            get => (Color)GetValue(ActiveBackgroundColorProperty);
            set
            {
                if (ActiveBackgroundColor == value)
                    return;

                SetValue(ActiveBackgroundColorProperty, value);
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// InitializeComponent loads the element tree from the paired XAML file.
        /// </summary>
        public PoPStepControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called from the IsComplete callback with bindable being this same control. The
        /// assignment matches the stored value, so it changes nothing and does not recurse.
        /// </summary>
        private void UpdateComplete(BindableObject bindable, object newValue)
        {
            var controlBindable = (PoPStepControl)bindable;
            controlBindable.IsComplete = (bool)newValue;
        }

        /// <summary>
        /// Reads IsError and IsActive after the new active value is already stored. Example: with
        /// IsError true, IsActive going from false to true sets DisplayErrorIndicator to true, and
        /// going back to false clears it.
        /// </summary>
        private void UpdateActive(BindableObject bindable, object newValue)
        {
            var controlBindable = (PoPStepControl)bindable;
            controlBindable.IsActive = (bool)newValue;

            controlBindable.DisplayErrorIndicator = IsError && IsActive;
        }

        /// <summary>
        /// Mirrors UpdateActive, so the indicator is refreshed whichever flag changed. For example,
        /// with IsActive false, setting IsError to true leaves DisplayErrorIndicator false until
        /// IsActive also becomes true.
        /// </summary>
        private void UpdateError(BindableObject bindable, object newValue)
        {
            var controlBindable = (PoPStepControl)bindable;
            controlBindable.IsError = (bool)newValue;

            // Uses this instance's IsError and IsActive. The callback invoked this method on the
            // cast bindable, so these are the same object as controlBindable.
            controlBindable.DisplayErrorIndicator = IsError && IsActive;
        }
    }
}
