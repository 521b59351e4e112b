/*
 * Maps a place record to and from JSON through Newtonsoft.Json and converts it into a
 * PointOfInterest. ToPointOfInterest gets its target from the overridable CreatePoi, then copies
 * text, contact, address, sponsor, photo, hours and date data onto it. It also derives an int Id
 * and a Guid from the string Id.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Models.DTOs.TrailApi;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Portable.Models.V2.DTOs
{
	public class PlacesBaseDto
	{
		[JsonProperty("Id", NullValueHandling=NullValueHandling.Ignore)]
		public string Id { get; set; }

		[JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
		public string Name { get; set; }

		[JsonProperty("email", NullValueHandling = NullValueHandling.Ignore)]
		public string Email { get; set; }

		[JsonProperty("description", NullValueHandling = NullValueHandling.Ignore)]
		public string Description { get; set; }

		[JsonProperty("website", NullValueHandling = NullValueHandling.Ignore)]
		public string Website { get; set; }

		[JsonProperty("photos", NullValueHandling = NullValueHandling.Ignore)]
		public List<Photo> Photos { get; set; }
		[JsonProperty("clubManagerNotes", NullValueHandling = NullValueHandling.Ignore)]
		public string ClubManagerNotes { get; set; }
		[JsonProperty("phone", NullValueHandling = NullValueHandling.Ignore)]
		public string Phone { get; set; }
		[JsonProperty("address", NullValueHandling = NullValueHandling.Ignore)]
		public Address Address { get; set; }
		/// <summary>
		/// Nullable, so an absent flag stays null, which ToPointOfInterest reads as leaving
		/// POIStatus untouched.
		/// </summary>
		[JsonProperty("isSponsorActive", NullValueHandling = NullValueHandling.Ignore)]
		public bool? IsSponsorActive { get; set; }
		/// <summary>
		/// With NullValueHandling.Ignore a JSON null here is skipped rather than assigned, so
		/// IsSponsor stays false.
		/// </summary>
		[JsonProperty("isSponsor", NullValueHandling = NullValueHandling.Ignore)]
		public bool IsSponsor { get; set; }
		[JsonProperty("sponsoredClubId", NullValueHandling = NullValueHandling.Ignore)]
		public string SponsoredClubId { get; set; }
		[JsonProperty("sponsoredClubName", NullValueHandling = NullValueHandling.Ignore)]
		public string SponsoredClubName { get; set; }
		[JsonProperty("sponsoredClubWebsites", NullValueHandling = NullValueHandling.Ignore)]
		public string SponsoredClubWebsite { get; set; }
		/// <summary>
		/// Without NullValueHandling.Ignore, a null HoursOfOperation is written out as null when
		/// serializing.
		/// </summary>
		[JsonProperty("hours")]
		public HoursOfOperation HoursOfOperation { get; set; }
		[JsonProperty("deletionDate", NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? DeletionDate { get; set; }
		[JsonProperty("lastModifiedDate", NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? LastModifiedDate { get; set; }

		/// <summary>
		/// A record with no "address" leaves Address as CreatePoi set it.
		/// </summary>
		public virtual PointOfInterest ToPointOfInterest()
		{
			// Taking the object from CreatePoi first lets a subclass supply a derived
			// PointOfInterest that the rest of the method fills.
			var poi = CreatePoi();
			// These are copied unconditionally, so null source values overwrite whatever CreatePoi
			// set.
			poi.Name = this.Name;
			poi.Description = this.Description;
			poi.Phone = this.Phone;
			// Builds a new Address from nineteen copied fields instead of sharing the DTO's
			// instance.
			poi.Address = this.Address == null ? poi.Address : new Address()
			{
				State = this.Address.State,
				City = this.Address.City,
				Country = this.Address.Country,
				PostalCode = this.Address.PostalCode,
				Street = this.Address.Street,
				Poi = this.Address.Poi,
				HouseNumberAndStreet = this.Address.HouseNumberAndStreet,
				Block = this.Address.Block,
				Neighborhood = this.Address.Neighborhood,
				CHome = this.Address.CHome,
				Locality = this.Address.Locality,
				Oaza = this.Address.Oaza,
				Place = this.Address.Place,
				District = this.Address.District,
				Region = this.Address.Region,
				RegionCode = this.Address.RegionCode,
				Prefecture = this.Address.Prefecture,
				County = this.Address.County,
				CountryCode = this.Address.CountryCode
			};
			poi.Website = this.Website;
			poi.Email = this.Email;
			poi.IsPremium = this.IsSponsor;
			poi.SponsoredClubId = this.SponsoredClubId;
			poi.PremiumClubName = this.SponsoredClubName;
			poi.PremiumClubWebsite = this.SponsoredClubWebsite;
			// The int Id comes from the string's hash code, or 0 when Id is null.
			poi.Id = this.Id?.GetHashCode() ?? 0;
			// A GUID-formatted Id is reused as Guid; anything else, such as "abc" or null, gets a
			// fresh random Guid on every call.
			if (Guid.TryParse(this.Id, out var guid))
			{
				poi.Guid = guid;
			}
			else
			{
				poi.Guid = Guid.NewGuid();
			}

			if (IsSponsorActive.HasValue)
			{
				poi.POIStatus = IsSponsorActive.Value ? POIStatus.Active : POIStatus.Inactive;
			}

			// Keeps only each photo's ImageUrl; an empty list gives an empty array.
			if (this.Photos != null)
			{
				poi.Photos = this.Photos.Select(p => p.ImageUrl).ToArray();
			}
			// HasData is set and HoursByDay starts empty before GetDayHoursForEachDay runs on the
			// source hours.
			if (this.HoursOfOperation != null)
			{
				var hours = new WeekHours();
				hours.HasData = true;
				hours.HoursByDay = new Dictionary<string, DayHours>();
				hours.GetDayHoursForEachDay(this.HoursOfOperation);
				poi.Hours = hours;
			}
			// Assigned even when null, clearing any dates CreatePoi set.
			poi.DeletionDate = this.DeletionDate;
			poi.LastModifiedDate = this.LastModifiedDate;

			return poi;
		}
		/// <summary>
		/// Override point for subclasses; the base returns a plain PointOfInterest.
		/// </summary>
		protected virtual PointOfInterest CreatePoi()
		{
			return new PointOfInterest();
		}
	}
}
