/*
 * Holds a rider's profile, contact details and preferences as a change-tracked model. Every
 * settable property follows one pattern: compare the incoming value with the current one, and only
 * when they differ store it, set IsChanged and call OnPropertyChanged for that property. Assigning
 * an equal value therefore neither marks the profile dirty nor notifies bindings. Two read-only
 * members derive data instead. PreferredCulture reads the current culture, and
 * BuildCustomerAddress copies the name, email and address fields into a new CustomerAddress.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Customer;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.Models.Notifications;
using System.Globalization;

namespace DalleVik.Portable
{
    public class RiderProfile : ModelBase
    {
        /// <summary>
        /// These are the backing fields for the properties below. They are written only inside the
        /// setters, after the change check. Writing them directly would skip both IsChanged and the
        /// notification.
        /// </summary>
        AppSku currentRideType;
        string nickname;
        string phoneNumber;
        string name;
        List<AcceptedEula> acceptedEulas;
        string eulaVersion;
        bool? isPhoneNumberShared;
        bool isLocationShared;
        bool isTrackerOn;
        ObservableCollection<string> preferredDealerIds;
        EntityColor? riderColor;
        NotificationPreferences notifyRecommendedMaintenance;
        bool useMetricUnits;
        List<Group> groups;
        List<ProfileNotificationSettings> settings;
        string firstName;
        string lastName;
        string street;
        string city;
        string state;
        string postalCode;
        string country;
        string email;

        /// <summary>
        /// Both values are assigned through the setters, and each differs from the initial null, so
        /// a newly built profile already has IsChanged set. Notifications have also fired for both
        /// properties. AcceptedEulas, Groups, Settings and the string fields stay null until they
        /// are set.
        /// </summary>
        public RiderProfile()
        {
            NotifyRecommendedMaintenance = new NotificationPreferences();
            PreferredDealerIds = new ObservableCollection<string>();
        }

        public AppSku CurrentRideType
        {
            get
            {
                return currentRideType;
            }
            set
            {
                // On a real change the field is stored before IsChanged and the notification. A
                // handler that reads the property during the notification therefore sees the new
                // value.
                if (currentRideType != value)
                {
                    currentRideType = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(CurrentRideType));
                }
            }
        }

        public string Nickname
        {
            get
            {
                return nickname;
            }
            set
            {
                // String != compares text ordinally, so assigning an equal string held in a
                // different instance does nothing. Changing between null and any string counts as
                // a change.
                if (nickname != value)
                {
                    nickname = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(Nickname));
                }
            }
        }

        public string PhoneNumber
        {
            get
            {
                return phoneNumber;
            }
            set
            {
                if (phoneNumber != value)
                {
                    phoneNumber = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(PhoneNumber));
                }
            }
        }

        /// <summary>
        /// Overrides the inherited Name, keeps the value in this class's own field, and follows the
        /// same change-check pattern.
        /// </summary>
        public override string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (name != value)
                {
                    name = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public List<AcceptedEula> AcceptedEulas
        {
            get
            {
                return acceptedEulas;
            }
            set
            {
                // Lists are compared by reference. Assigning a different list with the same
                // contents still counts as a change. Adding or removing items in the current list
                // never reaches this setter.
                if (AcceptedEulas != value)
                {
                    acceptedEulas = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(AcceptedEulas));
                }
            }
        }

        public string EulaVersion
        {
            get
            {
                return eulaVersion;
            }
            set
            {
                if (eulaVersion != value)
                {
                    eulaVersion = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(EulaVersion));
                }
            }
        }

        public bool? IsPhoneNumberShared
        {
            get
            {
                return isPhoneNumberShared;
            }
            set
            {
                // Object.Equals compares the boxed nullable values, so null, true and false are
                // three distinct states. Assigning null over null does nothing.
                if (!Equals(IsPhoneNumberShared, value))
                {
                    isPhoneNumberShared = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(IsPhoneNumberShared));
                }
            }
        }

        public bool IsLocationShared
        {
            get
            {
                return isLocationShared;
            }
            set
            {
                if (isLocationShared != value)
                {
                    isLocationShared = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(IsLocationShared));
                }
            }
        }

        public bool IsTrackerOn
        {
            get
            {
                return isTrackerOn;
            }
            set
            {
                if (isTrackerOn != value)
                {
                    isTrackerOn = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(IsTrackerOn));
                }
            }
        }

        public ObservableCollection<string> PreferredDealerIds
        {
            get
            {
                return preferredDealerIds;
            }
            set
            {
                // This uses the same reference check as AcceptedEulas. The setter runs only when
                // the whole collection is replaced, not when dealer ids are added to or removed
                // from it.
                if (PreferredDealerIds != value)
                {
                    preferredDealerIds = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(PreferredDealerIds));
                }
            }
        }

        public EntityColor? RiderColor
        {
            get
            {
                return riderColor;
            }
            set
            {
                // Equals compares the boxed nullable colors. Setting the same color again, or null
                // over null, leaves IsChanged and the notification untouched.
                if (!Equals(RiderColor, value))
                {
                    riderColor = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(RiderColor));
                }
            }
        }

        public NotificationPreferences NotifyRecommendedMaintenance
        {
            get
            {
                return notifyRecommendedMaintenance;
            }
            set
            {
                // Object.Equals uses NotificationPreferences' own Equals if that type overrides
                // it, and reference identity otherwise. Changing members of the current instance
                // bypasses this setter either way.
                if (!Equals(notifyRecommendedMaintenance, value))
                {
                    notifyRecommendedMaintenance = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(NotifyRecommendedMaintenance));
                }
            }
        }

        public bool UseMetricUnits
        {
            get
            {
                return this.useMetricUnits;
            }
            set
            {
                if (this.useMetricUnits != value)
                {
                    this.useMetricUnits = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(UseMetricUnits));
                }
            }
        }

        public List<Group> Groups
        {
            get
            {
                return groups;
            }
            set
            {
                // List does not override Equals, so this check behaves like the reference !=
                // checks above. Settings below works the same way.
                if (!Equals(Groups, value))
                {
                    groups = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(Groups));
                }
            }
        }

        public List<ProfileNotificationSettings> Settings
        {
            get
            {
                return settings;
            }
            set
            {
                if (!Equals(Settings, value))
                {
                    settings = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(Settings));
                }
            }

        }

        public string FirstName
        {
            get
            {
                return firstName;
            }
            set
            {
                if (firstName != value)
                {
                    firstName = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(FirstName));
                }
            }
        }

        public string LastName
        {
            get
            {
                return lastName;
            }
            set
            {
                if (lastName != value)
                {
                    lastName = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(LastName));
                }
            }
        }

        /// <summary>
        /// Street address operates as a sort of permanent mailing address
        /// </summary>
        public string Street
        {
            get
            {
                return street;
            }
            set
            {
                if (street != value)
                {
                    street = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(Street));
                }
            }
        }
        public string City
        {
            get
            {
                return city;
            }
            set
            {
                if (city != value)
                {
                    city = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(City));
                }
            }
        }
        public string State
        {
            get
            {
                return state;
            }
            set
            {
                if (state != value)
                {
                    state = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(State));
                }
            }
        }
        public string PostalCode
        {
            get
            {
                return postalCode;
            }
            set
            {
                if (postalCode != value)
                {
                    postalCode = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(PostalCode));
                }
            }
        }
        public string Country
        {
            get
            {
                return country;
            }
            set
            {
                if (country != value)
                {
                    country = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(Country));
                }
            }
        }
        public string Email
        {
            get
            {
                return email;
            }
            set
            {
                if (email != value)
                {
                    email = value;
                    IsChanged = true;
                    OnPropertyChanged(nameof(Email));
                }
            }
        }

        /// <summary>
        /// Computed on every read from CultureInfo.CurrentCulture, for example "en-US". It has no
        /// backing field or setter, and nothing in this class raises a change notification for it.
        /// </summary>
        public string PreferredCulture
        {
            get
            {
                return CultureInfo.CurrentCulture.Name;
            }
        }

        /// <summary>
        /// Builds a new object that takes a snapshot of seven profile values. Street maps to
        /// AddressLine1 and Country maps to CountryCode, while City, PostalCode, Email, FirstName
        /// and LastName copy across directly. Later edits to the profile do not reach the returned
        /// address.
        /// </summary>
        public CustomerAddress BuildCustomerAddress()
        {
            return new CustomerAddress
            {
                AddressLine1 = this.Street,
                City = this.City,
                CountryCode = this.Country,
                Email = this.Email,
                FirstName = this.FirstName,
                LastName = this.LastName,
                PostalCode = this.PostalCode
            };
        }
    }
}
