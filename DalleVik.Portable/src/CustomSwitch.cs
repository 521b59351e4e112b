/*
 * Adds two texts, TextOff and TextOn, to the Xamarin.Forms switch. Each is a bindable property
 * whose change callback copies the new value into a plain field, and the property getter reads
 * that field.
 */
using System;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class CustomSwitch : Switch
    {
        public CustomSwitch()
        {
        }

        public static BindableProperty TextOffProperty { get { return textOffProperty; } }
        public static BindableProperty TextOnProperty { get { return textOnProperty; } }

        /// <summary>
        /// The default is an empty string. The callback ignores null, so binding null leaves the
        /// last text in place.
        /// </summary>
        private static BindableProperty textOffProperty = BindableProperty.Create<CustomSwitch, string>(p => p.TextOff, string.Empty, BindingMode.TwoWay, null, (bindable, oldvalue, newvalue) =>
        {
            if (newvalue != null)
                ((CustomSwitch)bindable).TextOff = newvalue;
        });

        private static BindableProperty textOnProperty = BindableProperty.Create<CustomSwitch, string>(p => p.TextOn, string.Empty, BindingMode.TwoWay, null, (bindable, oldvalue, newvalue) =>
        {
            if (newvalue != null)
                ((CustomSwitch)bindable).TextOn = newvalue;
        });

        private string textOff;
        public string TextOff
        {
            get { return textOff; }
            set
            {
                // The ordinal comparison keeps the callback and direct assignments from raising
                // PropertyChanged again when the text has not changed.
                if (String.Equals(textOff, value, StringComparison.Ordinal))
                    return;
                textOff = value;
                OnPropertyChanged();
            }
        }

        private string textOn;
        public string TextOn
        {
            get { return textOn; }
            set
            {
                if (String.Equals(textOn, value, StringComparison.Ordinal))
                    return;
                textOn = value;
                OnPropertyChanged();
            }
        }
    }
}
