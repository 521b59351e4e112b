/*
 * Holds the data for one trail system as plain get/set properties over private fields, with no
 * validation or change notification in any setter. The constructor gives the four list properties
 * empty ObservableCollections so items can be added at once, while Address, Season and the other
 * references start null. Nested enums name the listing type, vehicle classes and open/closed
 * state. Nested classes hold season dates, action links and images. ToPlannedRideFeature turns the
 * location, name and key into a stop for a planned ride.
 */
using System;
using DalleVik.Portable.Models;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Xamarin.Forms;
using System.ComponentModel.DataAnnotations;


namespace DalleVik.Portable
{
	public class TrailSystem: ModelWithLocation
	{
		/// <summary>
		/// Only the collections are created here, and their setters accept any value including
		/// null, so code reading a list after it has been reassigned should not assume it is
		/// non-null.
		/// </summary>
		public TrailSystem()
		{
			this.CallsToAction = new ObservableCollection<TrailSystemCallToAction>();
			this.VehicleClasses = new ObservableCollection<TrailSystemVehicleClass>();
			this.Images = new ObservableCollection<TrailSystemImage>();
			this.Contacts = new ObservableCollection<ExternalContact>();
		}


		#region TrailSystemProperties

		public Address Address 
		{ 
			get { return this.address; }
			set { this.address = value; }
		}

		public string Name
		{ 
			get { return this.name; }
			set { this.name = value; }
		}


		public string Description
		{ 
			get { return this.description; }
			set { this.description = value; }
		}


		/// <summary>
		/// Starts null because the constructor never creates a TrailSystemSeason, so Season must be
		/// checked before reading Begin or End.
		/// </summary>
		public TrailSystemSeason Season
		{ 
			get { return this.season; }
			set { this.season = value; }
		}


		public ObservableCollection<TrailSystemCallToAction> CallsToAction
		{ 
			get { return this.callsToAction; }
			set {
				this.callsToAction = value;
			}
		}

		public  ObservableCollection<TrailSystemVehicleClass> VehicleClasses
		{ 
			get { return this.vehicleClasses; }
			set { this.vehicleClasses = value; }
		}


		public ObservableCollection<TrailSystemImage> Images
		{ 
			get { return this.images; }
			set { this.images = value; }
		}


		public ObservableCollection<ExternalContact> Contacts
		{ 
			get { return this.contacts; }
			set { this.contacts = value; }
		}



		public TrailSystemType TypeIndicator
		{ 
			get { return this.typeIndicator; }
			set { this.typeIndicator = value; }
		}



		public Uri Logo
		{ 
			get { return this.logo; }
			set { this.logo = value; }
		}


		/// <summary>
		/// Nullable so that an unknown length stays distinct from a real length of zero; AreaAcres
		/// below follows the same pattern.
		/// </summary>
		public double? TotalMiles
		{ 
			get { return this.totalMiles; }
			set { this.totalMiles = value; }
		}


		public int? AreaAcres
		{ 
			get { return this.areaAcres; }
			set { this.areaAcres = value; }
		}


		/// <summary>
		/// Reads as Open, the zero value of TrailSystemAccessibility, when never assigned.
		/// </summary>
		public TrailSystemAccessibility AccessibilityOverride
		{ 
			get { return this.accessibilityOverride; }
			set { this.accessibilityOverride = value; }
		}

		public DateTime? EventDate
		{ 
			get { return this.eventDate; }
			set { this.eventDate = value; }
		}


		public bool? AdmissionFeeExists
		{ 
			get { return this.admissionFeeExists; }
			set { this.admissionFeeExists = value; }
		}


		public string DataSource
		{ 
			get { return this.dataSource; }
			set { this.dataSource = value; }
		}

		/// <summary>
		/// GeoCoordinate and GuidKey are not declared here and come from ModelWithLocation; null
		/// goes in as the second argument, and the stop is tagged with the AdhocType waypoint type.
		/// </summary>
		public Models.V2.PlannedRideFeature ToPlannedRideFeature() =>
			Models.V2.PlannedRideFeatureCollection.CreateStopFeature(GeoCoordinate, null, Name, GuidKey, Models.V2.PlannedRideFeatureWaypointProperties.AdhocType);

		#endregion


		#region TrailSystem Enums

		/// <summary>
		/// The Display names give each value's label. All is 0, so an unset TypeIndicator reads as
		/// All, and the rest count up from 1 in order; for example, RzrEvent is 7.
		/// </summary>
		public enum TrailSystemType {
			[Display(Name = "All")]
			All = 0,
			[Display(Name = "Trail System")]
			TrailSystem,
			[Display(Name = "Private Ride Park")]
			PrivateRidePark,
			[Display(Name = "Fun Treks")]
			Funtreks,
			[Display(Name = "Road Runner")]
			RoadRunner,
			[Display(Name = "Rzr Demo Tour")]
			RzrDemoTour,
			[Display(Name = "Snow Demo Tour")]
			SnowDemoTour,
			[Display(Name = "Rzr Event")]
			RzrEvent,
			[Display(Name = "Snow Event")]
			SnowEvent,
			[Display(Name = "Destination Rensaren")]
			DestinationRensaren};

		/// <summary>
		/// TrailSystemTypeConverter builds icon resource names from these member names via
		/// ToString(), so renaming a member changes which embedded image is looked up.
		/// </summary>
		public enum TrailSystemVehicleClass {
			ALL = 0,
			ATV,
			ORV,
			HLV,
			ROV,
			ROV50,
			OHM,
			SNO,
			ORM,
			OHV,
			Closed,
			DesignatedPaved,
			DesignatedUnpaved,
			UnmaintainedORV
		};

		/// <summary>
		/// Open is 0, Closed 1 and NA 2. TrailSystemTypeConverter turns a bool into only Open or
		/// Closed, while its ConvertBack can yield any of the three from a matching name.
		/// </summary>
		public enum TrailSystemAccessibility {
			Open = 0,
			Closed,
			NA
		};

		#endregion

		#region Private Properties

		private Address address;
		private string name;
		private string description;
		private TrailSystemSeason season;
		private ObservableCollection<TrailSystemCallToAction> callsToAction;
		private ObservableCollection<TrailSystemVehicleClass> vehicleClasses;
		private ObservableCollection<TrailSystemImage> images;
		private ObservableCollection<ExternalContact> contacts;
		private TrailSystemType typeIndicator;
		private Uri logo;
		private double? totalMiles;
		private int? areaAcres;
		private TrailSystemAccessibility accessibilityOverride;
		private DateTime? eventDate;
		private bool? admissionFeeExists;
		private string dataSource;

		#endregion


		#region Encapsulated Objects


		/// <summary>
		/// Either date may be null, leaving that side of the season open, and nothing checks that
		/// Begin comes before End.
		/// </summary>
		public class TrailSystemSeason
		{

			#region TrailSystemSeason Properties

			public DateTime? Begin
			{ 
				get { return this.begin; }
				set { this.begin = value; }
			}

			public DateTime? End
			{ 
				get { return this.end; }
				set { this.end = value; }
			}

			#endregion

			#region Private Properties

			private DateTime? begin;
			private DateTime? end;

			#endregion

		}

		/// <summary>
		/// Url is a plain string, unlike Logo's Uri, so it is not checked as a URI when set.
		/// </summary>
		public class TrailSystemCallToAction
		{

			#region TrailSystemCallToAction Properties

			public string Hypertext
			{ 
				get { return this.hypertext; }
				set { this.hypertext = value; }
			}

			public string Url
			{ 
				get { return this.url; }
				set { this.url = value; }
			}

			#endregion

			#region Private Properties

			private string hypertext;
			private string url;

			#endregion

		}


		public class TrailSystemImage
		{

			#region TrailSystemImage Properties

			public string ImageUrl
			{ 
				get { return this.imageUrl; }
				set { this.imageUrl = value; }
			}

			public string Alt
			{ 
				get { return this.alt; }
				set { this.alt = value; }
			}


			public string Description
			{ 
				get { return this.description; }
				set { this.description = value; }
			}

			#endregion

			#region Private Properties

			private string imageUrl;
			private string alt;
			private string description;

			#endregion

		}





		#endregion

	}
}
