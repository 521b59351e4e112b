/*
 * Vehicle location JSON: one timed position with a bearing, and a response that lists positions
 * for a VIN. The position fields are not nullable, so missing JSON values read as 0 or as the
 * default DateTime.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
	public class ConnectedVehicleLocationDto
	{
		[JsonProperty("longitude")]
		public double Longitude { get; set; }
		[JsonProperty("latitude")]
		public double Latitude { get; set; }
		[JsonProperty("bearing")]
		public int Bearing { get; set; }
		[JsonProperty("time")]
		public System.DateTime Time { get; set; }

		/// <summary>
		/// Copies all four fields one-to-one into the model.
		/// </summary>
		public ConnectedVehicleLocation ToModel()
		{
			return new ConnectedVehicleLocation
			{
				Longitude = Longitude,
				Latitude = Latitude,
				Bearing = Bearing,
				Time = Time
			};
		}
	}
	public class VehicleLocationResponseDto
	{
		[JsonProperty("vin")]
		public string Vin { get; set; }

		[JsonProperty("locations")]
		public List<ConnectedVehicleLocationDto> Locations { get; set; }
	}
}
