/*
 * A Grid-based checkbox control that exposes its checked state, label text, tap command and
 * command parameter as bindable properties for its XAML part to bind to. It replaces the inherited
 * IsEnabled with its own bindable property. Each change to that property runs a static callback
 * that picks the label from two TranslateExtension properties and sets InputTransparent on the
 * control. The callback reads IsEnabledText and IsDisabledText at the moment IsEnabled changes and
 * does not rerun when they change later, so assign them first.
 */
using DalleVik.Portable.I18n;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckboxWithLabel : Grid
    {
        public CheckboxWithLabel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Two-way by default, so a toggle made inside the control flows back to the bound source
        /// without the binding asking for it.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(
            "IsChecked",
            typeof(bool),
            typeof(CheckboxWithLabel),
            false,
            BindingMode.TwoWay);

        public bool IsChecked
        {
            get
            {
                return (bool)GetValue(IsCheckedProperty);
            }

            set
            {
                SetValue(IsCheckedProperty, value);
            }
        }

        /// <summary>
        /// The enabled-state callback also writes this property.
        /// </summary>
        public static readonly BindableProperty CheckboxTextProperty = BindableProperty.Create(
            "CheckboxText",
            typeof(string),
            typeof(CheckboxWithLabel),
            string.Empty,
            BindingMode.OneWay);

        public string CheckboxText
        {
            get
            {
                return (string)GetValue(CheckboxTextProperty);
            }

            set
            {
                SetValue(CheckboxTextProperty, value);
            }
        }

        public static readonly BindableProperty DisabledCheckboxTextProperty = BindableProperty.Create(
            "DisabledCheckboxText",
            typeof(string),
            typeof(CheckboxWithLabel),
            string.Empty,
            BindingMode.OneWay);

        public string DisabledCheckboxText
        {
            get
            {
                return (string)GetValue(DisabledCheckboxTextProperty);
            }

            set
            {
                SetValue(DisabledCheckboxTextProperty, value);
            }
        }

        /// <summary>
        /// Created without a default value or binding mode, so it starts as null and binds one-way.
        /// </summary>
        public static readonly BindableProperty CheckboxTappedCommandProperty = BindableProperty.Create("CheckboxTappedCommand", typeof(ICommand), typeof(CheckboxWithLabel));

        public ICommand CheckboxTappedCommand
        {
            get
            {
                return (ICommand)GetValue(CheckboxTappedCommandProperty);
            }

            set
            {
                SetValue(CheckboxTappedCommandProperty, value);
            }
        }

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(CheckboxWithLabel));

        public object CommandParameter
        {
            get
            {
                return GetValue(CommandParameterProperty);
            }

            set
            {
                SetValue(CommandParameterProperty, value);
            }
        }

        /// <summary>
        /// It has no default value, so it starts as false, and the callback runs only when a newly
        /// set value differs from the current one.
        /// </summary>
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(
            nameof(IsEnabled),
            typeof(bool),
            typeof(CheckboxWithLabel),
            propertyChanged: OnIsEnabledPropertyChanged);

        /// <summary>
        /// Typed as the markup extension itself rather than a string, so the callback reads its
        /// Text when the enabled state changes.
        /// </summary>
        public static readonly BindableProperty IsEnabledTextProperty = BindableProperty.Create(
            nameof(IsEnabledText),
            typeof(TranslateExtension),
            typeof(CheckboxWithLabel));

        public static readonly BindableProperty IsDisabledTextProperty = BindableProperty.Create(
            nameof(IsDisabledText),
            typeof(TranslateExtension),
            typeof(CheckboxWithLabel));

        /// <summary>
        /// Declared with new, so it hides the inherited IsEnabled. Code that reaches the control
        /// through a base-type reference uses the base property, which does not run this class's
        /// callback.
        /// </summary>
        public new bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        public TranslateExtension IsEnabledText
        {
            get => (TranslateExtension)GetValue(IsEnabledTextProperty);
            set => SetValue(IsEnabledTextProperty, value);
        }

        public TranslateExtension IsDisabledText
        {
            get => (TranslateExtension)GetValue(IsDisabledTextProperty);
            set => SetValue(IsDisabledTextProperty, value);
        }

        private static void OnIsEnabledPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var value = (bool)newValue;
            var otherValue = false;

            if (bindable is CheckboxWithLabel checkboxWithLabel)
            {
                // When a disabled text exists, the label follows the new state and
                // InputTransparent takes the new IsEnabled value. For example, IsEnabled false
                // shows IsDisabledText.Text and sets InputTransparent false.
                if (checkboxWithLabel.IsDisabledText != null)
                {
                    checkboxWithLabel.CheckboxText = !value ? checkboxWithLabel.IsDisabledText.Text : checkboxWithLabel.IsEnabledText.Text;
                    otherValue = !value ? false : true;
                }
                else if (checkboxWithLabel.IsEnabledText != null && checkboxWithLabel.IsDisabledText == null)
                {
                    // With only an enabled text, the label stays on that text whatever the new
                    // state, and InputTransparent is set true.
                    checkboxWithLabel.CheckboxText = checkboxWithLabel.IsEnabledText.Text;
                    otherValue = true;
                }
            }

            // If neither text is set, or the bindable is not this control, no label is written and
            // InputTransparent is set false.
            bindable.SetValue(InputTransparentProperty, otherValue);
        }
    }
}
