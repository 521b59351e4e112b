/*
 * A digit-only PIN input built from an inner Entry (EntryControl) and a row of per-digit display
 * fields. Input reaches Text, where coercion strips non-digits and trims the result to PinLength.
 * OnTextChanged then sets IsPinCompleted when the length matches. OnPinLengthChanged rebuilds the
 * row from two templates whenever PinLength changes, binding each field to Text with its own
 * index, so the row follows the text without further code. Focus requests and taps on this view
 * are redirected to EntryControl, and a PropertyChanged handler keeps the control's focus state
 * and the entry's cursor in step.
 */
using DalleVik.Portable.Controls.Common;
using DalleVik.Portable.Converters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TypeConverterAttribute = Xamarin.Forms.TypeConverterAttribute;

namespace DalleVik.Portable.Controls.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinEntry : ContentView
    {
        public ICommand ReturnCommand
        {
            get => (ICommand)GetValue(ReturnCommandProperty);
            set
            {
                // Each setter in this class returns early on an equal value, so SetValue and the
                // OnPropertyChanged notification for the caller's member name run only on a real
                // change.
                if (Equals(ReturnCommand, value))
                    return;

                SetValue(ReturnCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public PinEntryMode Mode
        {
            get => (PinEntryMode)GetValue(ModeProperty);
            set
            {
                if (Mode == value)
                    return;

                SetValue(ModeProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Assigning Text runs CoerceText first, so reading it back can give a shorter digit-only
        /// string, or null, rather than the value assigned.
        /// </summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set
            {
                if (string.Equals(Text, value))
                    return;

                SetValue(TextProperty, value);
                OnTextChanged();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Coercion makes negative values positive, so -6 yields six fields; zero yields an empty
        /// row.
        /// </summary>
        public int PinLength
        {
            get => (int)GetValue(PinLengthProperty);
            set
            {
                if (PinLength == value)
                    return;

                SetValue(PinLengthProperty, value);
                OnPinLengthChanged();
                OnPropertyChanged();
            }
        }

        public double PinSpacing
        {
            get => (double)GetValue(PinSpacingProperty);
            set
            {
                if (PinSpacing == value)
                    return;

                SetValue(PinSpacingProperty, value);
                OnPropertyChanged();
            }
        }

        public double PinFontSize
        {
            get => (double)GetValue(PinFontSizeProperty);
            set
            {
                if (PinFontSize == value)
                    return;

                SetValue(PinFontSizeProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set internally from OnTextChanged; its OneWayToSource default pushes the flag into
        /// whatever it is bound to.
        /// </summary>
        public bool IsPinCompleted
        {
            get => (bool)GetValue(IsPinCompletedProperty);
            set
            {
                if (IsPinCompleted == value)
                    return;

                SetValue(IsPinCompletedProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The type converter lets XAML supply these colors as strings.
        /// </summary>
        [TypeConverter(typeof(ColorTypeConverter))]
        public Color PinActiveTextColor
        {
            get => (Color)GetValue(PinActiveTextColorProperty);
            set
            {
                if (PinActiveTextColor == value)
                    return;

                SetValue(PinActiveTextColorProperty, value);
                OnPropertyChanged();
            }
        }

        [TypeConverter(typeof(ColorTypeConverter))]
        public Color PinInactiveTextColor
        {
            get => (Color)GetValue(PinInactiveTextColorProperty);
            set
            {
                if (PinInactiveTextColor == value)
                    return;

                SetValue(PinInactiveTextColorProperty, value);
                OnPropertyChanged();
            }
        }

        [TypeConverter(typeof(ColorTypeConverter))]
        public Color PinBackgroundColor
        {
            get => (Color)GetValue(PinBackgroundColorProperty);
            set
            {
                if (PinBackgroundColor == value)
                    return;

                SetValue(PinBackgroundColorProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set
            {
                if (IsReadOnly == value)
                    return;

                SetValue(IsReadOnlyProperty, value);
                OnPropertyChanged();
            }
        }

        public PinEntry()
        {
            InitializeComponent();
            // Builds the initial four-field row, because the PinLength property-changed callback
            // does not fire for the default value.
            OnPinLengthChanged();

            // Mirrors the inner entry's focus and keeps its cursor at the end of the text; see
            // EntryControl_PropertyChanged.
            EntryControl.PropertyChanged += EntryControl_PropertyChanged;

            // Focus() and Unfocus() on this view raise FocusChangeRequested, which is rerouted to
            // the inner entry.
            FocusChangeRequested += OnFocusChangedRequested;
        }

        /// <summary>
        /// Creates one field per digit with a spacer between neighbours, then swaps the whole set
        /// into PasscodeEntryItemContainer.
        /// </summary>
        protected void OnPinLengthChanged()
        {
            // Returns early when the container does not exist yet, so a call made before
            // InitializeComponent does nothing.
            if (PasscodeEntryItemContainer is null)
                return;

            var childrenToAdd = new List<View>();

            var pinLength = PinLength;

            var toStringConverter = new StringElementAtOrDefaultToStringConverter();

            // For PinLength 4 this produces field, spacer, field, spacer, field, spacer, field:
            // seven children.
            foreach (var i in Enumerable.Range(0, pinLength))
            {
                // The template content must be a PinEntryField, or the cast throws.
                var pinEntryField = (PinEntryField)pinEntryFieldTemplate.CreateContent();
                pinEntryField.BindingContext = this;

                // Every field binds to this control's Text through the same converter, with its
                // own index i as the converter parameter, so each field shows a value derived from
                // Text and its position.
                pinEntryField.SetBinding(PinEntryField.TextProperty, new Binding(TextProperty.PropertyName, BindingMode.Default, toStringConverter, i));

                childrenToAdd.Add(pinEntryField);

                // A spacer is added only between fields, never after the last one.
                if (i < pinLength - 1)
                {
                    var spacer = (View)spacerDataTemplate.CreateContent();
                    spacer.BindingContext = this;

                    childrenToAdd.Add(spacer);
                }
            }

            // Old children are cleared only after every new view has been created, so a template
            // that throws leaves the previous row in place.
            PasscodeEntryItemContainer.Children.Clear();
            foreach (var child in childrenToAdd)
                PasscodeEntryItemContainer.Children.Add(child);
        }

        /// <summary>
        /// The outcome of focusing the inner entry becomes the request's result, so callers of
        /// Focus() see whether it succeeded.
        /// </summary>
        protected void OnFocusChangedRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            if (e.Focus)
            {
                e.Result = TryFocusEntry();
            }
            else
            {
                UnfocusEntry();
            }
        }

        /// <summary>
        /// The result of the focus attempt is discarded here.
        /// </summary>
        protected void OnTapped(object sender, EventArgs e) => TryFocusEntry();

        protected void EntryControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == IsFocusedProperty.PropertyName)
            {
                // Copies the inner entry's focus state into this view's read-only IsFocused
                // through its property key, and treats a missing entry as unfocused.
                SetValue(IsFocusedPropertyKey, EntryControl?.IsFocused ?? false);
            }
            else if (e.PropertyName == Entry.TextProperty.PropertyName)
            {
                // Moves the cursor to the end after every text change, so new digits are always
                // appended.
                if (EntryControl != null)
                    EntryControl.CursorPosition = EntryControl.Text?.Length ?? 0;
            }
            else if (e.PropertyName == Entry.ReturnCommandProperty.PropertyName)
            {
                if (EntryControl != null)
                    EntryControl.ReturnCommand = EntryControl.ReturnCommand;
            }
        }

        /// <summary>
        /// Returns false when EntryControl is null or refuses focus. Otherwise it places the cursor
        /// after the last character.
        /// </summary>
        private bool TryFocusEntry()
        {
            if (EntryControl?.Focus() != true)
                return false;

            EntryControl.CursorPosition = EntryControl.Text?.Length ?? 0;

            return true;
        }

        private void UnfocusEntry()
            => EntryControl?.Unfocus();

        /// <summary>
        /// Turns any value into its string form, keeps only decimal-digit characters, and cuts the
        /// result to PinLength.
        /// </summary>
        private object CoerceText(object value)
        {
            var coercedValue = value?.ToString();

            // Null or empty input is stored as null, so Text is never an empty string from this
            // path.
            if (string.IsNullOrEmpty(coercedValue))
                return null;

            // With PinLength 4, "12-3a45" becomes "12345" here and then "1234" below. "abc"
            // becomes an empty string, which is kept and not turned into null.
            coercedValue = Regex.Replace(coercedValue, @"\D", string.Empty);

            if (coercedValue?.Length > PinLength)
                coercedValue = coercedValue.Substring(0, PinLength);

            return coercedValue;
        }

        private void OnTextChanged()
        {
            // A null Text compares as not equal, so the flag is false. With PinLength 4, "123"
            // gives false and "1234" gives true.
            IsPinCompleted = Text?.Length == PinLength;
        }

        #region Bindable Properties

        /// <summary>
        /// TwoWay by default, so digits typed into the bound entry flow back to the source after
        /// coercion. Every change re-evaluates IsPinCompleted.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            propertyName: nameof(Text),
            returnType: typeof(string),
            declaringType: typeof(PinEntry),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, stringValue, NumericValue) => ((PinEntry)bindable).OnTextChanged(),
            coerceValue: (bindable, value) => ((PinEntry)bindable).CoerceText(value));

        public static BindableProperty ModeProperty = BindableProperty.Create(
            propertyName: nameof(Mode),
            returnType: typeof(PinEntryMode),
            declaringType: typeof(PinEntry),
            defaultValue: PinEntryMode.Default,
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Default of four digits. Every accepted change rebuilds the field row.
        /// </summary>
        public static BindableProperty PinLengthProperty = BindableProperty.Create(
            propertyName: nameof(PinLength),
            returnType: typeof(int),
            declaringType: typeof(PinEntry),
            defaultValue: 4,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, stringValue, innerValue) => ((PinEntry)bindable).OnPinLengthChanged(),
            coerceValue: (bindable, value) => Math.Abs((int)value));

        /// <summary>
        /// Coercion clamps negative spacing to zero, so -2 is stored as 0.
        /// </summary>
        public static BindableProperty PinSpacingProperty = BindableProperty.Create(
            propertyName: nameof(PinSpacing),
            returnType: typeof(double),
            declaringType: typeof(PinEntry),
            defaultValue: 8.0,
            defaultBindingMode: BindingMode.OneWay,
            coerceValue: (bindable, value) => Math.Max(0, (double)value));

        /// <summary>
        /// Coercion makes negative sizes positive. The default comes from FontHelper.TitleText.
        /// </summary>
        public static BindableProperty PinFontSizeProperty = BindableProperty.Create(
            propertyName: nameof(PinFontSize),
            returnType: typeof(double),
            declaringType: typeof(PinEntry),
            defaultValue: FontHelper.TitleText,
            defaultBindingMode: BindingMode.OneWay,
            coerceValue: (bindable, value) => Math.Abs((double)value));

        /// <summary>
        /// OneWayToSource by default, so the completion flag is written out to the bound source.
        /// </summary>
        public static BindableProperty IsPinCompletedProperty = BindableProperty.Create(
            propertyName: nameof(IsPinCompleted),
            returnType: typeof(bool),
            declaringType: typeof(PinEntry),
            defaultValue: default(bool),
            defaultBindingMode: BindingMode.OneWayToSource);


        public static BindableProperty PinActiveTextColorProperty = BindableProperty.Create(
            propertyName: nameof(PinActiveTextColor),
            returnType: typeof(Color),
            declaringType: typeof(PinEntry),
            defaultValue: Color.Black,
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Inactive digits default to the palette's border color.
        /// </summary>
        public static BindableProperty PinInactiveTextColorProperty = BindableProperty.Create(
            propertyName: nameof(PinInactiveTextColor),
            returnType: typeof(Color),
            declaringType: typeof(PinEntry),
            defaultValue: ColorPalette.BorderColor,
            defaultBindingMode: BindingMode.OneWay);

        public static BindableProperty PinBackgroundColorProperty = BindableProperty.Create(
            propertyName: nameof(PinBackgroundColor),
            returnType: typeof(Color),
            declaringType: typeof(PinEntry),
            defaultValue: Color.Transparent,
            defaultBindingMode: BindingMode.OneWay);

        public static BindableProperty IsReadOnlyProperty = BindableProperty.Create(
            propertyName: nameof(IsReadOnly),
            returnType: typeof(bool),
            declaringType: typeof(PinEntry),
            defaultValue: false,
            defaultBindingMode: BindingMode.OneWay);

        public static BindableProperty ReturnCommandProperty =
            BindableProperty.Create(propertyName: nameof(ReturnCommand),
                                    returnType: typeof(ICommand),
                                    declaringType: typeof(PinEntry),
                                    defaultValue: ReturnCommandProperty,
                                    defaultBindingMode: BindingMode.OneWay);

        #endregion
    }
}
