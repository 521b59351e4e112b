/*
 * Result of a device connection check for a vehicle: its VIN, whether it is connected and its
 * eligibility status.
 */
namespace DalleVik.Portable.Models
{
	public class ConnectedDeviceResponse
	{
		public string VIN { get; set; }

		public bool IsConnected { get; set; }

		public ConnectedDeviceEligibilityEnum Status { get; set; }
	}
}
