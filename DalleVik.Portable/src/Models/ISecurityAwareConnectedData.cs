using System.Collections.Generic;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;

namespace DalleVik.Portable.Models
{
	/// <summary>
	/// Adds security state to IConnectedData. HasOwner is nullable, which keeps unknown apart from
	/// false.
	/// </summary>
	public interface ISecurityAwareConnectedData : IConnectedData
	{
		/// <summary>
		/// A list of all the active security alerts on a vehicle
		/// </summary>
		List<ConnectedVehicleActiveAlert> ActiveAlerts { get; set; }

		/// <summary>
		/// Ignition Security settings for a vehicle
		/// </summary>
		VehicleSecuritySettings SecuritySettings { get; set; }

		/// <summary>
		/// Ignition security status for a vehicle
		/// </summary>
		VehicleIgnitionSecurityStatus IgnitionSecurityStatus { get; set; }

		/// <summary>
		/// Bool property to keep track of whether or not the vehicle has a verified owner
		/// </summary>
		bool? HasOwner { get; set; }

		/// <summary>
		/// Ownership is checked per user id, separately from the HasOwner flag.
		/// </summary>
		bool IsUserOwner(string userId);
	}
}
