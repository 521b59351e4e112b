/*
 * Extends DatePicker so that the date can be null and placeholder text is shown in its place.
 * NullableDate is the two-way bindable source of truth. UpdateDate pushes it into the base Date
 * and Format. OnPropertyChanged copies the picker's Date back into NullableDate when the date
 * changes or the picker loses focus. The equality checks in the setters stop this round trip from
 * looping.
 */
#nullable enable
using System;
using DalleVik.Portable.Effects;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class DatePickerWithPlaceholder : DatePicker
    {
        public static readonly BindableProperty NullableDateProperty = BindableProperty.Create(nameof(NullableDate), typeof(DateTime?), typeof(DatePickerWithPlaceholder), null, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => ((DatePickerWithPlaceholder)bindable).UpdateDate(), null, null, null);
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(DatePickerWithPlaceholder), null, propertyChanged: (bindable, oldValue, newValue) => ((DatePickerWithPlaceholder)bindable).UpdateDate());
        /// <summary>
        /// Defaults to DatePicker's own Format default; this format is used whenever a date is
        /// present.
        /// </summary>
        public static readonly BindableProperty DateFormatProperty = BindableProperty.Create(nameof(DateFormat), typeof(string), typeof(DatePickerWithPlaceholder), FormatProperty.DefaultValue, propertyChanged: (bindable, oldValue, newValue) => ((DatePickerWithPlaceholder)bindable).UpdateDate());

        public DatePickerWithPlaceholder() : base()
        {
            Effects.Add(new DatePickerLegacyEffect());
        }

        public DateTime? NullableDate
        {
            get => (DateTime?)GetValue(NullableDateProperty);
            set
            {
                if (Equals(NullableDate, value))
                {
                    return;
                }

                SetValue(NullableDateProperty, value);
                UpdateDate();
                OnPropertyChanged(nameof(NullableDate));
            }
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set
            {
                if (string.Equals(Placeholder, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(PlaceholderProperty, value);
                UpdateDate();
                OnPropertyChanged(nameof(Placeholder));
            }
        }

        public string DateFormat
        {
            get => (string)GetValue(DateFormatProperty);
            set
            {
                if (string.Equals(DateFormat, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(DateFormatProperty, value);
                OnPropertyChanged(nameof(DateFormat));
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            UpdateDate();
        }

        protected override void OnPropertyChanged(string? propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == DateProperty.PropertyName)
            {
                // When UpdateDate assigns Date, this write-back finds an equal value and returns
                // without triggering another update.
                NullableDate = Date;
                return;
            }

            // Losing focus commits the shown Date even if it was not changed, so opening and
            // closing an empty picker replaces the placeholder with that date.
            if (propertyName == IsFocusedProperty.PropertyName && !IsFocused)
            {
                NullableDate = Date;
            }
        }

        private void UpdateDate()
        {
            if (NullableDate.HasValue)
            {
                Format = DateFormat;
                Date = NullableDate.Value;
            }
            else
            {
                // Wrapping the placeholder in double quotes makes the whole format a literal, so
                // the picker shows the text instead of a date; Date is left unchanged in this
                // case.
                Format = $@"""{Placeholder}""";
            }
        }
    }
}
