/*
 * String names of features, held as constants. Because they are const, each value is copied into
 * the code that uses it at compile time, so changing one needs dependent assemblies rebuilt. Some
 * identifiers differ from their string values in spelling or case. Only the string value takes
 * part in any comparison.
 */
namespace DalleVik.Portable.Models
{
	public class FCSFeatureConsts
	{
		public const string CheckinMessages = "CheckInMessages";
		public const string GroupRide = "GroupRide";
		public const string GroupRideMessageing = "GroupRideMessaging";
		public const string GroupRidePlus = "GroupRidePlus";
		public const string IgnitionSecurity = "IgnitionSecurity";
		public const string IssueDiagnosis = "IssueDiagnosis";
		public const string PrivacySettings = "PrivacySettings";
		public const string LocationAlerts = "LocationAlerts";
		public const string MaintenanceReminders = "MaintenanceReminders";
		public const string OtaUpdates = "OtaUpdates";
		public const string RemoteVehicleHealth = "RemoteVehicleHealth";
		public const string RemoteVehicleLocator = "RemoteVehicleLocator";
		public const string RemoteWake = "RemoteWake";
		public const string RideTracking = "RideTracking";
		public const string RideTrackingPlus = "RideTrackingPlus";
		public const string RouteSync = "RouteSync";
		public const string SatelliteMaps = "SatelliteMaps";
		public const string Telematics = "Telematics";
		public const string Traffic = "Traffic";
		public const string VehicleGroupRide = "VehicleGroupRide";
		public const string WaypointSync = "WaypointSync";
		public const string Weather = "Weather";
	}
}
