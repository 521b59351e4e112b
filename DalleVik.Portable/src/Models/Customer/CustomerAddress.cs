/*
 * Holds one customer address as a change-tracked, bindable model built on ModelBase. Each setter
 * returns early when the new value equals the old one. Otherwise it stores the value, sets
 * IsChanged and raises a property-changed notice. Strings are compared ordinally, so an edit that
 * only changes letter case still counts as a change. The name and address-line setters also
 * announce AddressFormattedForCell, and the PreferredAs setter announces AddressPreferredTitle, so
 * bound views refresh these computed, JSON-ignored properties.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.Customer
{
    public class CustomerAddress : ModelBase
    {
        /// <summary>
        /// Tokens that AddressPreferredTitle looks for in PreferredAs; with the List&lt;string&gt;
        /// created in the constructor, Contains matches them case-sensitively.
        /// </summary>
        public static string BillingPreference = "billing";
        public static string ShippingPreference = "shipping";

        private Guid addressId;
        private string nickname;
        private string firstName;
        private string lastName;
        private string email;
        private string addressLine1;
        private string addressLine2;
        private string city;
        private string region;
        private string postalCode;
        private string phoneNumber;
        private string countryCode;
        private IList<string> preferredAs;

        public CustomerAddress()
        {
            // Assigns through the setter, so a new instance starts with an empty, non-null list;
            // the backing field is still null at this point, so the setter's change path runs once
            // here.
            PreferredAs = new List<string>();
        }

        public Guid AddressId
        {
            get => addressId;
            set
            {
                // Guid is a value type, so == compares values; assigning the same id again neither
                // marks the model changed nor notifies.
                if (addressId == value)
                    return;

                addressId = value;
                IsChanged = true;
                NotifyPropertyChanged(PropertyNames.AddressId);
            }
        }

        public string Nickname
        {
            get => nickname;
            set
            {
                if (string.Equals(nickname, value, StringComparison.Ordinal))
                    return;

                nickname = value;
                IsChanged = true;
                NotifyPropertyChanged(PropertyNames.Nickname);
            }
        }

        public string FirstName
        {
            get => firstName;
            set
            {
                if (string.Equals(firstName, value, StringComparison.Ordinal))
                    return;

                firstName = value;
                IsChanged = true;
                // The computed cell text embeds the first and last name, so it is announced here
                // too, before the field itself.
                NotifyPropertyChanged(PropertyNames.AddressFormattedForCell);
                NotifyPropertyChanged(PropertyNames.FirstName);
            }
        }

        public string LastName
        {
            get => lastName;
            set
            {
                if (string.Equals(lastName, value, StringComparison.Ordinal))
                    return;

                lastName = value;
                IsChanged = true;
                NotifyPropertyChanged(PropertyNames.AddressFormattedForCell);
                NotifyPropertyChanged(PropertyNames.LastName);
            }
        }

        public string Email
        {
            get => email;
            set
            {
                if (string.Equals(email, value, StringComparison.Ordinal))
                    return;

                email = value;
                IsChanged = true;
                // Email is not part of AddressFormattedForCell, so this setter announces only its
                // own property; Nickname, PhoneNumber and CountryCode work the same way.
                NotifyPropertyChanged(PropertyNames.Email);
            }
        }

        public string AddressLine1
        {
            get => addressLine1;
            set
            {
                if (string.Equals(addressLine1, value, StringComparison.Ordinal))
                    return;

                addressLine1 = value;
                IsChanged = true;
                NotifyPropertyChanged(PropertyNames.AddressFormattedForCell);
                NotifyPropertyChanged(PropertyNames.AddressLine1);
            }
        }

        public string AddressLine2
        {
            get => addressLine2;
            set
            {
                if (string.Equals(addressLine2, value, StringComparison.Ordinal))
                    return;

                addressLine2 = value;
                IsChanged = true;
                NotifyPropertyChanged(PropertyNames.AddressFormattedForCell);
                NotifyPropertyChanged(PropertyNames.AddressLine2);
            }
        }

        public string City
        {
            get => city;
            set
            {
                if (string.Equals(city, value, StringComparison.Ordinal))
                    return;

                city = value;
                IsChanged = true;
                NotifyPropertyChanged(PropertyNames.AddressFormattedForCell);
                NotifyPropertyChanged(PropertyNames.City);
            }
        }

        public string Region
        {
            get => region;
            set
            {
                if (string.Equals(region, value, StringComparison.Ordinal))
                    return;

                region = value;
                IsChanged = true;
                NotifyPropertyChanged(PropertyNames.AddressFormattedForCell);
                NotifyPropertyChanged(PropertyNames.Region);
            }
        }

        public string PostalCode
        {
            get => postalCode;
            set
            {
                if (string.Equals(postalCode, value, StringComparison.Ordinal))
                    return;

                postalCode = value;
                IsChanged = true;
                NotifyPropertyChanged(PropertyNames.AddressFormattedForCell);
                NotifyPropertyChanged(PropertyNames.PostalCode);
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

        public IList<string> PreferredAs
        {
            get => preferredAs;
            set
            {
                // object.Equals is true when both references are the same or both are null, and
                // otherwise defers to the list's own Equals; List<string> does not compare
                // contents, so assigning a new list with identical entries still counts as a
                // change.
                if (Equals(PreferredAs, value))
                    return;

                preferredAs = value;
                IsChanged = true;
                // AddressPreferredTitle is derived from this list; items added to or removed from
                // the existing list do not pass through this setter and raise nothing.
                NotifyPropertyChanged(PropertyNames.AddressPreferredTitle);
                NotifyPropertyChanged(PropertyNames.PreferredAs);
            }
        }


        [JsonIgnore]
        public string AddressPreferredTitle
        {
            get
            {
                // The combined case is tested first, otherwise the billing-only branch would catch
                // a list holding both tokens. Example: ["shipping", "billing"] gives the combined
                // title, ["shipping"] gives the shipping title, and an empty list or one with
                // neither token gives an empty string; order and duplicates do not matter.
                if (PreferredAs.Contains(BillingPreference) && PreferredAs.Contains(ShippingPreference))
                {
                    return StringResources.AccountPageBillingShippingTitle;
                }

                if (PreferredAs.Contains(BillingPreference))
                {
                    return StringResources.AccountPageBillingTitle;
                }

                if (PreferredAs.Contains(ShippingPreference))
                {
                    return StringResources.AccountPageShippingTitle;
                }

                return string.Empty;
            }
        }

        [JsonIgnore]
        public string AddressFormattedForCell
        {
            get
            {
                // Null parts concatenate as empty strings, so missing names leave a lone space on
                // the first line. Example: FirstName "F", LastName "L", AddressLine1 "A1", a blank
                // AddressLine2, City "C", Region "R", PostalCode "P" give "F L\nA1\nC, R P", and a
                // non-blank AddressLine2 adds its own line after A1. The last line has no trailing
                // newline.
                var formattedAddress = new System.Text.StringBuilder();
                formattedAddress.Append(FirstName + " " + LastName + "\n");
                formattedAddress.Append(AddressLine1 + "\n");
                // Drops a null, empty or spaces-only second line instead of leaving an empty row
                // in the cell.
                if (!string.IsNullOrWhiteSpace(AddressLine2))
                {
                    formattedAddress.Append(AddressLine2 + "\n");
                }
                formattedAddress.Append(City + ", " + Region + " " + PostalCode);
                return formattedAddress.ToString();
            }
        }

    }
}
