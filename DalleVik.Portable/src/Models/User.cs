/*
 * Holds a user's account state: tokens, the profile JSON from the auth server, vehicles, dealers,
 * and rider and customer profile fields. Assigning ProfileJson deserializes it into the
 * UserProfileDetail that Profile returns. UserId, Email and IsPreviewFeatureUser all read through
 * Profile with no null check, so ProfileJson or Profile must be set before they are read.
 * Newtonsoft serialization skips the JsonIgnore members, which are derived or runtime-only.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;
using Splat;

namespace DalleVik.Portable.Models
{
	public class User : ModelBase, IEnableLogger
	{
		/// <summary>
		/// Shared by ProfileJson and Profile; whichever was assigned last decides what the derived
		/// getters see.
		/// </summary>
		UserProfileDetail userProfileDetail;
		Newtonsoft.Json.Linq.JObject profileJson;

		/// <summary>
		/// Both collections start empty so that Vehicles, PreferredDealers and PreferredDealer can
		/// be used without null checks on a new user.
		/// </summary>
		public User()
		{
			Vehicles = new ObservableCollection<Vehicle> ();
			PreferredDealers = new ObservableCollection<Dealer> ();
		}

		BuddyProfileColor buddyProfileColor;
		/**
		 * @description profile image color
		 */
		public BuddyProfileColor BuddyProfileColor
		{
			get { return buddyProfileColor; }
			set { buddyProfileColor = value; }
		}
		/**
		 * @description The Home/Customer ID of the current user.
		 */
		[JsonIgnore]
		public string UserId
		{
			get { return Profile.UserId; }
		}

		[JsonIgnore]
		public string Email
		{
			get { return Profile.Email; }
		}

		[JsonIgnore]
		public bool IsPreviewFeatureUser
		{
			// Role names that do not parse as a UserRole (Enum.TryParse is case-sensitive here)
			// are skipped rather than failing. For example, roles ["Admin",
			// "ROLE_PreviewFeatureUser"] give true on the second entry.
			get
			{
				foreach (string roleName in Profile.Roles)
				{
					UserRole role;
					if (Enum.TryParse(roleName, out role) && role == UserRole.ROLE_PreviewFeatureUser)
						return true;
				}
				return false;
			}
		}

		/**
		 * @description The vehicles associated with this user.
		 */
		ObservableCollection<Vehicle> vehicles;
		public ObservableCollection<Vehicle> Vehicles
		{
			get { return vehicles; }
			set { vehicles = value; }
		}

        public Guid? SelectedVehicleGuid { get; set; }

        public bool HasYouthVehicle { get; set; }

        ObservableCollection<Dealer> preferredDealers;
        public ObservableCollection<Dealer> PreferredDealers { get { return preferredDealers; } set { preferredDealers = value; } }
        
        public Dealer PreferredDealer
        {
            get
            {
                // The loop only takes the first element and returns it at once; it never looks
                // past index 0.
                foreach (Dealer dealer in PreferredDealers)
                {
                    return dealer;
                }
                // An empty list yields a fresh, unsaved Dealer rather than null, so callers cannot
                // tell "none chosen" from a blank dealer by a null check.
                return new Dealer();
            }

            // Replaces the whole list, so after a set the collection holds exactly the one dealer
            // given, even if that value is null.
            set
            {
                preferredDealers.Clear();
                preferredDealers.Add(value);
            }
        }
        
		string accessToken;
		public string AccessToken { get { return accessToken; } set { accessToken = value; } }

		string idToken;
		public string IdToken { get { return idToken; } set { idToken = value; } }

		string refreshToken;
		public string RefreshToken { get { return refreshToken; } set { refreshToken = value; } }

		/**
		 * @desc Handshake json from auth server
		 */
		public Newtonsoft.Json.Linq.JObject ProfileJson
		{
			get { return profileJson;  }
			set
			{
				profileJson = value;
				// A null value clears the JSON but leaves the previous Profile in place.
				if (value == null)
					return;
				// If the JSON does not fit UserProfileDetail, the error is logged and swallowed,
				// and Profile keeps its previous value.
				try
				{
					userProfileDetail = profileJson.ToObject<UserProfileDetail>();
				}
				catch(Exception e)
				{
					this.Log().ErrorException("Unable to deserialize profile json", e);
				}
			}
		}

		public UserProfileDetail Profile
		{
			get { return userProfileDetail; }
			set { userProfileDetail = value; }
		}

		public AppSku CurrentRideType { get; set; }
		public string RiderNickname { get; set; }
		public string Username { get; set; }
		public ObservableCollection<CheckInContact> CheckInContacts { get; set; } = new ObservableCollection<CheckInContact>();
		public string RiderPhoneNumber { get; set; }
		public bool RiderIsPhoneShared { get; set; }
		public bool RiderIsAnonymousLocationShared { get; set; }
		public ObservableCollection<string> PreferredDealerIds { get; set; }
		public string EulaVersion { get; set; }
		public List<AcceptedEula> AcceptedEulas { get; set; }
		public NotificationPreferences NotifyRecommendedMaintenance { get; set; }
		public DateTime? RiderProfileLastModifiedDate { get; set; }
		public bool UseMetricUnits { get; set; }
		public List<GroupRide.Group> Groups { get; set; }
		public List<Notifications.ProfileNotificationSettings> Settings { get; set; }
		public EntityColor ProfileColor { get; set; }
		/// <summary>
		/// Created once per User with the leader history limit from GroupRideServiceBase, and never
		/// replaced or serialized.
		/// </summary>
		[JsonIgnore]
		public GroupRideLeaderStatus TrackerFollowing { get; } = new GroupRideLeaderStatus(Services.GroupRide.GroupRideServiceBase.MaxLeaderHistory);

		/// <summary>
		/// The rider profile fields kept on the user, as a profile (a new copy on each read).
		/// </summary>
		[JsonIgnore]
		public RiderProfile RiderProfile => new RiderProfile
		{
			CurrentRideType = CurrentRideType, Nickname = RiderNickname, PhoneNumber = RiderPhoneNumber, IsPhoneNumberShared = RiderIsPhoneShared,
			IsLocationShared = RiderIsAnonymousLocationShared, PreferredDealerIds = PreferredDealerIds ?? new ObservableCollection<string>(), EulaVersion = EulaVersion,
			AcceptedEulas = AcceptedEulas, NotifyRecommendedMaintenance = NotifyRecommendedMaintenance ?? new NotificationPreferences(),
			UseMetricUnits = UseMetricUnits, Name = Name, Groups = Groups, Settings = Settings, RiderColor = ProfileColor, LastModifiedDate = RiderProfileLastModifiedDate,
		};

		public bool HasDisabledAutoRidingConditionsPrompt { get; set; }
		public string ProfileFirstName { get; set; }
		public string ProfileLastName { get; set; }
		public IList<Customer.CustomerAddress> ProfileAddresses { get; set; }
		public IList<Customer.CustomerPhone> ProfilePhones { get; set; }

		/// <summary>
		/// The customer profile fields kept on the user, as a profile (a new copy on each read; null until one was saved).
		/// </summary>
		[JsonIgnore]
		public Customer.CustomerProfile CustomerProfile => ProfileFirstName == null && ProfileLastName == null && ProfileAddresses == null && ProfilePhones == null ? null
			: new Customer.CustomerProfile { FirstName = ProfileFirstName, LastName = ProfileLastName, Addresses = ProfileAddresses ?? new List<Customer.CustomerAddress>(), Phones = ProfilePhones ?? new List<Customer.CustomerPhone>() };

		bool hasSeenGemDisclaimer;
		public bool HasSeenGemDisclaimer
		{
			get { return hasSeenGemDisclaimer; }
			set { hasSeenGemDisclaimer = value; }
		}
	}
}
