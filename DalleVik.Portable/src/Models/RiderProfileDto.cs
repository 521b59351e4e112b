/*
 * Carries the rider profile between the app's RiderProfile and the endpoint. The constructor
 * copies each field from a profile, and ConvertToRiderProfile copies the same fields back, so both
 * member lists must change together when a field is added. The return trip is not a plain mirror:
 * a ride type of NONE becomes App.GetDefaultRideType for the given time service, and null dealer
 * ids or maintenance preferences become new empty objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.Models.Notifications;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.Models
{
    /// <summary>The rider profile as the profile endpoint sends and takes it.</summary>
    public class RiderProfileDto
    {
        /// <summary>
        /// Leaves every property at its default for a serializer to fill.
        /// </summary>
        public RiderProfileDto()
        {
        }

        /// <summary>
        /// Lists and collections are assigned, not copied, so this DTO and the profile share the
        /// same Groups, Settings, AcceptedEulas and PreferredDealerIds instances until one side
        /// replaces them.
        /// </summary>
        public RiderProfileDto(RiderProfile profile)
        {
            CurrentRideType = profile.CurrentRideType; Nickname = profile.Nickname; PhoneNumber = profile.PhoneNumber; Name = profile.Name;
            AcceptedEulas = profile.AcceptedEulas; EulaVersion = profile.EulaVersion; IsPhoneNumberShared = profile.IsPhoneNumberShared;
            IsLocationShared = profile.IsLocationShared; IsTrackerOn = profile.IsTrackerOn; PreferredDealerIds = profile.PreferredDealerIds;
            RiderColor = profile.RiderColor; NotifyRecommendedMaintenance = profile.NotifyRecommendedMaintenance; UseMetricUnits = profile.UseMetricUnits;
            Groups = profile.Groups; Settings = profile.Settings; FirstName = profile.FirstName; LastName = profile.LastName; Street = profile.Street;
            City = profile.City; State = profile.State; PostalCode = profile.PostalCode; Country = profile.Country; Email = profile.Email;
            LastModifiedDate = profile.LastModifiedDate;
        }

        /// <summary>
        /// AppSku.NONE is treated as no choice and is turned into the default ride type during
        /// conversion.
        /// </summary>
        public AppSku CurrentRideType { get; set; }
        public string Nickname { get; set; }
        public string PhoneNumber { get; set; }
        public string Name { get; set; }
        public List<AcceptedEula> AcceptedEulas { get; set; }
        public string EulaVersion { get; set; }
        /// <summary>
        /// Nullable, unlike IsLocationShared, so an absent value stays distinct from false.
        /// </summary>
        public bool? IsPhoneNumberShared { get; set; }
        public bool IsLocationShared { get; set; }
        public bool IsTrackerOn { get; set; }
        /// <summary>
        /// ConvertToRiderProfile replaces null with an empty collection, so the converted profile
        /// never holds null here.
        /// </summary>
        public ObservableCollection<string> PreferredDealerIds { get; set; }
        public EntityColor? RiderColor { get; set; }
        public NotificationPreferences NotifyRecommendedMaintenance { get; set; }
        public bool UseMetricUnits { get; set; }
        public List<Group> Groups { get; set; }
        public List<ProfileNotificationSettings> Settings { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }
        public DateTime? LastModifiedDate { get; set; }

        /// <summary>A profile without a ride type gets the default one.</summary>
        public RiderProfile ConvertToRiderProfile(ITimeService timeService) => new RiderProfile
        {
            CurrentRideType = CurrentRideType == AppSku.NONE ? App.GetDefaultRideType(timeService) : CurrentRideType,
            Nickname = Nickname, PhoneNumber = PhoneNumber, Name = Name, AcceptedEulas = AcceptedEulas, EulaVersion = EulaVersion,
            IsPhoneNumberShared = IsPhoneNumberShared, IsLocationShared = IsLocationShared, IsTrackerOn = IsTrackerOn,
            PreferredDealerIds = PreferredDealerIds ?? new ObservableCollection<string>(), RiderColor = RiderColor,
            NotifyRecommendedMaintenance = NotifyRecommendedMaintenance ?? new NotificationPreferences(), UseMetricUnits = UseMetricUnits,
            Groups = Groups, Settings = Settings, FirstName = FirstName, LastName = LastName, Street = Street, City = City, State = State,
            PostalCode = PostalCode, Country = Country, Email = Email, LastModifiedDate = LastModifiedDate,
        };
    }
}
