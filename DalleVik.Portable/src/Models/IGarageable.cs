/*
 * Defines what a garage vehicle exposes: identity keys, make and model details, imagery,
 * connected-vehicle flags and data, maintenance records and gauge settings. Only the maintenance
 * records and the platform value can be set through this interface; every other member is
 * read-only here.
 */
using System;
using System.Collections.ObjectModel;
using DalleVik.Portable.Models.Gauge;

namespace DalleVik.Portable.Models
{
	public interface IGarageable
	{
		Guid Guid { get; }

		string GuidKey { get; }

		string Name { get; }

		bool? IsConnectedEligible { get; }

		bool? IsConnectedEquipment { get; }

		bool ShouldPollForLocation { get; }

		string Make { get; }

		string Model { get; }

		string ModelId { get; }

		int? ModelYear { get; }

		AppSku AppSku { get; }

		bool VehicleIsAssociatedWithAppSku { get; }

		VehicleClassCode? ClassCode { get; }

		bool HasDisplay { get; }

		string PrimaryImageUrl { get; }

		string PlaceholderSilhouette { get; }

		bool IsGeofenceEnabled { get; }

		string ModelHealthSetIdentifier { get; }

		IConnectedData ConnectedDataProperties { get; }

		/// <summary>
		/// Being an ObservableCollection, adds and removes raise change notifications, while
		/// assigning a new instance replaces the whole list.
		/// </summary>
		ObservableCollection<MaintenanceServiceRecord> MaintenanceRecords { get; set; }

		GaugeConfigurationType? GaugeConfigurationType { get; }

		GaugeConfiguration GaugeConfiguration { get; }

		FCSModelPlatform FCSModelPlatform { get; set; }

		void ApplyNewTelemetryValues(IConnectedTelemetry connectedTelemetry);

		IConnectedLocation GetLastRecordedLocationIfExists();
	}
}
