/*
 * Holds one customer phone entry as a change-tracked, bindable model on ModelBase. Each setter
 * returns early when the new value equals the old one: it uses value equality for the Guid and
 * bool, and ordinal, case-sensitive equality for strings. Otherwise it stores the value, sets
 * IsChanged to true and raises a notification for that property alone, because no computed
 * property here depends on these fields.
 */
using System;

namespace DalleVik.Portable.Models.Customer
{
    public class CustomerPhone : ModelBase
    {
        private Guid phoneId;
        private bool isDefault;
        private string phoneType;
        private string callingCode;
        private string countryCode;
        private string phoneNumber;

        /// <summary>
        /// Leaves every field at its default: an empty Guid, false for IsDefault and null strings;
        /// no setter runs, so IsChanged is not touched here.
        /// </summary>
        public CustomerPhone()
        {
        }

        public Guid PhoneId
        {
            get => phoneId;
            set
            {
                if (phoneId == value)
                    return;

                phoneId = value;
                IsChanged = true;
                NotifyPropertyChanged(PropertyNames.PhoneId);
            }
        }

        public bool IsDefault
        {
            get => isDefault;
            set
            {
                // Setting IsDefault to its current value is filtered by this guard and raises no
                // notification.
                if (isDefault == value)
                    return;

                isDefault = value;
                IsChanged = true;
                NotifyPropertyChanged(PropertyNames.IsDefault);
            }
        }

        public string PhoneType
        {
            get => phoneType;
            set
            {
                if (string.Equals(phoneType, value, StringComparison.Ordinal))
                    return;

                phoneType = value;
                IsChanged = true;
                NotifyPropertyChanged(PropertyNames.PhoneType);
            }
        }

        public string CallingCode
        {
            get => callingCode;
            set
            {
                if (string.Equals(callingCode, value, StringComparison.Ordinal))
                    return;

                callingCode = value;
                IsChanged = true;
                NotifyPropertyChanged(PropertyNames.CallingCode);
            }
        }

        public string CountryCode
        {
            get => countryCode;
            set
            {
                if (string.Equals(countryCode, value, StringComparison.Ordinal))
                    return;

                countryCode = value;
                IsChanged = true;
                NotifyPropertyChanged(PropertyNames.CountryCode);
            }
        }

        public string PhoneNumber
        {
            get => phoneNumber;
            set
            {
                if (string.Equals(phoneNumber, value, StringComparison.Ordinal))
                    return;

                phoneNumber = value;
                IsChanged = true;
                NotifyPropertyChanged(PropertyNames.PhoneNumber);
            }
        }
    }
}
