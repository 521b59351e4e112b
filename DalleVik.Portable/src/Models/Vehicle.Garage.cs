/*
 * Holds the vehicle's garage state: identity, connectivity flags, connected telemetry, gauge
 * configuration, maintenance, settings, images and notifications. Every settable property goes
 * through Set, which ignores an unchanged value and otherwise stores it, marks the vehicle changed
 * and raises a change notification. Telemetry arrives through ApplyNewTelemetryValues, which
 * passes it to the connected data and then recomputes GaugeConfiguration; ClearTelemetryValues
 * does the same with null. JsonIgnore members are derived or runtime-only, so Clone's JSON round
 * trip does not carry them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.Gauge;

namespace DalleVik.Portable.Models
{
	/// <summary>
	/// The vehicle as a garage member: its connected data, gauges, features and schedule, as the garage services fill them.
	/// </summary>
	public partial class Vehicle : IGarageable
	{
		AppSku appSku;
		VehicleBrand? brand;
		VehicleClassCode? classCode;
		string modelId;
		string seriesCode;
		bool? isConnectedEligible;
		bool? isConnectedEquipment;
		/// <summary>
		/// Starts true, so a new vehicle counts as tied to the app's SKU until it is set otherwise.
		/// </summary>
		bool vehicleIsAssociatedWithAppSku = true;
		bool hasDisplay = true;
		bool isGeofenceEnabled;
		ConnectedVehicleData connectedVehicleData;
		/// <summary>
		/// Starts as an empty instance rather than null.
		/// </summary>
		VehicleIntegrationProperties vehicleIntegrationProperties = new VehicleIntegrationProperties();
		VehicleData vehicleData;
		MaintenanceSchedule maintenanceSchedule;
		List<VehicleDiagnosticTroubleCodes> diagnosticCodes;
		List<string> gaugeConfigurationPermission;
		FCSModelPlatform fcsModelPlatform;
		GaugeConfiguration gaugeConfiguration;
		ObservableCollection<MaintenanceServiceRecord> maintenanceServiceRecords = new ObservableCollection<MaintenanceServiceRecord>();

		/// <summary>
		/// Equality uses EqualityComparer&lt;T&gt;.Default, so for lists and other reference types
		/// without their own Equals, assigning the same instance raises nothing and edits inside it
		/// go unreported. IsChanged is set before the notification, so listeners already see the
		/// vehicle as changed. The bool result lets callers raise further notifications only on a
		/// real change.
		/// </summary>
		bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
				return false;
			field = value;
			IsChanged = true;
			OnPropertyChanged(propertyName);
			return true;
		}

		public AppSku AppSku { get => appSku; set => Set(ref appSku, value); }
		public VehicleBrand? Brand { get => brand; set => Set(ref brand, value); }
		public VehicleClassCode? ClassCode { get => classCode; set => Set(ref classCode, value); }
		public string ModelId { get => modelId; set => Set(ref modelId, value); }
		public string SeriesCode { get => seriesCode; set => Set(ref seriesCode, value); }
		public bool? IsConnectedEligible { get => isConnectedEligible; set => Set(ref isConnectedEligible, value); }
		public bool? IsConnectedEquipment { get => isConnectedEquipment; set => Set(ref isConnectedEquipment, value); }
		public bool VehicleIsAssociatedWithAppSku { get => vehicleIsAssociatedWithAppSku; set => Set(ref vehicleIsAssociatedWithAppSku, value); }
		public bool HasDisplay { get => hasDisplay; set => Set(ref hasDisplay, value); }
		public bool IsGeofenceEnabled { get => isGeofenceEnabled; set => Set(ref isGeofenceEnabled, value); }
		public VehicleIntegrationProperties VehicleIntegrationProperties { get => vehicleIntegrationProperties; set => Set(ref vehicleIntegrationProperties, value); }
		public VehicleData VehicleData { get => vehicleData; set => Set(ref vehicleData, value); }
		public MaintenanceSchedule MaintenanceSchedule { get => maintenanceSchedule; set => Set(ref maintenanceSchedule, value); }
		public List<VehicleDiagnosticTroubleCodes> DiagnosticCodes { get => diagnosticCodes; set => Set(ref diagnosticCodes, value); }
		public List<string> GaugeConfigurationPermission { get => gaugeConfigurationPermission; set => Set(ref gaugeConfigurationPermission, value); }
		public FCSModelPlatform FCSModelPlatform { get => fcsModelPlatform; set => Set(ref fcsModelPlatform, value); }

		public ConnectedVehicleData ConnectedVehicleData
		{
			get => connectedVehicleData;
			set
			{
				// ConnectedDataProperties is derived from this field, so it is notified as well,
				// but only when the value actually changed.
				if (Set(ref connectedVehicleData, value))
					OnPropertyChanged(nameof(ConnectedDataProperties));
			}
		}

		[JsonIgnore]
		public IConnectedData ConnectedDataProperties => ConnectedVehicleData;

		/// <summary>
		/// Connected vehicles report their location to the cloud; the others are not polled.
		/// </summary>
		[JsonIgnore]
		public bool ShouldPollForLocation => IsConnectedEquipment == true;

		[JsonIgnore]
		public string ModelHealthSetIdentifier => ModelId;

		/// <summary>
		/// Null when imageUrls is null or empty.
		/// </summary>
		[JsonIgnore]
		public string PrimaryImageUrl => imageUrls?.FirstOrDefault();

		/// <summary>
		/// Built from AppConfig.AppSku, not from this vehicle's AppSku property.
		/// </summary>
		[JsonIgnore]
		public string PlaceholderSilhouette => $"Ghost{AppConfig.AppSku}.png";

		/// <summary>
		/// Recomputed on every read and raises no change notification of its own.
		/// </summary>
		[JsonIgnore]
		public GaugeConfigurationType? GaugeConfigurationType => this.GetGaugeConfigurationType();

		/// <summary>
		/// Because of JsonIgnore, a clone starts with a null GaugeConfiguration until telemetry is
		/// applied to it.
		/// </summary>
		[JsonIgnore]
		public GaugeConfiguration GaugeConfiguration { get => gaugeConfiguration; set => Set(ref gaugeConfiguration, value); }

		ObservableCollection<MaintenanceServiceRecord> IGarageable.MaintenanceRecords
		{
			get => maintenanceServiceRecords;
			// The name is passed explicitly so that the notification reads MaintenanceRecords.
			set => Set(ref maintenanceServiceRecords, value, nameof(MaintenanceRecords));
		}

		public void ApplyNewTelemetryValues(IConnectedTelemetry connectedTelemetry)
		{
			// With no connected data or no telemetry nothing changes, including the gauge
			// configuration.
			if (ConnectedDataProperties == null || connectedTelemetry == null)
				return;

			ConnectedDataProperties.ApplyConnectedTelemetryValues(connectedTelemetry);
			// Recomputed after the telemetry is applied and set through Set, so listeners hear of
			// it only when the result differs.
			GaugeConfiguration = this.GetGaugeConfiguration();
		}

		VehicleSettings vehicleSettings;
		VehiclePrivacySettings privacySettings;
		VehicleSpecs.VehicleSpec vehicleSpec;
		ImageWithMetaData threeQuartersViewImage;
		string modelGroup, category;
		bool deviceConnected, hasLocationError;
		IDictionary<string, object> additionalProperties;

		public VehicleSettings VehicleSettings { get => vehicleSettings; set => Set(ref vehicleSettings, value); }
		public VehiclePrivacySettings PrivacySettings { get => privacySettings; set => Set(ref privacySettings, value); }
		public VehicleSpecs.VehicleSpec VehicleSpec { get => vehicleSpec; set => Set(ref vehicleSpec, value); }
		public ImageWithMetaData ThreeQuartersViewImage { get => threeQuartersViewImage; set => Set(ref threeQuartersViewImage, value); }
		public string ModelGroup { get => modelGroup; set => Set(ref modelGroup, value); }
		public string Category { get => category; set => Set(ref category, value); }
		public bool DeviceConnected { get => deviceConnected; set => Set(ref deviceConnected, value); }
		public bool HasLocationError { get => hasLocationError; set => Set(ref hasLocationError, value); }
		public IDictionary<string, object> AdditionalProperties { get => additionalProperties; set => Set(ref additionalProperties, value); }

		bool? isPolarisVehicle;
		IEnumerable<ImageWithMetaData> stockImages;
		ObservableCollection<VehicleResource> vehicleResources;

		public bool? IsPolarisVehicle { get => isPolarisVehicle; set => Set(ref isPolarisVehicle, value); }
		public IEnumerable<ImageWithMetaData> StockImages { get => stockImages; set => Set(ref stockImages, value); }
		public ObservableCollection<VehicleResource> VehicleResources { get => vehicleResources; set => Set(ref vehicleResources, value); }

		bool? hasAssociatedGeofence;
		ObservableCollection<VehicleNotification> vehicleNotifications;
		System.DateTime? lastSync;

		public bool? HasAssociatedGeofence { get => hasAssociatedGeofence; set => Set(ref hasAssociatedGeofence, value); }
		public ObservableCollection<VehicleNotification> VehicleNotifications { get => vehicleNotifications; set => Set(ref vehicleNotifications, value); }
		public System.DateTime? LastSync { get => lastSync; set => Set(ref lastSync, value); }

		/// <summary>
		/// The CMS entry the RC+ activation pages show for this vehicle: the Indian variant for that brand, else the full one.
		/// </summary>
		[JsonIgnore]
		public string CmsIdToDisplay => Brand == VehicleBrand.Indian ? Cms.CmsIdConsts.RideCommandPlusActivationFullPageModelIndCmsId : Cms.CmsIdConsts.RideCommandPlusActivationFullPageModelCmsId;

		/// <summary>
		/// Blank parts are dropped together with their spaces, so a missing Make gives the year and
		/// model joined by a single space.
		/// </summary>
		[JsonIgnore]
		public string YearMakeModelCombined => string.Join(" ", new[] { ModelYear?.ToString(), Make, Model }.Where(s => !string.IsNullOrWhiteSpace(s)));

		/// <summary>
		/// A null or empty Color gives the platform's default color; any other value is read as
		/// hex.
		/// </summary>
		[JsonIgnore]
		public Xamarin.Forms.Color BrandColor => string.IsNullOrEmpty(Color) ? Xamarin.Forms.Color.Default : Xamarin.Forms.Color.FromHex(Color);

		/// <summary>
		/// A deep copy made by serializing to JSON and back. JsonIgnore members are recomputed or
		/// left at their defaults, and the copy's setters run through Set during deserialization.
		/// </summary>
		public Vehicle Clone() => JsonConvert.DeserializeObject<Vehicle>(JsonConvert.SerializeObject(this));

		public void ClearTelemetryValues()
		{
			if (ConnectedDataProperties == null)
				return;
			// Hands null to ApplyConnectedTelemetryValues, the call ApplyNewTelemetryValues makes
			// with real telemetry, and drops the gauge configuration along with it.
			ConnectedDataProperties.ApplyConnectedTelemetryValues(null);
			GaugeConfiguration = null;
		}

		/// <summary>
		/// Null when there is no connected data.
		/// </summary>
		public IConnectedLocation GetLastRecordedLocationIfExists() => ConnectedDataProperties?.LastRecordedLocation;
	}
}
