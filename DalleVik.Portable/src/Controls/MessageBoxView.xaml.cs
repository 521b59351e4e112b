/*
 * A Grid-based message box whose body text, top icon visibility, button visibility and button
 * command are bindable properties. Each property's change callback copies the new value onto a
 * child element named in the XAML: bodyText, helpIcon or okButton. The CLR wrappers return without
 * calling SetValue when the value is unchanged, and otherwise store it and raise
 * OnPropertyChanged. Change callbacks run only on a real change, so the children keep their XAML
 * state until a property actually differs from its default.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using VisualElement = Xamarin.Forms.VisualElement;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageBoxView : Grid
    {
        /// <summary>
        /// Defaults to an empty string and binds two-way. The callback writes the new text into
        /// bodyText. Its assignment back to LabelText returns at once, because the stored value
        /// already equals newValue.
        /// </summary>
        public static readonly BindableProperty LabelTextProperty =
            BindableProperty.Create(
                nameof(LabelText),
                typeof(string),
                typeof(MessageBoxView),
                string.Empty, BindingMode.TwoWay,
                null,
                (bindable, oldValue, newValue) =>
                {
                    ((MessageBoxView) bindable).LabelText = (string) newValue;
                    ((MessageBoxView) bindable).bodyText.Text = (string) newValue;
                }
            );

        /// <summary>
        /// Defaults to true. OnTopIconChanged applies each later change to helpIcon.
        /// </summary>
        public static readonly BindableProperty IsTopIconVisibleProperty =
            BindableProperty.Create(
                nameof(IsTopIconVisible),
                typeof(bool),
                typeof(MessageBoxView),
                true,
                BindingMode.OneWay,
                null,
                OnTopIconChanged
            );

        /// <summary>
        /// Defaults to true. OnButtonChanged applies each later change to okButton.
        /// </summary>
        public static readonly BindableProperty IsButtonVisibleProperty =
            BindableProperty.Create(
                nameof(IsButtonVisible),
                typeof(bool),
                typeof(MessageBoxView),
                true,
                BindingMode.OneWay,
                null,
                OnButtonChanged
            );

        /// <summary>
        /// The callback hands the command to okButton, so tapping the button executes it.
        /// </summary>
        public static BindableProperty CompleteCommandProperty =
            BindableProperty.Create(nameof(CompleteCommand), typeof(CommandEx), typeof(MessageBoxView),
               null,
                BindingMode.TwoWay,
                null,
                (bindable, oldValue, newValue) => { ((MessageBoxView) bindable).okButton.Command = (CommandEx)newValue; }
            );

        public MessageBoxView()
        {
            // Must run before any callback fires, because the callbacks dereference the named
            // children it creates.
            InitializeComponent();
        }

        public string LabelText
        {
            get
            {
                return (string) GetValue(LabelTextProperty);
            }

            set
            {
                // The comparison is ordinal, so "OK" and "ok" count as different text and trigger
                // an update.
                if (string.Equals(LabelText, value, StringComparison.Ordinal))
                    return;

                SetValue(LabelTextProperty, value);
                // With no argument, the caller member name supplies "LabelText".
                OnPropertyChanged();
            }
        }

        public bool IsTopIconVisible
        {
            get
            {
                return (bool) GetValue(IsTopIconVisibleProperty);
            }

            set
            {
                if (IsTopIconVisible == value)
                    return;

                SetValue(IsTopIconVisibleProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsButtonVisible
        {
            get
            {
                return (bool) GetValue(IsButtonVisibleProperty);
            }

            set
            {
                if (IsButtonVisible == value)
                    return;

                SetValue(IsButtonVisibleProperty, value);
                OnPropertyChanged();
            }
        }

        private static void OnTopIconChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((MessageBoxView) bindable).helpIcon.IsVisible = (bool) newValue;
        }

        private static void OnButtonChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((MessageBoxView) bindable).okButton.IsVisible = (bool) newValue;
        }


        public Command CompleteCommand
        {
            get
            {
                return (Command) GetValue(CompleteCommandProperty);
            }

            set
            {
                // The static Equals treats two nulls as equal, so clearing an already empty
                // command does nothing.
                if (Equals(CompleteCommand, value)) return;
                SetValue(CompleteCommandProperty, value);
                OnPropertyChanged();
            }
        }
    }
}
