/*
 * Maps a vehicle's security settings between the model and JSON. Only Vin is dropped from the JSON
 * when null, so the other fields are always written, null or not. The constructor sets Vin even
 * when the settings are null, and the other fields then keep their defaults.
 * ConvertToVehicleSecuritySettings copies everything back unchanged.
 */
using Newtonsoft.Json;
using Splat;
using System;

namespace DalleVik.Portable.Models
{
	public class VehicleSecuritySettingsDto : IEnableLogger
	{
		[JsonProperty(PropertyName = "vin", NullValueHandling = NullValueHandling.Ignore)]
		public string Vin { get; set; }

		[JsonProperty(PropertyName = "state")]
		public string LocationAlertState { get; set; }

		[JsonProperty(PropertyName = "status")]
		public string Status { get; set; }

		[JsonProperty(PropertyName = "bumpAlert")]
		public bool BumpAlert { get; set; }

		[JsonProperty(PropertyName = "sleepUntil")]
		public DateTime? SleepUntil { get; set; }

		public VehicleSecuritySettingsDto(VehicleSecuritySettings securitySettings, string vin)
		{
			Vin = vin;
			if (securitySettings == null)
			{
				return;
			}
			LocationAlertState = securitySettings.LocationAlertState;
			Status = securitySettings.Status;
			BumpAlert = securitySettings.BumpAlert;
			SleepUntil = securitySettings.SleepUntil;
		}

		public VehicleSecuritySettings ConvertToVehicleSecuritySettings()
		{
			return new VehicleSecuritySettings
			{
				Vin = Vin,
				LocationAlertState = LocationAlertState,
				Status = Status,
				BumpAlert = BumpAlert,
				SleepUntil = SleepUntil
			};
		}

	}
}
