using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
	/// <summary>
	/// Cloud-reported state of one motorcycle. Callers can assign only the snapshot path, address,
	/// health set and plugin-disconnect flag. Every other member is read-only through this
	/// interface.
	/// </summary>
	public interface IConnectedData
	{
		/// <summary>
		/// The last recorded location the motorcycle has reported to the cloud.
		/// </summary>
		IConnectedLocation LastRecordedLocation { get; }

		/// <summary>
		/// The list of recorded locations the motorcycle has reported to the cloud.
		/// </summary>
		IEnumerable<IConnectedLocation> RecordedLocations { get; }

		/// <summary>
		/// This is a path to a static snapshot image of the last recorded location
		/// </summary>
		string LocationSnapshotPath { get; set; }

		/// <summary>
		/// This value contains the address of the last recorded location
		/// </summary>
		Address Address { get; set; }

		ModelHealthSet ModelHealthSet { get; set; }

		/// <summary>
		/// Gets last received connected telemetry data
		/// </summary>
		IConnectedTelemetry ConnectedTelemetryProperties { get; }

		/// <summary>
		/// Current time stamp for all vehicle connected data. Indicates the most recent data received from the RideCommand platform.
		/// </summary>
		DateTime? TimeStamp { get; }

		/// <summary>
		/// Current time stamp for connected vehicle location data
		/// </summary>
		DateTime? LocationTimeStamp { get; }

		/// <summary>
		/// Current time stamp for connected vehicle telemetry data
		/// </summary>
		DateTime? TelemetryTimeStamp { get; }

		/// <summary>
		/// Indicates whether the vehicle is physically disconnected from a connected plugin device
		/// </summary>
		bool IsPluginDeviceDisconnected { get; set; }

		/// <summary>
		/// Indicates whether or not the owner has a valid RideCommand+ subscription
		/// </summary>
		bool HasValidRideCommandPlusSubscription { get; }

		/// <summary>
		/// Gets the number of days before the RideCommand+ subscription expires
		/// </summary>
		double RideCommandPlusSubscriptionDaysBeforeExpiration { get; }

		/// <summary>
		/// Telemetry has no setter here, so this is the only member through which callers hand in
		/// new telemetry. All three time stamps are nullable and may be absent.
		/// </summary>
		void ApplyConnectedTelemetryValues(IConnectedTelemetry connectedTelemetry);
	}
}
