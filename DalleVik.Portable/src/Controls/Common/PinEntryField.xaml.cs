/*
 * A pin-entry control built on a Frame, exposing five bindable properties: text, font size, mode,
 * and active and inactive text colours. Its visual content comes from the compiled XAML that the
 * constructor loads. Each property wrapper skips equal values; otherwise it stores the value and
 * raises a change notification under its own name.
 */
using DalleVik.Portable.Effects;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinEntryField : Frame
    {
        /// <summary>
        /// Registered TwoWay, so edits made inside the control flow back to a bound source; the
        /// default is null.
        /// </summary>
        public static BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(PinEntryField), default(string), BindingMode.TwoWay);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            // Bindings write through SetValue directly, so this equality check only applies when
            // code assigns the property.
            set
            {
                // Ordinal comparison is case-sensitive: assigning "1234" over "1234" returns
                // early. Two nulls also count as equal.
                if (string.Equals(this.Text, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(TextProperty, value);
                // The property name comes from CallerMemberName, so here it is "Text".
                OnPropertyChanged();
            }
        }

        public static BindableProperty FontSizeProperty
            = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(PinEntryField), FontHelper.TitleText, BindingMode.TwoWay);

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set
            {
                // Doubles are compared exactly, and NaN never equals itself, so assigning NaN
                // always reaches SetValue.
                if (this.FontSize == value)
                {
                    return;
                }

                SetValue(FontSizeProperty, value);
                OnPropertyChanged();
            }
        }

        public static BindableProperty ModeProperty =
            BindableProperty.Create(nameof(Mode), typeof(PinEntryMode), typeof(PinEntryField), PinEntryMode.Default, BindingMode.TwoWay);

        public PinEntryMode Mode
        {
            get => (PinEntryMode)GetValue(ModeProperty);
            set
            {
                if (this.Mode == value)
                {
                    return;
                }

                SetValue(ModeProperty, value);
                OnPropertyChanged();
            }
        }

        public static BindableProperty ActiveTextColorProperty =
            BindableProperty.Create(nameof(ActiveTextColor), typeof(Color), typeof(PinEntryField), Color.Black, BindingMode.TwoWay);

        /// <summary>
        /// The converter lets XAML supply strings such as "Red" or "#FF0000".
        /// </summary>
        [TypeConverter(typeof(ColorTypeConverter))]
        public Color ActiveTextColor
        {
            get => (Color)GetValue(ActiveTextColorProperty);
            set
            {
                if (this.ActiveTextColor == value)
                {
                    return;
                }

                SetValue(ActiveTextColorProperty, value);
                OnPropertyChanged();
            }
        }

        public static BindableProperty InactiveTextColorProperty =
            BindableProperty.Create(nameof(InactiveTextColor), typeof(Color), typeof(PinEntryField), ColorPalette.BoderLightGray, BindingMode.TwoWay);

        [TypeConverter(typeof(ColorTypeConverter))]
        public Color InactiveTextColor
        {
            get => (Color)GetValue(InactiveTextColorProperty);
            set
            {
                if (this.InactiveTextColor == value)
                {
                    return;
                }

                SetValue(InactiveTextColorProperty, value);
                OnPropertyChanged();
            }
        }

        public PinEntryField()
        {
            // Builds the XAML-defined children and must run before they are used.
            InitializeComponent();
        }
    }
}
