/*
 * Holds one active vehicle alert read from JSON and turns it into a ConnectedVehicleActiveAlert
 * model. The date fields come from BaseDto, and the locations and distance come from the nested
 * properties object.
 */
using Newtonsoft.Json;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Portable.Models
{
	public class ActiveAlertDto : BaseDto, IEnableLogger
	{
		[JsonProperty("vin")]
		public string Vin { get; set; }

		[JsonProperty("notificationType")]
		public string NotificationType { get; set; }

		[JsonProperty("eventDate", NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? EventDate { get; set; }

		[JsonProperty("properties")]
		public ActiveAlertPropertiesDto Properties { get; set; }

		public ConnectedVehicleActiveAlert ConvertToConnectedVehicleActiveAlert()
		{
			// Missing properties or locations give an empty list, not null. Each location is
			// mapped through ToModel. A missing distance becomes 0.
			return new ConnectedVehicleActiveAlert
			{
				Vin = Vin,
				NotificationType = NotificationType,
				EventDate = EventDate,
				CreationDate = CreationDate,
				ModificationDate = ModificationDate,
				DeletionDate = DeletionDate,
				Locations = Properties?.Locations == null
					? new List<ConnectedVehicleLocation>()
					: Properties?.Locations?.Select(x => x.ToModel())?.ToList(),
				DistanceSinceAlert = Properties?.DistanceSinceAlert ?? 0
			};
		}
	}

	public class ActiveAlertPropertiesDto
	{
		[JsonProperty("locations")]
		public List<ConnectedVehicleLocationDto> Locations { get; set; }

		[JsonProperty("distanceSinceAlert")]
		public double? DistanceSinceAlert { get; set; }
	}
}
