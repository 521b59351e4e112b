/*
 * Time picker that adds a nullable time. While NullableTime is null, Format is swapped for the
 * quoted Placeholder so the picker shows that text, and the replaced format is kept in the format
 * field for when a time arrives. Changes to Time, and losing focus, copy Time into NullableTime.
 * Setting NullableTime pushes its value back into Time. The ignorePropertyChanged counter mutes
 * that copying while the constructor sets the 9:00 default, so NullableTime stays null until the
 * user acts.
 */
using System;
using DalleVik.Portable.Effects;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class TimePickerWithPlaceholder : TimePicker
    {
        public static readonly BindableProperty NullableTimeProperty =
            BindableProperty.Create(
                nameof(NullableTime),
                typeof(TimeSpan?),
                typeof(DatePickerWithPlaceholder),
                defaultValue: null,
                BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((TimePickerWithPlaceholder)bindable).UpdateTime());

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(
                nameof(Placeholder),
                typeof(string),
                typeof(TimePickerWithPlaceholder));

        private string format;

        private int ignorePropertyChanged;

        public TimePickerWithPlaceholder()
        {
            Effects.Add(new DatePickerLegacyEffect());
            SetInitialTime();
        }

        public TimeSpan? NullableTime
        {
            get => (TimeSpan?)GetValue(NullableTimeProperty);
            set
            {
                if (Equals(NullableTime, value))
                    return;

                SetValue(NullableTimeProperty, value);
                UpdateTime();
                OnPropertyChanged(nameof(NullableTime));
            }
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set
            {
                if (string.Equals(Placeholder, value, StringComparison.Ordinal))
                    return;

                SetValue(PlaceholderProperty, value);
                UpdateTime();
                OnPropertyChanged(nameof(Placeholder));
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            UpdateTime();
        }

        /// <summary>
        /// The base call runs first so that bindings still see every change even while copying is
        /// muted.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (ignorePropertyChanged > 0)
                return;

            if (propertyName == TimeProperty.PropertyName)
            {
                NullableTime = Time;
            }
            else if (propertyName == IsFocusedProperty.PropertyName)
            {
                // Copying on focus loss gives a user who opens and closes the picker without
                // changing the shown 9:00 a value of 9:00.
                if (!IsFocused)
                    NullableTime = Time;
            }
        }

        private void UpdateTime()
        {
            if (NullableTime != null)
            {
                if (format != null)
                    Format = format;

                // Setting Time raises OnPropertyChanged, which copies the same value back into
                // NullableTime. The Equals guard stops that copy from looping.
                Time = NullableTime.Value;
            }
            else
            {
                format = Format;
                // The quotes make the placeholder a literal in the time format. For example, a
                // placeholder of Select time gives the format "Select time".
                Format = "\"" + Placeholder + "\"";
            }
        }

        private void SetInitialTime()
        {
            // A counter rather than a flag lets the muting be nested.
            ignorePropertyChanged++;
            Time = TimeSpan.FromHours(9);
            ignorePropertyChanged--;
        }
    }
}
