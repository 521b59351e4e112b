using System.Collections.Generic;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;
using DalleVik.RemoteOperations.Models;
using DalleVik.RemoteOperations.Models.TcuPlatform;

namespace DalleVik.Portable.Models
{
	/// <summary>
	/// Remote-command state of the telematics unit. It does not extend IConnectedData.
	/// EligibleCommandCodes is keyed by code, so each code holds at most one modifier.
	/// </summary>
	public interface ITcuConnectedData
	{
		/// <summary>
		/// Contains a list of all the command codes and their respective modifiers.
		/// We use this for callouts to the command queue
		/// </summary>
		Dictionary<VehicleCommandCodes, string> EligibleCommandCodes { get; }

		RemoteWakeStates TcuRemoteWakeState { get; set; }

		RemoteWakeStateModifiers TcuRemoteWakeStateModifier { get; set; }

		/// <summary>
		/// Same name and type as on ISecurityAwareConnectedData, so one implicit property serves
		/// both interfaces.
		/// </summary>
		VehicleIgnitionSecurityStatus IgnitionSecurityStatus { get; set; }

		VehicleSecuritySettings SecuritySettings { get; set; }

		/// <summary>
		/// Returns true if the commandCode is present in the eligible command codes dictionary
		/// </summary>
		bool IsCommandCodeSupported(VehicleCommandCodes commandCode);

		/// <summary>
		/// Returns the modifier for a command code if it exists in the eligible command codes dictionary
		/// </summary>
		string FindCommandModifier(VehicleCommandCodes commandCode);

		/// <summary>
		/// Method to add a vehicle command code and related modifier to our dictionary
		/// </summary>
		void AddEligibleCommandCode(VehicleCommandCodes commandCode, string modifier);

		/// <summary>
		/// Method to remove a vehicle command code and related modifier from our dictionary
		/// </summary>
		void RemoveEligibleCommandCode(VehicleCommandCodes commandCode);
	}
}
