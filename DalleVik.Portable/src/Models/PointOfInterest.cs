/*
 * Models a map point of interest on top of Annotation, holding its contact details, opening hours,
 * type, photos and premium club data. Most values are plain get/set properties with no checks. The
 * coordinate and ID come from the base class: CoordinateString and ToString format them, and
 * ToPlannedRideFeature turns the point into a stop feature for a planned ride. Clone gives a
 * shallow copy.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using TinyIoC;
namespace DalleVik.Portable.Models
{
	[SuppressMessage ("ReSharper", "InconsistentNaming")]
	public class PointOfInterest : Annotation
	{
		public PointOfInterest ()
		{
			// Points of interest are shown only from zoom level 8 upward. The value is set in the
			// constructor so every new instance starts with this default.
			this.MinZoomLevel = 8;
		}
		// Fields
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private Address address;

		/// <summary>
		/// Like the address field, each backing field is hidden from the debugger's variable views,
		/// so only the matching property shows when an instance is inspected.
		/// </summary>
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private string email;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private WeekHours hours;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private string name;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private string phone;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private string photo;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private POIType poiType;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private int skPoiCategory;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private string website;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private bool offlineSource;

		// Properties

		public Address Address {
			get {
				return this.address;
			}
			set {
				this.address = value;
			}
		}

		public string Email {
			get {
				return this.email;
			}
			set {
				this.email = value;
			}
		}

		public WeekHours Hours {
			get {
				return this.hours;
			}
			set {
				this.hours = value;
			}
		}

		public string Name {
			get {
				return this.name;
			}
			set {
				this.name = value;
			}
		}

		public string Phone {
			get {
				return this.phone;
			}
			set {
				this.phone = value;
			}
		}

		public string Photo {
			get {
				return this.photo;
			}
			set {
				this.photo = value;
			}
		}

		public POIType POIType {
			get {
				return this.poiType;
			}
			set {
				this.poiType = value;
			}
		}

		public int SKPOICategory {
			get {
				return this.skPoiCategory;
			}
			set {
				this.skPoiCategory = value;
			}
		}

		public string Website {
			get {
				return this.website;
			}
			set {
				this.website = value;
			}
		}

		/// <summary>
		/// Marks a point that came from offline data.
		/// </summary>
		public bool OfflineSource {
			get {
				return this.offlineSource;
			}
			set {
				this.offlineSource = value;
			}
		}

		/// <summary>
		/// These auto-properties have no explicit backing fields, so they appear in the debugger as
		/// usual.
		/// </summary>
		public string Description { get; set; }
		public string[] Photos { get; set; }
		public POIStatus POIStatus { get; set; }
		public bool IsPremium { get; set; }
		public string SponsoredClubId { get; set; }
		public string PremiumClubName { get; set; }
		public string PremiumClubWebsite { get; set; }

		/// <summary>
		/// MemberwiseClone copies references rather than objects, so Address, Hours and the Photos
		/// array stay shared with the original, and editing Photos[0] on the clone also changes the
		/// source.
		/// </summary>
		public PointOfInterest Clone() => (PointOfInterest)MemberwiseClone();

		/// <summary>
		/// Passes the inherited GeoCoordinate and GuidKey with Name, passes null as the second
		/// argument, and tags the stop with the point-of-interest waypoint type.
		/// </summary>
		public V2.PlannedRideFeature ToPlannedRideFeature() =>
			V2.PlannedRideFeatureCollection.CreateStopFeature(GeoCoordinate, null, Name, GuidKey, V2.PlannedRideFeatureWaypointProperties.PointOfInterestType);

		// Read-only properties

		public string CoordinateString {
			get {
				// Latitude comes first, then longitude, each with five fixed decimals and joined
				// by a comma with no space. For example, 52.520008 and 13.404954 give
				// "52.52001,13.40495".
				return string.Format(CultureInfo.InvariantCulture, "{0:f5},{1:f5}", this.GeoCoordinate.Latitude, this.GeoCoordinate.Longitude);
			}
		}

		/// <summary>
		/// Reads the display text through the GetDisplayValue extension on the enum value.
		/// </summary>
		public string POITypeString {
			get {
				return this.POIType.GetDisplayValue();
			}
		}

		/// <summary>
		/// Id and GeoCoordinate are not declared in this class, so they are inherited from
		/// Annotation.
		/// </summary>
		public override string ToString()
		{
			// Reads CoordinateString, so the output depends on GeoCoordinate being set.
			return string.Format(@"[PointOfInterest: Address={0}, Email={1}, Hours={2}, Name={3}, Phone={4}, Photo={5}, POIType={6}, SKPOICategory={7}, Website={8}, CoordinateString={9}, POITypeString={10}, HoursAllDays={11}, ID={12}]", this.Address, this.Email, this.Hours, this.Name, this.Phone, this.Photo, this.POIType, this.SKPOICategory, this.Website, this.CoordinateString, this.POITypeString, this.Hours, this.Id);
		}
	}
}
